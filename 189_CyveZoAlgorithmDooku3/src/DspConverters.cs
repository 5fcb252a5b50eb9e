using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Converts time constants to block-based DSP values and packs two values into one integer
    /// word.
    /// </summary>
    public class DspConverters
    {
        /// <summary>
        /// Converts a time constant into a forgetting factor.
        /// </summary>
        /// <param name="tau90">Tau ninety</param>
        /// <param name="sampleFrequency">Sample frequency</param>
        /// <returns>Forgetting factor</returns>
        public static double TauToForgettingFactor(double tau90, double sampleFrequency)
        {
            // Approximates ln(10), about 2.3026; changing it changes every converted forgetting
            // factor.
            const double ln10 = 2.3;
            tau90 = tau90 / ln10;

            // The 1e-10 term keeps the divisor above zero when tau90 is 0, giving a factor of
            // almost 1. Larger time constants give smaller factors.
            return 1 - Math.Exp(-1 / (sampleFrequency * tau90 + Math.Pow(10, -10)));
        }

        /// <summary>
        /// Time conversion: Calculates the parameter value which properly reflects the desired residency time (tau)
        /// </summary>
        /// <param name="tau">Desired residency time</param>
        /// <param name="blockSize">Block size</param>
        /// <param name="sampleRate">Sample rate in Hz</param>
        /// <returns></returns>
        public static short TauToDspFormat(double tau, int blockSize, int sampleRate)
        {
            // The result is in blocks per millisecond, so tau must be in milliseconds; e.g. 16000
            // Hz with block size 32 gives 0.5.
            var fs = sampleRate / 1000.0 / blockSize; //[blocks / ms]
            return TauToForgettingFactor(tau, fs).ToFix16();
        }

        /// <summary>
        /// Calculates time in # of blocks
        /// </summary>
        /// <param name="time">Desired time in seconds</param>
        /// <param name="blockSize">Block size</param>
        /// <param name="sampleRate">Sample rate in Hz</param>
        /// <returns> Time related parameter value for DSP </returns>
        public static short SecondsInNumberOfBlocks(double time, int blockSize, int sampleRate)
        {
            // Computes 32768 over the time in blocks; e.g. 0.1 s at 16000 Hz with block 32 is 50
            // blocks, giving floor(655.36) = 655. Results above 32767 wrap when cast to short, and
            // a time of 0 divides by zero.
            return (short)Math.Floor(blockSize * Math.Pow(2, 15) / (time * sampleRate));
        }


        /// <summary>
        /// Implements Q7 2^x formula
        /// </summary>
        /// <param name="value">Exponent value</param>
        /// <param name="bit">Format bit</param>
        /// <returns></returns>
        public static int exp2(int value, int bit)
        {
            // Takes the seven bits starting at bit + 16 as a fraction of 128.
            var ivalue = ((int)Math.Pow(2.0, 7) - 1) & (value >> (bit + 9 + 7));
            // Computes 2^(fraction/128) scaled by 2^15. The shift count is taken modulo 32, so
            // when bit is below 16 it is not a right shift.
            return (int)Math.Round(Math.Pow(2.0, ivalue / Math.Pow(2.0, 7)) * Math.Pow(2, 15)) << (bit - 9 - 7);
        }


        /// <summary>
        /// Converts values to Q7.9 format (integer part + decimal part)
        /// </summary>
        /// <param name="value">Exponent value</param>
        /// <param name="bit">Format bit</param>
        /// <returns></returns>
        public static int expshift(int value, int bit)
        {
            // Keeps 9 fraction bits by removing the lowest bit - 9 bits; an arithmetic shift, so
            // the sign is kept.
            return (value) >> (bit - 9);
        }

        /// <summary>
        /// Combine two signed bytes into a short (16 bits & sign)
        /// </summary>
        /// <param name="high">most significant byte</param>
        /// <param name="low">lest significant byte</param>
        /// <returns>16 bits 2's complement integer</returns>
        public static short ToShort(int high, int low)
        {
            // Convert.ToSByte throws OverflowException unless both inputs are in -128..127; low is
            // masked so its sign does not spread into the high byte.
            return (short)((System.Convert.ToSByte(high) << 8) | (System.Convert.ToSByte(low) &0xFF));
        }

        /// <summary>
        /// Convert short vector (16 bits & sign) to two integers (9 bits &sign)
        /// </summary>
        /// <param name="value"> 16 bits 2's complement integer</param>
        /// <returns>Two integers (9 bits &sign))</returns>
        /// <remarks></remarks>
        public static ValueTuple<int, int> FromShort(short value)
        {
            // The low byte is read back as signed, e.g. 0x01FF gives (1, -1), which matches what
            // ToShort(1, -1) packs.
            var lower = value & 0xFF;
            if (lower >= 128)
            {
                lower -= 256;
            }
            return new ValueTuple<int, int>(value >> 8, lower);
        }

        /// <summary>
        /// Mix x and y into 32 bit
        /// 1 bit signed and 9 bits integer.
        /// eg. -385 ==> 1.1111000111
        /// Note that x takes the MSB BYTE of the 32 bits
        /// </summary>
        /// <param name="x">Higher 16 bits</param>
        /// <param name="y">Lower 16 bits</param>
        /// <returns></returns>
        public static int ToXY(int x, int y)
        {
            // Convert.ToInt16 throws if either value is outside the short range; y is masked so a
            // negative y does not set the high half.
            return (System.Convert.ToInt16(x) << 16) | (System.Convert.ToInt16(y) & 0xFFFF);
        }


        /// <summary>
        /// Packs element i of a into the high half and element i of b into the low half.
        /// </summary>
        public static int[] ToXY(IList<short> a, IList<short> b)
        {
            if (a.Count != b.Count)
            {
                throw new ArgumentException("The input data length shall be equal");
            }
            var result = new int[a.Count];
            for (int i = 0; i < a.Count; i++)
            {
                result[i] = ToXY(a[i], b[i]);
            }
            return result;
        }
        /// <summary>
        /// Converts each element to Fix16 before packing.
        /// </summary>
        public static int[] ToXY(IVector<double> a, IVector<double> b)
        {
            if (a.Length != b.Length)
            {
                throw new ArgumentException("The input data length shall be equal");
            }
            var result = new int[a.Length];
            for (int i = 0; i < a.Length; i++)
            {
                result[i] = ToXY(a[i].ToFix16(), b[i].ToFix16());
            }
            return result;
        }

        /// <summary>
        /// Mix x and y into 48 bit
        /// </summary>
        /// <param name="high"></param>
        /// <param name="low"></param>
        /// <returns></returns>
        public static Int64 ToXY48(int high, int low)
        {
            // Both halves are saturated to 24 bits; low is masked so its sign does not reach the
            // high part, and the result is a sign-extended 48-bit value.
            return ((Int64)high.ToInt24()<<24) | (0xFFFFFF & low.ToInt24());
        }

        /// <summary>
        /// Converts each element to Fix24 before packing into 48 bits.
        /// </summary>
        public static Int64[] ToXY48(IVector<double> high, IVector<double> low)
        {
            if (high.Length != low.Length)
            {
                throw new ArgumentException("The input data length shall be equal");
            }
            var result = new Int64[high.Length];
            for (int i = 0; i < high.Length; i++)
            {
                result[i] = ToXY48(high[i].ToFix24(), low[i].ToFix24());
            }
            return result;
        }
    }
}
