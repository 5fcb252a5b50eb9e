/*
 * Lists the string keys for EVFT volume and gain-depth limits, the gain-depth lists, mode and
 * synchronization, each prefixed 'EVFT.'; the two list keys add a further 'Volume.' or 'PNR.'
 * segment.
 */
namespace CyveZo.Fuse.Common
{
    public class EVFTFeatureIds
    {
        public const string EVFTMaxVolumeVal = "EVFT.VolumesMaximumValue";
        public const string EVFTMinVolumeVal = "EVFT.VolumesMinimumValue";
        public const string EVFTMaxPNRVal = "EVFT.GainDepthMaximumValue";
        public const string EVFTMinPNRVal = "EVFT.GainDepthMinimumValue";
        public const string EVFTVolumeGainDepths = "EVFT.Volume.GainDepths";
        public const string EVFTPNRGainDepths = "EVFT.PNR.GainDepths";
        public const string EVFTMode = "EVFT.Mode";
        public const string EVFTSynchronized = "EVFT.Synchronized";
    }
}
