/*
 * Translates between bandwidth labels such as "8kHz", BandwidthType values and hertz counts, using
 * one fixed table of five rows. Each method scans the table with First, so a label, enum value or
 * number that is not in the table throws InvalidOperationException, and labels match
 * case-sensitively.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Dooku3
{
    public static class BandwidthConvert
    {
        private static readonly Dictionary<string, KeyValuePair<BandwidthType, int>> BandwidthTransformation =
            new Dictionary<string, KeyValuePair<BandwidthType, int>>()
            {
                {"6kHz", new KeyValuePair<BandwidthType, int>(BandwidthType.Bandwidth_6kHz, 6000)},
                {"7kHz", new KeyValuePair<BandwidthType, int>(BandwidthType.Bandwidth_7kHz, 7000)},
                {"8kHz", new KeyValuePair<BandwidthType, int>(BandwidthType.Bandwidth_8kHz, 8000)},
                {"9kHz", new KeyValuePair<BandwidthType, int>(BandwidthType.Bandwidth_9kHz, 9000)},
                {"10kHz", new KeyValuePair<BandwidthType, int>(BandwidthType.Bandwidth_10kHz, 10000)}
            };

        public static BandwidthType ToBandwidthType(string bandwidth)
        {
            return BandwidthTransformation.First(s => s.Key == bandwidth).Value.Key;
        }

        public static string ToString(BandwidthType bandwidth)
        {
            return BandwidthTransformation.First(s => s.Value.Key == bandwidth).Key;
        }

        /// <summary>
        /// Example: "9kHz" yields 9000, and CalculateAudioBandwidth(9000) turns it back into
        /// "9kHz"; 9500 has no row and throws.
        /// </summary>
        public static int CalculateBandwidth(string audioBandwidth)
        {
            return BandwidthTransformation.First(s => s.Key == audioBandwidth).Value.Value;
        }

        public static string CalculateAudioBandwidth(int bandwidth)
        {
            return BandwidthTransformation.First(s => s.Value.Value == bandwidth).Key;
        }
    }
}
