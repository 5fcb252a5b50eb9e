/*
 * Holds one shared observable list of sound dimensions, created lazily on the first read of
 * SoundDimensionsInstance, with a lookup by dimension ID.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Fuse3.MultiMedia.Interfaces;

namespace CyveZo.Fuse3.MultiMedia;

public class SoundDimensions : ISoundDimensions
{
    #region Public
    public static SoundDimensions SoundDimensionsInstance
    {
        get
        {
            // The instance is built on the first read, and every later read returns that same
            // object.
            if (_SoundDimensionsInstance == null)
            {
                _SoundDimensionsInstance = new SoundDimensions();
            }
            return _SoundDimensionsInstance;
        }
    }

    public ObservableCollection<ISoundDimension> SoundDimensionsList {
        get => _SoundDimensionsList;
        set => _SoundDimensionsList = value;
    }

    public ISoundDimension GetDimensionById(int dimensionID)
    {
        // ToList copies the collection before Find searches it. SoundDimensionsList must be set
        // first, or ToList throws ArgumentNullException.
        return SoundDimensionsList.ToList().Find(sd => sd.ID == dimensionID);
    }

    #endregion Public

    #region Constructors
    /// <summary>
    /// The constructor is private, so instances can only come from the static property.
    /// </summary>
    private SoundDimensions() { }
    #endregion Constructors


    #region Private member variables
    private static SoundDimensions _SoundDimensionsInstance;

    /// <summary>
    /// This list stays null until a caller assigns it.
    /// </summary>
    ObservableCollection<ISoundDimension> _SoundDimensionsList; //Contain the SoundDimension list
    #endregion Private member variables
}
