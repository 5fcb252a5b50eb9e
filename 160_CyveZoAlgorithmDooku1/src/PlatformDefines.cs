namespace CyveZo.Algorithm.Dooku1
{
    public static class PlatformDefines
    {
        public const string PlatformName = "Dooku1";

        public const int SampleRate = 20833; // IMPORTANT: When this constant is changed, some properties may need a new default. Search for "PropertyAttribute" to find these.

        /// <summary>
        /// One FFT of 128 samples spans four blocks of 32.
        /// </summary>
        public const int BlockSize = 32;
        public const int FftSize = 128;
    }
}
