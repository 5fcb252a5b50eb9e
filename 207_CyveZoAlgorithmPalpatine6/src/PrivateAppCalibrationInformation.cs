namespace CyveZo.Algorithm.Palpatine6
{
    public static class PrivateAppCalibrationInformation
    {
        //THIS VARIABLE NAME MUST EXACTLY MATCH THAT OFPersistentVariableName(System.Reflection.MethodBase) in Product!
        const string calibrationName = "DeviceSpecificApplicationCalibration";
        /// <summary>
        /// The returned text has to stay identical to the persisted property name that
        /// CommonHelpers.PersistentVariableName finds on the product method.
        /// </summary>
        public static string Name => calibrationName;
    }
}
