/*
 * Keeps the lists of sounds and sound dimensions for the program and fills them by passing itself
 * to the configuration manager's load call. Lookups search those lists by ID, enum value or key,
 * and return null when a list is unset or nothing matches. Dispose empties both lists but keeps
 * them in place.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.MultiMedia.Interfaces;
using Common = CyveZo.Fuse3.MultiMedia.Interfaces.Common;

namespace CyveZo.Fuse3.MultiMedia;

public class MultiMedia : IMultiMedia, IDisposable
{
    #region IMultiMedia Members
    public List<ISound> Sounds {
        get => _Sounds;
        set => _Sounds = value;
    }

    public List<ISoundDimension> SoundDimensions {
        get => _SoundDimensions;
        set => _SoundDimensions = value;
    }
    #endregion

    #region Private member variables
    private readonly IConfigMan _ConfigMan;
    private List<ISound> _Sounds;
    private List<ISoundDimension> _SoundDimensions;
    #endregion Private member variables

    #region Constructors
    /// <summary>
    /// The parameterless constructor leaves _ConfigMan null, so both LoadSoundFiles overloads then
    /// return false without loading anything.
    /// </summary>
    public MultiMedia() : this(null)
    {}

    public MultiMedia(IConfigMan configMan)
    {
        _ConfigMan = configMan;
    }
    #endregion Constructors
    #region Interface implementation
    public bool LoadSoundFiles()
    {
        var result = false;

        // The loader runs only when either list is null or empty. If both already hold items, this
        // returns false without loading, so false here does not always mean a failure.
        if (SoundDimensions == null || SoundDimensions.Count == 0
            || Sounds == null || Sounds.Count == 0) {
            // The null-conditional call together with ?? false turns a missing config manager into
            // false.
            result = _ConfigMan?.LoadMultiMediaFiles(this) ?? false;
        }
        return result;
    }

    public bool LoadSoundFiles(bool isCommon, bool isSpecific)
    {
        // Unlike the parameterless overload, this one always calls the loader, whatever the lists
        // already hold.
        return _ConfigMan?.LoadMultiMediaFiles(this, isCommon, isSpecific) ?? false;
    }


    public ISound GetSoundById(int soundID)
    {
        return Sounds?.Find(sd => sd.ID == soundID);
    }

    public ISoundDimension GetDimensionById(Common.SoundDimensionModes dimensionType)
    {
        if (SoundDimensions == null)
            return null;

        // The enum is cast to int and compared with ID, so dimension IDs must equal the
        // SoundDimensionModes values.
        var dimensionID = (int)dimensionType;
        return SoundDimensions.Find(ISoundDimension => ISoundDimension.ID == dimensionID);
    }

    public ISoundDimension GetDimensionByName(string key)
    {
        if (SoundDimensions == null)
            return null;

        return SoundDimensions.Find(ISoundDimension => ISoundDimension.Key == key);
    }
    public void Dispose()
    {
        // The lists are cleared, not nulled, so a later LoadSoundFiles() finds Count 0 and loads
        // again.
        SoundDimensions?.Clear();

        Sounds?.Clear();
    }
    #endregion Interface implementation
}
