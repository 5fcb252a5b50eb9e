/*
 * Maps one measured point of a curve: a frequency with its hearing level and masking level, plus
 * flags for a masked point and for no response. Its dirty state comes only from SADataLoader's
 * change tracking. Save inserts the row when it has no ID yet and updates it otherwise. The owning
 * curve writes its ID into CurveID before calling Save, and Delete raises OnDeleted so the curve
 * removes the point from its list.
 */
using System;
using CyveZo.Fuse.StandaloneDomain.Data;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace CyveZo.Fuse.StandaloneDomain
{
    [Table(Name = "TCurvePoint")]
    public class SAAudiogramCurvePoint : ISACurveItem, IStandaloneRecord, INotifyPropertyChanged
    {
        #region Local Constants
        /// <summary>
        /// Holds the point's property names as string constants. MaskLevel here is the property
        /// name, while its column is named Mask.
        /// </summary>
        private class LocalConstants
        {
            public const string Id = "ID";
            public const string CurveId = "CurveID";
            public const string HearingLevel = "HearingLevel";
            public const string Frequency = "Frequency";
            public const string MaskLevel = "MaskLevel";
            public const string NoResponse = "NoResponse";
            public const string MaskedPoint = "MaskedPoint";
        }
        #endregion

        #region Fields

        private SADataLoader _SADataLoader = SADataLoader.Instance;
        private int _ID;
        private int _CurveID;
        private int _HearingLevel;
        private int _Frequency;
        private int _MaskLevel;
        private bool _NoResponse;
        private bool _MaskedPoint;
        #endregion

        #region Properties

        public bool IsDirty
        {
            get
            {
                // A point has no child objects, so only the loader's change tracking counts.
                return _SADataLoader.HasChanges(this);
            }
        }

        /// <summary>
        /// The database generates ID on insert and syncs it back, which is why Save treats an ID of
        /// 0 or less as a new row.
        /// </summary>
        [Column(Name = "ID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, Storage = "_ID")]
        public int ID
        {
            get { return _ID; }
            private set { _ID = value; OnPropertyChanged("ID"); }
        }

        [Column(Name = "CurveID", DbType = "Int", Storage = "_CurveID")]
        public int CurveID
        {
            get { return _CurveID; }
            set { _CurveID = value; OnPropertyChanged("CurveID"); }
        }

        [Column(Name = "HearingLevel", DbType = "Int", Storage = "_HearingLevel")]
        public int HearingLevel
        {
            get { return _HearingLevel; }
            set { _HearingLevel = value; OnPropertyChanged("HearingLevel"); }
        }

        [Column(Name = "Frequency", DbType = "Int", Storage = "_Frequency")]
        public int Frequency
        {
            get { return _Frequency; }
            set { _Frequency = value; OnPropertyChanged("Frequency"); }
        }

        /// <summary>
        /// The MaskLevel property is stored in the column Mask.
        /// </summary>
        [Column(Name = "Mask", DbType = "Int", Storage = "_MaskLevel")]
        public int MaskLevel
        {
            get { return _MaskLevel; }
            set { _MaskLevel = value; OnPropertyChanged("MaskLevel"); }
        }

        /// <summary>
        /// These columns are not nullable, so new points store false unless a flag is set.
        /// </summary>
        [Column(Name = "NoResponse", DbType = "bit", CanBeNull = false, Storage = "_NoResponse")]
        public bool NoResponse
        {
            get { return _NoResponse; }
            set { _NoResponse = value; OnPropertyChanged("NoResponse"); }
        }

        [Column(Name = "MaskedPoint", DbType = "bit", CanBeNull = false, Storage = "_MaskedPoint")]
        public bool MaskedPoint
        {
            get { return _MaskedPoint; }
            set { _MaskedPoint = value; OnPropertyChanged("MaskedPoint"); }
        }
        #endregion

        #region Methods

        internal void Save()
        {
            // Unchanged points are skipped. A new point is inserted and an existing one updated,
            // never both in one call.
            if (this.IsDirty)
            {
                if (this.ID <= 0)
                {
                    _SADataLoader.AddData(this, true);
                }
                else
                {
                    _SADataLoader.UpdateData(this);
                }
            }
        }

        /// <summary>
        /// Removes the row and raises OnDeleted with null args. The curve's handler then takes the
        /// point out of CurvePoints.
        /// </summary>
        internal void Delete()
        {
            _SADataLoader.DeleteData(this);
            if (OnDeleted != null)
            {
                OnDeleted(this, null);
            }
        }

        internal void Reload()
        {
            // SAAudiogram.Reload reaches this through SAAudiogramCurve.Reload to undo edits on
            // every point.
            this._SADataLoader.ReloadData(this);
        }

        #endregion

        #region Event Handlers

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler OnDeleted;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                // Events, including IsDirty, fire only when a handler is attached.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                PropertyChanged(this, new PropertyChangedEventArgs("IsDirty"));
            }
        }

        #endregion

    }

}
