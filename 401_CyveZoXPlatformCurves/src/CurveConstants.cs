namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// Frequencies (Hz) of the curves the fitting stores, measures and charts.
    /// </summary>
    public static class CurveConstants
    {
        /// <summary>
        /// Audiogram frequencies of the legacy storage.
        /// </summary>
        public static readonly short[] AudiogramFrequencies = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

        /// <summary>
        /// Audiogram frequencies of the current storage: the legacy ones and 10 kHz.
        /// </summary>
        public static readonly short[] StorageAudiogramFrequencies = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 10000 };

        /// <summary>
        /// The speech banana's frequencies, one for each of the charts' speech banana levels.
        /// </summary>
        public static readonly short[] SpeechBananaChartFrequencies = { 250, 500, 1000, 1500, 2000, 3000, 4000, 6000 };
    }
}
