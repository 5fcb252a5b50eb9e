namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// Share of the prescribed gain the targets are set to.
    /// </summary>
    public enum TargetPercentage
    {
        P60,
        P70,
        P80,
        P90,
        P100,
        P110,
    }
}
