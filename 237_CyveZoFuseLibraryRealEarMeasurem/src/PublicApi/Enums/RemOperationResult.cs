/*
 * Result codes for device operations, with 0 as the only success value. Codes 1 to 13 report sound
 * card, speaker, real-ear and coupler device conditions, 100 to 102 report login, device-info and
 * logout failures, and 255 is the catch-all. Because this is an int enum, any other integer can
 * still be cast to it.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums
{
    public enum RemOperationResult : int
    {
        SuccessOrReady = 0,

        SoundCardNotSelected = 1,
        SoundCardNotPoweredOn = 2,
        SpeakerNotCalibrated = 3,
        SpeakerCalibrationOverdue = 4,
        RealEarDeviceNotSelected = 5,
        RealEarDeviceFirmwareUpgradeAvailable = 6,
        RealEarDeviceRefMicCalibrationOverdue = 7,
        RealEarDeviceNotConnected = 8,
        CouplerDeviceNotConnected = 9,
        CouplerDeviceAccessDenied = 10,
        CouplerDeviceFirmwareUpgradeAvailable = 11,
        CouplerDeviceRefMicCalibrationOverdue = 12,
        CouplerDeviceCouplerMicCalibrationOverdue = 13,

        LoginFailed = 100,
        ObtainingDeviceInfoFailed = 101,
        LogoutFailed = 102,

        UnspecifiedError = 255
    }
}
