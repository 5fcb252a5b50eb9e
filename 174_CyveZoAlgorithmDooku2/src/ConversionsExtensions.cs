/*
 * Converts between doubles, floats, vectors and lists and the 16-, 24-, 32- and 48-bit integer
 * codes the DSP side uses, and clamps plain integers to those widths. Most overloads hand the work
 * to Conversions or ExtendedPrecisionConverters. Array, list and vector overloads map each element
 * through the single-value overload and return a new array. Float overloads widen to double first.
 * ExtendedPrecisionConverters in turn calls ToInt24, ToUInt24, ToInt48 and ToUInt48 here for its
 * own saturation, so changing those clamps changes both sides. The 24-bit dB encoding is computed
 * locally in Db2DspDb24 rather than in Conversions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Algorithm.Dooku2
{
    public static class ConversionsExtensions
    {
        /// <summary>
        /// The value is narrowed to float before Conversions.Single2SFix16 sees it, so any
        /// precision beyond float's mantissa is gone before the 16-bit conversion.
        /// </summary>
        public static short ToFix16(this double value)
        {
            return Conversions.Single2SFix16((float)value);
        }

        /// <summary>
        /// Scales by 2^23, rounds with Convert.ToInt32 and then saturates through ToInt24. For
        /// example, 0.5 gives 4194304, and 1.0 gives 8388608, which is clamped to 8388607. Inputs
        /// large enough to leave the Int32 range make Convert.ToInt32 throw before the clamp is
        /// reached.
        /// </summary>
        public static int ToFix24(this double value)
        {
            return ExtendedPrecisionConverters.Double2SFix24(value);
        }

        public static short[] ToFix16(this double[] value)
        {
            // Each element goes through the same float narrowing as the scalar overload, and the
            // result is a new array of equal length.
            return value.Select(s => Conversions.Single2SFix16((float)s)).ToArray();
        }

        public static short[] ToFix16(this IList<double> value)
        {
            return value.Select(s => Conversions.Single2SFix16((float)s)).ToArray();
        }

        public static int[] ToFix24(this double[] value)
        {
            // The explicit type arguments make Select take the Double2SFix24 method group, so each
            // element follows the scalar 24-bit path, including its saturation.
            return value.Select<double, int>(ExtendedPrecisionConverters.Double2SFix24).ToArray();
        }

        public static int[] ToFix24(this Vector value)
        {
            return value.Select<double, int>(ExtendedPrecisionConverters.Double2SFix24).ToArray();
        }

        public static short ToFix16(this float value)
        {
            // The float is widened only to be narrowed back to float inside ToFix16(double), so
            // its value reaches Single2SFix16 unchanged.
            return ToFix16((double)value);
        }

        public static short[] ToFix16(this float[] value)
        {
            return value.Select<float, short>(Conversions.Single2SFix16).ToArray();
        }

        public static short ToFix16(this double value, Conversions.FixPointNumberFormat fixPointNumberFormat)
        {
            return Conversions.Single2SFix16_N_N(fixPointNumberFormat, (float)value);
        }

        public static int ToFix24(this double value, ExtendedPrecisionConverters.Fix24PointNumberFormat fixPointNumberFormat)
        {
            // Format FPS_N_M means N integer bits, including the sign, and M = 24 - N fractional
            // bits. Values above the format's maximum return 8388607, and values at or below
            // -2^(N-1) return -8388608. Anything else becomes round(value * 2^M); for example,
            // with FPS_8_16, 1.5 gives 98304.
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

        public static uint ToUFix24(this double value)
        {
            // Negative inputs return 0. Other inputs are scaled by 2^23 and capped at 2^24 - 1, so
            // 1.0 gives 8388608 and values just under 2.0 still fit.
            return ExtendedPrecisionConverters.Double2UFix24(value);
        }

        public static int ToFix32(this double value)
        {
            return Conversions.Double2SFix32(value);
        }

        public static int[] ToFix32(this Vector value)
        {
            return value.Select<double, int>(Conversions.Double2SFix32).ToArray();
        }

        public static long ToFix48(this double value)
        {
            // Unlike the 24-bit path, this one floors rather than rounds: value * 2^47 is floored
            // and then clamped by ToInt48. So a tiny negative such as -1e-20 gives -1, not 0.
            return ExtendedPrecisionConverters.Double2SFix48(value);
        }

        public static long[] ToFix48(this Vector value)
        {
            return value.Select<double, long>(ExtendedPrecisionConverters.Double2SFix48).ToArray();
        }

        public static short[] ToDSPdB(this short[] value)
        {
            // Integer dB values are widened to float so that every 16-bit dB overload shares the
            // single Conversions.Db2DspDb call.
            return value.Select(s => Conversions.Db2DspDb((float)s)).ToArray();
        }

        public static short[] ToDSPdB(this int[] value)
        {
            return value.Select(s => Conversions.Db2DspDb((float)s)).ToArray();
        }

        public static short ToDSPdB(this double value)
        {
            return Conversions.Db2DspDb((float)value);
        }

        public static short ToDSPdB(this int value)
        {
            return Conversions.Db2DspDb((float)value);
        }

        public static short ToDSPdB(this short value)
        {
            return Conversions.Db2DspDb((float)value);
        }

        public static short ToDSPdB(this float value)
        {
            return ToDSPdB((double)value);
        }

        public static short[] ToDSPdB(this Vector value)
        {
            // Select resolves the method group to ToDSPdB(double), so each vector element takes
            // the float-narrowing path.
            return value.Select<double, short>(ToDSPdB).ToArray();
        }

        public static short[] ToDSPdB(this List<double> value)
        {
            return value.Select<double, short>(ToDSPdB).ToArray();
        }

        public static int ToDSPdB24(this double value)
        {
            // The 24-bit dB path stays in double throughout and never passes through Conversions,
            // unlike the 16-bit dB overloads.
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

        public static int[] ToDSPdB24(this Vector value)
        {
            return value.Select<double, int>(ToDSPdB24).ToArray();
        }

        public static short ToBool(this bool value)
        {
            return Conversions.CsBool2DspSInt16(value);
        }

        public static uint ToUInt24(this uint value)
        {
            // A uint cannot be negative, so only the upper bound 2^24 - 1 is applied.
            return Math.Min(value, 16777215u);
        }

        public static ulong ToUInt48(this ulong value)
        {
            // Caps at 2^48 - 1, the largest unsigned 48-bit value.
            return Math.Min(value, 281474976710655ul);
        }

        public static int ToInt24(this int value)
        {
            // Clamps to the signed 24-bit range, -2^23 to 2^23 - 1.
            return Math.Min(8388607, Math.Max(-8388608, value));
        }

        public static short ToInt16(this int value)
        {
            // Clamping happens before the cast, so out-of-range inputs saturate instead of
            // wrapping; for example, 40000 gives 32767.
            return (short)Math.Min(32767, Math.Max(-32768, value));
        }

        public static short[] ToInt16(this IList<int> value)
        {
            return value.Select(s => ToInt16(s)).ToArray();
        }

        public static int ToInt24(this double value)
        {
            // NaN is mapped to 0 because Math.Min and Math.Max would pass NaN through to
            // Convert.ToInt32, which throws on it. Infinities are clamped to the range bounds.
            value = double.IsNaN(value) ? 0.0 : value;
            // Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
            return Convert.ToInt32(Math.Min(8388607.0, Math.Max(-8388608.0, value)));
        }

        public static int[] ToInt24(this Vector value)
        {
            // Math.Round with no mode also rounds halves to even, matching the scalar overload.
            return Matlab.min(8388607.0, Matlab.max(-8388608.0, value)).Select(s => (int)Math.Round(s)).ToArray();
        }

        public static int[] ToInt24(this int[] value)
        {
            return value.Select(s => Math.Min(8388607, Math.Max(-8388608, s))).ToArray();
        }

        public static short ToInt16(this double value)
        {
            value = double.IsNaN(value) ? 0.0 : value;
            // Clamps before rounding and casting; for example, -40000.7 gives -32768.
            return (short)Math.Round(Math.Min(32767.0, Math.Max(-32768.0, value)));
        }

        public static short[] ToInt16(this Vector value)
        {
            return Matlab.min(32767.0, Matlab.max(-32768.0, value)).Select(s => (short)Math.Round(s)).ToArray();
        }

        public static short[] ToInt16(this double[] value)
        {
            return Matlab.min(32767.0, Matlab.max(-32768.0, (Vector)value)).Select(s => (short)Math.Round(s)).ToArray();
        }

        public static long ToInt48(this long value)
        {
            // Clamps to the signed 48-bit range, -2^47 to 2^47 - 1.
            return Math.Min(140737488355327L, Math.Max(-140737488355328L, value));
        }

        public static double FromFix16(this short value)
        {
            return Conversions.SFix162Single(value);
        }

        public static double FromFix24(this int value)
        {
            // ExtendedPrecisionConverters.SFix242Double first clamps to the 24-bit range and then
            // divides by 2^23, so 4194304 gives 0.5.
            return ExtendedPrecisionConverters.SFix242Double(value);
        }

        public static double[] FromFix16(this short[] value)
        {
            return value.Select(s => (double)Conversions.SFix162Single(s)).ToArray();
        }

        public static double[] FromFix24(this int[] value)
        {
            return value.Select<int, double>(ExtendedPrecisionConverters.SFix242Double).ToArray();
        }

        public static double[] FromFix24(this IEnumerable<int> value)
        {
            return value.Select<int, double>(ExtendedPrecisionConverters.SFix242Double).ToArray();
        }

        public static double FromUFix16(this ushort value)
        {
            return Conversions.UFix162Single(value);
        }

        public static double FromUFix24(this uint value)
        {
            // Divides by 2^23 without any clamp, the inverse of ToUFix24; for example, 8388608
            // gives 1.0.
            return ExtendedPrecisionConverters.UFix242Double(value);
        }

        public static double FromFix16(this short value, Conversions.FixPointNumberFormat fixPointNumberFormat)
        {
            return Conversions.SFix16_N_N2Single(fixPointNumberFormat, value);
        }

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
            return value.Select<int, double>(Conversions.SFix322Double).ToArray();
        }

        public static double FromFix48(this long value)
        {
            // Clamps to the signed 48-bit range, then divides by 2^47.
            return ExtendedPrecisionConverters.SFix482Double(value);
        }

        public static double[] FromFix48(this long[] value)
        {
            return value.Select<long, double>(ExtendedPrecisionConverters.SFix482Double).ToArray();
        }

        public static double FromDSPdB(this short value)
        {
            return Conversions.DspDb2Db(value);
        }

        public static double FromDSPdB(this int value)
        {
            // The int is cast to short before decoding, so only values within the short range keep
            // their meaning.
            return Conversions.DspDb2Db((short)value);
        }

        public static double[] FromDSPdB(this short[] value)
        {
            return value.Select(s => (double)Conversions.DspDb2Db(s)).ToArray();
        }

        public static double[] FromDSPdB(this IEnumerable<int> value)
        {
            return value.Select(s => (double)Conversions.DspDb2Db((short)s)).ToArray();
        }

        public static bool FromBool(this short value)
        {
            return Conversions.DspSInt162CsBool(value);
        }

        private static int Db2DspDb24(double db)
        {
            // Clamps the dB value to [-768, 767] and scales by 32768/3, so 3 dB maps to 32768 and
            // 6 dB to 65536. At the bounds, 767 gives about 8377002.67, which rounds to 8377003,
            // and -768 gives exactly -8388608, so the result always lies inside the 24-bit range.
            return ToInt24(Math.Max(-768.0, Math.Min(767.0, db)) * 32768.0 / 3.0);
        }
    }
}
