using System;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// Helper methods to convert from user interface (GUI) to Dukedom (DSP) values
    /// </summary>
    public class DspConverters
    {
        /// <summary>
        /// Convert a time constant into a forgetting factor.
        /// </summary>
        /// <param name="tau90"> delay in [s].</param>
        /// <param name="sampleFrequency"> sample frequency in [Hz].</param>
        /// <returns> forgetting factor</returns>
        public static double TauToForgettingFactor(double tau90, double sampleFrequency)
        {
            tau90 = tau90 / 2.3;
            // Dividing tau90 by 2.3 (about ln 10) turns a 90% settling time into a 1/e time
            // constant. The 1e-10 term keeps the exponent finite when the product is zero; for
            // example tau90 = 0 gives a factor close to 1.
            return 1 - Math.Exp(-1 / (sampleFrequency * tau90 + Math.Pow(10, -10))); //taken from matlab
        }

        /// <summary>
        /// Convert delays from double format into dukedom format.
        /// </summary>
        /// <param name="tau"> delay in [s/nBits or gain in [dB/nBits].</param>
        /// <param name="blockSize">Block size</param>
        /// <param name="sampleRate">Sample rate in Hz</param>
        /// <returns> forgetting factor in Fix16 format</returns>
        public static short TauToDspFormat(double tau, int blockSize, int sampleRate)
        {
            //Divided by 1000 to convert from Hz to kHz
            var sampleFrequency = sampleRate / 1000.0 / blockSize;

            return TauToForgettingFactor(tau, sampleFrequency).ToFix16();
        }

        /// <summary>
        /// Calculate number of blocks that corresponds to a certain period in seconds.
        /// </summary>
        /// <param name="time">Time in seconds.</param>
        /// <param name="blockSize">Block size</param>
        /// <param name="sampleRate">Sample rate in Hz</param>
        /// <returns>Number of blocks.</returns>
        public static short SecondsInNumberOfBlocks(double time, int blockSize, int sampleRate)
        {
            // Yields 2^15 * blockSize / (time * sampleRate), truncated to short. With a zero time
            // the division gives infinity, and the cast to short then has no defined value.
            return (short)Math.Floor(blockSize * Math.Pow(2, 15) / (time * sampleRate));
        }

        /// <summary>
        /// Calculate 2^value
        /// </summary>
        /// <param name="value">Input signal</param>
        /// <param name="bit">(Modulo-bits - 5) where Modulo-bits in Dukedom is 12 bits</param>
        public static int exp2(int value, int bit)
        {
            //7 bit fractional part index
            var fpart = ((int)Math.Pow(2, 7) - 1) & (value >> (bit + 9 + 7));
            // Computes 2^(fpart/128) in Q15 and then shifts left by bit - 16. C# masks the shift
            // count to its low 5 bits, so a negative count shifts by count & 31.
            return (int)Math.Round(Math.Pow(2, fpart / Math.Pow(2, 7)) * 32768) << (bit - 9 - 7);
        }

        /// <summary>
        /// Roughly calculates e^x, which can be used as gain values
        /// </summary>
        /// <param name="value">Gain Value. bit has to be shifted away</param>
        /// <param name="bit">Number of bit to be shifted</param>
        public static int expshift(int value, int bit)
        {
            // A plain arithmetic shift right by bit - 9; the sign of value is kept.
            return value >> (bit - 9);
        }
    }
}
