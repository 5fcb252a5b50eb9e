namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// Constant values for in situ measurement.
    /// </summary>
    public static class InSituConstants
    {
        /// <summary>
        /// Negative duration marks manual timing rather than a real length.
        /// </summary>
        public const double ManualDuration = -1;
        /// <summary>
        /// Upper limit for a duration value.
        /// </summary>
        public const double MaxDuration = 6;
        public const double LagCorrection = 800;
        public const double HalfSecond = 0.5;
    }
}
