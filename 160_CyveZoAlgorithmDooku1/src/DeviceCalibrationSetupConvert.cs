/*
 * Converts calibration setup names and int codes to DeviceCalibrationSetupType and its name.
 */
using System;

namespace CyveZo.Algorithm.Dooku1
{
    public static class DeviceCalibrationSetupConvert
    {
        public static DeviceCalibrationSetupType ToDeviceCalibrationSetupType(string deviceCalibrationSetup)
        {
            return (DeviceCalibrationSetupType) Enum.Parse(typeof (DeviceCalibrationSetupType), deviceCalibrationSetup);
        }

        /// <summary>
        /// An int outside 0 to 7 is not rejected: the cast keeps it and ToString returns its
        /// digits.
        /// </summary>
        public static string ToDeviceCalibrationSetup(int calibrationSetup)
        {
            return ((DeviceCalibrationSetupType)calibrationSetup).ToString();
        }
    }
}
