namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// Compression speed a third-party fitting rule prescribes for.
    /// </summary>
    public enum CompressionSpeed
    {
        Slow,
        Middle,
        Fast,
        Low,
        High,
        Custom
    }
}
