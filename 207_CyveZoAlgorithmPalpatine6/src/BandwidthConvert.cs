/*
 * Maps the five bandwidth label strings to the BandwidthType enum and back. The two switches
 * mirror each other, so a label produced by ToString parses back to the same enum value. Any input
 * outside the five cases throws ArgumentException.
 */
using System;

namespace CyveZo.Algorithm.Palpatine6
{
    public static class BandwidthConvert
    {
        public static BandwidthType ToBandwidthType(string bandwidth)
        {
            switch (bandwidth)
            {
                case "6kHz":
                    return BandwidthType.Bandwidth_6kHz;
                case "7kHz":
                    return BandwidthType.Bandwidth_7kHz;
                case "8kHz":
                    return BandwidthType.Bandwidth_8kHz;
                case "9kHz":
                    return BandwidthType.Bandwidth_9kHz;
                case "10kHz":
                    return BandwidthType.Bandwidth_10kHz;
                default:
                    // Matching is exact and case-sensitive, so "6khz", " 6kHz" and null all land
                    // here.
                    throw new ArgumentException("Illegal Bandwidth value");
            }
        }

        public static string ToString(BandwidthType bandwidth)
        {
            switch (bandwidth)
            {
                case BandwidthType.Bandwidth_6kHz:
                    return "6kHz";
                case BandwidthType.Bandwidth_7kHz:
                    return "7kHz";
                case BandwidthType.Bandwidth_8kHz:
                    return "8kHz";
                case BandwidthType.Bandwidth_9kHz:
                    return "9kHz";
                case BandwidthType.Bandwidth_10kHz:
                    return "10kHz";
                default:
                    // Any other enum value reaches this case, such as an integer cast to
                    // BandwidthType.
                    throw new ArgumentException("Illegal bandwidth type");

            }
        }

    }
}
