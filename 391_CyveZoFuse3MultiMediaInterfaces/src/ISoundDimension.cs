using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.MultiMedia.Interfaces
{
    /// <summary>
    /// A dimension sounds are sorted by, with its values and the one selected.
    /// </summary>
    public interface ISoundDimension
    {
        int ID { get; set; }
        string Key { get; set; }
        ObjectName Name { get; set; }
        List<ISoundDimensionValue> Values { get; set; }
        ISoundDimensionValue Value { get; set; }

        ISoundDimensionValue GetDimensionValueByName(string dmvName);

        ISoundDimensionValue GetDimensionValueById(Common.SoundDimensionOptions dmvType);
    }

    /// <summary>
    /// One value of a sound dimension.
    /// </summary>
    public interface ISoundDimensionValue
    {
        int ID { get; set; }
        string Key { get; set; }
        ObjectName Name { get; set; }
        Common.SoundDimensionModes Dimension { get; set; }
    }

    /// <summary>
    /// The list of sound dimensions.
    /// </summary>
    public interface ISoundDimensions
    {
        ObservableCollection<ISoundDimension> SoundDimensionsList { get; set; }

        ISoundDimension GetDimensionById(int dimensionID);
    }
}
