namespace CyveZo.Fuse2.Noah4Host
{
    /// <summary>
    /// Frequencies (Hz) of the curves the host reads from the office system.
    /// </summary>
    internal static class CurveConstants
    {
        /// <summary>
        /// The frequencies a measured RECD or REUG is read at: those the DSL rule takes them at,
        /// extended bandwidth included.
        /// </summary>
        public static readonly short[] RealEarMeasurementFrequencies = { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
    }
}
