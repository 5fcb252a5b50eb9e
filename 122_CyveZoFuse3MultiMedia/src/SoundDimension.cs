/*
 * Represents one sound dimension with an ID, key, name, its list of possible values and one chosen
 * value. It also offers lookups into that value list by key or by option enum.
 */
using System.Collections.Generic;
using CyveZo.Fuse3.MultiMedia.Interfaces;
using Common = CyveZo.Fuse3.MultiMedia.Interfaces.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.MultiMedia;

public class SoundDimension : ISoundDimension
{
    #region Constructors
    public SoundDimension() { }
    public SoundDimension(int soundDimensionID)
    {
        ID = soundDimensionID;
    }
    #endregion Constructors

    #region ISoundDimension Members
    public int ID {
        get => _ID;
        set => _ID = value;
    }

    public string Key {
        get => _Key;
        set => _Key = value;
    }

    public ObjectName Name {
        get => _Name;
        set => _Name = value;
    }

    public List<ISoundDimensionValue> Values {
        get => _Values;
        set => _Values = value;
    }

    public ISoundDimensionValue Value {
        get => _Value;
        set => _Value = value;
    }

    /// <summary>
    /// Values must be set before this is called. Find returns the first value whose Key equals
    /// dmvName, or null if none does.
    /// </summary>
    public ISoundDimensionValue GetDimensionValueByName(string dmvName)
    {
        return Values.Find(sdv => sdv.Key == dmvName);
    }

    public ISoundDimensionValue GetDimensionValueById(Common.SoundDimensionOptions dmvType)
    {
        // The option enum is cast to int, so each value's ID must equal its SoundDimensionOptions
        // number to be found.
        var dimensionValueID = (int)dmvType;
        return Values.Find(sdv => sdv.ID == dimensionValueID);
    }
    #endregion ISoundDimension Members

    #region Private member variables
    private int _ID;
    /// <summary>
    /// Key starts as an empty string, not null, so a new dimension never matches a null key in
    /// GetDimensionByName.
    /// </summary>
    private string _Key = string.Empty;
    private ObjectName _Name;
    private List<ISoundDimensionValue> _Values;
    private ISoundDimensionValue _Value;
    #endregion Private member variables
}
