namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// How deep, or how open, the earpiece sits in the ear canal.
    /// </summary>
    public enum FittingDepth
    {
        FullyOpen,
        SemiOccluded,
        FullyOccluded,
        Normal,
        Minimum,
        Maximum,
        _5mm
    }
}
