/*
 * Converts between ms and mu with the reciprocal factors 1.6 and 0.625, rounding halves away from
 * zero. For example, ToMs(4) is 2.5, which rounds to 3, and ToMu(5) gives 8.
 */
using System;

namespace CyveZo.Nibelung.Core
{
    internal static class MsMuConverter
    {
        public const double MsToMuRatio = 1.6;

        public const double MuToMsRatio = 0.625;

        public static ushort ToMs(ushort mu)
        {
            return (ushort)Math.Round((mu * MuToMsRatio), MidpointRounding.AwayFromZero);
        }

        public static double ToMs(double mu)
        {
            return Math.Round((mu * MuToMsRatio), MidpointRounding.AwayFromZero);
        }

        public static ushort ToMu(this ushort ms)
        {
            return (ushort)Math.Round((ms * MsToMuRatio), MidpointRounding.AwayFromZero);
        }

        public static double ToMu(double ms)
        {
            return Math.Round((ms * MsToMuRatio), MidpointRounding.AwayFromZero);
        }
    }
}
