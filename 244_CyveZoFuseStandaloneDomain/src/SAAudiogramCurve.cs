/*
 * Maps one curve row of an audiogram, identified by curve type and ear side, and owns its points,
 * which load lazily from SADataLoader on first access. Save inserts the curve when it has no ID,
 * writes that ID into each point's CurveID, and then saves the points, so the points refer to an
 * existing curve row. Delete removes the points before the curve and raises OnDeleted, which the
 * owning audiogram uses to drop the curve from its list. Copy produces an unsaved duplicate whose
 * points carry the same measurements.
 */
using System;
using System.Linq;
using System.Data.Linq.Mapping;
using System.Collections.Generic;
using CyveZo.Fuse.StandaloneDomain.Data;
using CyveZo.Fuse.Common;
using System.ComponentModel;

namespace CyveZo.Fuse.StandaloneDomain
{
	[Table(Name="TCurve")]
	public class SAAudiogramCurve : ISAAudiogramItem, IStandaloneRecord, INotifyPropertyChanged
	{
		#region Fields
		
        /// <summary>
        /// Shared loader instance that tracks changes and performs each insert, update, delete and
        /// reload for this curve.
        /// </summary>
        private SADataLoader _SADataLoader = SADataLoader.Instance;
        private ObservableList<SAAudiogramCurvePoint> _CurvePoints;
        private int _ID;
        private int _AudiogramId;
        private int _CurveType;
        private int _EarSide;
        private bool _IsExpanded;
		private bool _IsSelected;
		
		#endregion

		#region Constructor
		
		public SAAudiogramCurve()
		{
		}
		
		#endregion

		#region Properties

        public ObservableList<SAAudiogramCurvePoint> CurvePoints
        {
            get
            {
                if (_CurvePoints == null)
                {
                    _CurvePoints = new ObservableList<SAAudiogramCurvePoint>();
                    // Subscribed before AddRange so points loaded from the store also get their
                    // OnPointDeleted handler.
                    _CurvePoints.ItemAdded += new EventHandler<DEventArgs>(OnPointAdded);
                    _CurvePoints.AddRange(_SADataLoader.GetCurvePoints(this));
                }
                return _CurvePoints;
            }
        }

        public bool IsDirty
        {
            get
            {
                // Dirty when the row has pending changes or any point does. Reading this loads the
                // points.
                return _SADataLoader.HasChanges(this) || CurvePoints.Exists(new Predicate<SAAudiogramCurvePoint>(c => c.IsDirty));
            }
        }

        [Column(Name = "ID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, Storage = "_ID")]
        public int ID
        {
            get { return _ID; }
            private set { _ID = value; OnPropertyChanged("ID"); }
        }

        [Column(Name = "AudiogramID", DbType = "Int", Storage = "_AudiogramId")]
        public int AudiogramID
        {
            get { return _AudiogramId; }
            set { _AudiogramId = value; OnPropertyChanged("AudiogramID"); }
        }

        [Column(Name = "CurveType", DbType = "Int", Storage = "_CurveType")]
        public int CurveType
        {
            get { return _CurveType; }
            set { _CurveType = value; OnPropertyChanged("CurveType"); }
        }

        [Column(Name = "EarSide", DbType = "Int", Storage = "_EarSide")]
        public int EarSide
        {
            get { return _EarSide; }
            set { _EarSide = value; OnPropertyChanged("EarSide"); }
        }

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                _IsExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        #endregion

        #region Event Handler

        private void OnPointAdded(object sender, DEventArgs e)
        {
            SAAudiogramCurvePoint p = e.Data as SAAudiogramCurvePoint;
            if (p != null)
            {
                // Unsubscribing first prevents a duplicate handler when the same point is added
                // again.
                p.OnDeleted -= this.OnPointDeleted;
                p.OnDeleted += this.OnPointDeleted;
            }
        }

        private void OnPointDeleted(object sender, EventArgs e)
        {
            CurvePoints.Remove(sender as SAAudiogramCurvePoint);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The copy has no ID and no AudiogramID. The owning audiogram's Save fills AudiogramID,
        /// and the insert assigns the ID.
        /// </summary>
        internal SAAudiogramCurve Copy()
        {
            var curve = new SAAudiogramCurve();
            curve.CurveType = this.CurveType;
            curve.EarSide = this.EarSide;
            foreach (var point in CurvePoints)
            {
                // Only the measured values are copied. ID and CurveID stay 0, so the point is
                // inserted as a new row.
                var newPoint = new SAAudiogramCurvePoint();
                newPoint.Frequency = point.Frequency;
                newPoint.HearingLevel = point.HearingLevel;
                newPoint.MaskedPoint = point.MaskedPoint;
                newPoint.MaskLevel = point.MaskLevel;
                newPoint.NoResponse = point.NoResponse;
                curve.CurvePoints.Add(newPoint);
            }
            return curve;
        }

        internal void Save()
        {
            if (this.IsDirty)
            {
                // Inserted first so the generated ID can be written into each point's CurveID.
                if (this.ID <= 0)
                {
                    _SADataLoader.AddData(this, true);
                }
                foreach (var point in this.CurvePoints.Where<SAAudiogramCurvePoint>(p => p.CurveID != this.ID))
                {
                    point.CurveID = this.ID;
                }
                // Updated only when the loader still reports changes for the curve row after the
                // insert and ID assignment.
                if (_SADataLoader.HasChanges(this))
                {
                    _SADataLoader.UpdateData(this);
                }
                // Each point checks its own dirty state, so unchanged points are skipped.
                this.CurvePoints.ForEach(p => p.Save());
            }
        }

        internal void Delete()
        {
            // Points are deleted first, then the curve row.
            this.CurvePoints.ForEach(p => p.Delete());
            _SADataLoader.DeleteData(this);
            if (OnDeleted != null)
            {
                OnDeleted(this, null);
            }
        }

        /// <summary>
        /// Re-reads each point and then the curve row. The point list itself is not restored here.
        /// </summary>
        internal void Reload()
        {
            this.CurvePoints.ForEach(p => p.Reload());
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
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                // IsDirty is raised along with every property change, but only when a handler is
                // attached.
                PropertyChanged(this, new PropertyChangedEventArgs("IsDirty"));
            }
        }

        #endregion

    }
}
