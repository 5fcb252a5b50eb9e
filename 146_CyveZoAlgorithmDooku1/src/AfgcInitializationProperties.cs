/*
 * Provides typed extension accessors over a read-only dictionary of blackboard properties, each
 * addressing one entry by a fixed string key. Getters read the current value, one getter reads the
 * stored default, and setters write through the same keys. A getter and its matching setter work
 * together only while their key strings and type arguments stay identical.
 */
namespace CyveZo.Algorithm.Dooku1
{
    using System;
    using MathNet.Numerics.LinearAlgebra;
    using CyveZo.Ratatosk.Product;
    using Ratatosk = CyveZo.Ratatosk;

    public static class AfgcInitializationProperties
    {
        public static Double GetWarpFactor(this Ratatosk.ReadOnlyDictionary<String, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Double>("WarpFactor");
        }

        /// <summary>
        /// Uses the same key as GetWarpFactor but reads the default value rather than the current
        /// one.
        /// </summary>
        public static Double GetDefaultWarpFactor(this Ratatosk.ReadOnlyDictionary<String, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetDefaultValue<Double>("WarpFactor");
        }

        public static void SetWarpFactor(this Ratatosk.ReadOnlyDictionary<String, BlackboardProperty> blackboardProperties, Double value)
        {
            blackboardProperties.SetValue<Double>("WarpFactor", value);
        }

        /// <summary>
        /// Reads this key as Int32, unlike the Double and Matrix keys here, and no setter for it is
        /// provided in this class.
        /// </summary>
        public static Int32 GetAfgcHeadroomBound(this Ratatosk.ReadOnlyDictionary<String, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Int32>("AfgcHeadroomBound");
        }

        public static Matrix GetWarpConversionMatrixCalculation(this Ratatosk.ReadOnlyDictionary<String, BlackboardProperty> blackboardProperties)
        {
            return blackboardProperties.GetValue<Matrix>("WarpConversionMatrixCalculation");
        }

        /// <summary>
        /// Writes under the key that GetWarpConversionMatrixCalculation reads, so renaming either
        /// string breaks the round trip.
        /// </summary>
        public static void SetWarpConversionMatrixCalculation(this Ratatosk.ReadOnlyDictionary<String, BlackboardProperty> blackboardProperties, Matrix value)
        {
            blackboardProperties.SetValue<Matrix>("WarpConversionMatrixCalculation", value);
        }
    }
}
