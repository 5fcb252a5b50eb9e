/*
 * Maps each of seven sound environment categories to a short decibel-range text, such as "< 50dB"
 * for Quiet, held only as strings with no numeric value.
 */
namespace CyveZo.Fuse.ADLEVFTCommon
{
    public static class ClassifierMeaningsConst
    {
        public const string Quiet = "< 50dB";
        public const string SpeechSoft = "< 60dB";
        public const string SpeechLoud = "> 60dB";
        public const string SpeechNoiseMod = "< 70dB";
        public const string SpeechNoiseLoud = "> 70dB";
        public const string NoiseModerate = "< 80dB";
        public const string NoiseLoud = "> 80dB";
    }
}
