namespace CyveZo.Algorithm.Core.DspConverters
{
    using System;
    using CyveZo.Ratatosk.Numeric;

    public static class ExtendedPrecisionConverters
    {
        /// <summary>
        ///     Fix24 point number format. Number of bits before fix point are the number of integer bits.
        ///     Number of bits after fix point are the number of fractional bits.
        /// </summary>
        public enum Fix24PointNumberFormat
        {
            /// <see cref="FPS_12_12" />
            FPS_1_23 = 1,

            /// <see cref="FPS_12_12" />
            FPS_2_22 = 2,

            /// <see cref="FPS_12_12" />
            FPS_3_21 = 3,

            /// <see cref="FPS_12_12" />
            FPS_4_20 = 4,

            /// <see cref="FPS_12_12" />
            FPS_5_19 = 5,

            /// <see cref="FPS_12_12" />
            FPS_6_18 = 6,

            /// <see cref="FPS_12_12" />
            FPS_7_17 = 7,

            /// <see cref="FPS_12_12" />
            FPS_8_16 = 8,

            /// <see cref="FPS_12_12" />
            FPS_9_15 = 9,

            /// <see cref="FPS_12_12" />
            FPS_10_14 = 10,

            /// <see cref="FPS_12_12" />
            FPS_11_13 = 11,

            /// <summary>
            ///     Q12.12 format.
            /// </summary>
            FPS_12_12 = 12,

            /// <see cref="FPS_12_12" />
            FPS_13_11 = 13,

            /// <see cref="FPS_12_12" />
            FPS_14_10 = 14,

            /// <see cref="FPS_12_12" />
            FPS_15_9 = 15,

            /// <see cref="FPS_12_12" />
            FPS_16_8 = 16,

            /// <see cref="FPS_12_12" />
            FPS_17_7 = 17,

            /// <see cref="FPS_12_12" />
            FPS_18_6 = 18,

            /// <see cref="FPS_12_12" />
            FPS_19_5 = 19,

            /// <see cref="FPS_12_12" />
            FPS_20_4 = 20,

            /// <see cref="FPS_12_12" />
            FPS_21_3 = 21,

            /// <see cref="FPS_12_12" />
            FPS_22_2 = 22,

            /// <see cref="FPS_12_12" />
            FPS_23_1 = 23
        };

        /// <summary>
        ///     Convert an unsigned double point value to an unsigned 24 bit fixed point value
        /// </summary>
        /// <param name="value">Floating point value in range [0; 2&gt;.</param>
        public static uint Double2UFix24(double value)
        {
            // Negative inputs clamp to 0 before the conversion to unsigned.
            if (value < 0)
                return 0;
            // The scale is 2^23, so 1.0 maps to 0x800000 and the range is [0, 2). Convert.ToUInt32
            // rounds to nearest, with ties to even.
            return Convert.ToUInt32(value * 0x800000).ToUInt24();
        }

        /// <summary>
        ///     Convert unsigned 24 bit fixed point value to a double precision value
        /// </summary>
        /// <param name="value">Fixed point value</param>
        public static double UFix242Double(uint value)
        {
            // This is the inverse of the 2^23 scale, written as *2 / 2^24. For example, 0x800000
            // gives 1.0.
            return value * 2.0 / 0x1000000;
        }

        /// <summary>
        ///     Convert a double point value to an signed 24 bit fixed point value.
        ///     Output is saturated at Int24.MinValue and Int24.MaxValue
        /// </summary>
        /// <param name="value">Floating point value in range [-1;1).</param>
        public static int Double2SFix24(double value)
        {
            // 0.9999998808 is about (2^23 - 1) / 2^23, the largest Q1.23 value. Saturating here
            // keeps value * 2^23 within Int24 before the conversion.
            return value >= 0.9999998808
                ? Int24.MaxValue
                : value <= -1.0
                    ? Int24.MinValue
                    : Convert.ToInt32(value * 0x800000).ToInt24();
        }

        /// <summary>
        /// Convert a single precision value to a signed 24 bit fixed point value.
        /// The input is saturated to range [-1;1).
        /// </summary>
        /// <param name="value">Single precision floating point value.</param>
        /// <returns>A signed 24 bit fixe point value.</returns>
        public static int Single2SFix24(float value)
        {
            // This uses the same saturation bounds as Double2SFix24. The float is widened to
            // double before scaling.
            return value >= 0.9999998808
                ? Int24.MaxValue
                : value <= -1.0
                    ? Int24.MinValue
                    : Convert.ToInt32(value * 8388608.0).ToInt24();
        }

        /// <summary>
        ///     Convert signed 24 bit fixed point value to a double precision value
        /// </summary>
        /// <param name="value">Fixed point value</param>
        public static double SFix242Double(int value)
        {
            // Inputs are clamped to the 24-bit signed range, so the result always lies in [-1, 1).
            value = Math.Max(Int24.MinValue, Math.Min(Int24.MaxValue, value));

            return (double) value / 0x800000;
        }

        /// <summary>
        ///     Convert a double point value to an unsigned 48 bit fixed point value
        /// </summary>
        /// <param name="value">Floating point value in range [0; 2&gt;.</param>
        public static ulong Double2UFix48(double value)
        {
            if (value < 0)
                return 0;

            // The scale is 2^47, so 1.0 maps to 0x800000000000. Math.Floor truncates toward minus
            // infinity, unlike the rounding used by the 24-bit converters.
            return Convert.ToUInt64(Math.Floor(value * 0x800000000000)).ToUInt48();
        }

        /// <summary>
        ///     Convert an unsigned 48 bit fixed point value to a double
        /// </summary>
        public static double UFix482Double(ulong value)
        {
            // The value is clamped to 48 bits, then divided by 2^47 (written as *2 / 2^48).
            value = Math.Max(0, Math.Min(UInt48.MaxValue, value));
            return value * 2.0 / 0x1000000000000;
        }

        /// <summary>
        ///     Convert a double point value to a signed 48 bit fixed point value
        /// </summary>
        /// <param name="value">Floating point value in range [-1; 1&gt;.</param>
        public static long Double2SFix48(double value)
        {
            // The scale is 2^47 with floor, and there is no saturation step here.
            return Convert.ToInt64(Math.Floor(value * 0x800000000000)).ToInt48();
        }

        /// <summary>
        ///     Convert a 48 bit fixed point value to a double
        /// </summary>
        public static double SFix482Double(long value)
        {
            // These bounds are Int48.MinValue and Int48.MaxValue, which keep the result in [-1,
            // 1).
            value = Math.Max(-140737488355328, Math.Min(140737488355327, value));
            return (double) value / 0x800000000000;
        }

        ///<summary>
        ///     Convert a double point value to a signed 24 bit fixed point value.
        ///     Example: A value with two integer bits and twenty two fractional bits can be determent
        ///     with "Fix24PointNumberFormat.FPS_2_22" as the fixPointFormat argument.
        ///     Output is saturated at Int24.MinValue and Int24.MaxValue
        ///</summary>
        ///<param name="fixPointFormat">The fix point format</param>
        ///<param name="value">Floating point value</param>
        public static int Double2SFix24_N_N(Fix24PointNumberFormat fixPointFormat, double value)
        {
            // The enum value is the number of integer bits, sign bit included. The remaining 24 -
            // n bits are fractional.
            var integer = (short) ((int) fixPointFormat);
            var integerMinusOne = (short) (integer - 1);

            var fraction = (short) (24 - (int) fixPointFormat);
            var fractionPlusOne = (short) (fraction + 1);

            // For FPS_2_22, AbsMax = 2 and Denominator = 2^23, so maxValue = 2 - 2^-23 and
            // minValue = -2.
            double AbsMax = Math.Pow(2.0, integerMinusOne);
            double Denominator = Math.Pow(2.0, fractionPlusOne);

            // maxValue sits half an LSB below the top of the range. Anything above it saturates
            // rather than rounding up past Int24.MaxValue.
            double maxValue = AbsMax - 1.0 / Denominator;

            double minValue = -1 * AbsMax;

            if (value > maxValue)
                return Int24.MaxValue;

            return value <= minValue
                ? Int24.MinValue
                : Convert.ToInt32(value * Denominator * 0.50);
        }

        /// <summary>
        ///     Convert a signed 24 bit fixed point value to a double precision value.
        ///     Example: A value with two integer bits and twenty two fractional bits can be determent
        ///     with "Fix24PointNumberFormat.FPS_2_22" as the fixPointFormat argument.
        /// </summary>
        /// <param name="fixPointFormat">The fix point format</param>
        /// <param name="value">Fixed point value</param>
        public static double SFix24_N_N2Double(Fix24PointNumberFormat fixPointFormat, int value)
        {
            value = Math.Max(Int24.MinValue, Math.Min(Int24.MaxValue, value));


            // Dividing by 2^(24 - n) undoes the scale used in Double2SFix24_N_N for the same
            // format.
            return value / Math.Pow(2.0, (short) (24 - (int) fixPointFormat));
        }
    }

    public static class Fix24
    {
        /// <summary>
        /// This is (2^23 - 1) / 2^23, the largest Q1.23 value.
        /// </summary>
        public const double MaxValue = 0.99999988079071;
        public const double MinValue = -1;
    }

    public static class Fix48
    {
        /// <summary>
        /// This is about 1 - 2^-47, the largest Q1.47 value.
        /// </summary>
        public const double MaxValue = 0.9999999999999929;
        public const double MinValue = -1;
    }

    public static class Int24
    {
        /// <summary>
        /// These are the 24-bit two's complement bounds, ±2^23 with the upper bound less one.
        /// </summary>
        public const int MaxValue = 8388607;
        public const int MinValue = -8388608;
    }

    public static class Int48
    {
        public const long MaxValue = 140737488355327;
        public const long MinValue = -140737488355328;
    }

    public static class UInt24
    {
        /// <summary>
        /// 16777215 is 2^24 - 1, which is also the mask for a 24-bit word.
        /// </summary>
        public const uint MaxValue = 16777215;
        public const uint MinValue = 0;
    }

    public static class UInt48
    {
        /// <summary>
        /// 281474976710655 is 2^48 - 1.
        /// </summary>
        public const ulong MaxValue = 281474976710655;
        public const ulong MinValue = 0;
    }
}
