/*
 * Describes one selectable value of a sound dimension: its ID, key, name and the dimension mode it
 * belongs to.
 */
using CyveZo.Fuse3.MultiMedia.Interfaces;
using Common = CyveZo.Fuse3.MultiMedia.Interfaces.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.MultiMedia;

public class SoundDimensionValue : ISoundDimensionValue
{
    #region Constructors
    public SoundDimensionValue() { }
    public SoundDimensionValue(int soundDimensionValueID)
    {
        ID = soundDimensionValueID;
    }
    #endregion Constructors

    #region ISoundDimensionValue Members

    public int ID {
        get => _ID;
        set
        {
            _ID = value;
        }
    }

    public string Key {
        get => _Key;
        set => _Key = value;
    }

    public ObjectName Name {
        get => _Name;
        set => _Name = value;
    }

    #endregion ISoundDimensionValue Members

    #region Private member variables
    private int _ID;
    /// <summary>
    /// Key starts empty instead of null, so key comparisons against an unset value compare with "".
    /// </summary>
    private string _Key = string.Empty;
    private ObjectName _Name;
    #endregion Private member variables
    /// <summary>
    /// Links this value back to its dimension mode. When it is not set, it holds the enum's zero
    /// value.
    /// </summary>
    public Common.SoundDimensionModes Dimension {
        get => _Dimension;
        set => _Dimension = value;
    }

    private Common.SoundDimensionModes _Dimension;
}
