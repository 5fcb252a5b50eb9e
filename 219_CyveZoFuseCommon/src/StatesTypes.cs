/*
 * Declares the acoustic transform, accessory update, binaural-fit and device-state enumerations.
 */
namespace CyveZo.Fuse.Common
{
    public enum Acoustic_Transform_Procedures { DEFAULT, HA1_TIP, HA2_TIP, HA1_MOLD, HA2_MOLD, SF0, SF45, SF90 }

    public enum AccessoryUpdateState
    {
        NothingConnected = 0,
        UpToDate = 1,
        UpdateAvailable = 2,
        Downgrade = 3,
        Corrupted = 4,
        TooNew = 5,
        PreUpdateTestDisabled = 6,
        PreUpdateTestPassed = 7
    }
    
    /// <summary>
    /// OK is 0 and is the default.
    /// </summary>
    public enum CanFitBinaural
    {
        OK,
        MisMatchWireless,
        MisMatchAlgo,
        MisMatchAccessories,
        MisMatchMFI,
        MonauralBothDeviceSelected
    }

    public enum DeviceStates
    {
        /// <summary>
        /// Each member is one bit, from 0x01 to 0x0800, so states can be combined; for example
        /// FailedConnect | FailedRead is 0x12. No member is 0, so an unset field has no name.
        /// </summary>
        Success = 0x01,

        FailedConnect = 0x02,
        FailedDetect = 0x04,

        FailedReplace = 0x08,
        FailedRead = 0x10,
        FailedSave = 0x20,
        FailedReconfigure = 0x40,
        Inquiry = 0x80,
        DeviceDisconnected = 0x0100,
        Information = 0x0200,
        GeneralException = 0x0400,
        Warning = 0x0800
    }
}
