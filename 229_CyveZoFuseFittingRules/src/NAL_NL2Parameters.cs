namespace CyveZo.Fuse.FittingRules
{
    // The NAL-NL2 library's parameter codes the NAL-NL2 rule hands its wrapper.

    /// <summary>
    /// Where the library's RECD, REDD and REUG come from: its own estimate or the measurement given.
    /// </summary>
    internal enum RECDDataType { Default = 0, Measured = 1 }

    internal enum REDDDataType { Default = 0 }

    internal enum REUGDataType { Default = 0, Measured = 1 }

    internal enum RECDmeasType { Default = 0, Measured = 1 }

    /// <summary>
    /// The 2cc coupler adapter the RECD refers to: HA1 or HA2.
    /// </summary>
    internal enum RefCoupler { HA1 = 0, HA2 = 1 }

    /// <summary>
    /// Which gain the library gives (its selection): insertion gain, or the gain after experience
    /// change a 2cc coupler or an ear simulator shows.
    /// </summary>
    internal enum TargetApproach { RealEar = 0, TwoCC = 2, ISTS = 3 }

    internal enum BandwidthType { OneThird = 1 }

    /// <summary>
    /// Where the library's targets apply.
    /// </summary>
    internal enum NalNl2TargetType { RealEar = 0, Coupler = 2, EarSimulator = 3 }
}
