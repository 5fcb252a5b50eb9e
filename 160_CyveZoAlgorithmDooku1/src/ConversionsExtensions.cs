/*
 * Extension methods that convert between double values and the integer fixed-point, dB and boolean
 * encodings used by Dukedom, in both directions. Each method is a thin wrapper. The 16-bit, 32-bit
 * and 16-bit dB cases call Conversions, and the 24-bit and 48-bit cases call
 * ExtendedPrecisionConverters. The array, list and Vector overloads apply the scalar form to each
 * element. The ToInt16, ToInt24, ToInt48, ToUInt24 and ToUInt48 helpers saturate to the range of
 * their bit width, and ExtendedPrecisionConverters and the 24-bit dB conversion reuse them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Numeric;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku1
{
    public static class ConversionsExtensions
    {
        #region To Dukedom;

        public static short ToFix16(this double value)
        {
            return Conversions.Single2SFix16((float)value);
        }
        /// <summary>
        /// Scales by 2^23, rounds with Convert.ToInt32, then saturates to 24 bits. So 0.5 gives
        /// 4194304, and 1.0 gives 8388608, which is clamped to 8388607. If the input is NaN or the
        /// product falls outside the int range, Convert.ToInt32 throws instead of clamping.
        /// </summary>
        public static int ToFix24(this double value)
        {
            return ExtendedPrecisionConverters.Double2SFix24(value);
        }
        public static short[] ToFix16(this double[] value)
        {
            return value.Select(s => Conversions.Single2SFix16((float)s)).ToArray();
        }

        public static short[] ToFix16(this IList<double> value)
        {
            return value.Select(s => Conversions.Single2SFix16((float)s)).ToArray();
        }

        public static int[] ToFix24(this double[] value)
        {
            return value.Select(ExtendedPrecisionConverters.Double2SFix24).ToArray();
        }

        public static int[] ToFix24(this Vector value)
        {
            return value.Select(ExtendedPrecisionConverters.Double2SFix24).ToArray();
        }

        /// <summary>
        /// Widening a float to double is exact, and the double overload casts straight back to
        /// float, so the result equals Single2SFix16 of the original float.
        /// </summary>
        public static short ToFix16(this float value)
        {
            return ToFix16((double)value);
        }

        public static short[] ToFix16(this float[] value)
        {
            return value.Select(Conversions.Single2SFix16).ToArray();
        }

        /// <summary>
        /// Convert from double precision value to a the Dukedom Fix16 Dynamic Range format.
        /// </summary>
        /// <param name="value">Double precision value to be converted to the Dukedom Fix16 Dynamic Range format.</param>
        /// <param name="fixPointNumberFormat">The format of the return Fix 16 bit value.</param>
        /// <returns>Returns 16 bit signed integer with Dukedom Fix16 Dynamic Range format.</returns>
        public static short ToFix16(this double value, Conversions.FixPointNumberFormat fixPointNumberFormat)
        {
            return Conversions.Single2SFix16_N_N(fixPointNumberFormat, (float)value);
        }

        /// <summary>
        /// Scales by 2^(24-n), where n is the enum value, and saturates. For FPS_8_16, 1.5 becomes
        /// 1.5 × 65536 = 98304. Values above 128 − 2^-17 give 0x7FFFFF, and values at or below −128
        /// give −0x800000.
        /// </summary>
        public static int ToFix24(this double value, ExtendedPrecisionConverters.Fix24PointNumberFormat fixPointNumberFormat)
        {
            return ExtendedPrecisionConverters.Double2SFix24_N_N(fixPointNumberFormat, value);
        }
        public static short ToFix16(this float value, Conversions.FixPointNumberFormat fixPointNumberFormat)
        {
            return ToFix16((double)value, fixPointNumberFormat);
        }

        public static ushort ToUFix16(this double value)
        {
            return Conversions.Single2UFix16((float)value);
        }
        /// <summary>
        /// Negative input gives 0. Any other value is scaled by 2^23, rounded and capped at 2^24 −
        /// 1, so the usable range runs from 0 to just under 2.
        /// </summary>
        public static uint ToUFix24(this double value)
        {
            return ExtendedPrecisionConverters.Double2UFix24(value);
        }
        public static int ToFix32(this double value)
        {
            return Conversions.Double2SFix32(value);
        }
        public static int[] ToFix32(this Vector value)
        {
            return value.Select(Conversions.Double2SFix32).ToArray();
        }
        /// <summary>
        /// Floors instead of rounding: the value is multiplied by 2^47, floored, then saturated to
        /// the signed 48-bit range.
        /// </summary>
        public static long ToFix48(this double value)
        {
            return ExtendedPrecisionConverters.Double2SFix48(value);
        }
        public static long[] ToFix48(this Vector value)
        {
            return value.Select(ExtendedPrecisionConverters.Double2SFix48).ToArray();
        }
        public static short[] ToDSPdB(this short[] value)
        {
            return value.Select(s => Conversions.Db2DspDb(s)).ToArray();
        }
        public static short[] ToDSPdB(this int[] value)
        {
            return value.Select(s => Conversions.Db2DspDb(s)).ToArray();
        }
        public static short ToDSPdB(this double value)
        {
            return Conversions.Db2DspDb((float)value);
        }
        public static short ToDSPdB(this int value)
        {
            return Conversions.Db2DspDb(value);
        }
        public static short ToDSPdB(this short value)
        {
            return Conversions.Db2DspDb(value);
        }
        public static short ToDSPdB(this float value)
        {
            return ToDSPdB((double)value);
        }

        /// <summary>
        /// Converts the elements of a Vector from dB to the "DSP dB" format.
        /// </summary>
        public static short[] ToDSPdB(this Vector value)
        {
            // Each element goes through the double overload, which narrows it to float before
            // Db2DspDb.
            return value.Select(ToDSPdB).ToArray();
        }

        /// <summary>
        /// Converts the elements of a list from dB to the "DSP dB" format.
        /// </summary>
        public static short[] ToDSPdB(this List<double> value)
        {
            return value.Select(ToDSPdB).ToArray();
        }

        /// <summary>
        /// Db2DspDb24 clamps the dB value first, so any input, even far out of range, lands inside
        /// 24 bits.
        /// </summary>
        public static int ToDSPdB24(this double value)
        {
            return Db2DspDb24(value);
        }
        public static int ToDSPdB24(this int value)
        {
            return Db2DspDb24(value);
        }
        public static int ToDSPdB24(this short value)
        {
            return Db2DspDb24(value);
        }
        public static int ToDSPdB24(this float value)
        {
            return ToDSPdB24((double)value);
        }

        /// <summary>
        /// Converts the elements of a Vector from dB to the "DSP dB" format.
        /// </summary>
        public static int[] ToDSPdB24(this Vector value)
        {
            return value.Select(ToDSPdB24).ToArray();
        }

        public static short ToBool(this bool value)
        {
            return Conversions.CsBool2DspSInt16(value);
        }
        /// <summary>
        /// 16777215 is 2^24 − 1, the largest unsigned 24-bit value; a uint needs no lower bound.
        /// </summary>
        public static uint ToUInt24(this uint value) => Math.Min(value, 16777215);

        /// <summary>
        /// 281474976710655 is 2^48 − 1, the largest unsigned 48-bit value.
        /// </summary>
        public static ulong ToUInt48(this ulong value) => Math.Min(value, 281474976710655);

        public static int ToInt24(this int value) => Math.Min(8388607, Math.Max(-8388608, value)); // -2^24/2^1 < value < 2^24/2^1

        public static short ToInt16(this int value) => (short)Math.Min(32767, Math.Max(-32768, value)); // -2^16/2^1 < value < 2^16/2^1

        /// <summary>
        /// NaN maps to 0, and the clamp bounds infinities. Convert.ToInt32 rounds halves to even,
        /// so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public static int ToInt24(this double value)
        {
            value = double.IsNaN(value) ? 0 : value;
            return Convert.ToInt32(Math.Min(8388607, Math.Max(-8388608, value)));
        }

        public static int[] ToInt24(this Vector value)
        {
            // Unlike the scalar overload, this one does not map NaN to 0. After the Matlab.min/max
            // bounds, each element is rounded with Math.Round, which rounds halves to even by
            // default.
            return Matlab.min(8388607, Matlab.max(-8388608, value)).Select(s => (int)Math.Round(s)).ToArray();
        }

        public static int[] ToInt24(this int[] value) => value.Select(s => Math.Min(8388607, Math.Max(-8388608, s))).ToArray();

        /// <summary>
        /// Math.Round rounds halves to even by default, so 0.5 becomes 0 and 1.5 becomes 2. The
        /// clamp runs before rounding, so the short cast always receives a value in range.
        /// </summary>
        public static short ToInt16(this double value)
        {
            value = double.IsNaN(value) ? 0 : value;
            return (short)Math.Round(Math.Min(32767, Math.Max(-32768, value)));
        }

        public static short[] ToInt16(this Vector value)
        {
            return Matlab.min(32767, Matlab.max(-32768, value)).Select(s => (short)Math.Round(s)).ToArray();
        }

        public static short[] ToInt16(this double[] value)
        {
            return Matlab.min(32767, Matlab.max(-32768, (Vector)value)).Select(s => (short)Math.Round(s)).ToArray();
        }

        /// <summary>
        /// The bounds are −2^47 and 2^47 − 1, the signed 48-bit range.
        /// </summary>
        public static long ToInt48(this long value) => Math.Min(140737488355327, Math.Max(-140737488355328, value)); // -2^48/2^1 < value < 2^48/2^1

        #endregion

        #region From Dukedom;

        public static double FromFix16(this short value)
        {
            return Conversions.SFix162Single(value);
        }

        /// <summary>
        /// Clamps to the signed 24-bit range first, then divides by 2^23, so 4194304 gives 0.5.
        /// </summary>
        public static double FromFix24(this int value)
        {
            return ExtendedPrecisionConverters.SFix242Double(value);
        }
        public static double[] FromFix16(this short[] value)
        {
            return value.Select(s => Conversions.SFix162Single(s)).ToArray();
        }
        public static double[] FromFix24(this int[] value)
        {
            return value.Select(ExtendedPrecisionConverters.SFix242Double).ToArray();
        }
        public static double FromUFix16(this ushort value)
        {
            return Conversions.UFix162Single(value);
        }
        /// <summary>
        /// value × 2 / 2^24 equals value / 2^23, so 8388608 gives 1.0. No clamp is applied on this
        /// path.
        /// </summary>
        public static double FromUFix24(this uint value)
        {
            return ExtendedPrecisionConverters.UFix242Double(value);
        }
        public static double FromFix16(this short value, Conversions.FixPointNumberFormat fixPointNumberFormat)
        {
            return Conversions.SFix16_N_N2Single(fixPointNumberFormat, value);
        }
        /// <summary>
        /// Inverse of the formatted ToFix24: the clamped integer is divided by 2^(24-n). For
        /// FPS_8_16, 98304 returns 1.5.
        /// </summary>
        public static double FromFix24(this int value, ExtendedPrecisionConverters.Fix24PointNumberFormat fixPointNumberFormat)
        {
            return ExtendedPrecisionConverters.SFix24_N_N2Double(fixPointNumberFormat, value);
        }

        public static double FromFix32(this int value)
        {
            return Conversions.SFix322Double(value);
        }
        public static double[] FromFix32(this int[] value)
        {
            return value.Select(Conversions.SFix322Double).ToArray();
        }
        /// <summary>
        /// Clamps to the signed 48-bit range, then divides by 2^47.
        /// </summary>
        public static double FromFix48(this long value)
        {
            return ExtendedPrecisionConverters.SFix482Double(value);
        }
        public static double[] FromFix48(this long[] value)
        {
            return value.Select(ExtendedPrecisionConverters.SFix482Double).ToArray();
        }
        public static double FromDSPdB(this short value)
        {
            return Conversions.DspDb2Db(value);
        }
        /// <summary>
        /// In the default unchecked context, the cast to short keeps only the low 16 bits, so
        /// values outside −32768..32767 wrap around instead of saturating.
        /// </summary>
        public static double FromDSPdB(this int value)
        {
            return Conversions.DspDb2Db((short)value);
        }
        public static double[] FromDSPdB(this short[] value)
        {
            return value.Select(s => Conversions.DspDb2Db(s)).ToArray();
        }
        public static double[] FromDSPdB(this IEnumerable<int> value)
        {
            // Each element goes through the int overload, so the same 16-bit narrowing applies.
            return value.Select(s => s.FromDSPdB()).ToArray();
        }

        public static bool FromBool(this short value)
        {
            return Conversions.DspSInt162CsBool(value);
        }

        #endregion

        /// <summary>
        /// dB to 24 bit DSP dB conversion
        /// </summary>
        private static int Db2DspDb24(double db)
        {
            // The dB value is clamped to [−768, 767] and scaled by 32768/3. So 6 dB gives 65536,
            // and −768 gives exactly −8388608, the 24-bit minimum. 767 gives 8377685.33, which
            // ToInt24 rounds to 8377685.
            return ((Math.Max(-768, Math.Min(767, db))*32768)/3).ToInt24();
        }

    }
}
