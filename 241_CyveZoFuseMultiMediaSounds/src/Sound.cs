namespace CyveZo.Fuse.MultiMediaSounds
{
    using System;
    using System.Collections.Generic;

    using CyveZo.Fuse.Common;

    /// <summary>
    /// Class holds additional information about sound
    /// </summary>
    public class Sound
    {
        /// <summary>
        /// Constructor of type Sound
        /// </summary>
        public Sound()
        {
        }

        /// <summary>
        /// Constructor of type Sound which sets value of soundId to current sound.
        /// </summary>
        /// <param name="soundId"></param>
        public Sound(int soundId)
        {
            // Only this constructor sets the intensities to -1. The parameterless one leaves them
            // at 0. Both constructors leave Name, Dimensions, DimensionValues, Environments,
            // RelatedSounds and all strings null.
            this.ID = soundId;
            // The minimum, maximum and average all start at -1 together. A sound from this
            // constructor therefore reads -1, not 0, until a value is assigned.
            this.MinimumIntensity = -1f;
            this.MaximumIntensity = -1f;
            // Readers of the intensities have to allow for both starting values, because either
            // constructor may have been used.
            this.AverageIntensity = -1f;
        }

        /// <summary>
        /// Holds sound value to be sorted by
        /// </summary>
        public string ValueToSort { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the sound.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets names of the sound eg. Name, Description, Help etc.
        /// </summary>
        public ObjectName Name { get; set; }

        /// <summary>
        /// Single dimension this sound belongs to
        /// </summary>
        public SoundDimensionEnum Dimension { get; set; }

        /// <summary>
        /// Single dimension value of this sound
        /// </summary>
        public SoundDimensionValueEnum DimensionValue { get; set; }

        /// <summary>
        /// Sound file languages such as English (America), Danish (Denmark) etc.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Loudness dimensions to which sound file belongs.
        /// </summary>
        public List<Enum> Dimensions { get; set; }

        /// <summary>
        /// Loudness dimensions values of specified loudness dimension
        /// </summary>
        public List<Enum> DimensionValues { get; set; }

        /// <summary>
        /// Contains a list of environments in which this sound should be available. Environments are the ones that have common and specific sound files. That is 
        /// normal,custom etc. It will completely ignore predefined environment eg Groups and Sets and all that.
        /// </summary>
        public List<string> Environments { get; set; }

        /// <summary>
        /// Gets or sets the sound file path.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the picture path.
        /// </summary>
        public string PicturePath { get; set; }

        /// <summary>
        /// Gets or sets the minimum intensity.
        /// </summary>
        public float MinimumIntensity { get; set; }

        /// <summary>
        /// Gets or sets the maximum intensity.
        /// </summary>
        public float MaximumIntensity { get; set; }

        /// <summary>
        /// Gets or sets the average intensity.
        /// </summary>
        public float AverageIntensity { get; set; }

        /// <summary>
        /// Gets or sets the related sounds' identifiers.
        /// </summary>
        /// <remarks>
        /// Use this if there are multiple pictures attached to a sound.
        /// </remarks>
        public List<int> RelatedSounds { get; set; }
    }
}
