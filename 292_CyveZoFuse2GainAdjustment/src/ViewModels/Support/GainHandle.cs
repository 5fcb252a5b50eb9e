using System;
using CyveZo.Fuse2.GainAdjustment.Support;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels.Support
{
    /// <summary>
    /// Maps a handle option to its numeric value and to whether it is limited.
    /// </summary>
    public struct GainHandle
    {
        public GainHandleType HandleType { get; set; }
        public GainHandleOptions HandleOptions { get; set; }

        /// <summary>
        /// Returns the MaxValue number in the option's name. The plain, LimitedToMenuVariation and
        /// EpoxMask forms of one maximum share that value. Values 20 and 16 have no EpoxMask form
        /// here, and 0 has only the plain form.
        /// </summary>
        public int HandleValue
        {
            get
            {
                switch (HandleOptions)
                {
                    case GainHandleOptions.MinValue_0_MaxValue_20:
                    case GainHandleOptions.LimitedToMenuVariationMinValue_0_MaxValue_20:
                        return 20;

                    case GainHandleOptions.MinValue_0_MaxValue_17:
                    case GainHandleOptions.LimitedToMenuVariationMinValue_0_MaxValue_17:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_17:
                        return 17;

                    case GainHandleOptions.MinValue_0_MaxValue_16:
                    case GainHandleOptions.LimitedToMenuVariationMinValue_0_MaxValue_16:
                        return 16;

                    case GainHandleOptions.MinValue_0_MaxValue_14:
                    case GainHandleOptions.LimitedToMenuVariationMinValue_0_MaxValue_14:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_14:
                        return 14;

                    case GainHandleOptions.MinValue_0_MaxValue_12:
                    case GainHandleOptions.LimitedToMenuVariationMinValue_0_MaxValue_12:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_12:
                        return 12;

                    case GainHandleOptions.MinValue_0_MaxValue_10:
                    case GainHandleOptions.LimitedToMenuVariationMinValue_0_MaxValue_10:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_10:
                        return 10;

                    case GainHandleOptions.MinValue_0_MaxValue_9:
                    case GainHandleOptions.LimitedToMenuVariationMinValue_0_MaxValue_9:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_9:
                        return 9;

                    case GainHandleOptions.MinValue_0_MaxValue_8:
                    case GainHandleOptions.LimitedToMenuVariationMinValue_0_MaxValue_8:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_8:
                        return 8;

                    case GainHandleOptions.MinValue_0_MaxValue_7:
                    case GainHandleOptions.LimitedToMenuVariationMinValue_0_MaxValue_7:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_7:
                        return 7;

                    case GainHandleOptions.MinValue_0_MaxValue_6:
                    case GainHandleOptions.LimitedToMenuVariationMinValue_0_MaxValue_6:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_6:
                        return 6;

                    case GainHandleOptions.MinValue_0_MaxValue_4:
                    case GainHandleOptions.LimitedToMenuVariationMinValue_0_MaxValue_4:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_4:
                        return 4;

                    case GainHandleOptions.MinValue_0_MaxValue_3:
                    case GainHandleOptions.LimitedToMenuVariationMinValue_0_MaxValue_3:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_3:
                        return 3;

                    case GainHandleOptions.MinValue_0_MaxValue_2:
                    case GainHandleOptions.LimitedToMenuVariationMinValue_0_MaxValue_2:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_2:
                        return 2;

                    case GainHandleOptions.MinValue_0_MaxValue_0:
                        return 0;

                    // Any option not listed throws, so each new option needs a case here.
                    default:
                        throw new ArgumentOutOfRangeException("Invalid GainHandleOption requested");
                }
            }
        }

        /// <summary>
        /// True only for the EpoxMask forms; LimitedToMenuVariation options without EpoxMask return
        /// false. Unlisted options give false instead of throwing as HandleValue does.
        /// </summary>
        public bool IsLimitedHandle
        {
            get
            {
                bool isLimitedHandle = false;
                switch (HandleOptions)
                {
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_17:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_14:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_12:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_10:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_9:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_8:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_7:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_6:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_4:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_3:
                    case GainHandleOptions.LimitedToMenuVariationEpoxMaskMinValue_0_MaxValue_2:
                        isLimitedHandle = true;
                        break;
                }
                return isLimitedHandle;
            }
        }
    }
}
