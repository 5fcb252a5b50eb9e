/*
 * Lists the device and coupling calibration setups as consecutive values from 0x0 to 0xE. The
 * first eight pair a power variant with an open or closed coupling.
 */
namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Defines different device/coupling setup.
    /// </summary>
    public enum DeviceCalibrationSetupType
    {
        NormalPowerOpen = 0x0,
        NormalPowerClosed = 0x1,
        NormalPowerExtendedBandwidthOpen = 0x2,
        NormalPowerExtendedBandwidthClosed = 0x3,
        HighPowerOpen = 0x4,
        HighPowerClosed = 0x5,
        LowPowerLowNoiseOpen = 0x6,
        LowPowerLowNoiseClosed = 0x7,

        /// <summary>
        /// For these seven members the number in the name is one more than the value, so
        /// CalibrationSet9 is 0x8.
        /// </summary>
        CalibrationSet9 = 0x8,
        CalibrationSet10 = 0x9,
        CalibrationSet11 = 0xA,
        CalibrationSet12 = 0xB,
        CalibrationSet13 = 0xC,
        CalibrationSet14 = 0xD,
        CalibrationSet15 = 0xE,
    }
}
