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
        // Names the NAL-NL3 rule uses
        CroM = Open + 1,
        CroS,
        CroL,
        CroXL,
        PartOccluded,
        None,
        SingleBig,
        OTN,
        InCanal,
        InEar,
        Receiver,
        Custom
    }
}
