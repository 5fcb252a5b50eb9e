namespace CyveZo.Fuse2.AdvancedFeatures
{
    /// <summary>
    /// The feature ids the advanced features page treats apart (the comfort features TSG locks).
    /// </summary>
    internal static class EvoConstants
    {
        internal static class ComfortFeatureIds
        {
            public const string RefinedMicUse = "RefinedMicUse";
            public const string SensitivityFactor = "SensitivityFactor";
            public const string MicDynamicSetting = "MicDynamicSetting";
            public const string DirectionalFactor = "DirectionalFactor";
        }
    }
}
