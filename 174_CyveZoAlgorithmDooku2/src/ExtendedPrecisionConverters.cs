using System;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Converts between doubles and 24- and 48-bit fixed-point values. The plain formats use full
    /// scale 1.0 (Q1.23 and Q1.47).
    /// </summary>
    public static class ExtendedPrecisionConverters
    {
        /// <summary>
        /// Converts from a double to an unsigned 24-bit number format.
        /// </summary>
        /// <param name="value">Input double value.</param>
        /// <returns>Unsigned 24-bit value.</returns>
        public static uint Double2UFix24(double value)
        {
            // Negative inputs return 0, so the conversion to unsigned never throws on them.
            if (value < 0)
                return 0;
            // Convert.ToUInt32 rounds to nearest before the 24-bit clamp. Inputs of 512 or more
            // overflow and throw.
            return Convert.ToUInt32(value * 8388608.0).ToUInt24();
        }

        /// <summary>
        /// Converts from an unsigned 24-bit number to a double format.
        /// </summary>
        /// <param name="value">Input unsigned 24-bit number format.</param>
        /// <returns>Double value.</returns>
        public static double UFix242Double(uint value)
        {
            // Scales by 2/2^24, which is the same as value / 2^23.
            return value * 2.0 / 16777216.0;
        }

        public static Int32 Double2SFix24(double value)
        {
            // Rounds, then clamps, so 1.0 gives 8388607. Very large inputs make Convert.ToInt32
            // throw before the clamp runs.
            return Convert.ToInt32(value * 8388608.0).ToInt24();
        }

        public static double SFix242Double(Int32 value)
        {
            value = Math.Max(-8388608, Math.Min(8388607, value));
            return value / 8388608.0;
        }

        public static UInt64 Double2UFix48(double value)
        {
            if (value < 0)
                return 0;
            // Floors instead of rounding, unlike the 24-bit converters.
            return Convert.ToUInt64(Math.Floor(value * 140737488355328.0)).ToUInt48();
        }

        /// <summary>
        /// Converts from an unsigned 48-bit number to a double format.
        /// </summary>
        /// <param name="value">Input unsigned 48-bit number format.</param>
        /// <returns>Double value.</returns>
        public static double UFix482Double(UInt64 value)
        {
            value = Math.Max(0UL, Math.Min(281474976710655UL, value));
            return value * 2.0 / 281474976710656.0;
        }

        public static Int64 Double2SFix48(double value)
        {
            // Floors toward negative infinity, so -0.1 LSB becomes -1.
            return Convert.ToInt64(Math.Floor(value * 140737488355328.0)).ToInt48();
        }

        /// <summary>
        /// Converts from an signed 48-bit number to a double format.
        /// </summary>
        /// <param name="value">Input signed 48-bit number format.</param>
        /// <returns>Double value.</returns>
        public static Double SFix482Double(Int64 value)
        {
            value = Math.Max(-140737488355328L, Math.Min(140737488355327L, value));
            return value / 140737488355328.0;
        }

        public enum Fix24PointNumberFormat
        {
            /// <summary>
            /// The number is the count of integer bits including sign; the remaining 24 - N bits
            /// are fraction.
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
            FPS_23_1 = 23,
        }

        public static Int32 Double2SFix24_N_N(Fix24PointNumberFormat fixPointFormat, double value)
        {
            var integerPart = (short)fixPointFormat;
            var fractionalPart = (short)(24 - (int)fixPointFormat);
            // For the format I_F: the maximum is 2^(I-1) - 2^-F and the minimum is -2^(I-1). For
            // example, FPS_4_20 gives a range of -8 to 8 - 2^-20.
            double mostPositiveRepresentableNumber = Math.Pow(2, integerPart - 1);
            double numberOfPossibleRepresentableValues = Math.Pow(2, fractionalPart + 1);
            var maximumValue = mostPositiveRepresentableNumber -
                               1.0 / numberOfPossibleRepresentableValues;
            var minimumValue = -mostPositiveRepresentableNumber;

            if (value > maximumValue)
                return 8388607;

            // The minimum value and below saturate to the most negative code.
            if (value <= minimumValue)
                return -8388608;


            // Multiplying by half of 2^(F+1) is the same as scaling by 2^F.
            return Convert.ToInt32(value * numberOfPossibleRepresentableValues * 0.5);
        }

        public static Double SFix24_N_N2Double(Fix24PointNumberFormat fixPointFormat, Int32 value)
        {
            value = Math.Max(-8388608, Math.Min(8388607, value));
            // Divides by 2^F, where F is the number of fractional bits.
            return value / Math.Pow(2, (Int16)(24 - (int)fixPointFormat));
        }
    }
}
