/*
 * Maps each detected device mode onto the fitting network node mode of the same name, as an
 * extension method on DetectedMode.
 */
using System;

namespace CyveZo.Ratatosk.Communication
{
    internal static class DetectModeExtensions
    {
        public static FittingNetworkNodeMode ToFittingNetworkNodeMode(this DetectedMode mode, FittingNetworkNodeMode? defaultMode = null)
        {
            switch (mode)
            {
                case DetectedMode.Dfu:
                    return FittingNetworkNodeMode.Dfu;
                case DetectedMode.Service:
                    return FittingNetworkNodeMode.Service;
                case DetectedMode.Normal:
                    return FittingNetworkNodeMode.Normal;
                default:
                    // Any other mode falls back to the caller's defaultMode. When that is null, a
                    // NotSupportedException names the mode instead.
                    if (defaultMode != null)
                        return defaultMode.Value;
                    throw new NotSupportedException(string.Format("Mode '{0}' not supported", mode));
            }
        }
    }
}
