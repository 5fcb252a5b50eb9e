/*
 * Converts doubles, floats, integers and bools to and from DSP integer encodings: signed and
 * unsigned fixed-point of 16, 24, 32 and 48 bits, a 16-bit and a 24-bit dB code, 0/1 bools, and
 * saturated plain integers. Most scalar methods hand off to Conversions or
 * ExtendedPrecisionConverters. The array, list and Vector overloads apply the scalar conversion to
 * each element with LINQ and return a new array. The 24-bit dB code and the strict 32-bit bool
 * decoder are computed here. The Int16, Int24, Int32, Int48 and UInt helpers saturate at the
 * limits of the target width, so out-of-range values clamp rather than wrap.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Algorithm.Core.DspConverters
{
  public static class ConversionsExtensions
  {
    public static short ToFix16(this double value)
    {
      // The 16-bit converter takes a float, so the double is narrowed first and loses precision
      // beyond single precision before it is quantised.
      return Conversions.Single2SFix16((float)value);
    }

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

    public static int[] ToFix24(this float[] value)
    {
      return value.Select(ExtendedPrecisionConverters.Single2SFix24).ToArray();
    }

    public static int[] ToFix24(this Vector value)
    {
      // A MathNet Vector enumerates its elements as doubles, so the method group binds to the
      // double converter with no cast.
      return value.Select(ExtendedPrecisionConverters.Double2SFix24).ToArray();
    }

    public static short ToFix16(this float value)
    {
      // Widening to double and then narrowing back to float in the double overload is lossless, so
      // the result matches a direct float conversion.
      return ToFix16((double)value);
    }

    public static short[] ToFix16(this float[] value)
    {
      return value.Select(Conversions.Single2SFix16).ToArray();
    }

    public static short ToFix16(this double value, Conversions.FixPointNumberFormat fixPointNumberFormat)
    {
      // The format argument chooses the integer/fraction split in place of the default 16-bit
      // format; the value is still narrowed to float.
      return Conversions.Single2SFix16_N_N(fixPointNumberFormat, (float)value);
    }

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

    public static uint ToUFix24 (this double value)
    {
      return ExtendedPrecisionConverters.Double2UFix24 (value);
    }

    public static int ToFix32(this double value)
    {
      return Conversions.Double2SFix32(value);
    }

    public static int[] ToFix32(this Vector value)
    {
      return value.Select(Conversions.Double2SFix32).ToArray();
    }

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
      // The 16-bit dB converter takes a float, so the double is narrowed first.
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

    public static short[] ToDSPdB(this Vector value)
    {
      // The method group resolves to the double overload above, so each element is narrowed to
      // float and dB-encoded.
      return value.Select(ToDSPdB).ToArray();
    }

    public static short[] ToDSPdB(this List<double> value)
    {
      return value.Select(ToDSPdB).ToArray();
    }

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

    public static int[] ToDSPdB24(this Vector value)
    {
      // The method group resolves to the double overload, so each element goes through the clamp
      // and rounding in Db2DspDb24.
      return value.Select(ToDSPdB24).ToArray();
    }

    public static int[] ToDSPdB24(this int[] value)
    {
      return value.Select(ToDSPdB24).ToArray();
    }

    public static short ToBool(this bool value)
    {
      return Conversions.CsBool2DspSInt16(value);
    }

    public static int ToBool24(this bool value)
    {
      // The result is the 16-bit bool encoding from ToBool, widened to int, not the result of
      // CsBool2DspSInt32 below.
      return Conversions.CsBool2DspSInt16(value);
    }

    public static uint ToUInt24(this uint value)
    {
      // 16777215 is 2^24 - 1, the largest unsigned 24-bit value; anything larger saturates to it.
      return Math.Min(value, 16777215u);
    }

    public static ulong ToUInt48(this ulong value)
    {
      // 281474976710655 is 2^48 - 1, the largest unsigned 48-bit value.
      return Math.Min(value, 281474976710655ul);
    }

    public static int ToInt24(this int value)
    {
      // The signed 24-bit range is -2^23 to 2^23 - 1; for example 9,000,000 becomes 8,388,607 and
      // -9,000,000 becomes -8,388,608.
      return Math.Min(8388607, Math.Max(-8388608, value)); 
    }

    public static short ToInt16(this int value)
    {
      // Clamping first keeps the cast from wrapping; for example 40000 becomes 32767 rather than a
      // negative short.
      return ( short ) Math.Min (32767, Math.Max (-32768, value));
    }

    public static short[] ToInt16 (this IList<int> value)
    {
      return value.Select (s => ToInt16 (s)).ToArray();
    }

    public static int ToInt24(this double value)
    {
      // Math.Min and Math.Max pass NaN through unchanged, and Convert.ToInt32 throws
      // OverflowException on NaN, so NaN is mapped to 0 first.
      value = double.IsNaN(value) ? 0 : value;
      // Convert.ToInt32 rounds half to even, so 2.5 gives 2 and 3.5 gives 4, after the value is
      // saturated to the 24-bit range.
      return Convert.ToInt32 (Math.Min(8388607, Math.Max(-8388608, value))); 
    }

    public static int[] ToInt24(this Vector value)
    {
      // Matlab.min and Matlab.max clamp element-wise, then Math.Round rounds half to even, so the
      // int casts stay within range.
      return MathNet.Numerics.LinearAlgebra.Matlab.min(8388607, MathNet.Numerics.LinearAlgebra.Matlab.max(-8388608, value)).Select(s => (int)Math.Round(s)).ToArray();
    }

    public static int[] ToInt24(this IReadOnlyList<int> value)
    {
      return value.Select(s => Math.Min(8388607, Math.Max(-8388608, s))).ToArray();
    }

    public static short ToInt16(this double value)
    {
      value = double.IsNaN(value) ? 0 : value;
      // NaN is zeroed because it would pass through the clamp and the short cast would not give a
      // defined saturated value.
      return (short)Math.Round(Math.Min (32767, Math.Max (-32768, value)));
    }

    public static short[] ToInt16(this Vector value)
    {
      return MathNet.Numerics.LinearAlgebra.Matlab.min(32767, MathNet.Numerics.LinearAlgebra.Matlab.max(-32768, value)).Select(s => (short)Math.Round(s)).ToArray();
    }

    public static short[] ToInt16(this double[] value)
    {
      // The explicit cast wraps the array as a Vector so the element-wise Matlab clamp can be
      // used.
      return MathNet.Numerics.LinearAlgebra.Matlab.min(32767, MathNet.Numerics.LinearAlgebra.Matlab.max(-32768, (Vector)value)).Select(s => (short)Math.Round(s)).ToArray();
    }

    public static int[] ToInt32(this double[] value)
    {
      // Clamping to the Int32 limits keeps each rounded value within the range of the int cast.
      return MathNet.Numerics.LinearAlgebra.Matlab.min(2147483647, MathNet.Numerics.LinearAlgebra.Matlab.max(-2147483648, (Vector)value)).Select(s => (int)Math.Round(s)).ToArray();
    }

    public static long ToInt48(this long value)
    {
      // The signed 48-bit range is -2^47 to 2^47 - 1.
      return Math.Min(140737488355327, Math.Max(-140737488355328, value));
    }

    public static long[] ToInt48(this IList<long> value)
    {
      return value.Select(s => ToInt48(s)).ToArray();
    }

    public static double FromFix16(this short value)
    {
      return Conversions.SFix162Single(value);
    }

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
      return value.Select(ExtendedPrecisionConverters.SFix242Double).ToArray ();
    }

    public static double[] FromFix24(this IEnumerable<int> value)
    {
      return value.Select(ExtendedPrecisionConverters.SFix242Double).ToArray();
    }

    public static double FromUFix16(this ushort value)
    {
      return Conversions.UFix162Single(value);
    }

    public static double FromUFix24 (this uint value)
    {
      return ExtendedPrecisionConverters.UFix242Double (value);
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
      return value.Select(Conversions.SFix322Double).ToArray();
    }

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

    public static double FromDSPdB(this int value)
    {
      // The cast to short maps values one-to-one only when they lie in the short range.
      return Conversions.DspDb2Db((short)value);
    }

    public static double[] FromDSPdB(this short[] value)
    {
      return value.Select(s => Conversions.DspDb2Db(s)).ToArray();
    }

    public static double[] FromDSPdB(this IEnumerable<int> value)
    {
      return value.Select(s => Conversions.DspDb2Db((short)s)).ToArray();
    }

    public static double FromDSPdB24(this int value)
    {
      return DspDb2Db24(value);
    }

    public static double FromDSPdB24(this long value)
    {
      // The long is narrowed to int before decoding, so only values in the int range decode
      // one-to-one.
      return DspDb2Db24((int)value);
    }

    public static double[] FromDSPdB24(this IEnumerable<int> value)
    {
      return value.Select(s => DspDb2Db24(s)).ToArray();
    }

    public static double[] FromDSPdB24(this IEnumerable<long> value)
    {
      return value.Select(s => DspDb2Db24((int)s)).ToArray();
    }

    public static bool FromBool(this short value)
    {
      return Conversions.DspSInt162CsBool(value);
    }

    public static bool FromBool(this int value)
    {
      // Unlike FromBool(short), this uses the local strict decoder, which throws for anything but
      // 0 or 1.
      return DspSInt322CsBool(value);
    }

    /// <summary>
    /// Clamps dB to [-768, 767], scales by 32768/3 (so one code step is 3/32768 dB), then rounds
    /// and saturates with ToInt24(double). For example, 6 dB gives 65536, -768 dB gives -8388608
    /// (the 24-bit minimum), and 767 dB gives 8377685.33, which rounds to 8377685.
    /// </summary>
    private static int Db2DspDb24(double db)
    {
      return ToInt24(( Math.Max(- 768, Math.Min(767, db)) * 32768 / 3 )); }

    /// <summary>
    /// Inverse of Db2DspDb24: code times 3/32768. The upper cap of 8377685 is the code for 767 dB,
    /// so results stay near or below that; there is no lower cap. For example, 65536 gives 6.0 and
    /// -8388608 gives -768.0.
    /// </summary>
    public static double DspDb2Db24 (int dspdb)
    {return (Math.Min(8377685, dspdb) * 3.0 / 32768.0); }

    public static bool DspSInt322CsBool(int argShort)
    {
      // Only exactly 0 or 1 is accepted, so a corrupted or multi-bit value is rejected rather than
      // read as true.
      switch (argShort)
      {
        case 0x00000000:
          return false;
        case 0x00000001:
          return true;
        default:
          throw new ArgumentOutOfRangeException("argShort", "Int32 argument must be either 0x00000000 or 0x00000001 - any other value is illegal");
      }
    }

    /// <summary>
    /// Encodes true as 1 and false as 0, the only two values DspSInt322CsBool accepts.
    /// </summary>
    public static int CsBool2DspSInt32 (bool argBool)
    {return argBool
                ? 1
                : 0;}
  }
}
