/*
 * Converts between names and numbers of DeviceCalibrationSetupType; Enum.Parse throws
 * ArgumentException on an unknown name, while an undefined int is formatted as its digits.
 */
using System;

namespace CyveZo.Algorithm.Dooku3
{
	public static class DeviceCalibrationSetupConvert
	{
		public static DeviceCalibrationSetupType ToDeviceCalibrationSetupType(string deviceCalibrationSetup)
		{
            return (DeviceCalibrationSetupType)Enum.Parse(typeof(DeviceCalibrationSetupType), deviceCalibrationSetup);
		}

        public static string ToDeviceCalibrationSetup(int calibrationSetup)
        {
            return ((DeviceCalibrationSetupType)calibrationSetup).ToString();
        }
	}
}
