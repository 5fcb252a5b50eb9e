namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal static class MeasureConstants
    {
        public const short DefaultFrequency_1000 = 1000;
        public const short DefaultFrequency_8000 = 8000;
    }
}
