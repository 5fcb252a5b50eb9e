using System;

namespace CyveZo.Fuse3.Shared.Common
{
    [Flags]
    [Obsolete("Use CyveZo.Fuse3.MultiMedia.Interfaces.Common.SoundDimensionOptions")]
    public enum SoundDimensionValueEnum : int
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
        LowFrequency = 128, // Low Frequency only contains energy up to 200 Hz
        Broadband = 256, // Broadband contains energy across the band which includes 200 - 3000 and possibly extends out beyond that

        //Intensity
        AllIntensities = 512,
        SoftSounds = 1024,
        AverageSounds = 2048,
        LoudSounds = 4096
    }
}
