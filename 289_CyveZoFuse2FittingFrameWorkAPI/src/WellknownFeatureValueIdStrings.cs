namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Feature value ids of the directional features' off values.
    /// </summary>
    internal static class WellknownFeatureValueIdStrings
    {
        public const string BandsplitLevelOff = "Off";
        public const string BeamWidthLevelOff = "Off";
        public const string BandsplitBassLevelOff = "Off";
    }
}
