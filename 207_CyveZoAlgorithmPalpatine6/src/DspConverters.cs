using System;
using MathNet.Numerics;
using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// Turns time constants given in milliseconds into DSP coefficients and block counts.
    /// </summary>
    public class DspConverters
    {
        /// <summary>
        /// Taking three arguments and converting them to dsp format for tauAlpha and tauBeta
        /// </summary>
        /// <param name="tau">Mathematically tauAlpha and tauBeta, controling the rise and release of the tsg (Too the function regression, seek for the divition by 2.3)</param>
        /// <param name="blockSize">The number of samples given the blocksize</param>
        /// <param name="sampleRate">The fixed samplerate (32kHz) react together with the blocksize, to calculate the number of blocks.</param>
        /// <returns>Tau alpha and Tau Beta (time constants for release and rise) in xdsp format.</returns>
        public static short TauToDspFormat(float tau, short blockSize, int sampleRate)
        {
            // Divides by 2.3 to turn the given time into the exponential time constant that the
            // formula below uses.
            tau /= 2.3f;
            // Example: 32000 Hz with a block of 32 samples gives 1 block per millisecond.
            float numberOfBlocksPerMilliSec = sampleRate / 1000f / blockSize;
            // Smoothing coefficient alpha = 1 - e^(-1/(blocks per ms * tau)). The 1e-10 term keeps
            // a tau of zero from dividing by zero, which gives alpha close to 1.
            var result = 1 - Math.Exp(-1 / (numberOfBlocksPerMilliSec * tau + Math.Pow(10, -10)));
            return Conversions.Single2SFix16((float)result);
        }

        /// <summary>
        /// Taking three arguments and converting them to dsp format for tauAlpha and tauBeta
        /// </summary>
        /// <param name="tau">Alpha and Beta, controling the rise and release of the tsg</param>
        /// <param name="blockSize">The number of samples within one block. Different levels in Palpatine, processes blocks of various sizes.</param>
        /// <param name="sampleRate">The fixed samplerate (32kHz) react together with the blocksize, to calculate the number of blocks. </param>
        /// <returns>Tau alpha and Tau Beta (time constants for release and rise) in xdsp format.</returns>
        public static short TauToDspFormat(double tau, int blockSize, int sampleRate)
        {
            // blockSize is cast to short, so a value above 32767 wraps around.
            return TauToDspFormat((float)tau, (short)blockSize, sampleRate);
        }

        /// <summary>
        /// Converting seconds in to number of blocks in the dsp - tauAlpha and tauBeta
        /// In short: This function converts a time-unit into a block-unit.
        /// </summary>
        /// <param name="time">The time constants for tauAlpha and tauBeta</param>
        /// <param name="blockSize">The number of samples within one block. Different levels in Palpatine, processes blocks of various sizes.</param>
        /// <param name="sampleRate">The fixed samplerate (32kHz) react together with the blocksize, to calculate the number of blocks. </param>
        /// <returns>The number of blocks for the desired time, blocksize and samplerate. </returns>
        public static short SecondsInNumberOfBlocks(float time, short blockSize, int sampleRate)
        {
            // Result is blockSize * 2^15 / (time * sampleRate), cast to short. Example: 32, 1 s,
            // 15625 Hz gives floor(67.1) = 67. Small times overflow the short.
            return (short)Math.Floor(blockSize * Math.Pow(2, 15) / (time * sampleRate));
        }

        /// <summary>
        /// Used to transform floating point values into signed 16bit dsp format array. 
        /// Used by Palpatine7 for vectors and matricies (But not for current scalar values atm)
        /// </summary>
        /// <param name="input">Takes either a vector or a matrix.</param>
        /// <returns>Returns the value(-s) in signed 16bit dsp format.</returns>
        public static short[] Single2SFix16Array(double[] input)
        {
            // Thin wrapper around ToFix(double[]), kept so that callers can use the Single2SFix16
            // name.
            return input.ToFix();
        }

        #region Future implementation..?

        /// <summary>
        /// Defaults to the 32-bit normalisation.
        /// </summary>
        public static double clog(double x)
        {
            //default value i clogNorm32 (norm 32 bit)
            return clog(x, ClogType.Norm32);
        }

        /// <summary>
        /// Fixed-point logarithm: the result packs (bit - shift) * 128 with seven fractional bits
        /// of log2 in the low bits.
        /// </summary>
        public static double clog(double x, ClogType clogType)
        {
            int bit = 32;
            if (clogType == ClogType.Norm64)
            {
                bit = 64;
            }

            double extraScale = 1;
            // A fractional input is moved to Q31, and the result is scaled by 2^-15.
            if (Math.Abs(x) < 1)
            {
                extraScale = Math.Pow(2, -15);
                x -= Math.Truncate(x);
                x = Math.Floor(Math.Pow(2, 31) * x);
            }

            int extraShift = 0;

            double z = 0;
            if (x > 0)
            {
                // Normalises x so that its top bit sits at 2^31, and counts the shifts used as the
                // integer part of the log.
                while (x < Math.Pow(2, 31))
                {
                    x = 2 * x;
                    extraShift++;
                }

                // Keeps the seven mantissa bits just below the leading bit.
                double frac = ((long)Math.Truncate(x)) & ((long)(127 * Math.Pow(2, 24)));
                frac = Math.Pow(2, -24) * frac;

                z = 128 * (bit - extraShift) |
                (int)Math.Round(128 * MathNet.Numerics.LinearAlgebra.Matlab.log2(1 + frac / 128));
            }

            return z * extraScale;
        }

        /// <summary>
        /// Fixed-point exponential, the counterpart of clog: the low seven bits of x hold the
        /// fraction and the upper bits the exponent.
        /// </summary>
        public static double cexp(double x)
        {
            double extraScale = 1;
            if (Math.Abs(x) <= 1)
            {
                extraScale = Math.Pow(2, -31);
                x -= Math.Truncate(x);
                x = Math.Floor(Math.Pow(2, 15) * x);
            }

            int extraShift = -(int)Math.Pow(2, Math.Floor((x / 128) - 16));

            double frac = (int)x & 0x007F;
            frac = 128 * Math.Round(128 * (Math.Pow(2, frac / 128) - 1)) + (128 * 128);

            double z = -2 * extraShift * frac;

            // Inputs above 4095 saturate to the largest value, and inputs below 2048 give zero;
            // these checks run last, so they override the computed z.
            if (x > 4095) { z = 2147418112; }
            if (x < 2048) { z = 0; }
            return extraScale * z;
        }
        #endregion
    }
}
