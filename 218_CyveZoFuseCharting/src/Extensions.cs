/*
 * Extension helpers on double and int used by the axes: validity and NaN tests, near-zero and
 * near-equality checks scaled by DBL_EPSILON, and rounding to a multiple, where a zero multiple
 * returns 0.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveZo.Fuse.Charting
{
  public static class Extensions
  {
    /// <summary>
    /// Both fields sit at offset 0, so the double's raw bits can be read as an integer.
    /// </summary>
    [StructLayout( LayoutKind.Explicit )]
    private struct NanUnion
    {
      [FieldOffset( 0 )]
      internal double DoubleValue;
      [FieldOffset( 0 )]
      internal ulong UintValue;
    }

    private const double DBL_EPSILON = 2.220446049250313E-16;

    public static bool IsNaN( this double value )
    {
      NanUnion conv;

      conv = new NanUnion();
      conv.DoubleValue = value;

      // With all exponent bits set, of either sign, a nonzero mantissa means NaN. A zero mantissa
      // there is infinity and returns false.
      var exponent = conv.UintValue & 0xfff0000000000000UL;
      var mantissa = conv.UintValue & 0x000fffffffffffffUL;

      return ( ( exponent == 0x7ff0000000000000UL || exponent == 0xfff0000000000000UL ) && ( mantissa != 0 ) );
    }

    public static bool IsZero( this double value )
    {
      return Math.Abs( value ) < ( 10.0 * DBL_EPSILON );
    }

    public static bool IsClose( this double value1, double value2 )
    {
      // taken from http://floating-point-gui.de/errors/comparison/

      if( value1 == value2 ) return true;

      // The tolerance grows with the operands' size: for 1 and 1+1e-16 it is 12 times DBL_EPSILON,
      // about 2.7e-15, so they count as close.
      var epsilon = ( Math.Abs( value1 ) + Math.Abs( value2 ) + 10.0 ) * DBL_EPSILON;
      var delta = value1 - value2;
      return ( -( epsilon ) < delta ) && ( epsilon > delta );
    }

    public static bool IsValid( this double value )
    {
      return !double.IsNaN( value ) && !double.IsInfinity( value );
    }

    public static int RoundToNearest( this double value, int multiple )
    {
      // Math.Round sends halves to even, so 12.5 with multiple 5 gives 2.5, then 2, then 10.
      return
        multiple != 0 ?
          ( (int)Math.Round( value / multiple ) ) * multiple :
          0;
    }

    public static int RoundToNearest( this int value, int multiple )
    {
      return RoundToNearest( (double)value, multiple );
    }

    public static int RoundUp( this int value, int multiple )
    {
      if( multiple == 0 ) return 0;

      // For 7 with multiple 5, n is 11 and the result is 10; an exact 10 stays 10.
      var n = multiple + value - 1;

      return n - ( n % multiple );
    }

    public static int RoundDown( this int value, int multiple )
    {
      if( multiple == 0 ) return 0;

      // For 7 with multiple 5: 7 - 2 = 5.
      return value - ( value % multiple );
    }
  }
}
