/*
 * Maps between bandwidth labels, BandwidthType values and widths in hertz through one shared
 * table, so each method is a lookup in one direction. Every method uses First, so a value missing
 * from the table throws InvalidOperationException instead of returning a default.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Dooku2
{
  public static class BandwidthConvert
  {
    /// <summary>
    /// Each label is paired with an enum value and its width in hertz, for example "8kHz" with
    /// Bandwidth_8kHz and 8000. Supporting another width means adding one row here.
    /// </summary>
    private static readonly Dictionary<string, KeyValuePair<BandwidthType, int>> BandwidthTransformation = new Dictionary<string, KeyValuePair<BandwidthType, int>>
                                                                                                            {
                                                                                                              {"6kHz", new KeyValuePair<BandwidthType, int>(BandwidthType.Bandwidth_6kHz, 6000)},
                                                                                                              {"7kHz", new KeyValuePair<BandwidthType, int>(BandwidthType.Bandwidth_7kHz, 7000)},
                                                                                                              {"8kHz", new KeyValuePair<BandwidthType, int>(BandwidthType.Bandwidth_8kHz, 8000)},
                                                                                                              {"9kHz", new KeyValuePair<BandwidthType, int>(BandwidthType.Bandwidth_9kHz, 9000)},
                                                                                                              {"10kHz", new KeyValuePair<BandwidthType, int>(BandwidthType.Bandwidth_10kHz, 10000)},
                                                                                                            };

    public static BandwidthType ToBandwidthType(string bandwidth)
    {
      return BandwidthTransformation.First(s => s.Key == bandwidth).Value.Key;
    }

    /// <summary>
    /// Returns the label, the inverse of ToBandwidthType.
    /// </summary>
    public static string ToString(BandwidthType bandwidth)
    {
        return BandwidthTransformation.First(s => s.Value.Key == bandwidth).Key;
    }

    /// <summary>
    /// Example: "10kHz" gives 10000, and labels are matched case-sensitively.
    /// </summary>
    public static int CalculateBandwidth(string audioBandwidth)
    {
      return BandwidthTransformation.First(s => s.Key == audioBandwidth).Value.Value;
    }

    /// <summary>
    /// Only exact widths match: 8000 gives "8kHz", while 8500 throws.
    /// </summary>
    public static string CalculateAudioBandwidth(int bandwidth)
    {
      return BandwidthTransformation.First(s => s.Value.Value == bandwidth).Key;
    }
  }
}
