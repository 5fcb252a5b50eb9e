/*
 * Holds one value of a sound dimension as a plain record of ID, key, name and owning dimension,
 * with no checks in any setter; SoundDimension looks these up in its Values list by Key or by ID.
 */
namespace CyveZo.Fuse.MultiMediaSounds
{
    using CyveZo.Fuse.Common;

    /// <summary>
    /// Class represents values of a sound dimension
    /// </summary>
    public class SoundDimensionValue
    {
        #region variables

        /// <summary>
        /// SoundDimension.GetDimensionValueById compares this with the integer of a
        /// SoundDimensionValueEnum, so a value is only found that way when its ID matches that
        /// enum's number.
        /// </summary>
        private int m_ID;

        /// <summary>
        /// m_Key
        /// </summary>
        private string m_Key = string.Empty;

        private ObjectName m_Name;

        private SoundDimensionEnum m_Dimension;
        #endregion

        #region constructors

        public SoundDimensionValue()
        { }

        /// <summary>
        /// Sets only ID; Key stays an empty string and Name and Dimension keep their default
        /// values.
        /// </summary>
        public SoundDimensionValue(int soundDimensionValueID)
        {
            this.ID = soundDimensionValueID;
        }
        #endregion

        #region properties
        public int ID
        {
            get
            {
                return m_ID;
            }
            set
            {
                m_ID = value;
            }
        }

        /// <summary>
        /// Get or set the key of the Sound dimension
        /// </summary>
        public string Key
        {
            get
            {
                return this.m_Key;
            }

            set
            {
                this.m_Key = value;
            }
        }

        public ObjectName Name
        {
            get
            {
                return this.m_Name;
            }

            set
            {
                this.m_Name = value;
            }
        }

        /// <summary>
        /// Nothing here checks this against the SoundDimension whose Values list holds this value.
        /// </summary>
        public SoundDimensionEnum Dimension
        {
            get
            {
                return this.m_Dimension;
            }

            set
            {
                this.m_Dimension = value;
            }
        }
        #endregion
    }
}
