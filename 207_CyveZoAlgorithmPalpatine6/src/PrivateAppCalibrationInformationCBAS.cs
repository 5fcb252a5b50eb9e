namespace CyveZo.Algorithm.Palpatine6
{
    public static class PrivateAppCalibrationInformationCBAS
    {
        //THIS VARIABLE NAME MUST EXACTLY MATCH THAT OFPersistentVariableName(System.Reflection.MethodBase) in Product!
        const string calibrationName = "DeviceSpecificApplicationCalibration";
        /// <summary>
        /// Returns the same name as PrivateAppCalibrationInformation, so both layouts share one
        /// persisted variable.
        /// </summary>
        public static string Name => calibrationName;
    }
}
