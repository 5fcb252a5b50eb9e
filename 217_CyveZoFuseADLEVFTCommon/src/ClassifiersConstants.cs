/*
 * Builds classifier keys from a prefix, "Vol." or "PNR.", followed by an environment name.
 * VolumeClassifierKeys and PNRClassifierKeys each list seven environments, from Quiet to
 * NoiseLoud. Classifiers repeats the four speech entries of each prefix with identical strings, so
 * a string comparison treats Classifiers.VolSpeechSoft and VolumeClassifierKeys.SpeechSoft as the
 * same key.
 */
namespace CyveZo.Fuse.ADLEVFTCommon
{
    /// <summary>
    /// Holds no Quiet or pure noise keys, so code that needs all seven environments must use
    /// VolumeClassifierKeys or PNRClassifierKeys instead.
    /// </summary>
    public static class Classifiers
    {
        public const string VolSpeechSoft = "Vol.SpeechSoft";
        public const string VolSpeechLoud = "Vol.SpeechLoud";
        public const string PNRSpeechSoft = "PNR.SpeechSoft";
        public const string PNRSpeechLoud = "PNR.SpeechLoud";

        public const string VolSpeechNoiseMod = "Vol.SpeechNoiseModerate";
        public const string VolSpeechNoiseLoud = "Vol.SpeechNoiseLoud";
        public const string PNRSpeechNoiseMod = "PNR.SpeechNoiseModerate";
        public const string PNRSpeechNoiseLoud = "PNR.SpeechNoiseLoud";
    }

    public static class VolumeClassifierKeys
    {
        public const string Quiet = "Vol.Quiet";
        public const string SpeechSoft = "Vol.SpeechSoft";
        public const string SpeechLoud = "Vol.SpeechLoud";
        public const string SpeechNoiseMod = "Vol.SpeechNoiseModerate";
        public const string SpeechNoiseLoud = "Vol.SpeechNoiseLoud";
        public const string NoiseModerate = "Vol.NoiseModerate";
        public const string NoiseLoud = "Vol.NoiseLoud";
    }

    public static class PNRClassifierKeys
    {
        public const string Quiet = "PNR.Quiet";
        public const string SpeechSoft = "PNR.SpeechSoft";
        public const string SpeechLoud = "PNR.SpeechLoud";
        public const string SpeechNoiseMod = "PNR.SpeechNoiseModerate";
        public const string SpeechNoiseLoud = "PNR.SpeechNoiseLoud";
        public const string NoiseModerate = "PNR.NoiseModerate";
        public const string NoiseLoud = "PNR.NoiseLoud";
    }
}
