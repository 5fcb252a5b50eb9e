/*
 * Converts time constants, durations and pairs of sample values into the fixed-point integers a
 * DSP uses. Time constants become forgetting factors at the block rate and are then quantized with
 * ToFix16 or ToFix24. Value pairs are packed into one word: two 16-bit halves in an int, or two
 * 24-bit halves in a long. The array overloads throw ArgumentException on unequal lengths and
 * otherwise pack the inputs element by element.
 */
using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk.Numeric;
using Convert = System.Convert;

namespace CyveZo.Algorithm.Core.DspConverters
{
    public class DspConverters
    {
        public static double TauToForgettingFactor(double tau90, double sampleFrequency)
        {
            // Dividing by 2.3, roughly ln 10, turns a 90% settling time into a 1/e time constant.
            tau90 /= 2.3;
            // The 1e-10 term keeps the divisor nonzero when tau or the frequency is zero, which
            // gives a factor of about 1.
            return 1.0 - Math.Exp(-1.0 / (sampleFrequency * tau90 + Math.Pow(10.0, -10.0)));
        }

        public static short TauToDspFormat(double tau, int blockSize, int sampleRate)
        {
            // The block rate is in blocks per millisecond, so tau is taken in milliseconds. For
            // example, 48000 Hz with blocks of 48 gives 1.0.
            var samplesFrequency = sampleRate / 1000.0 / blockSize;
            return TauToForgettingFactor(tau, samplesFrequency).ToFix16();
        }

        public static int TauToDsp24Format(double tau, int blockSize, int sampleRate)
        {
            var samplesFrequency = sampleRate / 1000.0 / blockSize;
            return TauToForgettingFactor(tau, samplesFrequency).ToFix24();
        }

        public static short SecondsInNumberOfBlocks(double time, int blockSize, int sampleRate)
        {
            // Gives 2^15 divided by the number of blocks in time. For example, 64·32768/(1·48000)
            // = 43.69, which floors to 43.
            return (short) (Math.Floor(blockSize * Math.Pow(2.0, 15.0) / (time * sampleRate)));
        }

        public static int exp2(int value, int bit)
        {
            // Takes the 7 bits at bit+16 and above as the exponent fraction, in the range 0 to
            // 127.
            var integer = (int) Math.Pow(2, 7) - 1 & value >> (bit + 9 + 7);
            // Forms 2^(integer/128) in Q15 and realigns it by bit-16. For example, integer 64
            // gives round(1.4142·32768) = 46341.
            return (int) Math.Round(Math.Pow(2, integer / (double) (1 << 7)) * (1 << 15)) << (bit - 9 - 7);
        }

        // shift the value to move the radix point from bit to 9
        public static int expshift(int value, int bit)
        {
            return value >> (bit - 9);
        }

        public static int ToXY(int x, int y)
        {
            // Convert.ToInt16 throws if either value is outside the short range. y is masked to 16
            // bits so its sign bits cannot overwrite x. For example, (1,-1) gives 0x0001FFFF.
            return (Convert.ToInt16(x) << 16) | Convert.ToInt16(y) & 0xFFFF;
        }

        public static int[] ToXY(IList<short> a, IList<short> b)
        {
            if (a.Count != b.Count)
            {
                throw new ArgumentException("The input data length shall be equal");
            }

            var result = new int[a.Count];

            for (var n = 0; n < a.Count; n++)
            {
                result[n] = ToXY(a[n], b[n]);
            }

            return result;
        }

        public static int[] ToXY(IVector<double> a, IVector<double> b)
        {
            if (a.Length != b.Length)
            {
                throw new ArgumentException("The input data length shall be equal");
            }

            var result = new int[a.Length];

            for (var n = 0; n < a.Length; n++)
            {
                // Each double is quantized to 16 bits before packing.
                result[n] = ToXY(a[n].ToFix16(), b[n].ToFix16());
            }

            return result;
        }

        public static long ToXY48(int high, int low)
        {
            // Masking low to 24 bits keeps its sign extension out of the high half.
            return ((long)high.ToInt24() << 24) | UInt24.MaxValue & low.ToInt24();
        }

        public static long[] ToXY48(IList<int> high, IList<int> low)
        {
            if (high.Count != low.Count)
            {
                throw new ArgumentException("The input data length shall be equal");
            }

            var result = new long[high.Count];

            for (var n = 0; n < high.Count; n++)
            {
                result[n] = ToXY48(high[n], low[n]);
            }

            return result;
        }

       public static long[] ToXY48(IVector<double> high, IVector<double> low)
        {
            if (high.Length != low.Length)
            {
                throw new ArgumentException("The input data length shall be equal");
            }

            var result = new long[high.Length];

            for (var n = 0; n < high.Length; n++)
            {
                // Each double is quantized to 24 bits before packing.
                result[n] = ToXY48(high[n].ToFix24(), low[n].ToFix24());
            }

            return result;
        }

    }
}
