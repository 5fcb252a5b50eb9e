namespace CyveZo.Nibelung.Communication.AFH
{
    /// <summary>
    /// Interface for algorithms.
    /// Used it create adaptive channel hopping.
    /// </summary>
    public interface IAdaptiveFrequencyHoppingAlgorithm
    {
        /// <summary>
        /// Calculates the channel classification data.
        /// </summary>
        /// <param name="lastNumberOfLostPackages">The last number of lost packages.</param>
        /// <param name="lastNumberOfConnections">The last number of connections.</param>
        /// <param name="lastNumberOfHighNoiseSamples">The last number of high noise samples.</param>
        /// <param name="lastNoiseSampleCount">The last noise sample count.</param>
        /// <returns>ulong</returns>
        ulong CalculateChannelClassificationData(
            int[] lastNumberOfLostPackages,
            int[] lastNumberOfConnections,
            int[] lastNumberOfHighNoiseSamples,
            ulong lastNoiseSampleCount);
    }
}
