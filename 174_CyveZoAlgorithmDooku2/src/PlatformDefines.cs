using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Platform defines.
    /// </summary>
    public static class PlatformDefines
    {
        /// <summary>
        /// Name of the platform.
        /// </summary>
        public const AlgoPackage PlatformName = AlgoPackage.Dooku2;

        /// <summary>
        /// The sample rate.
        /// </summary>
        public const int SampleRate = 20833;

        /// <summary>
        /// The block size.
        /// </summary>
        public const int BlockSize = 32;

        /// <summary>
        /// The FFT size.
        /// </summary>
        public const int FftSize = 128;
    }
}
