namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// Client gender as the NAL prescriptions take it.
    /// </summary>
    public enum NAL_Gender
    {
        Unspecified,
        Male,
        Female,
        Both
    }
}
