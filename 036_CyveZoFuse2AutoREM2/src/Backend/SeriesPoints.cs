using CyveZo.XPlatform.Curves;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public class SeriesPoints : ObservableCollection<SeriesPoint>
    {
        /// <summary>
        /// Shared event args, reused for every IsMasked notification.
        /// </summary>
        private static readonly PropertyChangedEventArgs _IsMaskedEventArgs = new PropertyChangedEventArgs(nameof(IsMasked));
        private bool _IsMasked;

        /// <summary>
        /// Changing this later does not update points already in the list; only points inserted
        /// afterwards take the new value.
        /// </summary>
        public bool IsMasked
        {
            get
            {
                return this._IsMasked;
            }
            set
            {
                this._IsMasked = value;
                OnPropertyChanged(_IsMaskedEventArgs);
            }
        }
        
        private static readonly PropertyChangedEventArgs _IsNoResponseEventArgs = new PropertyChangedEventArgs(nameof(IsNoResponse));
        private bool _IsNoResponse;

        public bool IsNoResponse
        {
            get
            {
                return this._IsNoResponse;
            }
            set
            {
                this._IsNoResponse = value;
                OnPropertyChanged(_IsNoResponseEventArgs);

            }
        }

        private static readonly PropertyChangedEventArgs _DesaturationFactorEventArgs = new PropertyChangedEventArgs(nameof(DesaturationFactor));
        private double _DesaturationFactor = 1.0d;
        public double DesaturationFactor
        {
            get
            {
                return this._DesaturationFactor;
            }
            set
            {
                this._DesaturationFactor = value;
                OnPropertyChanged(_DesaturationFactorEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _SelectedEventArgs = new PropertyChangedEventArgs(nameof(Selected));
        private bool _Selected;

        public bool Selected
        {
            get
            {
                return this._Selected;
            }
            set
            {
                this._Selected = value;
                OnPropertyChanged(_SelectedEventArgs);
            }
        }

        #region ICurve
        /// <summary>
        /// Created lazily and kept separate from the list's own items; nothing here adds to it.
        /// </summary>
        private ObservableCollection<IPoint> _CurvePoints;
        public ObservableCollection<IPoint> CurvePoints
        {
            get
            {
                if (_CurvePoints == null)
                {
                    _CurvePoints = new ObservableCollection<IPoint>();
                }
                return _CurvePoints;
            }
            set
            {
                // Assigning throws, so the collection instance can only be filled, not replaced.
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Appends without clearing, so calling twice duplicates points.
        /// </summary>
        public void SetPoints(ObservableCollection<SeriesPoint> points)
        {
            foreach (SeriesPoint point in points)
            {
                this.Add(point);
            }
        }
        public void SetPoints(DomainCurve curve)
        {
            // A null curve, a null point list or an empty list leaves the collection untouched.
            if (curve == null || curve.CurvePoints == null || curve.CurvePoints.Count == 0)
            {
                return;
            }
            foreach (IPoint point in curve.CurvePoints)
            {
                // Each point is copied into a new SeriesPoint with the same frequency and
                // intensity.
                this.Add(new SeriesPoint(point.Frequency, point.Intensity));
            }
        }
        #endregion

        /// <summary>
        /// Add and Insert both route through here, so every new point inherits IsMasked and
        /// IsNoResponse; for example, a point added to a masked list becomes masked.
        /// </summary>
        protected override void InsertItem(int index, SeriesPoint item)
        {
            if (item.IsMasked != this.IsMasked)
            {
                item.IsMasked = this.IsMasked;
            }
            if (item.IsNoResponse != this.IsNoResponse)
            {
                item.IsNoResponse = this.IsNoResponse;
            }
            base.InsertItem(index, item);
        }

        public ICurve ToICurve()
        {
            throw new NotImplementedException("SeriesPoints::ToICurve");
        }
        public ObservableCollection<IPoint> ToDomain()
        {
            ObservableCollection<IPoint> points = new ObservableCollection<IPoint>();
            // Each item is read through IPoint and copied into a new DomainPoint, so the result
            // shares no point objects with this list.
            foreach (IPoint point in this)
            {
                points.Add(new DomainPoint(point.Frequency, point.Intensity));
            }
            return points;
        }
    }
}
