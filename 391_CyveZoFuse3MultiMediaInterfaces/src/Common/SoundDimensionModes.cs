using System;

namespace CyveZo.Fuse3.MultiMedia.Interfaces.Common
{
    /// <summary>
    /// The dimensions a sound is sorted by; the values are distinct bits, so dimensions can be
    /// OR-combined (the SDM masks of the multimedia files).
    /// </summary>
    [Flags]
    public enum SoundDimensionModes : int
    {
        Category = 1,
        Frequency = 2,
        Intensity = 4
    }

    /// <summary>
    /// The values of the sound dimensions (the SDMV masks of the multimedia files).
    /// </summary>
    [Flags]
    public enum SoundDimensionOptions : int
    {
        //Sound Category
        AllSounds = 1,
        Speech = 2,
        SpeechAndSounds = 4,
        Music = 8,
        Environment = 16,

        //Frequency
        AllFrequencies = 32,
        HighFrequencies = 64,
        LowFrequency = 128,
        Broadband = 256,

        //Intensity
        AllIntensities = 512,
        SoftSounds = 1024,
        AverageSounds = 2048,
        LoudSounds = 4096
    }
}
