namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// How the audiogram was measured.
    /// </summary>
    public enum MeasurementMethod
    {
        Undefined = -1,
        PureToneAudiometry,
        ABRToneBurst,
        Other
    }
}
