/*
 * Ten string constants, each value identical to its member name. Because they are const, callers
 * embed the value at compile time, so a changed value reaches those callers only after they are
 * rebuilt.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class EarToEarUIFeaturesNames
    {
        public const string ProgramSynchronization = "ProgramSynchronization";
        public const string EVFTSynchronization = "EVFTSynchronization";
        /// <summary>
        /// From here on, every member name and value ends in State, unlike the two synchronization
        /// entries above.
        /// </summary>
        public const string BinauralDirectionalityState = "BinauralDirectionalityState";
        public const string SpatialHearingLiteState = "SpatialHearingLiteState";
        public const string FrontOrUltraFocusState = "FrontOrUltraFocusState";
        public const string VolumeState = "VolumeState";
        public const string TSGState = "TSGState";
        public const string SoftSwitchingState = "SoftSwitchingState";
        public const string AcousticPhoneState = "AcousticPhoneState";
        public const string AcceptanceManagerState = "AcceptanceManagerState";

    }
}
