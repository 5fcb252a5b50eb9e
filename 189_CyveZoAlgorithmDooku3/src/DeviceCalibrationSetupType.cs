/*
 * Calibration setups numbered from 0, first pairing a power class with open or closed, then seven
 * generic sets.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public enum DeviceCalibrationSetupType
    {
        NormalPowerOpen = 0,
        NormalPowerClosed = 1,
        NormalPowerExtendedBandwidthOpen = 2,
        NormalPowerExtendedBandwidthClosed = 3,
        HighPowerOpen = 4,
        HighPowerClosed = 5,
        LowPowerLowNoiseOpen  = 6,
        LowPowerLowNoiseClosed = 7,
        /// <summary>
        /// Each generic set's name is one higher than its value, so CalibrationSet9 is 8 and
        /// CalibrationSet15 is 14.
        /// </summary>
        CalibrationSet9 = 8,
        CalibrationSet10 = 9,
        CalibrationSet11 = 10,
        CalibrationSet12 = 11,
        CalibrationSet13 = 12,
        CalibrationSet14 = 13,
        CalibrationSet15 = 14
    }
}
