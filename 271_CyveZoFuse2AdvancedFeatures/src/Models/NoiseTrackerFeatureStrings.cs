using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.AdvancedFeatures.Models
{
    /// <summary>
    /// The environment fine tuner's feature and value ids the noise tracker reads; the noise
    /// reduction range's bounds by their own names.
    /// </summary>
    public static class FittingEVFTServiceStrings
    {
        public const string EVFTClassifiers = FeatureIDs.EVFTPNRGainDepths;
        public const string EVFTMinValue = nameof(EVFTMinValue);
        public const string EVFTMaxValue = nameof(EVFTMaxValue);
        public const string FittingMode = FeatureIDs.EvftMode;
        public const string VolAndPnrMode = FeatureValueIDs.EVFT2Mode_VolumeAndPNR;
    }

    /// <summary>
    /// The noise tracker's and the tinnitus sound generator's feature and value ids.
    /// </summary>
    public static class FittingBHTServiceStrings
    {
        public const string NoiseTracker = FeatureIDs.NoiseTracker;
        public const string PerEnvValue = FeatureValueIDs.NoiseTracker_PerEnv;
        public const string OffValue = FeatureValueIDs.NoiseTracker_Off;
        public const string MildValue = FeatureValueIDs.DFSMild;
        public const string MediumValue = FeatureValueIDs.Medium;
        public const string StrongValue = FeatureValueIDs.Strong;
        public const string VeryStrongValue = FeatureValueIDs.VeryStrong;
        public const string TSGEnabled = FeatureIDs.TsgEnabled;
        public const string TSGMicEnabled = FeatureIDs.TsgMicEnabled;
        public const string TSGRemoteControlMute = FeatureIDs.TSGRemoteMute;
    }
}
