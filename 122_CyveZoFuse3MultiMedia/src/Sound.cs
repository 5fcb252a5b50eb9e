/*
 * Plain data holder for one sound: its ID, names, dimension settings, environments, file paths,
 * intensity range and IDs of related sounds.
 */
using System.Collections.Generic;
using CyveZo.Fuse3.MultiMedia.Interfaces;
using Common = CyveZo.Fuse3.MultiMedia.Interfaces.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.MultiMedia;

public class Sound : ISound
{
    public string ValueToSort { get; set; }
    public int ID { get; set; }
    public ObjectName Name { get; set; }
    public Common.SoundDimensionModes Dimension { get; set; }
    public Common.SoundDimensionOptions DimensionValue { get; set; }
    public string Language { get; set; }
    public List<System.Enum> Dimensions { get; set; }
    public List<System.Enum> DimensionValues { get; set; }
    public List<string> Environments { get; set; }
    public string FilePath { get; set; }
    public string PicturePath { get; set; }

    public float MinimumIntensity { get; set; }
    public float MaximumIntensity { get; set; }
    public float AverageIntensity { get; set; }
    public List<int> RelatedSounds { get; set; }
    #region Constructors
    /// <summary>
    /// This constructor leaves the intensities at 0 and every list property null.
    /// </summary>
    public Sound()
    {
    }

    /// <summary>
    /// A sound created by ID starts with all three intensities at -1 instead of 0, and its lists
    /// are still null.
    /// </summary>
    public Sound(int soundId)
    {
        ID = soundId;
        MinimumIntensity = -1;
        MaximumIntensity = -1;
        AverageIntensity = -1;
    }
    #endregion
}
