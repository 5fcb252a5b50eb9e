/*
 * Static helpers that turn time constants into per-block smoothing factors and block counts, build
 * 2^x values from bit fields, and pack pairs of values into single 32- or 48-bit words. The vector
 * ToXY overload uses ConversionsExtensions.ToFix16, and ToXY48 uses its 24-bit clamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Dooku2
{
    public class DspConverters
    {
        public static double TauToForgettingFactor(double tau90, double sampleFrequency)
        {
            // Dividing by 2.3 turns the given 90% time into a time constant, since e^-2.3 is about
            // 0.1.
            tau90 /= 2.3;
            // The 1e-10 term keeps the exponent finite when sampleFrequency * tau90 is 0, which
            // gives a factor of 1. For example, tau90 = 2.3 and sampleFrequency = 1 give 1 - e^-1,
            // about 0.632.
            return 1 - Math.Exp(-1 / (sampleFrequency * tau90 + Math.Pow(10, -10)));
        }

        public static short TauToDspFormat(double tau, int blockSize, int sampleRate)
        {
            // Calculate the forgiving factor in seconds based, the block length and the sample rate.
            // Respectivly Lambda = 1 - exp(-blocksize/(time_in_second * sampleFrequency) )
            var sampleFreq = sampleRate/1000.0/blockSize;
            // For example, with sampleRate 48000 and blockSize 16, sampleFreq is 3.0, and the
            // factor is then encoded through ToFix16.
            return TauToForgettingFactor(tau, sampleFreq).ToFix16();
        }

        public static short SecondsInNumberOfBlocks(double time, int blockSize, int sampleRate)
        {
            // Calculate the number of blocks to wait.
            return (short)Math.Floor(blockSize*Math.Pow(2, 15)/(time*sampleRate));
        }

        public static int exp2(int value, int bit)
        {
            // Because & binds more loosely than - and >>, this reads a 7-bit field at position bit
            // + 16.
            var logBitIn = (int)Math.Pow(2, 7) - 1 & (value >> bit + 9 + 7);

            // Computes 2^(field/128) in Q15 before shifting; for example, field 64 gives
            // round(1.41421 * 32768) = 46341. C# masks int shift counts to 5 bits, which applies
            // when bit - 16 is negative.
            return (int)Math.Round(Math.Pow(2, logBitIn / 128.0) * 32768) << bit - 9 - 7;
        }

        public static int expshift(int value, int bit)
        {
            return value >> bit - 9;
        }

        public static int ToXY(int x, int y)
        {
            // x fills the upper 16 bits and y the lower 16. Masking y keeps its sign extension out
            // of the upper half, so x = 1 and y = -1 give 0x0001FFFF. Convert.ToInt16 throws for
            // values outside the short range.
            return (Convert.ToInt16(x) << 16) | (Convert.ToInt16(y) & 0xffff);
        }

        /// <summary>
        /// Coordinate must be in fixpoint Q7.8
        /// </summary>
        public static int[] ToXY(IList<Int16> a, IList<Int16> b)
        {
            if (a.Count != b.Count)
            {
                throw new ArgumentException("The input data length shall be equal");
            }

            var output = new int[a.Count];

            for (int i = 0; i < a.Count; i++)
            {
                output[i] = ToXY(a[i], b[i]);
            }

            return output;
        }

        /// <summary>
        /// Coordinates must be in units of dB
        /// </summary>
        public static int[] ToXY(MathNet.Numerics.LinearAlgebra.IVector<double> a, MathNet.Numerics.LinearAlgebra.IVector<double> b)
        {
            if (a.Length != b.Length)
            {
                throw new ArgumentException("The input data length shall be equal");
            }

            var output = new int[a.Length];

            for (int i = 0; i < a.Length; i++)
            {
                // Each dB element is converted with ToFix16 before packing, so both vectors must
                // hold values that ToFix16 accepts.
                output[i] = ToXY(a[i].ToFix16(), b[i].ToFix16());
            }

            return output;
        }

        public static long ToXY48(int high, int low)
        {
            // low is clamped to 24 bits and masked, while high is clamped and shifted into bits 24
            // to 47. For example, high = 1 and low = -1 give 0x000001FFFFFF; a negative high
            // sign-extends into the top 16 bits.
            return ((long)ConversionsExtensions.ToInt24(high) << 24) | (0x00FFFFFFL & ConversionsExtensions.ToInt24(low));
        }

    }
}
