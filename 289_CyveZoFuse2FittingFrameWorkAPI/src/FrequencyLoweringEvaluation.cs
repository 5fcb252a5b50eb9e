using System.Globalization;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// encapsulates the evaluation used in setting and verifying the frequency lowering range for
    /// Firmware and the ideal range for CMS
    /// </summary>
    internal class FrequencyLoweringEvaluation
    {
        #region Fields

        private readonly object _FrequencyLoweringKneePoints;
        private readonly object _FreqLoweringCR;
        private readonly IFeature _FrequencyLowering;
        #endregion

        #region Instance creation

        public FrequencyLoweringEvaluation(object frequencyLoweringKneePoints, object freqLoweringCR, IFeature frequencyLowering)
        {
            _FrequencyLoweringKneePoints = frequencyLoweringKneePoints;
            _FreqLoweringCR = freqLoweringCR;
            _FrequencyLowering = frequencyLowering;
        }
        #endregion

        /// <summary>
        /// retrieves the starting Frequency Lowering threshold
        /// </summary>
        /// <returns>the starting frequency</returns>
        public double GetStartingFrequency()
        {
            double frequencyLoweringKneePoints = GetFrequencyLoweringKneePointOnCurrentProgram();

            return frequencyLoweringKneePoints;
        }

        /// <summary>
        /// Calculates the ending frequency for the Frequency Lowering range
        /// </summary>
        /// <param name="responses">Frequency Lowering changes the shape of the response curve.  The maximum response
        /// along the new curve must not exceed comfort, or be clipped.  This method finds the highest frequency
        /// which would not be clipped.</param>
        /// <returns>The ending frequency</returns>
        public double GetEndingFrequency(CurveCollection responses)
        {
            var frequencyLoweringCR = GetFrequencyLoweringCompressionRatioOnCurentProgram();

            double cr;
            // Only a plain decimal is accepted, with no sign or exponent. An empty or missing
            // ratio is logged and falls back to 1, which means no compression.
            if (!double.TryParse(frequencyLoweringCR, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out cr))
            {
                CyveZoLogger.Instance.Log("double.TryParse failed for FreqLow.CompressionRatio", Category.Error);
                cr = 1;
            }

            // If the knee point is unparsed it stays at double.MinValue. Then every input maps to
            // 7812, which changes the clipping limit.
            return FindHighestUnclippedFrequency(responses, GetStartingFrequency(), cr);
        }

        public string FrequencyLoweringLevel()
        {
            return (_FrequencyLowering?.FeatureValue as FeatureValue)?.FeatureValueId;
        }

        #region Tools

        /// <summary>
        /// Finds the highest frequency of the curve that will not be clipped.
        /// </summary>
        /// <param name="curves">The curves to look at</param>
        /// <param name="kneepointFreq">The starting frequency of frequency lowering</param>
        /// <param name="compressionRatio">The compression ratio of frequency lowering</param>
        /// <returns>the ending frequency</returns>
        private double FindHighestUnclippedFrequency(CurveCollection curves, double kneepointFreq, double compressionRatio)
        {
            // start the maximum frequency at zero
            double maxFreq = 0.0;

            if (curves == null)
            {
                // NaN, not zero, signals that there were no curves; zero means no unclipped point
                // was found.
                return double.NaN;
            }

            // loop through all the curves
            foreach (ICurve curve in curves)
            {
                // now loop through all the points of the curves
                foreach (IPoint point in curve?.CurvePoints)
                {
                    if (!IsFrequencyClipped(point.Frequency, kneepointFreq, compressionRatio))
                    {
                        // maxFreq starts at 0 and never becomes NaN, so only the first check
                        // matters. Negative frequencies never win.
                        if (point.Frequency > maxFreq || double.IsNaN(maxFreq))
                        {
                            maxFreq = point.Frequency;
                        }
                    }
                }
            }

            return maxFreq;
        }

        /// <summary>
        /// Finds the compressed value of a frequency.
        /// </summary>
        /// <param name="frequency">The frequency that needs compressing</param>
        /// <param name="kneepoint">Frequency Lowering starting frequency</param>
        /// <param name="compressionRatio">Frequency Lowering compression ratio</param>
        /// <returns>A compressed frequency</returns>
        private double FindCompressedFrequency(double frequency, double kneepoint, double compressionRatio)
        {
            // Only the frequencies above the kneepoint need to have compression applied.
            if (kneepoint >= frequency)
            {
                return frequency;
            }
            else
            {
                // Example: knee 2000, ratio 2, frequency 6000 gives 2000 + 0.5 × 4000 = 4000. A
                // ratio of 0 gives infinity.
                return kneepoint + ((1.0 / compressionRatio) * (frequency - kneepoint));
            }
        }

        /// <summary>
        /// determines if a frequency will be clipped
        /// </summary>
        /// <param name="frequency">frequency to check for clipping</param>
        /// <param name="kneePoint">Frequency Lowering starting frequency</param>
        /// <param name="compressionRatio">Frequency Lowering compression ratio</param>
        /// <returns>True if the frequency point will be clipped</returns>
        private bool IsFrequencyClipped(double frequency, double kneePoint, double compressionRatio)
        {
            // The frequency clipping will only take place on the upper end of the frequency spectrum.

            // The compressed frequency is limited to the hardcoded frequency of 7812 Hz.

            return FindCompressedFrequency(7812, kneePoint, compressionRatio) < frequency;
        }
        #endregion

        #region Private methods

        private double GetFrequencyLoweringKneePointOnCurrentProgram()
        {
            // Stays double.MinValue when the value is missing or not a string. A failed parse sets
            // it to 0. Parsing uses the invariant culture, like the compression ratio.
            double frequencyLoweringKneePoints = double.MinValue;
            if (_FrequencyLoweringKneePoints != null)
                double.TryParse(_FrequencyLoweringKneePoints as string, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out frequencyLoweringKneePoints);

            return frequencyLoweringKneePoints;
        }

        private string GetFrequencyLoweringCompressionRatioOnCurentProgram()
        {
            string frequencyLoweringCompressionRatio = string.Empty;
            if (_FreqLoweringCR != null)
                frequencyLoweringCompressionRatio = _FreqLoweringCR as string;

            return frequencyLoweringCompressionRatio;
        }
        #endregion
    }
}
