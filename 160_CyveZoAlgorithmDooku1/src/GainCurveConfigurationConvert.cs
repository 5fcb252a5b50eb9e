/*
 * Maps gain curve configuration names such as "TwoPowerBands(50,80)" to GainCurveConfigurationType
 * and each type to its integer array. Strings reach an array through the enum, so both tables must
 * list the same enum values.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Dooku1
{
    public static class GainCurveConfigurationConvert
    {
        /// <summary>
        /// Keys include parentheses and commas and match exactly, case included.
        /// </summary>
        public static readonly Dictionary<string, GainCurveConfigurationType> MapStringToEnum = new Dictionary<string, GainCurveConfigurationType>
        {
            {"OnePowerBand", GainCurveConfigurationType.OnePowerBand},
            {"TwoPowerBands(50,80)", GainCurveConfigurationType.TwoPowerBands_50_80},
            {"ThreePowerBands(50,70,90)", GainCurveConfigurationType.ThreePowerBands_50_70_90},
            {"ThreePowerBands(50,65,80)", GainCurveConfigurationType.ThreePowerBands_50_65_80}
        };

        private static readonly Dictionary<GainCurveConfigurationType, int []> MapEnumToIntArray = new Dictionary<GainCurveConfigurationType, int[]>
        {
            {GainCurveConfigurationType.OnePowerBand, new[] {50}},
            {GainCurveConfigurationType.TwoPowerBands_50_80, new[] {50, 80}},
            {GainCurveConfigurationType.ThreePowerBands_50_70_90, new[] {50, 70, 90}},
            {GainCurveConfigurationType.ThreePowerBands_50_65_80, new[] {50, 65, 80}}
        };

        /// <summary>
        /// Reverse search; throws InvalidOperationException if the value has no name in the table.
        /// </summary>
        public static string ToGainCurveConfigurationString(this GainCurveConfigurationType gainCurveConfigurationType)
        {
            return MapStringToEnum.First(s => s.Value == gainCurveConfigurationType).Key;
        }

        /// <summary>
        /// Returns null for an unlisted value; the array returned is the shared table instance, so
        /// changing its elements changes later results.
        /// </summary>
        public static int[] ToArray(GainCurveConfigurationType config)
        {
            return MapEnumToIntArray.ContainsKey(config)
                       ? MapEnumToIntArray[config]
                       : null;
        }

        /// <summary>
        /// An unknown name gives null, while a null name throws ArgumentNullException from
        /// ContainsKey.
        /// </summary>
        public static int[] ToArray(string config)
        {
            return MapStringToEnum.ContainsKey(config)
                       ? ToArray(MapStringToEnum[config])
                       : null;
        }
    }
}
