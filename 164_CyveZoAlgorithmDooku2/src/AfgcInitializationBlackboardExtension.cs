using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// AfgcInitializationBlackboardExtension..
    /// </summary>
    public static class AfgcInitializationBlackboardExtension
    {
        /// <summary>
        /// Gets value of WarpFactor.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <returns>WarpFactor.</returns>
        public static double GetWarpFactor(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // The key "WarpFactor" is shared with GetDefaultWarpFactor and SetWarpFactor; renaming
            // it in one place splits the value from its default and its writes.
            return blackboardProperties.GetValue<double>("WarpFactor");
        }

        /// <summary>
        /// Gets default value of WarpFactor.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <returns>WarpFactor.</returns>
        public static double GetDefaultWarpFactor(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // Reads the store's default for "WarpFactor" rather than the current value, so a
            // caller can compare or restore after SetWarpFactor has changed it.
            return blackboardProperties.GetDefaultValue<double>("WarpFactor");
        }

        /// <summary>
        /// Sets value of WarpFactor.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <param name="value">WarpFactor.</param>
        public static void SetWarpFactor(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            blackboardProperties.SetValue<double>("WarpFactor", value);
        }

        /// <summary>
        /// Gets value of AfgcHeadroomBound.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <returns>AfgcHeadroomBound.</returns>
        public static int GetAfgcHeadroomBound(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // The headroom bound is read as int, unlike the double warp factor; the type argument
            // must match what the store holds for this key.
            return blackboardProperties.GetValue<int>("AfgcHeadroomBound");
        }

        /// <summary>
        /// Gets value of WarpConversionMatrixCalculation.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <returns>WarpConversionMatrixCalculation.</returns>
        public static Matrix GetWarpConversionMatrixCalculation(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // The key ends in "Calculation" like the method name; the getter and
            // SetWarpConversionMatrixCalculation must use the same spelling to reach the same
            // entry.
            return blackboardProperties.GetValue<Matrix>("WarpConversionMatrixCalculation");
        }

        /// <summary>
        /// Sets value of WarpConversionMatrixCalculation.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <param name="value">WarpConversionMatrixCalculation.</param>
        public static void SetWarpConversionMatrixCalculation(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Matrix value)
        {
            // Writes go through a ReadOnlyDictionary, which works because only the property values
            // behind the keys change; no key is ever added or removed.
            blackboardProperties.SetValue<Matrix>("WarpConversionMatrixCalculation", value);
        }

        /// <summary>
        /// Gets value of WarpWindow.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <returns>WarpWindow.</returns>
        public static Vector GetWarpWindow(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // WarpWindow has only a getter here, so this class gives no way to write the window or
            // read its default.
            return blackboardProperties.GetValue<Vector>("WarpWindow");
        }

        /// <summary>
        /// Gets value of WindowTuneA.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <returns>WindowTuneA.</returns>
        public static Vector GetWindowTuneA(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // The store key "AfgcTuningCoeffsWTuneA" differs from the method name WindowTuneA, so
            // searching the store for "WindowTuneA" finds nothing; the getter, default getter and
            // setter must all keep this same key.
            return blackboardProperties.GetValue<Vector>("AfgcTuningCoeffsWTuneA");
        }

        /// <summary>
        /// Gets default value of WindowTuneA.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <returns>WindowTuneA.</returns>
        public static Vector GetDefaultWindowTuneA(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetDefaultValue<Vector>("AfgcTuningCoeffsWTuneA");
        }

        /// <summary>
        /// Sets value of WindowTuneA.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <param name="value">WindowTuneA.</param>
        public static void SetWindowTuneA(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value)
        {
            blackboardProperties.SetValue<Vector>("AfgcTuningCoeffsWTuneA", value);
        }

        /// <summary>
        /// Gets value of WindowTuneB.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <returns>WindowTuneB.</returns>
        public static Vector GetWindowTuneB(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            // The store key "AfgcTuningCoeffsWTuneB" differs from the method name WindowTuneB; the
            // getter, default getter and setter must all use this same key, or reads and writes
            // land on different properties.
            return blackboardProperties.GetValue<Vector>("AfgcTuningCoeffsWTuneB");
        }

        /// <summary>
        /// Gets default value of WindowTuneB.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <returns>WindowTuneB.</returns>
        public static Vector GetDefaultWindowTuneB(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetDefaultValue<Vector>("AfgcTuningCoeffsWTuneB");
        }

        /// <summary>
        /// Sets value of WindowTuneB.
        /// </summary>
        /// <param name="blackboardProperties">BlackboardProperties.</param>
        /// <param name="value">WindowTuneB.</param>
        public static void SetWindowTuneB(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value)
        {
            blackboardProperties.SetValue<Vector>("AfgcTuningCoeffsWTuneB", value);
        }
    }
}
