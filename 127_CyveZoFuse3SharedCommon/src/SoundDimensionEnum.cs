using System;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// The values are distinct bits, so dimensions can be OR-combined.
    /// </summary>
    [Flags]
    [Obsolete("Use CyveZo.Fuse3.MultiMedia.Interfaces.Common.SoundDimensionModes")]
    public enum SoundDimensionEnum : int
    {
        /// <summary>
        /// Sound will be categorized as being either speech or as some other sound such as streaming speech, environment sounds or music
        /// </summary>
        SoundCategory = 1,
        /// <summary>
        /// Sound will be categorized as being high, medium or low in regards to frequency content
        /// </summary>
        SoundFrequency = 2,
        /// <summary>
        /// Sound will categorized as softly, average or loud in regards to sound level.
        /// </summary>
        SoundIntensity = 4
    }
}
