/*
 * Lists the set bits among the low channelCount bits of a bitmap as 1-based channel numbers,
 * merging consecutive set bits into ranges.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Nibelung.Communication.Base
{
    internal static class AfhFormattingTools
    {
        // Converts a ulong value to a AFH formatted string.
        // Output example
        // 1-15,18-19,25,27,29,31-35
        public static string ChannelMapToString(int channelCount, ulong channelMap)
        {
            List<string> preString = new List<string>();

            // -1 means no run is open; otherwise it holds the 0-based index where the current run
            // began.
            int rangeStart = -1;
            ulong mask = 0x01;

            for (int channel = 0; channel < channelCount; ++channel)
            {
                if ((channelMap & mask) == mask)
                {
                    if (rangeStart == -1)
                    {
                        rangeStart = channel;
                    }
                }
                else
                {
                    if (rangeStart != -1)
                    {
                        // The run ended at channel-1, so its 1-based bounds are rangeStart+1 and
                        // channel; with map 0b1011 and count 4, "1-2" is closed here.
                        preString.Add((rangeStart + 1).ToString() +
                                      (rangeStart == channel - 1 ? "" : "-" + channel.ToString()));
                        rangeStart = -1;
                    }
                }

                mask = mask << 1;
            }

            // Closes a run that reaches the last channel; in the example, bit 3 adds "4", giving
            // "1-2,4".
            if (rangeStart != -1)
            {
                preString.Add((rangeStart + 1).ToString() +
                              (rangeStart == channelCount - 1 ? "" : "-" + channelCount.ToString()));
            }

            return string.Join(",",preString);
        }
    }
}
