namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Represents unique attributes that are required of hearing instruments to work with the main satisfy algorithm
    /// </summary>
    public class SatisfyIds
    {
        /// <summary>
        /// The reference values used for satisfy.
        /// </summary>
        public const string InitialCompressorGain = "InitialCompressorGain";

        /// <summary>
        /// If read is true reads original compressor gain before programming.
        /// </summary>
        public const string ReadInitialCompressorGain = "ReadInitialCompressorGain";

        /// <summary>
        /// If true, read current compressor gain after programming.
        /// </summary>
        public const string ReadCurrentCompressorGain = "ReadCurrentCompressorGain";

        /// <summary>
        /// The response curve after satisfy has made changes to compressor
        /// </summary>
        public const string CurrentResponseCurve = "CurrentResponseCurve";

        /// <summary>
        /// The pre satisfy response curve
        /// </summary>
        public const string InitialResponseCurve = "InitialResponseCurve";

        /// <summary>
        /// This command key has a "GainCoordination." prefix unlike the other unprefixed Satisfy
        /// IDs.
        /// </summary>
        public const string SetCurrentGainCommand = "GainCoordination.SetCurrentCompressorGain";

        /// <summary>
        /// Commit the Satisfy Progress Value from the UI to the DomainNode
        /// </summary>
        public const string CommitProgressCommand = "Satisfy.CommitSatisfyProgress";
    }
}
