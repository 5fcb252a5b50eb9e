namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Vent of the earpiece.
    /// </summary>
    public enum Vents
    {
        Tight = 0,
        Occluded,
        _1MM,
        _2MM,
        _3MM,
        Open,
        Closed = Occluded
    }
}
