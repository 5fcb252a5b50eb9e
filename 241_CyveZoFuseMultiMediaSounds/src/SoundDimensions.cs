namespace CyveZo.Fuse.MultiMediaSounds
{
    using System.Collections.ObjectModel;
    using System.Linq;

    using CyveZo.Fuse.DomainSupport;

    /// <summary>
    /// Class represents sound dimension collection.
    /// </summary>
    public class SoundDimensions : DomainBase
    {
        /// <summary>
        /// The instance variable of SoundDimensions class.
        /// </summary>
        private static SoundDimensions soundDimensionsInstance;

        /// <summary>
        /// The list is null until a caller assigns it. GetDimensionById throws before that.
        /// </summary>
        private ObservableCollection<SoundDimension> m_SoundDimensionsList = null;

        /// <summary>
        /// Default private constructor of SoundDimensions class. Called internally.
        /// </summary>
        private SoundDimensions()
        { }

        #region public Properties

        /// <summary>
        /// Gets the MultiMedia.SoundDimensionsInstance property.
        /// This instance object of the SoundDimensions class can be
        /// used to access the list of sound dimensions that are available.
        /// </summary>
        public static SoundDimensions SoundDimensionsInstance
        {
            get
            {
                if (soundDimensionsInstance == null)
                {
                    // The instance is created on first read. The constructor is private, so this
                    // property is the only way to obtain one.
                    soundDimensionsInstance = new SoundDimensions();
                }

                return soundDimensionsInstance;
            }
        }

        /// <summary>
        /// Gets or sets SoundDimensionsList of CyveZo.Fuse.MultiMedia namespace.
        /// This list holds all the sound dimensions that are available.
        /// </summary>
        public ObservableCollection<SoundDimension> SoundDimensionsList
        {
            get
            {
                return this.m_SoundDimensionsList;
            }

            set
            {
                // Assigning replaces the whole collection. Handlers attached to the previous
                // ObservableCollection stay on that old object.
                this.m_SoundDimensionsList = value;
            }
        }
        #endregion

        /// <summary>
        /// Get dimension for the corresponding dimensionID using lambda expointment
        /// </summary>
        /// <param name="dimensionID"></param>
        /// <returns>SoundDimension</returns>
        public SoundDimension GetDimensionById(int dimensionID)
        {
            // ToList copies the collection into a new List on every call. It returns the first
            // dimension with the id, or null.
            return this.SoundDimensionsList.ToList().Find(sd => sd.ID == dimensionID);
        }
    }
}
