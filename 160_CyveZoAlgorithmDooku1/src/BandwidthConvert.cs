/*
 * Converts between the audio bandwidth labels "6kHz" to "10kHz", the BandwidthType enum and the
 * bandwidth in hertz. All four methods read one table that pairs each label with an enum value and
 * a hertz number, and each does a linear search for the first matching entry.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Dooku1
{
    public static class BandwidthConvert
    {
        /// <summary>
        /// Each entry pairs the enum value with its width in Hz, so "8kHz" gives Bandwidth_8kHz and
        /// 8000.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<BandwidthType, int>> BandwidthTransformation = new Dictionary<string, KeyValuePair<BandwidthType, int>>
        {
            {"6kHz", new KeyValuePair<BandwidthType, int>(BandwidthType.Bandwidth_6kHz, 6000)},
            {"7kHz", new KeyValuePair<BandwidthType, int>(BandwidthType.Bandwidth_7kHz, 7000)},
            {"8kHz", new KeyValuePair<BandwidthType, int>(BandwidthType.Bandwidth_8kHz, 8000)},
            {"9kHz", new KeyValuePair<BandwidthType, int>(BandwidthType.Bandwidth_9kHz, 9000)},
            {"10kHz", new KeyValuePair<BandwidthType, int>(BandwidthType.Bandwidth_10kHz, 10000)}
        };

        public static BandwidthType ToBandwidthType(string bandwidth)
        {
            // First throws InvalidOperationException when no entry matches, and label matching is
            // exact and case-sensitive, so "8khz" throws.
            return BandwidthTransformation.First(s => s.Key == bandwidth).Value.Key;
        }

        public static string ToString(BandwidthType bandwidth)
        {
            return BandwidthTransformation.First(s => s.Value.Key == bandwidth).Key;
        }

        public static int CalculateBandwidth(string audioBandwidth)
        {
            return BandwidthTransformation.First(s => s.Key == audioBandwidth).Value.Value;
        }

        public static string CalculateAudioBandwidth(int bandwidth)
        {
            // Only the five exact values 6000 to 10000 in steps of 1000 match; 8500 throws
            // InvalidOperationException.
            return BandwidthTransformation.First(s => s.Value.Value == bandwidth).Key;
        }
    }
}
