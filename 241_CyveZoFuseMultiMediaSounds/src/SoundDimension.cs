namespace CyveZo.Fuse.MultiMediaSounds
{
    using System.Collections.Generic;

    using CyveZo.Fuse.Common;

    /// <summary>
    /// Class represents sound dimensions
    /// </summary>
    public class SoundDimension
    {
        private int _ID;
        /// <summary>
        /// Key starts as string.Empty, not null, so GetDimensionByName(null) never matches a
        /// freshly built dimension.
        /// </summary>
        private string _Key = string.Empty;
        private ObjectName _Name;
        /// <summary>
        /// Values stays null under both constructors. GetDimensionValueByName and
        /// GetDimensionValueById throw until it is assigned.
        /// </summary>
        private List<SoundDimensionValue> _Values;
        /// <summary>
        /// Value is held apart from Values. Nothing here requires it to be one of the entries in
        /// Values.
        /// </summary>
        private SoundDimensionValue _Value;

        public SoundDimension()
        { }

        public SoundDimension(int soundDimensionID)
        {
            this.ID = soundDimensionID;
        }

        #region properties
        /// <summary>
        /// Gets or sets ID
        /// </summary>
        public int ID
        {
            get
            {
                return _ID;
            }

            set
            {
                _ID = value;
            }
        }

        /// <summary>
        /// Gets or sets Key
        /// </summary>
        public string Key
        {
            get
            {
                return this._Key;
            }

            set
            {
                this._Key = value;
            }
        }

        /// <summary>
        /// Gets or sets Name
        /// </summary>
        public ObjectName Name
        {
            get
            {
                return this._Name;
            }

            set
            {
                this._Name = value;
            }
        }

        /// <summary>
        /// Gets or sets values
        /// </summary>
        public List<SoundDimensionValue> Values
        {
            get
            {
                return this._Values;
            }

            set
            {
                this._Values = value;
            }
        }

        /// <summary>
        /// Gets or sets Value
        /// </summary>
        public SoundDimensionValue Value
        {
            get
            {
                return this._Value;
            }
            set
            {
                this._Value = value;
            }
        }
        #endregion

        /// <summary>
        /// Gets dimension by passed name.
        /// </summary>
        /// <param name="dmvName">name of the dimension</param>
        /// <returns>SoundDimensionValues</returns>
        public SoundDimensionValue GetDimensionValueByName(string dmvName)
        {
            // The comparison is ordinal and case-sensitive. The first matching key wins, and null
            // comes back when none matches.
            return this.Values.Find(sdv => sdv.Key == dmvName);
        }

        /// <summary>
        /// Gets the Id of particular sound dimension value
        /// </summary>
        /// <param name="dmvType"></param>
        /// <returns></returns>
        public SoundDimensionValue GetDimensionValueById(Common.SoundDimensionValueEnum dmvType)
        {
            // The enum's underlying integer is compared with SoundDimensionValue.ID, so the
            // numbering must match the loaded values.
            int dimensionValueID = (int)dmvType;
            return this.Values.Find(sdv => sdv.ID == dimensionValueID);
        }
    }
}
