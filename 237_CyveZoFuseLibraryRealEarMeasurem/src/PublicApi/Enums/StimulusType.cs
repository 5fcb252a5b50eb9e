/*
 * The plain stimuli take 0 to 3 implicitly, and the modulated variants jump to 9, 10 and 11,
 * leaving 4 to 8 unused.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums
{
    public enum StimulusType
    {
        Sine,
        WhiteNoise,
        SpeechNoise,
        UserDefinedNoise,
        ModulatedWhiteNoise = 9,
        ModulatedSpeechNoise = 10,
        ModulatedUserDefinedNoise = 11,

    }
}
