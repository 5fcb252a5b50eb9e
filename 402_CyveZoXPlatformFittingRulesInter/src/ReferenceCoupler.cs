namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// Coupler a measured RECD refers to.
    /// </summary>
    public enum ReferenceCoupler
    {
        _AMC,
        IEC_711,
        IEC_60318
    }
}
