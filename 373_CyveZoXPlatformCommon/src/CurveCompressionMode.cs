namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Compression of the target curves: wide dynamic range (None), semi linear, or linear (infinite front).
    /// </summary>
    public enum CurveCompressionMode
    {
        WDRC,
        SemiLinear,
        Linear,
        Low,
        Fast,
        Slow,
        Wide,
        Undefined,
        EQF,
        CrossOver
    }
}
