/*
 * Holds string identifiers in two shapes: five plain names for compressor gain and response-curve
 * data, and four dotted 'Group.Member' names whose prefix is GainCoordination, Satisfy or
 * DataLogging.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class SatisfyIds
    {
        public const string InitialCompressorGain = "InitialCompressorGain";
        public const string ReadInitialCompressorGain = "ReadInitialCompressorGain";
        public const string ReadCurrentCompressorGain = "ReadCurrentCompressorGain";
        public const string CurrentResponseCurve = "CurrentResponseCurve";
        public const string InitialResponseCurve = "InitialResponseCurve";

        public const string SetCurrentGainCommand = "GainCoordination.SetCurrentCompressorGain";
        public const string CommitProgressCommand = "Satisfy.CommitSatisfyProgress";
        /// <summary>
        /// SatisfyProgressPercentage uses the dotted form like the commands, though its identifier
        /// lacks 'Command'.
        /// </summary>
        public const string SatisfyProgressPercentage = "DataLogging.SatisfyProgressPercentage";
        public const string ReloadSatisfyCommand = "DataLogging.ReloadSatisfy";
    }
}
