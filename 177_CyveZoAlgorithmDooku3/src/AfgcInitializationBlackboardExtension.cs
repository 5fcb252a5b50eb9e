/*
 * Gives typed read, default-read and write access to named entries of a blackboard property
 * dictionary. Each method passes a fixed string key and a type argument to GetValue,
 * GetDefaultValue or SetValue. Getters and setters for the same entry use the same key literal, so
 * a value written by a setter is read back by the matching getter.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Core;


using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku3
{
    public static class AfgcInitializationBlackboardExtension
    {
        /// <summary>
        /// The key "WarpFactor" appears in three methods; renaming the entry means changing all
        /// three literals, or the getter and setter would address different entries.
        /// </summary>
        public static double GetWarpFactor(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<double>("WarpFactor");
        }

        /// <summary>
        /// Reads the entry's default through GetDefaultValue rather than its current value, for
        /// example to restore the warp factor after tuning.
        /// </summary>
        public static double GetDefaultWarpFactor(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetDefaultValue<double>("WarpFactor");
        }

        public static void SetWarpFactor(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, double value)
        {
            blackboardProperties.SetValue("WarpFactor", value);
        }

        /// <summary>
        /// Read as int, unlike the double warp factor; this class offers no setter or default for
        /// it.
        /// </summary>
        public static int GetAfgcHeadroomBound(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<int>("AfgcHeadroomBound");
        }
        
        public static Matrix GetWarpConversionMatrixCalculation(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Matrix>("WarpConversionMatrixCalculation");
        }

        public static void SetWarpConversionMatrixCalculation(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Matrix value)
        {
            blackboardProperties.SetValue("WarpConversionMatrixCalculation", value);
        }

        public static Vector GetWarpWindow(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Vector>("WarpWindow");
        }

        /// <summary>
        /// The key is "AfgcTuningCoeffsWTuneA", not the method name; the B accessors use a key
        /// differing only in its last letter, so a slip swaps the two tuning vectors without any
        /// error.
        /// </summary>
        public static Vector GetWindowTuneA(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Vector>("AfgcTuningCoeffsWTuneA");
        }

        public static Vector GetDefaultWindowTuneA(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetDefaultValue<Vector>("AfgcTuningCoeffsWTuneA");
        }


        public static void SetWindowTuneA(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value)
        {
            blackboardProperties.SetValue("AfgcTuningCoeffsWTuneA", value);
        }

        /// <summary>
        /// Same pattern as the A accessors, keyed "AfgcTuningCoeffsWTuneB".
        /// </summary>
        public static Vector GetWindowTuneB(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Vector>("AfgcTuningCoeffsWTuneB");
        }

        public static Vector GetDefaultWindowTuneB(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetDefaultValue<Vector>("AfgcTuningCoeffsWTuneB");
        }


        public static void SetWindowTuneB(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value)
        {
            blackboardProperties.SetValue("AfgcTuningCoeffsWTuneB", value);
        }
    }
}
