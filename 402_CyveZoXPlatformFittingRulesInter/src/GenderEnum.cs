namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// Gender of the patient; stored as its number.
    /// </summary>
    public enum GenderEnum : short
    {
        Male = 0,
        Female = 1
    }
}
