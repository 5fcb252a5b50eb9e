using System;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// Converter for simulation of config data to string used for internal simulation in the algo dll
    /// </summary>
	public static class DeviceCalibrationSetupConvert
	{
        public static DeviceCalibrationSetupType ToDeviceCalibrationSetupType(string deviceCalibrationSetup)
        {
           // Case-sensitive, and an unknown name throws.
           return (DeviceCalibrationSetupType)Enum.Parse(typeof(DeviceCalibrationSetupType), deviceCalibrationSetup);
        }

        public static string ToDeviceCalibrationSetup(int calibrationSetup)
        {
            // An int with no matching member gives its number as text, not a name.
            return ((DeviceCalibrationSetupType)calibrationSetup).ToString();
        }
    }
}
