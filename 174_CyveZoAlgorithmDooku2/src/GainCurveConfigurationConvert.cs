using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Provides converting methods to handle <see cref="GainCurveConfigurationType"/> types.
    /// </summary>
    public static class GainCurveConfigurationConvert
    {
        /// <summary>
        /// Converts a <see cref="GainCurveConfigurationType"/> type into a string.
        /// </summary>
        /// <param name="gainCurveConfigurationType">The gain curve configuration type to convert.</param>
        /// <returns>An instance of a string representation of the specified <see cref="GainCurveConfigurationType"/> type.</returns>
        public static string ToGainCurveConfigurationString(this GainCurveConfigurationType gainCurveConfigurationType)
        {
            // Looks up the first entry whose value matches, so the reverse mapping costs a linear
            // scan. Every enum member has exactly one entry, so no value is missed and none is
            // ambiguous. A value outside the map makes First throw InvalidOperationException.
            return MapStringToEnum.First(s => s.Value == gainCurveConfigurationType).Key;
        }

        /// <summary>
        /// A set of strings.
        /// </summary>
        public static readonly Dictionary<string, GainCurveConfigurationType> MapStringToEnum =
            new Dictionary<string, GainCurveConfigurationType>
            {
                {"OnePowerBand", GainCurveConfigurationType.OnePowerBand},
                {"TwoPowerBands(50,80)", GainCurveConfigurationType.TwoPowerBands_50_80},
                {"ThreePowerBands(50,70,90)", GainCurveConfigurationType.ThreePowerBands_50_70_90},
                {"ThreePowerBands(50,65,80)", GainCurveConfigurationType.ThreePowerBands_50_65_80}
            };

        /// <summary>
        /// A set of integer arrays.
        /// </summary>
        private static readonly Dictionary<GainCurveConfigurationType, int[]> MapEnumToIntArray =
            new Dictionary<GainCurveConfigurationType, int[]>
            {
                {GainCurveConfigurationType.OnePowerBand, new[] {50}},
                {GainCurveConfigurationType.TwoPowerBands_50_80, new[] {50, 80}},
                {GainCurveConfigurationType.ThreePowerBands_50_70_90, new[] {50, 70, 90}},
                {GainCurveConfigurationType.ThreePowerBands_50_65_80, new[] {50, 65, 80}}
            };

        /// <summary>
        /// Makes an integer array from <see cref="GainCurveConfigurationType"/> type.
        /// </summary>
        /// <param name="config">The configuration type.</param>
        /// <returns>An integer array of the specified configuration type.</returns>
        public static int[] ToArray(GainCurveConfigurationType config)
        {
            // An unmapped configuration returns null rather than throwing, so callers must check
            // for null.
            if (MapEnumToIntArray.ContainsKey(config))
            {
                // The shared array is returned directly, so a caller that writes into it changes
                // the map for every later caller.
                return MapEnumToIntArray[config];
            }

            return null;
        }

        /// <summary>
        /// Makes an integer array from configuration type as string.
        /// </summary>
        /// <param name="config">The configuration as string.</param>
        /// <returns>An integer array of the specified configuration type.</returns>
        public static int[] ToArray(string config)
        {
            // The lookup is case-sensitive and must match exactly, for example
            // "TwoPowerBands(50,80)" gives {50, 80}. An unknown string returns null, and a null
            // string makes ContainsKey throw.
            if (MapStringToEnum.ContainsKey(config))
            {
                return ToArray(MapStringToEnum[config]);
            }

            return null;
        }
    }
}
