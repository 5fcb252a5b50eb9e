namespace CyveZo.Ratatosk.Numeric
{
    using System;

    /// <summary>
    ///     Conversions between floating point values and the 16 and 32 bit DSP number formats; the
    ///     24 and 48 bit formats are in CyveZo.Algorithm.Core.DspConverters.ExtendedPrecisionConverters.
    /// </summary>
    public static class Conversions
    {
        /// <summary>
        ///     Fix16 point number format. The value is the number of integer bits (sign included);
        ///     the remaining 16 - n bits are fractional.
        /// </summary>
        public enum FixPointNumberFormat
        {
            FPS_1_15 = 1,
            FPS_2_14 = 2,
            FPS_3_13 = 3,
            FPS_4_12 = 4,
            FPS_5_11 = 5,
            FPS_6_10 = 6,
            FPS_7_9 = 7,
            FPS_8_8 = 8,
            FPS_9_7 = 9,
            FPS_10_6 = 10,
            FPS_11_5 = 11,
            FPS_12_4 = 12,
            FPS_13_3 = 13,
            FPS_14_2 = 14,
            FPS_15_1 = 15
        }

        /// <summary>
        ///     Convert a single precision value in range [-1;1) to a signed Q1.15 value, saturated.
        /// </summary>
        public static short Single2SFix16(float value)
        {
            return value >= 32767.0 / 32768.0
                ? short.MaxValue
                : value <= -1.0
                    ? short.MinValue
                    : (short)Math.Round(value * 32768.0);
        }

        public static double SFix162Single(short value)
        {
            return value / 32768.0;
        }

        /// <summary>
        ///     Convert a single precision value in range [0;2) to an unsigned 16 bit value scaled by 2^15.
        /// </summary>
        public static ushort Single2UFix16(float value)
        {
            if (value <= 0)
                return 0;
            return (ushort)Math.Min(ushort.MaxValue, Math.Round(value * 32768.0));
        }

        public static float UFix162Single(ushort value)
        {
            return value * 2.0f / 0x10000;
        }

        /// <summary>
        ///     Convert a double in range [-1;1) to a signed Q1.31 value, saturated.
        /// </summary>
        public static int Double2SFix32(double value)
        {
            var scaled = Math.Round(value * 2147483648.0);
            return scaled >= int.MaxValue
                ? int.MaxValue
                : scaled <= int.MinValue
                    ? int.MinValue
                    : (int)scaled;
        }

        public static double SFix322Double(int value)
        {
            return value / 2147483648.0;
        }

        /// <summary>
        ///     Convert a value to a signed 16 bit value with the given number of integer bits, saturated.
        /// </summary>
        public static short Single2SFix16_N_N(FixPointNumberFormat fixPointFormat, float value)
        {
            var scale = Math.Pow(2.0, 16 - (int)fixPointFormat);
            var scaled = Math.Round(value * scale);
            return scaled >= short.MaxValue
                ? short.MaxValue
                : scaled <= short.MinValue
                    ? short.MinValue
                    : (short)scaled;
        }

        public static float SFix16_N_N2Single(FixPointNumberFormat fixPointFormat, short value)
        {
            return (float)(value / Math.Pow(2.0, 16 - (int)fixPointFormat));
        }

        /// <summary>
        ///     Convert dB to the 16 bit DSP dB format, one unit being 3/128 dB (so 6 dB is 256); the
        ///     input is clamped to -768..767 dB, as the 24 bit format in ConversionsExtensions.
        /// </summary>
        public static short Db2DspDb(float db)
        {
            var scaled = Math.Round(Math.Max(-768.0, Math.Min(767.0, db)) * 128.0 / 3.0);
            return (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, scaled));
        }

        public static double DspDb2Db(short dspDb)
        {
            return dspDb * 3.0 / 128.0;
        }

        public static short CsBool2DspSInt16(bool value)
        {
            return value ? (short)1 : (short)0;
        }

        /// <summary>
        ///     Only 0 and 1 are legal; any other value throws.
        /// </summary>
        public static bool DspSInt162CsBool(short value)
        {
            switch (value)
            {
                case 0:
                    return false;
                case 1:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException("value", "Int16 argument must be either 0x0000 or 0x0001 - any other value is illegal");
            }
        }
    }
}
