using System.Collections.Generic;

namespace CyveZo.Fuse3.MultiMedia.Interfaces
{
    /// <summary>
    /// The counseling sounds and the dimensions they are sorted by.
    /// </summary>
    public interface IMultiMedia
    {
        List<ISound> Sounds { get; set; }

        List<ISoundDimension> SoundDimensions { get; set; }

        bool LoadSoundFiles();

        bool LoadSoundFiles(bool isCommon, bool isSpecific);

        ISound GetSoundById(int soundID);

        ISoundDimension GetDimensionById(Common.SoundDimensionModes dimensionType);

        ISoundDimension GetDimensionByName(string key);
    }
}
