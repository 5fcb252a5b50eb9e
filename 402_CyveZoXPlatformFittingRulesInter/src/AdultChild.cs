namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// Client group a third-party fitting rule prescribes for.
    /// </summary>
    public enum AdultChild
    {
        Adult,
        Child
    }
}
