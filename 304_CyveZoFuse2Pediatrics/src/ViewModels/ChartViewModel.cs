/*
 * Holds the data for a real-ear measurement chart for one side. On Initialize it reads the
 * measurement data for SideREMType from RegionContext, builds the measured curve at index 0 and,
 * when estimated data exists, the estimated curve at index 1, sets fixed axis ranges and
 * subscribes to the curves' point lists and points. Edits the chart makes to point lists or point
 * intensities are reported through OnChartCurvePointsChanged and OnChartCurvePointChanged. The
 * public point methods detach those handlers around their own edits, so they raise neither
 * callback. When the context signals a new estimated curve, that curve is rebuilt between the same
 * detach and reattach steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public class ChartViewModel : BaseViewModel, IChartViewModel
    {
        #region Fields

        /// <summary>
        /// Positions in Curves: InitializeChartCurves adds the measured curve first, so it sits at
        /// 0 and the estimated curve, when added, sits at 1.
        /// </summary>
        private const int MEASURED = 0;
        private const int ESTIMATED = 1;
        private Fuse2.Pediatrics.Support.ISideREMType _SideREMType;
        private double _MinimumXAxis;
        private double _MaximumXAxis;
        private double _MinimumYAxis;
        private double _MaximumYAxis;
        private bool _IsEnabled;
        private System.Collections.ObjectModel.ObservableCollection<ICurve> _Curves;

        #endregion Fields

        #region Properties

        public IPediatricsContext RegionContext { get; set; }

        public ISideREMType SideREMType
        {
            get => _SideREMType;
            set => SetProperty(ref _SideREMType, value);
        }

        public double MinimumXAxis
        {
            get => _MinimumXAxis;
            set => SetProperty(ref _MinimumXAxis, value);
        }

        public double MaximumXAxis
        {
            get => _MaximumXAxis;
            set => SetProperty(ref _MaximumXAxis, value);
        }

        public double MinimumYAxis
        {
            get => _MinimumYAxis;
            set => SetProperty(ref _MinimumYAxis, value);
        }

        public double MaximumYAxis
        {
            get => _MaximumYAxis;
            set => SetProperty(ref _MaximumYAxis, value);
        }

        public bool IsEnabled
        {
            get => _IsEnabled;
            set => SetProperty(ref _IsEnabled, value);
        }

        public System.Collections.ObjectModel.ObservableCollection<ICurve> Curves
        {
            get { return _Curves; }
            private set { SetProperty(ref _Curves, value); }
        }

        public CurveType CurveType { get; set; }

        public Action<IPoint> OnChartCurvePointChanged { get; set; }

        public Action<IEnumerable<IPoint>> OnChartCurvePointsChanged { get; set; }

        #endregion Properties

        #region Constructors

        public ChartViewModel()
            : this(null)
        {
        }
        /// <summary>
        /// The curve collection is created here, so Curves is not null after construction and curve
        /// setup only ever adds to it.
        /// </summary>
        public ChartViewModel(IStringServiceManager stringServiceManager)
            : base(stringServiceManager, null)
        {
            _Curves = new System.Collections.ObjectModel.ObservableCollection<ICurve>();
        }

        #endregion Constructors

        #region Methods

        #region Public Methods

        public override void Initialize()
        {
            // Dependencies are checked before the IsInitialized test, so every call throws
            // InvalidOperationException while RegionContext or SideREMType is null, even after a
            // first successful run.
            VerifyDependenciesAvailable();

            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(RunTimeStringIDs));

                IsEnabled = true;

                // Curves must exist before ListenToCurveChanges runs so that their initial points
                // get handlers.
                InitializeChartCurves();

                SetAxisRanges();

                ListenToCurveChanges();

                if (RegionContext != null)
                {
                    RegionContext.EstimatedCurveChanged += PediatricsContext_EstimatedCurveChanged;
                }

                IsInitialized = true;
            }
        }

        /// <summary>
        /// Removes only the first point whose Frequency matches, and does nothing when there is no
        /// measured curve; with handlers detached, the removal raises no OnChartCurvePointsChanged.
        /// </summary>
        public void RemovePointFromMeasuredCurve(short frequency)
        {
            StopListeningToCurveChanges();

            var measuredCurve = GetChartMeasuredCurve();
            measuredCurve?.CurvePoints.Remove(measuredCurve.CurvePoints.FirstOrDefault(x => x.Frequency == frequency)); ;

            ListenToCurveChanges();
        }

        /// <summary>
        /// There is no check for an existing point at the same frequency, so a second add creates a
        /// duplicate, and the remove, replace and get methods then act on the first one. The new
        /// point gets its PropertyChanged handler when ListenToCurveChanges runs after the add.
        /// </summary>
        public void AddPointToMeasuredCurve(short frequency, double intensity)
        {
            StopListeningToCurveChanges();

            var measuredCurve = GetChartMeasuredCurve();
            measuredCurve?.CurvePoints.Add(new DomainPoint(frequency, intensity));

            ListenToCurveChanges();
        }

        /// <summary>
        /// Sets the intensity of the first point with the given frequency and leaves everything
        /// unchanged if none matches; because point handlers are detached, OnChartCurvePointChanged
        /// is not raised for this change.
        /// </summary>
        public void ReplacePointToMeasuredCurve(short frequency, double intensity)
        {
            StopListeningToCurveChanges();

            var measuredCurve = GetChartMeasuredCurve();
            if (measuredCurve != null)
            {
                for (int i = 0; i < measuredCurve.CurvePoints.Count; i++)
                {
                    if (measuredCurve.CurvePoints[i].Frequency == frequency)
                    {
                        measuredCurve.CurvePoints[i].Intensity = intensity;
                        break;
                    }
                }
            }

            ListenToCurveChanges();
        }

        /// <summary>
        /// Returns null both when there is no measured curve and when no point has the frequency.
        /// </summary>
        public IPoint GetMeasuredPointByFrequency(short frequency)
        {
            var measuredCurve = GetChartMeasuredCurve();

            if (measuredCurve == null)
            {
                return null;
            }

            return measuredCurve.CurvePoints.FirstOrDefault(p => p.Frequency == frequency);
        }

        #endregion Public Methods

        #region Private Methods

        private void VerifyDependenciesAvailable()
        {
            if (RegionContext == null)
            {
                throw new InvalidOperationException("PediatricsContext does not exist. It must be set before this method can be called");
            }

            if (SideREMType == null)
            {
                throw new InvalidOperationException("SideREMType does not exist. It must be set before this method can be called");
            }
        }

        /// <summary>
        /// Returns whatever sits at MEASURED whenever Curves has any element, which relies on the
        /// measured curve having been added first.
        /// </summary>
        private ICurve GetChartMeasuredCurve()
        {
            if (Curves != null && Curves.Any())
            {
                return Curves.ElementAt(MEASURED);
            }
            return null;
        }

        private void InitializeChartCurves()
        {
            var remData = RegionContext.GetRealEarMeasurementData(SideREMType);
            InitializeMeasuredCurve(remData);
            InitializeEstimatedCurve(remData);
        }

        /// <summary>
        /// Points with NaN intensity are dropped, and the rest become new DomainPoint objects
        /// rather than shared ones. For example, source points at frequencies 500 and 1000, where
        /// 1000 is NaN, give a curve with one point. The curve is added even when empty, which
        /// keeps index 0 for measured data.
        /// </summary>
        private void InitializeMeasuredCurve(RealEarMeasurementData remData)
        {
            if (RegionContext != null && remData != null)
            {
                var curve = new DomainCurve
                {
                    CurveType = CurveType
                };

                if (remData?.Measured?.CurvePoints?.Any()==true)
                {
                    var curvePoints = remData.Measured.CurvePoints.Where(x => !double.IsNaN(x.Intensity));
                    foreach (var point in curvePoints)
                    {
                        curve.CurvePoints.Add(new DomainPoint(point.Frequency, point.Intensity));
                    }
                }
                Curves.Add(curve);
            }
        }

        private void InitializeEstimatedCurve(RealEarMeasurementData remData)
        {
            if (RegionContext != null && remData != null)
            {
                // This runs only when at least one estimated point has a non-NaN intensity;
                // otherwise any current estimated curve stays. With two or more curves the one at
                // ESTIMATED is replaced by a clone; otherwise the clone is appended.
                if (remData?.Estimated?.CurvePoints?.Any(x => !Double.IsNaN(x.Intensity)) == true)
                {
                    if (Curves.Count > 1)
                    {
                        Curves[ESTIMATED] = remData.Estimated.Clone() as ICurve;
                    }
                    else
                    {
                        Curves.Add(remData.Estimated.Clone() as ICurve);
                    }
                }
            }
        }

        /// <summary>
        /// Attaches the collection handler to each curve and the property handler to each point
        /// that implements INotifyPropertyChanged. Each call adds handlers again, so calls must
        /// alternate with StopListeningToCurveChanges.
        /// </summary>
        private void ListenToCurveChanges()
        {
            if (Curves?.Any() == true)
            {
                foreach (ICurve curve in Curves)
                {
                    curve.CurvePoints.CollectionChanged += OnCurvePointsChanged;
                    ListenToCurvePointChanges(curve.CurvePoints.OfType<INotifyPropertyChanged>());
                }
            }
        }

        private void StopListeningToCurveChanges()
        {
            if (Curves?.Any() == true)
            {
                foreach (ICurve curve in Curves)
                {
                    curve.CurvePoints.CollectionChanged -= OnCurvePointsChanged;
                    StopListeningToCurvePointChanges(curve.CurvePoints.OfType<INotifyPropertyChanged>());
                }
            }
        }

        private void ListenToCurvePointChanges(IEnumerable<INotifyPropertyChanged> notifiablePoints)
        {
            if (notifiablePoints?.Any() == true)
            {
                foreach (INotifyPropertyChanged point in notifiablePoints)
                {
                    point.PropertyChanged += OnCurvePointChanged;
                }
            }
        }

        private void StopListeningToCurvePointChanges(IEnumerable<INotifyPropertyChanged> notifiablePoints)
        {
            if (notifiablePoints?.Any() == true)
            {
                foreach (INotifyPropertyChanged point in notifiablePoints)
                {
                    point.PropertyChanged -= OnCurvePointChanged;
                }
            }
        }

        #endregion Private Methods

        #region Eventhandlers

        /// <summary>
        /// New items get point handlers and old items lose them, so points the chart adds or
        /// removes stay covered. When both lists are set, as in a replace, the old items are the
        /// ones passed on; when neither is set, null is passed.
        /// </summary>
        private void OnCurvePointsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            IEnumerable<IPoint> curvePoints = null;
            if (e.NewItems != null)
            {
                curvePoints = e.NewItems.OfType<IPoint>();
                ListenToCurvePointChanges(e.NewItems.OfType<INotifyPropertyChanged>());
            }
            if (e.OldItems != null)
            {
                curvePoints = e.OldItems.OfType<IPoint>();
                StopListeningToCurvePointChanges(e.OldItems.OfType<INotifyPropertyChanged>());
            }
            OnChartCurvePointsChanged?.Invoke(curvePoints);
        }

        /// <summary>
        /// Only Intensity changes are forwarded, and sender is passed as IPoint, or as null if it
        /// is not one.
        /// </summary>
        private void OnCurvePointChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IPoint.Intensity))
            {
                OnChartCurvePointChanged?.Invoke(sender as IPoint);
            }
        }

        private void SetAxisRanges()
        {
            // Fixed ranges that are not derived from the curve data.
            MinimumYAxis = -40;
            MaximumYAxis = 60;
            MinimumXAxis = 250;
            MaximumXAxis = 8000;
        }

        /// <summary>
        /// Handlers are detached before the reload, so the estimated curve that leaves Curves keeps
        /// no subscription. They are reattached afterwards so that the new curve's points are
        /// covered.
        /// </summary>
        private void PediatricsContext_EstimatedCurveChanged(object sender, EventArgs e)
        {
            StopListeningToCurveChanges();
            InitializeEstimatedCurve(RegionContext?.GetRealEarMeasurementData(SideREMType));
            ListenToCurveChanges();
        }

        #endregion Eventhandlers

        #region IDispose

        /// <summary>
        /// Detaches all curve, point and context handlers and clears IsInitialized.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            StopListeningToCurveChanges();
            if (RegionContext != null)
            {
                RegionContext.EstimatedCurveChanged -= PediatricsContext_EstimatedCurveChanged;
            }
            IsInitialized = false;
        }

        #endregion IDispose

        /// <summary>
        /// Registered with the string service by AddStrings in Initialize.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public static readonly string Hz = "3806";
            public static readonly string DB_HL = "6386";
        }
        public static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> Frequency = new("Frequency", new ObjectName(-1, nameof(Frequency)));
            public static readonly Tuple<string, ObjectName> Decibel = new("Decibel", new ObjectName(-1, nameof(Decibel)));
        }

        #endregion Methods
    }
}
