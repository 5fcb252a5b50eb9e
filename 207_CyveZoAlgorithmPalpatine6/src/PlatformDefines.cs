namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// Defines of different platform specific values
    /// </summary>
    public static class PlatformDefines
    {
        /// <summary>
        /// The common sample rate in the entire Palpatine6 platform
        /// </summary>
        public const int SampleRate = 15625;

        /// <summary>
        /// Platform name used for platform mapping
        /// </summary>
        public static string PlatformName = "Palpatine6";
    }
}
