using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk.Numeric;
using static CyveZo.Ratatosk.Numeric.Conversions;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Extension methods corresponding to the methods from Conversions and ExtendedPrecisionConverters.
    /// </summary>
    public static class ConversionsExtensions
    {
        /// <summary>
        /// Convert double to Fix16.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Fix16.</returns>
        public static short ToFix16(this double value)
        {
            // The value is narrowed to float before conversion, so it carries only single
            // precision.
            return Single2SFix16((float)value);
        }

        /// <summary>
        /// Convert double to Fix24.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Fix24.</returns>
        public static int ToFix24(this double value)
        {
            return ExtendedPrecisionConverters.Double2SFix24(value);
        }

        /// <summary>
        /// Convert double vector to Fix16.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector in Fix16.</returns>
        public static short[] ToFix16(this double[] value)
        {
            return value.Select(s=> Single2SFix16((float)s)).ToArray();
        }

        /// <summary>
        /// Convert double vector to Fix16.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector in Fix16.</returns>
        public static short[] ToFix16(this System.Collections.Generic.IList<double> value)
        {
            return value.Select(s => Single2SFix16((float)s)).ToArray();
        }

        /// <summary>
        /// Convert double vector to Fix24.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector in Fix24.</returns>
        public static int[] ToFix24(this double[] value)
        {
            return value.Select(ExtendedPrecisionConverters.Double2SFix24).ToArray();
        }

        /// <summary>
        /// Convert double vector to Fix24.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector in Fix24.</returns>
        public static int[] ToFix24(this Vector value)
        {
            return value.Select(ExtendedPrecisionConverters.Double2SFix24).ToArray();
        }

        /// <summary>
        /// Convert float to Fix16.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Fix16.</returns>
        public static short ToFix16(this float value)
        {
            return ((double)value).ToFix16();
        }

        /// <summary>
        /// Convert float vector to Fix16.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector in Fix16.</returns>
        public static short[] ToFix16(this float[] value)
        {
            return value.Select(Single2SFix16).ToArray();
        }

        /// <summary>
        /// Convert double to Fix16 using the specified PointNumberFormat.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="fixPointNumberFormat">PointNumberFormat to use.</param>
        /// <returns>Value in Fix16.</returns>
        public static short ToFix16(this double value, FixPointNumberFormat fixPointNumberFormat)
        {
            return Single2SFix16_N_N(fixPointNumberFormat, (float)value);
        }

        /// <summary>
        /// Convert double to Fix24 using the specified PointNumberFormat.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="fixPointNumberFormat">PointNumberFormat to use.</param>
        /// <returns>Value in Fix24.</returns>
        public static int ToFix24(this double value, ExtendedPrecisionConverters.Fix24PointNumberFormat fixPointNumberFormat)
        {
            return ExtendedPrecisionConverters.Double2SFix24_N_N(fixPointNumberFormat, value);
        }

        /// <summary>
        /// Convert float to Fix16 using the specified PointNumberFormat.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="fixPointNumberFormat">PointNumberFormat to use.</param>
        /// <returns>Value in Fix16.</returns>
        public static short ToFix16(this float value, FixPointNumberFormat fixPointNumberFormat)
        {
            return ((double)value).ToFix16(fixPointNumberFormat);
        }

        /// <summary>
        /// Convert double to UFix16.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in UFix16</returns>
        public static ushort ToUFix16(this double value)
        {
            return Single2UFix16((float)value);
        }

        /// <summary>
        /// Convert double to UFix24.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in UFix24.</returns>
        public static uint ToUFix24(this double value)
        {
            return ExtendedPrecisionConverters.Double2UFix24(value);
        }

        /// <summary>
        /// Convert double to Fix32.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Fix32.</returns>
        public static int ToFix32(this double value)
        {
            return Double2SFix32(value);
        }

        /// <summary>
        /// Convert double vector to Fix32.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector in Fix32.</returns>
        public static int[] ToFix32(this Vector value)
        {
            return value.Select(Double2SFix32).ToArray();
        }

        /// <summary>
        /// Convert double to Fix48.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Fix48.</returns>
        public static long ToFix48(this double value)
        {
            return ExtendedPrecisionConverters.Double2SFix48(value);
        }

        /// <summary>
        /// Convert double vector to Fix48.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector in Fix48.</returns>
        public static long[] ToFix48(this Vector value)
        {
            return value.Select(ExtendedPrecisionConverters.Double2SFix48).ToArray();
        }

        /// <summary>
        /// Convert Fix16 vector to DspdB.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector in DspdB.</returns>
        public static short[] ToDSPdB(this short[] value)
        {
            return value.Select(s => Db2DspDb((float)s)).ToArray();
        }

        /// <summary>
        /// Convert Fix24 vector to DspdB.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector in DspdB.</returns>
        public static short[] ToDSPdB(this int[] value)
        {
            return value.Select(s => Db2DspDb((float)s)).ToArray();
        }

        /// <summary>
        /// Convert double to Dsp dB.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Dsp dB.</returns>
        public static short ToDSPdB(this double value)
        {
            return Db2DspDb((float)value);
        }

        /// <summary>
        /// Convert int (Fix24) to Dsp dB.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Dsp dB.</returns>
        public static short ToDSPdB(this int value)
        {
            return Db2DspDb((float)value);
        }

        /// <summary>
        /// Convert int (Fix16) to Dsp dB.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Dsp dB.</returns>
        public static short ToDSPdB(this short value)
        {
            return Db2DspDb((float)value);
        }

        /// <summary>
        /// Convert float to Dsp dB.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Dsp dB.</returns>
        public static short ToDSPdB(this float value)
        {
            return ((double)value).ToDSPdB();
        }

        /// <summary>
        /// Convert double vector to Dsp dB.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector in Dsp dB.</returns>
        public static short[] ToDSPdB(this Vector value)
        {
            return value.Select(ToDSPdB).ToArray();
        }

        /// <summary>
        /// Convert double vector to Dsp dB.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector in Dsp dB.</returns>
        public static short[] ToDSPdB(this System.Collections.Generic.List<double> value)
        {
            return value.Select(ToDSPdB).ToArray();
        }

        /// <summary>
        /// Convert double to Dsp dB in 24 format.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Dsp dB.</returns>
        public static int ToDSPdB24(this double value)
        {
            return Db2DspDb24(value);
        }

        /// <summary>
        /// Convert int to Dsp dB in 24-bit format.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Dsp dB.</returns>
        public static int ToDSPdB24(this int value)
        {
            return Db2DspDb24(value);
        }

        /// <summary>
        /// Convert int to Dsp dB in 24-bit format.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Dsp dB.</returns>
        public static int ToDSPdB24(this short value)
        {
            return Db2DspDb24(value);
        }

        /// <summary>
        /// Convert float to Dsp dB in 24-bit format.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Dsp dB.</returns>
        public static int ToDSPdB24(this float value)
        {
            return ((double)value).ToDSPdB24();
        }

        /// <summary>
        /// Convert double vector to Dsp dB in 24-bit format.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector in Dsp dB.</returns>
        public static int[] ToDSPdB24(this Vector value)
        {
            return value.Select(ToDSPdB24).ToArray();
        }

        /// <summary>
        /// Convert double to Dsp dB in 48-bit format.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Dsp dB.</returns>
        public static long ToDSPdB48(this double value)
        {
            return Db2DspDb48(value);
        }

        /// <summary>
        /// Convert long to Dsp dB in 48-bit format.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Dsp dB.</returns>
        public static long ToDSPdB48(this long value)
        {
            return Db2DspDb48(value);
        }

        /// <summary>
        /// Convert int (24-bit) to Dsp dB in 48-bit format.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Dsp dB.</returns>
        public static long ToDSPdB48(this int value)
        {
            return Db2DspDb48(value);
        }

        /// <summary>
        /// Convert int (short 16-bit) to Dsp dB in 48-bit format.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Dsp dB.</returns>
        public static long ToDSPdB48(this short value)
        {
            return Db2DspDb48(value);
        }

        /// <summary>
        /// Convert float to Dsp dB in 48-bit format.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value in Dsp dB.</returns>
        public static long ToDSPdB48(this float value)
        {
            return ((double)value).ToDSPdB48();
        }

        /// <summary>
        /// Convert double vector to Dsp dB in 48-bit format.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector in Dsp dB.</returns>
        public static long[] ToDSPdB48(this Vector value)
        {
            return value.Select(ToDSPdB48).ToArray();
        }

        /// <summary>
        /// Convert bool to PBool.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value as PBool.</returns>
        public static short ToBool(this bool value)
        {
            return CsBool2DspSInt16(value);
        }

        /// <summary>
        /// Convert uint to UInt24.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value as UInt24.</returns>
        public static uint ToUInt24(this uint value)
        {
            // Clamps to the largest 24-bit unsigned value, 16777215; smaller values pass
            // unchanged.
            return Math.Min(value, 0xffffff);
        }

        /// <summary>
        /// Convert ulong to UInt48.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value as UInt48.</returns>
        public static ulong ToUInt48(this ulong value)
        {
            return Math.Min(value, 0xffffffffffff);
        }

        /// <summary>
        /// Convert int to Int24.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value as Int24.</returns>
        public static int ToInt24(this int value)
        {
            // Saturates to the signed 24-bit range -8388608..8388607 instead of wrapping.
            return Math.Min(8388607, Math.Max(-8388608, value));
        }

        /// <summary>
        /// Convert int to Int16.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value as Int16.</returns>
        public static short ToInt16(this int value)
        {
            return (short)Math.Min(short.MaxValue, Math.Max(short.MinValue, value));
        }

        /// <summary>
        /// Convert int vector to Int16 vector.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector as Int16.</returns>
        public static short[] ToInt16(this System.Collections.Generic.IList<int> value)
        {
            return value.Select(s => s.ToInt16()).ToArray();
        }

        /// <summary>
        /// Convert double to int24.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value as int24.</returns>
        public static int ToInt24(this double value)
        {
            // NaN maps to 0; infinities saturate to the range limits.
            value = double.IsNaN(value) ? 0 : value;
            // Convert.ToInt32 rounds half to even, e.g. 2.5 gives 2 and 3.5 gives 4.
            return Convert.ToInt32(Math.Min(8388607d, Math.Max(-8388608d, value)));
        }

        /// <summary>
        /// Convert double vector to int24 vector.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector as int24.</returns>
        public static int[] ToInt24(this Vector value)
        {
            // Library version changes behavior when negative values exist in array. So, perform explicitly.
            return MathNet.Numerics.LinearAlgebra.Matlab.min(8388607d, MathNet.Numerics.LinearAlgebra.Matlab.max(-8388608d, value)).Select(s => (int)Math.Round(s)).ToArray();
        }

        /// <summary>
        /// Convert int vector to int24 vector.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector as int24.</returns>
        public static int[] ToInt24(this System.Collections.Generic.IReadOnlyList<int> value)
        {
            // Saturates each element to the signed 24-bit range without rounding, since the input
            // is already integer.
            return value.Select(s => Math.Min(8388607, Math.Max(-8388608, s))).ToArray();
        }

        /// <summary>
        /// Convert double to int16.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value as int16.</returns>
        public static short ToInt16(this double value)
        {
            // NaN maps to 0, and Math.Round uses banker's rounding, e.g. -0.5 gives 0.
            value = double.IsNaN(value) ? 0 : value;
            return (short)Math.Round(Math.Min(32767d, Math.Max(-32768d, value)));
        }

        /// <summary>
        /// Convert double vector to int16 vector.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector as int16.</returns>
        public static short[] ToInt16(this Vector value)
        {
            // Library version changes behavior when negative values exist in array. So, perform explicitly.
            return MathNet.Numerics.LinearAlgebra.Matlab.min(32767d, MathNet.Numerics.LinearAlgebra.Matlab.max(-32768d, value)).Select(s => (short)Math.Round(s)).ToArray();
        }

        /// <summary>
        /// Convert double vector to int16 vector.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector as int16.</returns>
        public static short[] ToInt16(this double[] value)
        {
            // Library version changes behavior when negative values exist in array. So, perform explicitly.
            return MathNet.Numerics.LinearAlgebra.Matlab.min(32767d, MathNet.Numerics.LinearAlgebra.Matlab.max(-32768d, (Vector)value)).Select(s => (short)Math.Round(s)).ToArray();
        }

        /// <summary>
        /// Convert double vector to int32 vector.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Vector as int32.</returns>
        public static int[] ToInt32(this double[] value)
        {
            // Library version changes behavior when negative values exist in array. So, perform explicitly.
            return MathNet.Numerics.LinearAlgebra.Matlab.min(2147483647d, MathNet.Numerics.LinearAlgebra.Matlab.max(-2147483648d, (Vector)value)).Select(s => (int)Math.Round(s)).ToArray();
        }

        /// <summary>
        /// Convert long (Int48) to Int48.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value as Int48.</returns>
        public static long ToInt48(this long value)
        {
            // Saturates to the signed 48-bit range, -2^47..2^47-1.
            return Math.Min(140737488355327L, Math.Max(-140737488355328L, value));
        }

        /// <summary>
        /// Convert Fix16 to double.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value as double.</returns>
        public static double FromFix16(this short value)
        {
            return Conversions.SFix162Single(value);
        }

        /// <summary>
        /// Convert Fix24 to double.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value as double.</returns>
        public static double FromFix24(this int value)
        {
            return ExtendedPrecisionConverters.SFix242Double(value);
        }

        /// <summary>
        /// Convert short vector (Fix16) to double vector.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Value as double vector.</returns>
        public static double[] FromFix16(this short[] value)
        {
            return value.Select(s => Conversions.SFix162Single(s)).ToArray();
        }

        /// <summary>
        /// Convert int vector (Fix24) to double vector.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Value as double vector.</returns>
        public static double[] FromFix24(this int[] value)
        {
            return value.Select(ExtendedPrecisionConverters.SFix242Double).ToArray();
        }

        /// <summary>
        /// Convert int vector (Fix24) to double vector.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Value as double vector.</returns>
        public static double[] FromFix24(this System.Collections.Generic.IEnumerable<int> value)
        {
            return value.Select(ExtendedPrecisionConverters.SFix242Double).ToArray();
        }

        /// <summary>
        /// Convert ushort (Fix16) to double.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value as double.</returns>
        public static double FromUFix16(this ushort value)
        {
            return Conversions.UFix162Single(value);
        }

        /// <summary>
        /// Convert uint (Fix24) to double.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value as double.</returns>
        public static double FromUFix24(this uint value)
        {
            return ExtendedPrecisionConverters.UFix242Double(value);
        }

        /// <summary>
        /// Convert short (Fix16) to double, converted using defined number format.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="fixPointNumberFormat">Number format to use.</param>
        /// <returns>Value as double.</returns>
        public static double FromFix16(this short value, FixPointNumberFormat fixPointNumberFormat)
        {
            return Conversions.SFix16_N_N2Single(fixPointNumberFormat, value);
        }

        /// <summary>
        /// Convert int (Fix24) to double, converted using defined number format.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="fixPointNumberFormat">Number format to use.</param>
        /// <returns>Value as double.</returns>
        public static double FromFix24(this int value, ExtendedPrecisionConverters.Fix24PointNumberFormat fixPointNumberFormat)
        {
            return ExtendedPrecisionConverters.SFix24_N_N2Double(fixPointNumberFormat, value);
        }

        /// <summary>
        /// Convert int (Fix32) to double.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value as double.</returns>
        public static double FromFix32(this int value)
        {
            return Conversions.SFix322Double(value);
        }

        /// <summary>
        /// Convert int vector (Fix32) to double vector.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Value as double vector.</returns>
        public static double[] FromFix32(this int[] value)
        {
            return value.Select(Conversions.SFix322Double).ToArray();
        }

        /// <summary>
        /// Convert long (Fix48) to double.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <returns>Value as double.</returns>
        public static double FromFix48(this long value)
        {
            return ExtendedPrecisionConverters.SFix482Double(value);
        }

        /// <summary>
        /// Convert long vector (Fix48) to double vector.
        /// </summary>
        /// <param name="value">Vector to convert.</param>
        /// <returns>Value as double vector.</returns>
        public static double[] FromFix48(this long[] value)
        {
            return value.Select(ExtendedPrecisionConverters.SFix482Double).ToArray();
        }

        /// <summary>
        /// Convert dB (Fix16) to double.
        /// </summary>
        /// <param name="value">Dsp dB to convert.</param>
        /// <returns>Value as dB double.</returns>
        public static double FromDSPdB(this short value)
        {
            return DspDb2Db(value);
        }

        /// <summary>
        /// Convert dB (Fix24) to double.
        /// </summary>
        /// <param name="value">Dsp dB to convert.</param>
        /// <returns>Value as dB double.</returns>
        public static double FromDSPdB24(this int value)
        {
            return DspDb2Db24(value);
        }

        /// <summary>
        /// Convert dB (Fix48) to double.
        /// </summary>
        /// <param name="value">Dsp dB to convert.</param>
        /// <returns>Value as dB double.</returns>
        public static double FromDSPdB48(this long value)
        {
            return DspDb2Db48(value);
        }

        /// <summary>
        /// Convert int (Fix24) to dB (Fix16), and then to double.
        /// </summary>
        /// <param name="value">Dsp dB (Fix24) to convert.</param>
        /// <returns>Value as dB double.</returns>
        public static double FromDSPdB(this int value)
        {
            // The cast keeps only the low 16 bits, so a value outside the short range wraps
            // instead of saturating.
            return ((short)value).FromDSPdB();
        }

        /// <summary>
        /// Convert dB vector (Fix16) to double.
        /// </summary>
        /// <param name="value">Dsp dB vector to convert.</param>
        /// <returns>Value as dB double vector.</returns>
        public static double[] FromDSPdB(this short[] value)
        {
            return value.Select(s => DspDb2Db(s)).ToArray();
        }

        /// <summary>
        /// Convert dB vector (Fix24) to double.
        /// </summary>
        /// <param name="value">Dsp dB vector to convert.</param>
        /// <returns>Value as dB double vector.</returns>
        public static double[] FromDSPdB(this System.Collections.Generic.IEnumerable<int> value)
        {
            // Each element goes through the int overload, so it is truncated to 16 bits before the
            // dB conversion.
            return value.Select(s => ((int)s).FromDSPdB()).ToArray();
        }

        /// <summary>
        /// Convert PBool to bool.
        /// </summary>
        /// <param name="value">PBool value to convert.</param>
        /// <returns>Value as bool.</returns>
        public static bool FromBool(this short value)
        {
            return DspSInt162CsBool(value);
        }

        /// <summary>
        /// Clamps to -768..767 dB and scales by 32768/3, so 3 dB maps to 32768; e.g. 6 dB gives
        /// 65536 and 767 dB gives 8378709, within 24 bits.
        /// </summary>
        private static int Db2DspDb24(double db)
        {
            return (Math.Max(-768d, Math.Min(767d, db)) * 32768d / 3d).ToInt24();
        }

        /// <summary>
        /// Inverse of the 24-bit dB scale: 32768 maps back to 3 dB.
        /// </summary>
        private static double DspDb2Db24(int db)
        {
            return db * 3d / 32768d;
        }

        /// <summary>
        /// Same clamp as the 24-bit form with a scale of 2^39/3, so 3 dB maps to 549755813888; the
        /// cast truncates toward zero.
        /// </summary>
        private static long Db2DspDb48(double db)
        {
            // 767 dB gives about 1.4e14, which stays under 2^47.
            return (long)(Math.Max(-768d, Math.Min(767d, db)) * 549755813888d / 3d);
        }

        /// <summary>
        /// Inverse of the 48-bit dB scale: 549755813888 maps back to 3 dB.
        /// </summary>
        private static double DspDb2Db48(long db)
        {
            return db * 3d / 549755813888d;
        }
    }
}
