namespace CyveZo.Fuse.FittingRules
{
    /// <summary>
    /// Names the three target curves a compression mode is converted between, softest first.
    /// </summary>
    public static class CompressionModeConverter
    {
        public enum CurveInputLevel
        {
            Soft,
            Medium,
            Loud
        }
    }
}
