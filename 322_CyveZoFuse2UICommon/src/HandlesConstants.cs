/*
 * Supplies the fixed frequency lists that gain handles are laid out on, and picks one by
 * GainHandleOptions value. Each static array holds ascending values, and the number in its name
 * matches its element count, so Standard12Frequencies has 12 entries. For most counts there are
 * Standard, Extended and Limited arrays. GetFrequencies is the single lookup path: it switches on
 * the option, copies the matching array into a new List<short>, and throws for any option without
 * a case. Nothing here writes to the arrays after they are built.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// Declares only static members, so it works as a lookup table that needs no instance.
    /// </summary>
    public class HandlesConstants
    {
        /// <summary>
        /// Extended20 drops 1500 from the Standard20 set and ends with 6000, 7000, 8000 instead of
        /// 6000, 6300, still keeping 20 entries.
        /// </summary>
        public static readonly short[] Extended20Frequencies = new short[] { 200, 250, 315, 400, 500, 630, 750, 800, 1000, 1200, 1600, 2000, 2500, 3100, 4000, 4400, 5000, 6000, 7000, 8000 };
        public static readonly short[] Standard20Frequencies = new short[] { 200, 250, 315, 400, 500, 630, 750, 800, 1000, 1200, 1500, 1600, 2000, 2500, 3100, 4000, 4400, 5000, 6000, 6300 };

        /// <summary>
        /// The 17-entry sets share their first 16 values and differ only in the last one: 6300 for
        /// Standard and Limited, 8000 for Extended.
        /// </summary>
        public static readonly short[] Standard17Frequencies = new short[] { 250, 315, 400, 500, 630, 750, 800, 1000, 1200, 1600, 2000, 2500, 3100, 4000, 5000, 6000, 6300 };
        /// <summary>
        /// Holds the same 20 values as Standard20Frequencies, but in a separate array, so an edit
        /// to one does not carry over to the other.
        /// </summary>
        public static readonly short[] StandardHigherFrequencies = new short[] { 200, 250, 315, 400, 500, 630, 750, 800, 1000, 1200, 1500, 1600, 2000, 2500, 3100, 4000, 4400, 5000, 6000, 6300 };
        public static readonly short[] Extended17Frequencies = new short[] { 250, 315, 400, 500, 630, 750, 800, 1000, 1200, 1600, 2000, 2500, 3100, 4000, 5000, 6000, 8000 };
        /// <summary>
        /// Same values as Standard17Frequencies in a separate array, so both must be edited if the
        /// 17-entry layout changes.
        /// </summary>
        public static readonly short[] Limited17Frequencies = new short[] { 250, 315, 400, 500, 630, 750, 800, 1000, 1200, 1600, 2000, 2500, 3100, 4000, 5000, 6000, 6300 };

        /// <summary>
        /// Extended16 differs from Standard16 at both ends and in the middle: it adds 200, 7000 and
        /// 8000 and leaves out 750, 5000 and 6300.
        /// </summary>
        public static readonly short[] Standard16Frequencies = new short[] { 250, 400, 500, 630, 750, 800, 1000, 1200, 1600, 2000, 2500, 3100, 4000, 5000, 6000, 6300 };
        public static readonly short[] Extended16Frequencies = new short[] { 200, 250, 400, 500, 630, 800, 1000, 1200, 1600, 2000, 2500, 3100, 4000, 6000, 7000, 8000 };

        /// <summary>
        /// Standard14 and Limited14 hold equal values, while Extended14 uses 750 in place of 800
        /// and ends with 6000, 8000 instead of 5000, 6300.
        /// </summary>
        public static readonly short[] Standard14Frequencies = new short[] { 250, 400, 500, 630, 800, 1000, 1200, 1600, 2000, 2500, 3100, 4000, 5000, 6300 };
        public static readonly short[] Extended14Frequencies = new short[] { 250, 400, 500, 630, 750, 1000, 1200, 1600, 2000, 2500, 3100, 4000, 6000, 8000 };
        public static readonly short[] Limited14Frequencies = new short[] { 250, 400, 500, 630, 800, 1000, 1200, 1600, 2000, 2500, 3100, 4000, 5000, 6300 };

        /// <summary>
        /// The three 12-entry sets match up to 4000 and differ only in the top value, 6300 or 8000.
        /// </summary>
        public static readonly short[] Standard12Frequencies = new short[] { 250, 400, 500, 800, 1000, 1200, 1600, 2000, 2500, 3100, 4000, 6300 };
        public static readonly short[] Extended12Frequencies = new short[] { 250, 400, 500, 800, 1000, 1200, 1600, 2000, 2500, 3100, 4000, 8000 };
        public static readonly short[] Limited12Frequencies = new short[] { 250, 400, 500, 800, 1000, 1200, 1600, 2000, 2500, 3100, 4000, 6300 };

        /// <summary>
        /// From 10 entries down, the sets move to a coarser grid of 250, 500, 750, 1000, 1500,
        /// 2000, 3000 and so on, without 315, 630, 1200, 1600 or 3100. Extended10 drops 2500 to
        /// make room for 8000 at the top.
        /// </summary>
        public static readonly short[] Standard10Frequencies = new short[] { 250, 500, 750, 1000, 1500, 2000, 2500, 3000, 4000, 6000 };
        public static readonly short[] Extended10Frequencies = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
        public static readonly short[] Limited10Frequencies = new short[] { 250, 500, 750, 1000, 1500, 2000, 2500, 3000, 4000, 6000 };

        /// <summary>
        /// The 9-entry sets differ only in the last value, 6000 or 8000.
        /// </summary>
        public static readonly short[] Standard9Frequencies = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };
        public static readonly short[] Extended9Frequencies = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 8000 };
        public static readonly short[] Limited9Frequencies = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };

        /// <summary>
        /// Extended8 leaves out 1500 and ends at 8000, while Standard8 and Limited8 keep 1500 and
        /// end at 6000.
        /// </summary>
        public static readonly short[] Standard8Frequencies = new short[] { 250, 500, 1000, 1500, 2000, 3000, 4000, 6000 };
        public static readonly short[] Extended8Frequencies = new short[] { 250, 500, 1000, 2000, 3000, 4000, 6000, 8000 };
        public static readonly short[] Limited8Frequencies = new short[] { 250, 500, 1000, 1500, 2000, 3000, 4000, 6000 };

        /// <summary>
        /// Extended7 replaces 500 and 1000 with 750 and adds 8000 at the top, giving 250, 750,
        /// 2000, 3000, 4000, 6000, 8000.
        /// </summary>
        public static readonly short[] Standard7Frequencies = new short[] { 250, 500, 1000, 2000, 3000, 4000, 6000 };
        public static readonly short[] Extended7Frequencies = new short[] { 250, 750, 2000, 3000, 4000, 6000, 8000 };
        public static readonly short[] Limited7Frequencies = new short[] { 250, 500, 1000, 2000, 3000, 4000, 6000 };

        /// <summary>
        /// From 6 entries down, each Extended set is its Standard set with the top 6000 swapped for
        /// 8000.
        /// </summary>
        public static readonly short[] Standard6Frequencies = new short[] { 250, 500, 1000, 2000, 4000, 6000 };
        public static readonly short[] Extended6Frequencies = new short[] { 250, 500, 1000, 2000, 4000, 8000 };
        public static readonly short[] Limited6Frequencies = new short[] { 250, 500, 1000, 2000, 4000, 6000 };

        public static readonly short[] Standard4Frequencies = new short[] { 250, 1000, 3000, 6000 };
        public static readonly short[] Extended4Frequencies = new short[] { 250, 1000, 3000, 8000 };
        public static readonly short[] Limited4Frequencies = new short[] { 250, 1000, 3000, 6000 };

        public static readonly short[] Standard3Frequencies = new short[] { 250, 1000, 6000 };
        public static readonly short[] Extended3Frequencies = new short[] { 250, 1000, 8000 };
        public static readonly short[] Limited3Frequencies = new short[] { 250, 1000, 6000 };

        /// <summary>
        /// The 2-entry sets hold only a low and a high point, 250 and 6000 or 8000.
        /// </summary>
        public static readonly short[] Standard2Frequencies = new short[] { 250, 6000 };
        public static readonly short[] Extended2Frequencies = new short[] { 250, 8000 };
        public static readonly short[] Limited2Frequencies = new short[] { 250, 6000 };

        /// <summary>
        /// Builds a new list on each call by copying the matching array with AddRange, so a caller
        /// can add, remove or sort the result without touching the shared static arrays or lists
        /// handed to other callers. For example, Extended3 yields [250, 1000, 8000]. Any value
        /// without a case, including an undefined integer cast to the enum, reaches default and
        /// throws ArgumentException; there is no fallback list.
        /// </summary>
        public static List<short> GetFrequencies(GainHandleOptions gainHandleOption) {
            var frequencies = new List<short>();
            switch (gainHandleOption) 
            {
                case GainHandleOptions.Extended20:
                    frequencies.AddRange(Extended20Frequencies);
                    break;
                case GainHandleOptions.Standard20:
                    frequencies.AddRange(Standard20Frequencies);
                    break;
                case GainHandleOptions.Standard17:
                    frequencies.AddRange(Standard17Frequencies);
                    break;
                case GainHandleOptions.Limited17:
                    frequencies.AddRange(Limited17Frequencies);
                    break;
                case GainHandleOptions.Extended17:
                    frequencies.AddRange(Extended17Frequencies);
                    break;
                case GainHandleOptions.Standard16:
                    frequencies.AddRange(Standard16Frequencies);
                    break;
                case GainHandleOptions.Extended16:
                    frequencies.AddRange(Extended16Frequencies);
                    break;
                case GainHandleOptions.Standard14:
                    frequencies.AddRange(Standard14Frequencies);
                    break;
                case GainHandleOptions.Limited14:
                    frequencies.AddRange(Limited14Frequencies);
                    break;
                case GainHandleOptions.Extended14:
                    frequencies.AddRange(Extended14Frequencies);
                    break;
                case GainHandleOptions.Standard12:
                    frequencies.AddRange(Standard12Frequencies);
                    break;
                case GainHandleOptions.Limited12:
                    frequencies.AddRange(Limited12Frequencies);
                    break;
                case GainHandleOptions.Extended12:
                    frequencies.AddRange(Extended12Frequencies);
                    break;
                case GainHandleOptions.Standard10:
                    frequencies.AddRange(Standard10Frequencies);
                    break;
                case GainHandleOptions.Limited10:
                    frequencies.AddRange(Limited10Frequencies);
                    break;
                case GainHandleOptions.Extended10:
                    frequencies.AddRange(Extended10Frequencies);
                    break;
                case GainHandleOptions.Standard9:
                    frequencies.AddRange(Standard9Frequencies);
                    break;
                case GainHandleOptions.Limited9:
                    frequencies.AddRange(Limited9Frequencies);
                    break;
                case GainHandleOptions.Extended9:
                    frequencies.AddRange(Extended9Frequencies);
                    break;
                case GainHandleOptions.Standard8:
                    frequencies.AddRange(Standard8Frequencies);
                    break;
                case GainHandleOptions.Limited8:
                    frequencies.AddRange(Limited8Frequencies);
                    break;
                case GainHandleOptions.Extended8:
                    frequencies.AddRange(Extended8Frequencies);
                    break;
                case GainHandleOptions.Standard7:
                    frequencies.AddRange(Standard7Frequencies);
                    break;
                case GainHandleOptions.Limited7:
                    frequencies.AddRange(Limited7Frequencies);
                    break;
                case GainHandleOptions.Extended7:
                    frequencies.AddRange(Extended7Frequencies);
                    break;
                case GainHandleOptions.Standard6:
                    frequencies.AddRange(Standard6Frequencies);
                    break;
                case GainHandleOptions.Limited6:
                    frequencies.AddRange(Limited6Frequencies);
                    break;
                case GainHandleOptions.Extended6:
                    frequencies.AddRange(Extended6Frequencies);
                    break;
                case GainHandleOptions.Standard4:
                    frequencies.AddRange(Standard4Frequencies);
                    break;
                case GainHandleOptions.Limited4:
                    frequencies.AddRange(Limited4Frequencies);
                    break;
                case GainHandleOptions.Extended4:
                    frequencies.AddRange(Extended4Frequencies);
                    break;
                case GainHandleOptions.Standard3:
                    frequencies.AddRange(Standard3Frequencies);
                    break;
                case GainHandleOptions.Limited3:
                    frequencies.AddRange(Limited3Frequencies);
                    break;
                case GainHandleOptions.Extended3:
                    frequencies.AddRange(Extended3Frequencies);
                    break;
                case GainHandleOptions.Standard2:
                    frequencies.AddRange(Standard2Frequencies);
                    break;
                case GainHandleOptions.Limited2:
                    frequencies.AddRange(Limited2Frequencies);
                    break;
                case GainHandleOptions.Extended2:
                    frequencies.AddRange(Extended2Frequencies);
                    break;
                // Any option not matched above ends here, and the empty list built so far is
                // dropped along with the exception.
                default:
                    throw new ArgumentException("Gain Handle Options is not defined!");
            }

            // The length of the returned list equals the count in the option's name, for example
            // 20 for Extended20.
            return frequencies;
        }
    }
}
