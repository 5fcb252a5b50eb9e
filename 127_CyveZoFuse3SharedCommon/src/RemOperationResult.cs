/*
 * The values are explicit: 0 for success or ready, 1–13 for device and calibration conditions,
 * 100–102 for login and device-info steps, 255 unspecified and 333 canceled. A cast from an
 * unlisted integer still yields a value of this type, so a switch on it needs a default branch.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum RemOperationResult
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
        UnspecifiedError = 255,
        Canceled = 333
    }
}
