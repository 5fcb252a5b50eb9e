/*
 * Supplies the fixed name under which PrivateAppCalibration registers its NVRAM layout item.
 */
namespace CyveZo.Algorithm.Dooku2
{
    public static class PrivateAppCalibrationInformation
    {
        private const string CalibrationName = "DeviceSpecificApplicationCalibration";
        public static string Name
        {
            get { return CalibrationName; }
        }
    }
}
