/*
 * Pairs a handle type with a handle option and derives two facts from the option. HandleValue maps
 * each Standard, Extended and Limited option to the number in its name, so Standard14, Extended14
 * and Limited14 all give 14. Undefined gives 0, and any option not listed throws. IsLimitedHandle
 * is true only for the Limited options listed in its switch.
 */
using System;
using CyveZo.Fuse2.GainAdjustment.Support;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels.Support
{
    public struct GainHandle
    {
        public GainHandleType HandleType { get; set; }
        public GainHandleOptions HandleOptions { get; set; }

        /// <summary>
        /// Computed on each read from HandleOptions alone; HandleType has no effect on the value.
        /// </summary>
        public int HandleValue
        {
            get
            {
                switch (HandleOptions)
                {
                    case GainHandleOptions.Standard20:
                    case GainHandleOptions.Extended20:
                        return 20;

                    case GainHandleOptions.Standard17:
                    case GainHandleOptions.Extended17:
                    case GainHandleOptions.Limited17:
                        return 17;

                    case GainHandleOptions.Standard16:
                    case GainHandleOptions.Extended16:
                        return 16;

                    case GainHandleOptions.Standard14:
                    case GainHandleOptions.Extended14:
                    case GainHandleOptions.Limited14:
                        return 14;

                    case GainHandleOptions.Standard12:
                    case GainHandleOptions.Extended12:
                    case GainHandleOptions.Limited12:
                        return 12;

                    case GainHandleOptions.Standard10:
                    case GainHandleOptions.Extended10:
                    case GainHandleOptions.Limited10:
                        return 10;

                    case GainHandleOptions.Standard9:
                    case GainHandleOptions.Extended9:
                    case GainHandleOptions.Limited9:
                        return 9;

                    case GainHandleOptions.Standard8:
                    case GainHandleOptions.Extended8:
                    case GainHandleOptions.Limited8:
                        return 8;

                    case GainHandleOptions.Standard7:
                    case GainHandleOptions.Extended7:
                    case GainHandleOptions.Limited7:
                        return 7;

                    case GainHandleOptions.Standard6:
                    case GainHandleOptions.Extended6:
                    case GainHandleOptions.Limited6:
                        return 6;

                    case GainHandleOptions.Standard4:
                    case GainHandleOptions.Extended4:
                    case GainHandleOptions.Limited4:
                        return 4;

                    case GainHandleOptions.Standard3:
                    case GainHandleOptions.Extended3:
                    case GainHandleOptions.Limited3:
                        return 3;

                    case GainHandleOptions.Standard2:
                    case GainHandleOptions.Extended2:
                    case GainHandleOptions.Limited2:
                        return 2;

                    case GainHandleOptions.Undefined:
                        return 0;

                    // Any option value not named above, including a cast integer outside the enum,
                    // throws ArgumentOutOfRangeException instead of returning a value.
                    default:
                        throw new ArgumentOutOfRangeException("Invalid GainHandleOption requested");
                }
            }
        }

        /// <summary>
        /// Returns false for Undefined, every Standard and Extended option, and any unlisted value,
        /// so unlike HandleValue it never throws.
        /// </summary>
        public bool IsLimitedHandle
        {
            get
            {
                bool isLimitedHandle = false;
                switch (HandleOptions)
                {
                    case GainHandleOptions.Limited17:
                    case GainHandleOptions.Limited14:
                    case GainHandleOptions.Limited12:
                    case GainHandleOptions.Limited10:
                    case GainHandleOptions.Limited9:
                    case GainHandleOptions.Limited8:
                    case GainHandleOptions.Limited7:
                    case GainHandleOptions.Limited6:
                    case GainHandleOptions.Limited4:
                    case GainHandleOptions.Limited3:
                    case GainHandleOptions.Limited2:
                        isLimitedHandle = true;
                        break;
                }
                return isLimitedHandle;
            }
        }
    }
}
