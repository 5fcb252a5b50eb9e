using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Typed accessors over the active calibration set, keyed by its dotted property names.
    /// </summary>
    public static class CalibrationExt
    {
        /// <summary>
        /// False for a missing or empty calibration; the accessors below need a valid one.
        /// </summary>
        public static bool IsValid(this Calibration calibration)
        {
            return calibration != null && !calibration.IsEmpty && calibration.ActiveSet != null && calibration.ActiveSet.Count > 0;
        }

        /// <summary>
        /// Reads the "Calibrations" blackboard entry.
        /// </summary>
        public static Calibration GetCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return BlackboardPropertyExtension.GetValue<Calibration>(blackboardProperties, "Calibrations");
        }

        public static int DbSplCalibration(this Calibration calibration)
        {
            return (int)calibration.ActiveSet["Afxdfs.DBSPLCalibration"].Value;
        }

        public static int[] MaxAllowableCalibration(this Calibration calibration)
        {
            return (int[])calibration.ActiveSet["Afxdfs.MaxAllowableCalibration"].Value;
        }

        public static int[] SystemCalibration(this Calibration calibration)
        {
            return (int[])calibration.ActiveSet["DeviceSetup.SystemCalibration"].Value;
        }
    }
}
