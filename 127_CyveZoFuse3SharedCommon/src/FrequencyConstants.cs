namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Conversion tables for IDs of frequencies used in different places of the Fitting Interface.
    /// </summary>
    public static class FrequencyConstants
    {
        /// <summary>
        /// Values are frequencies in Hz, kept as short; 8000 fits well under the short maximum of
        /// 32767.
        /// </summary>
        public const short FREQ_125 = 125;
        public const short FREQ_250 = 250;
        public const short FREQ_500 = 500;
        public const short FREQ_1k = 1000;
        public const short FREQ_2k = 2000;
        public const short FREQ_3k = 3000;
        public const short FREQ_4k = 4000;
        public const short FREQ_8k = 8000;

        /// <summary>
        /// The required range is 1000 to 4000 Hz, so 1k, 2k, 3k and 4k fall inside it, and 125,
        /// 250, 500 and 8k fall outside.
        /// </summary>
        public const short MinRequiredFrequency = FREQ_1k;
        public const short MaxRequiredFrequency = FREQ_4k;
    }
}
