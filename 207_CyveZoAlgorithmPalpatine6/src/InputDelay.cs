using System;
using CyveZo.Algorithm.Core;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// Class used to calculate the hardware input delays for Palpatine6 platform
    /// </summary>
    public class InputDelay
    {
        /// <summary>
        /// Each sample period is split into 32 fractional delay steps.
        /// </summary>
        const int numberOfFractionsPerSample = 32;

        /// <summary>
        /// A zero or negative rate is accepted here and only rejected later, when OneSampleTime is
        /// called.
        /// </summary>
        int sampleRate;

        public InputDelay(int sampleRate)
        {
            this.sampleRate = sampleRate;
        } 

        /// <summary>
        /// SampleRate of Mediaplayer or the front input  scource.
        /// </summary>
        public int SampleRate
        {
            get { return sampleRate; }
        }

        private double OneSampleTime()
        {
            if (SampleRate <= 0)
            {
                throw new AlgorithmException("SampleRate must be larger than zero.");
            }
            return 1.0 / SampleRate;
        }

        /// <summary>
        /// Calculates the hardware side delay setup for Palpatine6 platform
        /// </summary>
        /// <param name="rearChannelDelay">Delay to be realized by the rear channel in microseconds</param>
        /// <exception cref="AlgorithmException">rearChannelDelay must have a value between 0 and 2 samples related to SampleRate</exception>
        public InputDelays GetDelays(double rearChannelDelay)
        {
            // Example at 15625 Hz: one sample is 64 us and one fraction is 2 us, so the delay
            // range is 0 to 128 us.
            double oneSampleTime = OneSampleTime();
            double oneFractionTime = oneSampleTime / numberOfFractionsPerSample;
            oneSampleTime = oneSampleTime.ToMicroSeconds();
            oneFractionTime = oneFractionTime.ToMicroSeconds();
            double maxDelay = 2 * oneSampleTime; 
            if (rearChannelDelay < 0 || rearChannelDelay>maxDelay)
            {
                throw new AlgorithmException("The specified delay can not be realized. Range is 0 to " + maxDelay.ToString("#") + " micro seconds.");
            }

            InputDelays manualResult;

            // Rounds to the nearest fraction, with halves rounding up; the range is 0 to 64
            // fractions.
            int delayToEvaluate = (int)(rearChannelDelay / oneFractionTime);
            if ((double)rearChannelDelay / oneFractionTime - delayToEvaluate >= 0.5)
            {
                delayToEvaluate++;
            }
            manualResult.IntegerDelay = 0;
            // Delays of 1 to 32 fractions use one integer sample and 33 to 64 use two; a delay of
            // 0 uses none.
            if (delayToEvaluate >= 1)
            {
                manualResult.IntegerDelay = 1;
            }
            if (delayToEvaluate >= 33)
            {
                manualResult.IntegerDelay = 2;
            }
            // Hardware delay = 32 * (1 + integer) - total, reduced modulo 32. Example: 10
            // fractions gives 64 - 10 = 54, and 54 mod 32 = 22.
            manualResult.HardwareDelay = numberOfFractionsPerSample * (1 + manualResult.IntegerDelay) - delayToEvaluate;
            manualResult.HardwareDelay = manualResult.HardwareDelay % numberOfFractionsPerSample;
             
            return manualResult;
        }
    }
}
