/*
 * Maps gain curve configuration labels to GainCurveConfigurationType values and then to the band
 * values each configuration uses. The string overload of ToArray goes from label to enum to array,
 * and both overloads return null instead of throwing when a key is missing.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Dooku3
{
    public static class GainCurveConfigurationConvert
    {
        public static readonly Dictionary<string, GainCurveConfigurationType> MapStringToEnum = 
            new Dictionary<string, GainCurveConfigurationType>()
            {
                {"OnePowerBand", GainCurveConfigurationType.OnePowerBand},
                {"TwoPowerBands(50,80)", GainCurveConfigurationType.TwoPowerBands_50_80},
                {"ThreePowerBands(50,70,90)", GainCurveConfigurationType.ThreePowerBands_50_70_90},
                {"ThreePowerBands(50,65,80)", GainCurveConfigurationType.ThreePowerBands_50_65_80}
            };

        private static readonly Dictionary<GainCurveConfigurationType, int[]> MapEnumToIntArray =
            new Dictionary<GainCurveConfigurationType, int[]>()
            {
                {GainCurveConfigurationType.OnePowerBand, new[] {50}},
                {GainCurveConfigurationType.TwoPowerBands_50_80, new[] {50, 80}},
                {GainCurveConfigurationType.ThreePowerBands_50_70_90, new[] {50, 70, 90}},
                {GainCurveConfigurationType.ThreePowerBands_50_65_80, new[] {50, 65, 80}}
            };

        /// <summary>
        /// Does a reverse lookup by scanning MapStringToEnum; a value with no row makes First throw
        /// InvalidOperationException.
        /// </summary>
        public static string ToGainCurveConfigurationString(this GainCurveConfigurationType gainCurveConfigurationType)
        {
            return MapStringToEnum.First(s => s.Value == gainCurveConfigurationType).Key;
        } 

        public static int[] ToArray(GainCurveConfigurationType config)
        {
            return MapEnumToIntArray.ContainsKey(config) ? MapEnumToIntArray[config] : (int[]) null;
        }

        /// <summary>
        /// Example: "ThreePowerBands(50,65,80)" gives {50, 65, 80}. The array returned is the
        /// instance stored in the table, so changing its elements changes what every later call
        /// returns.
        /// </summary>
        public static int[] ToArray(string config)
        {
            return MapStringToEnum.ContainsKey(config) ? ToArray(MapStringToEnum[config]) : (int[]) null;
        }
    }
}
