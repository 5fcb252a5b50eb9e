namespace CyveZo.Ratatosk.Core
{
    /// <summary>
    /// End-to-end device types.
    /// </summary>
    public enum E2EDeviceType
    {
        /// <summary>
        /// NotApplicable (4) and None (5) are different values, and an unset value is TalderioHi.
        /// </summary>
        TalderioHi = 0,
        CltdSoundProcessor = 1,
        CltdImplant = 2,
        CltdAcousticProduct = 3,
        NotApplicable = 4,
        None = 5
    }

    /// <summary>
    /// End-to-end headset mode support.
    /// </summary>
    public enum E2EHeadsetModeSupport
    {
        /// <summary>
        /// An unset value reads as NotSupported, not None.
        /// </summary>
        NotSupported = 0,
        Supported = 1,
        NotApplicable = 2,
        None = 3
    }
}
