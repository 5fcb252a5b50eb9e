namespace CyveZo.Fuse.MultiMediaSounds
{
    using System.Collections.Generic;
    using Fuse.Config;

    /// <summary>
    /// Class represents multimedia object root.
    /// </summary>
    public class MultiMedia : IMultiMedia
    {
        /// <summary>
        /// The padlock object.
        /// </summary>
        private
            static readonly object _Padlock = new object();

        /// <summary>
        /// The MultiMedia instance object.
        /// </summary>
        private
            static
            MultiMedia _MultiMediaInstance = new MultiMedia();

        /// <summary>
        /// The _Sounds.
        /// </summary>
        private List<Sound> _Sounds;

        /// <summary>
        /// The _SoundDimensions.
        /// </summary>
        private List<SoundDimension> _SoundDimensions;

        #region public properties

        /// <summary>
        /// Gets the current MultiMedia object
        /// </summary>
        public static MultiMedia MultiMediaInstance
        {
            get
            {
                // The lock covers only the read of the reference. The instance is created once by
                // the static field initializer, and the Sounds and SoundDimensions lists it holds
                // are not guarded by this lock.
                lock (_Padlock)
                {
                    return _MultiMediaInstance;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Sounds.
        /// </summary>
        public List<Sound> Sounds
        {
            get
            {
                return this._Sounds;
            }

            set
            {
                this._Sounds = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the SoundDimensions.
        /// </summary>
        public List<SoundDimension> SoundDimensions
        {
            get
            {
                return this._SoundDimensions;
            }

            set
            {
                this._SoundDimensions = value;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Main constructors of the MultiMedia Class
        /// </summary>
        public MultiMedia()
        {
        }

        #endregion

        /// <summary>
        /// Loads the sounds by uising default folder
        /// </summary>
        /// <returns></returns>
        public static bool LoadSoundFiles()
        {
            // All loading is done by ConfigMan.Instance, and its result is passed back unchanged.
            // Nothing in this class fills Sounds or SoundDimensions itself.
            return ConfigMan.Instance.LoadMultiMediaFiles();
        }

        /// <summary>
        /// Loads the sounds by uising folder specified in settings file.
        /// </summary>
        /// <param name="isCommon"></param>
        /// <param name="isSpecific"></param>
        /// <returns></returns>
        public static bool LoadSoundFiles(bool isCommon, bool isSpecific)
        {
            return ConfigMan.Instance.LoadMultiMediaFiles(isCommon, isSpecific);
        }

        /// <summary>
        /// Gets the sound.
        /// </summary>
        /// <param name="soundID"></param>
        /// <returns></returns>
        public Sound GetSoundById(int soundID)
        {
            // Sounds is not checked for null, so calling this before the list is set throws. It
            // returns null when no sound has the id, and the first match when ids repeat.
            return this.Sounds.Find(sd => sd.ID == soundID);
        }

        /// <summary>
        /// Gets the sound.
        /// </summary>
        /// <param name="dimensionType"></param>
        /// <returns></returns>
        public SoundDimension GetDimensionById(Common.SoundDimensionEnum dimensionType)
        {
            // The enum's underlying integer is compared with SoundDimension.ID, so enum members
            // must carry the same numbers as the loaded dimension IDs.
            int _DimensionID = (int)dimensionType;
            // There are two different misses. An unset list gives an empty dimension, but a set
            // list with no match gives null from Find.
            if(this.SoundDimensions!=null)
                return this.SoundDimensions.Find(sd => sd.ID == _DimensionID);
            return EmptySoundDimension();
        }

        /// <summary>
        /// Get the dimension with the corresponding key
        /// </summary>
        /// <param name="key"></param>
        /// <returns>SoundDimension</returns>
        public SoundDimension GetDimensionByName(string key)
        {
            // The key comparison is ordinal and case-sensitive. A null key matches only dimensions
            // whose Key was set to null, because Key defaults to string.Empty.
            if (this.SoundDimensions != null)
                return this.SoundDimensions.Find(sd => sd.Key == key);

            return EmptySoundDimension();
        }

        /// <summary>
        /// Returns an empty sound dimension with values as emptyList.
        /// </summary>
        private SoundDimension EmptySoundDimension()
        {
            // Values is an empty list here, so lookups on the result return null instead of
            // throwing. ID stays 0 and Key stays empty.
            return new SoundDimension { Values = new List<SoundDimensionValue>() };
        }
    }
}
