namespace CyveZo.Fuse.UI.Support
{
    /// <summary>
    /// Frequency lowering moves a frequency above the knee point down to knee + (f - knee) / ratio;
    /// a frequency above the place 7812 Hz is lowered to is clipped (knee 2000, ratio 2: above
    /// 4906 Hz).
    /// </summary>
    public static class CompressorLimitationEvaluator
    {
        private const double HighestLoweredFrequency = 7812;

        public static bool IsFrequencyClipped(double frequency, double kneePoint, double compressionRatio)
        {
            return FindCompressedFrequency(HighestLoweredFrequency, kneePoint, compressionRatio) < frequency;
        }

        private static double FindCompressedFrequency(double frequency, double kneePoint, double compressionRatio)
        {
            if (kneePoint >= frequency)
            {
                return frequency;
            }

            return kneePoint + (frequency - kneePoint) / compressionRatio;
        }
    }
}
