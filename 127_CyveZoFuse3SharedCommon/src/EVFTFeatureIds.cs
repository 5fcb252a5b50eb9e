/*
 * Dotted feature path strings, each starting with "EVFT.", name the volume and gain depth limits,
 * the gain depth lists, the mode and the synchronization flag.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class EVFTFeatureIds  /* IrFeature */
    {
        public const string EVFTMaxVolumeVal = "EVFT.VolumesMaximumValue";
        public const string EVFTMinVolumeVal = "EVFT.VolumesMinimumValue";
        /// <summary>
        /// The PNR-named limit constants map to GainDepth paths, while only EVFTPNRGainDepths uses
        /// PNR in its value.
        /// </summary>
        public const string EVFTMaxPNRVal = "EVFT.GainDepthMaximumValue";
        public const string EVFTMinPNRVal = "EVFT.GainDepthMinimumValue";
        public const string EVFTVolumeGainDepths = "EVFT.Volume.GainDepths";
        public const string EVFTPNRGainDepths = "EVFT.PNR.GainDepths";
        public const string EVFTMode = "EVFT.Mode";
        public const string EVFTSynchronized = "EVFT.Synchronized";
    }
}
