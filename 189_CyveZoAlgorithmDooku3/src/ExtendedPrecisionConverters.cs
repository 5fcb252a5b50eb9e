/*
 * Converts between doubles and 24-bit or 48-bit fixed-point integers stored in Int32, UInt32 and
 * Int64, and back. The to-fixed direction scales, rounds and then clamps through the ToInt24,
 * ToUInt24 and ToInt48 extensions imported from ConversionsExtensions. The from-fixed direction
 * clamps the integer first and then divides. Matching pairs use the same scale, so a value inside
 * the range survives a round trip.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using static CyveZo.Algorithm.Dooku3.ConversionsExtensions;
// ReSharper disable InconsistentNaming
// ReSharper disable UnusedMember.Global

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Collection of extended precision converters. Supports 24-bit and 48-bit number representations.
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public static class ExtendedPrecisionConverters
    {
        public static UInt32 Double2UFix24(double value)
        {
            if (value < 0)
            {
                return 0;
            }
            // Scales by 2^23, so 0.5 becomes 4194304. Convert rounds half to even before the
            // result is clamped to 0xFFFFFF.
            return Convert.ToUInt32(value * 8388608).ToUInt24();
        }

        public static double UFix242Double(UInt32 value)
        {
            // Multiplying by 2 and dividing by 2^24 equals dividing by 2^23, which matches
            // Double2UFix24.
            return value * 2.0 / 0x1000000;
        }

        public static Int32 Double2SFix24(double value)
        {
            // Input 1.0 gives 8388608, which is clamped to 8388607.
            return Convert.ToInt32(value*8388608).ToInt24();
        }
        
        public static double SFix242Double(Int32 value)
        {
            value = Math.Max(-8388608, Math.Min(8388607, value));           
            return value / 8388608.0;
        }

        public static UInt64 Double2UFix48(double value)
        {
            if (value < 0)
            {
                return 0;
            }
            // Floors value times 2^47, so 0.5 becomes 2^46.
            return Convert.ToUInt64(Math.Floor(value*Math.Pow(2, 47))).ToUInt48();
        }

        public static double UFix482Double(UInt64 value)
        {
            value = Math.Max(0, Math.Min(0xffffffffffff, value));
            return value * 2.0 / Math.Pow(2, 48);
        }

        public static Int64 Double2SFix48(double value)
        {
            return Convert.ToInt64(Math.Floor(value * Math.Pow(2, 47))).ToInt48();
        }

        public static double SFix482Double(Int64 value)
        {
            value = Math.Max(-140737488355328L, Math.Min(140737488355327L, value));
            return value / Math.Pow(2, 47);
        }

        public static int Double2SFix24_N_N(Fix24PointNumberFormat fixPointFormat, double value)
        {
            // The enum value is the number of integer bits, so fracs = 24 - nums. For example,
            // FPS_8_16 has nums 8, fracs 16 and range [-128, 128 - 2^-17].
            var nums = (int)fixPointFormat;
            var fracs = 24 - (short)fixPointFormat;
            var hi = Math.Pow(2, nums - 1);
            var scale = Math.Pow(2, fracs + 1);
            var maxVal = hi - (1.0 / scale);
            var minVal = -hi;
            if ((value - maxVal > 0))
            {
                return 8388607;
            }
            if ((value - minVal <= 0))
            {
                return -8388608;
            }
            // Multiplying by scale*0.5 equals multiplying by 2^fracs. With FPS_8_16, 1.5 becomes
            // 98304.
            return Convert.ToInt32(value * scale * 0.5);
        }

        public static double SFix24_N_N2Double(Fix24PointNumberFormat fixPointFormat, int value)
        {
            value = Math.Max(-8388608, Math.Min(8388607, value));
            // Dividing by 2^(24 - format) inverts Double2SFix24_N_N.
            return (value) / Math.Pow(2, (Int16)(24 - (int)fixPointFormat));
        }

        public enum Fix24PointNumberFormat
        {
            /// <summary>
            /// Each value equals the integer bit count, sign included. The remaining 24 minus that
            /// are fraction bits.
            /// </summary>
            FPS_1_23 = 1,
            FPS_2_22 = 2,
            FPS_3_21 = 3,
            FPS_4_20 = 4,
            FPS_5_19 = 5,
            FPS_6_18 = 6,
            FPS_7_17 = 7,
            FPS_8_16 = 8,
            FPS_9_15 = 9,
            FPS_10_14 = 10,
            FPS_11_13 = 11,
            FPS_12_12 = 12,
            FPS_13_11 = 13,
            FPS_14_10 = 14,
            FPS_15_9 = 15,
            FPS_16_8 = 16,
            FPS_17_7 = 17,
            FPS_18_6 = 18,
            FPS_19_5 = 19,
            FPS_20_4 = 20,
            FPS_21_3 = 21,
            FPS_22_2 = 22,
            FPS_23_1 = 23
        }
    }
}
