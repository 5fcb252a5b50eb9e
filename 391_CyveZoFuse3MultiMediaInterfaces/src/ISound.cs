using System.Collections.Generic;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.MultiMedia.Interfaces
{
    /// <summary>
    /// One sound file with the dimension values it is filed under.
    /// </summary>
    public interface ISound
    {
        string ValueToSort { get; set; }
        int ID { get; set; }
        ObjectName Name { get; set; }
        Common.SoundDimensionModes Dimension { get; set; }
        Common.SoundDimensionOptions DimensionValue { get; set; }
        string Language { get; set; }
        List<System.Enum> Dimensions { get; set; }
        List<System.Enum> DimensionValues { get; set; }
        List<string> Environments { get; set; }
        string FilePath { get; set; }
        string PicturePath { get; set; }
        float MinimumIntensity { get; set; }
        float MaximumIntensity { get; set; }
        float AverageIntensity { get; set; }
        List<int> RelatedSounds { get; set; }
    }
}
