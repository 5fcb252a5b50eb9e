/*
 * Converts device calibration setup names to and from DeviceCalibrationSetupType values.
 */
using System;

namespace CyveZo.Algorithm.Dooku2
{
    public static class DeviceCalibrationSetupConvert
    {
        public static DeviceCalibrationSetupType ToDeviceCalibrationSetupType(string deviceCalibrationSetup)
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException for unknown names.
            return (DeviceCalibrationSetupType)Enum.Parse(typeof(DeviceCalibrationSetupType),
                                                               deviceCalibrationSetup);
        }

        public static string ToDeviceCalibrationSetup(int calibrationSetup)
        {
            // An integer with no named member is formatted as its digits rather than rejected.
            return ((DeviceCalibrationSetupType)calibrationSetup).ToString();
        }
    }
}
