namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Each value is a dotted feature path or a recipe name sent as text, so renaming a constant is
    /// safe but changing its string alters what is addressed.
    /// </summary>
    public static class BleFeatureIds
    {
        #region Feature IDs

        /// <summary>
        /// Note the wind entry reads the actual reduction mode, while WindNoiseReductionRecipe
        /// below names the recipe.
        /// </summary>
        public const string WindNoiseReduction = "WindNoiseReduction.ActualReductionMode";
        public const string NoiseReduction = "Pnr.Mode";
        public const string BeamWidth = "Directionality.BeamwidthLevel";
        public const string BandSplitLevel = "Directionality.BandsplitLevel";
        public const string TsgAmplitudeAttenuation = "Tsg.AmplitudeModulationAttenuation";
        public const string TsgNaturalSound = "Tsg.NaturalSound";
        /// <summary>
        /// The low cut maps to the highpass cutoff and the high cut to the lowpass cutoff; swapping
        /// them would invert the filter edges.
        /// </summary>
        public const string TsgLowCut = "Tsg.HighpassCutoffFrequency";
        public const string TsgHighCut = "Tsg.LowpassCutoffFrequency";
        public const string ImpulseNoiseReduction = "ImpulseNoiseReductionModeRecipe";
        public const string WindNoiseReductionRecipe = "WindNoiseReductionModeRecipe";
        public const string DeepNeuralNetworkNoiseReductionMode = "XDeepNeuralNetworkNoiseReductionModeRecipe";

        #endregion
    }

    /// <summary>
    /// Unknown is first, so a default-initialised value is Unknown, not None.
    /// </summary>
    public enum BuildUpWarningStates
    {
        Unknown,
        None,//There is no warning to be displayed, dismissable or not
        MonoLeftWarning,//A mono left warning exists and must be displayed
        MonoRightWarning,//A mono right warning exists and must be displayed
        BinauralWarning//A binaural warning exists and must be displayed. This warning is still dimissable upon cold shutdown
    }
}
