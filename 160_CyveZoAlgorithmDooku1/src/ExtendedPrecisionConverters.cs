using System;

namespace CyveZo.Algorithm.Dooku1
{
    public static class ExtendedPrecisionConverters
    {
        /// <summary>
        /// Convert from double precision value to unsigned Fix24 format.
        /// </summary>
        /// <param name="value">Double precision value to be converted to the Fix24 format.</param>
        /// <returns>Returns 32 bit unsigned integer with unsigned Fix24 format in the lower 24 bits.</returns>
        public static UInt32 Double2UFix24(double value)
        {
            // Negative inputs saturate to 0 for the unsigned format.
            if (value < 0)
                return 0x0;

            // Scale 2^23, so 1.0 maps to 8388608. Convert.ToUInt32 throws when the product exceeds
            // the uint range.
            UInt32 retVal = Convert.ToUInt32(value * 8388608.0);
            return retVal.ToUInt24();
        }
        public static double UFix242Double(UInt32 value)
        {
            // Equivalent to value / 2^23, the inverse of the 2^23 scaling above.
            return (double)value * 2 / 16777216.0;
        }

        /// <summary>
        /// Convert from double precision value to signed Fix24 format.
        /// </summary>
        /// <param name="value">Double precision value to be converted to the Fix24 format.</param>
        /// <returns>Returns 32 bit signed integer with signed Fix24 format in the lower 24 bits.</returns>
        public static int Double2SFix24(double value)
        {
            // Q23 scaling. Convert.ToInt32 throws when the product exceeds the int range, before
            // any 24-bit saturation can apply.
            int retVal = Convert.ToInt32(value * 8388608.0);
            return retVal.ToInt24();
        }
        public static double SFix242Double(int value)
        {
            value = Math.Max(-8388608, Math.Min(8388607, value));
            return (double)value / 8388608.0;
        }

        /// <summary>
        /// Convert from double precision value to unsigned Fix48 format.
        /// </summary>
        /// <param name="value">Double precision value to be converted to the Fix48 format.</param>
        /// <returns>Returns 64 bit unsigned integer with unsigned Fix48 format in the lower 48 bits.</returns>
        public static UInt64 Double2UFix48(double value)
        {
            if (value < 0)
                return 0x0;

            // Uses Math.Floor with a scale of 2^47, unlike the 24-bit path, which rounds.
            UInt64 retVal = Convert.ToUInt64(Math.Floor(value * 140737488355328.0));
            return retVal.ToUInt48();
        }
        public static double UFix482Double(UInt64 value)
        {
            value = Math.Max(0, Math.Min(281474976710655, value));
            // Equivalent to value / 2^47.
            return (double)value * 2 / 281474976710656.0;
        }

        /// <summary>
        /// Convert from double precision value to signed Fix48 format.
        /// </summary>
        /// <param name="value">Double precision value to be converted to the Fix48 format.</param>
        /// <returns>Returns 64 bit signed integer with signed Fix48 format in the lower 48 bits.</returns>
        public static Int64 Double2SFix48(double value)
        {
            // Flooring sends negative fractions further down; for example -0.5 LSB becomes -1.
            var retVal = Convert.ToInt64(Math.Floor(value * 140737488355328.0));
            return retVal.ToInt48();
        }
        public static double SFix482Double(Int64 value)
        {
            value = Math.Max(-140737488355328, Math.Min(140737488355327, value));
            return (double)value / 140737488355328.0;
        }

        /// <summary>
        /// Convert from double precision value to signed Fix24 format.
        /// </summary>
        /// <param name="value">Double precision value to be converted to the Fix24 format.</param>
        /// <returns>Returns 32 bit signed integer with signed Fix24 format in the lower 24 bits.</returns>
        public static int Double2SFix24_N_N(Fix24PointNumberFormat fixPointFormat, double value)
        {
            short n = (short)fixPointFormat;
            short m = (short) (24 - (int)fixPointFormat);
            // For format n, the range is [-2^(n-1), 2^(n-1)) with a step of 2^-(24-n).
            var maxValue = Math.Pow(2, n-1);
            var divMsb = Math.Pow(2, m+1);
            // The top limit sits half a step below the maximum, so any value that would round up
            // to 2^23 saturates to 0x7FFFFF instead.
            var maxLimit = maxValue - (1 / divMsb);
            var minLimit = -maxValue;
            if (value > maxLimit)
                return 0x7FFFFF;
            if (value <= minLimit)
                return -0x800000;

            // Multiplying by divMsb/2 is the same as scaling by 2^m, which makes this the inverse
            // of SFix24_N_N2Double.
            return Convert.ToInt32(value * divMsb * 1.0/2);
        }
        public static double SFix24_N_N2Double(Fix24PointNumberFormat fixPointFormat, int value)
        {
            value = Math.Max(-8388608, Math.Min(8388607, value));
            return (double)value / Math.Pow(2, (short)(24 - (int)fixPointFormat));
        }

        /// <summary>
        /// The value is the number of integer bits n; the fractional bits are 24 - n.
        /// </summary>
        public enum Fix24PointNumberFormat
        {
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
            FPS_23_1 = 23,
        }
    }
}
