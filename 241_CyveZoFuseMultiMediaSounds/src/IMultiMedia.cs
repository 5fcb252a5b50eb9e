namespace CyveZo.Fuse.MultiMediaSounds
{
    using System.Collections.Generic;

    /// <summary>
    /// Interface for multimedia object
    /// </summary>
    public interface IMultiMedia
    {
        /// <summary>
        /// Gets or sets the Sounds.
        /// </summary>
        List<Sound> Sounds { get; set; }

        /// <summary>
        /// Gets or sets the SoundDimensions.
        /// </summary>
        List<SoundDimension> SoundDimensions { get; set; }

        /// <summary>
        /// Gets the sound.
        /// </summary>
        /// <param name="soundID"></param>
        /// <returns></returns>
        Sound GetSoundById(int soundID);

        /// <summary>
        /// Gets the sound.
        /// </summary>
        /// <param name="dimensionType"></param>
        /// <returns></returns>
        SoundDimension GetDimensionById(Common.SoundDimensionEnum dimensionType);

        /// <summary>
        /// Get the dimension with the corresponding key
        /// </summary>
        /// <param name="key"></param>
        /// <returns>SoundDimension</returns>
        SoundDimension GetDimensionByName(string key);
    }
}
