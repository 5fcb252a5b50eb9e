namespace CyveZo.Algorithm.Dooku3
{
    using CyveZo.XPlatform.BleIdentifier;

    /// <summary>
    /// Defines for platform
    ///
    ///
    /// @remarks Every new platform must have its own PlatformDefines file(s)
    /// </summary>
    public static class PlatformDefines
    {
        public const AlgoPackage PlatformName = AlgoPackage.Dooku3;

        /// <summary>
        /// Samples per second. One 32-sample block lasts about 1.54 ms.
        /// </summary>
        public const int SampleRate = 20_833;

        public const int BlockSize = 32;

        /// <summary>
        /// 128 samples, or four blocks, which is about 6.1 ms. Bins are about 163 Hz apart.
        /// </summary>
        public const int FftSize = BlockSize * 4;

        public const int NBands = 17; // currently not configurable - normally calculated from FftSize

        public const int NDirModesGeneral = 8;

        /// <summary>
        /// The general modes plus two, giving 10.
        /// </summary>
        public const int NDirModesDnn = NDirModesGeneral + 2;

        public const int NumberOfMixInPrograms = 4;
    }
}
