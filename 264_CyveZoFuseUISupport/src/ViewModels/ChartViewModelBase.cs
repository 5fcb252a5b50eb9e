/*
 * Abstract base view model for a one-ear fitting chart. It holds keyed commands and point series
 * for binding, and reloads them whenever the session, the framework controller, the active product
 * for its ear or that product's current program reports a change. Each of these events ends in the
 * virtual Load, whose overrides fill series through the LoadSeries overloads. Those overloads pick
 * a curve from a CurveCollection by input level or curve type, optionally filter it to allowed
 * frequencies, and copy its points into a series registered earlier with AddSeries. Listeners are
 * attached in the constructor, dropped and reattached around session UI-refresh events, and all
 * removed by Dispose.
 */
using System;
using CyveZo.Fuse3.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support.ViewModelSupport;

namespace CyveZo.Fuse.UI.Support.ViewModels
{
    /// <summary>
    /// The base Load only refreshes InLinearMode, so chart content comes from derived overrides of
    /// Load, UpdateSubscriptions and the LoadSeries overloads.
    /// </summary>
    public abstract class ChartViewModelBase : INotifyPropertyChanged, IDisposable
    {
        protected ChartViewModelBase(IFrameWorkController frameworkController, ISession session,
            IStringServiceManager stringService, EarSide side)
        {
            if (frameworkController == null)
            {
                throw new ArgumentNullException("frameworkController");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (stringService == null)
            {
                throw new ArgumentNullException("stringService");
            }

            // Only LEFT_EAR or RIGHT_EAR passes; any other EarSide value, such as a combined one,
            // is rejected, so each instance charts exactly one ear.
            if (side != EarSide.LEFT_EAR && side != EarSide.RIGHT_EAR)
            {
                throw new ArgumentOutOfRangeException("side", "Only Left and Right Ear are valid configurations");
            }

            _FrameworkController = frameworkController;
            _Session = session;
            // Removing before adding ensures each session and controller handler is attached at
            // most once; on a new instance none of this object's handlers has been attached yet.
            ToggleEventListeners(false);
            ToggleEventListeners(true);
            _StringService = stringService;
            _Side = side;
            _IsNordic = session.IsNordicMarket;
            // _Session and _Side must already be assigned here, because the active product is
            // looked up by side.
            GetNewActiveProductAndAttachListeners();
        }

        protected void ToggleEventListeners(bool bAdd)
        {
            if (bAdd)
            {
                if (_FrameworkController != null)
                {
                    _FrameworkController.InitialFitCompletedHandler += InitialFitCompleted;
                }

                if (_Session != null)
                {
                    _Session.OnActiveProductsCleared += SessionOnActiveProductsCleared;
                    _Session.ProductActivated += SessionOnProductActivated;
                    _Session.DisableUIRefreshEvent += OnSession_DisableUIRefreshEvent;
                    _Session.EnableUIRefreshEvent += OnSession_EnableUIRefreshEvent;
                }

                return;
            }

            if (_FrameworkController != null)
            {
                _FrameworkController.InitialFitCompletedHandler -= InitialFitCompleted;
            }

            if (_Session != null)
            {
                _Session.OnActiveProductsCleared -= SessionOnActiveProductsCleared;
                _Session.ProductActivated -= SessionOnProductActivated;
                _Session.DisableUIRefreshEvent -= OnSession_DisableUIRefreshEvent;
                _Session.EnableUIRefreshEvent -= OnSession_EnableUIRefreshEvent;
            }
        }

        private void OnSession_EnableUIRefreshEvent(object sender, System.EventArgs e)
        {
            // The sender is cast to EarSide, so the raiser must pass the affected side as sender;
            // any other sender type throws InvalidCastException. Only events whose side includes
            // this chart's ear are handled.
            if (((EarSide) sender).ContainsSide(_Side))
            {
                // We wait to ReStart the active product (including all listeners) until now, when it's safe to do so.
                // We could just ReStart and then Cleanup just as we do when closing the session. Instead, we fully
                // clean up right away and then reStart after here.
                ToggleCurrentProgramListeners(false);
                // Load runs after the old product's listeners are removed but before the new
                // product is fetched, so it still sees the previous _ActiveProduct.
                DetachActiveProductListeners();
                Load();
                GetNewActiveProductAndAttachListeners();
                // Program listeners are attached last so that _CurProgram is taken from the
                // product just fetched.
                ToggleCurrentProgramListeners(true);
            }
        }

        /// <summary>
        /// Nothing is reattached here; listeners stay off until an EnableUIRefreshEvent arrives for
        /// the same side.
        /// </summary>
        private void OnSession_DisableUIRefreshEvent(object sender, System.EventArgs e)
        {
            if (((EarSide) sender).ContainsSide(_Side))
            {
                // Here, the session is closing or being reset, so we now detach all the listeners.
                ToggleCurrentProgramListeners(false);
                DetachActiveProductListeners();
            }
        }

        public BindableCommandHash Commands
        {
            get { return _Commands; }
        }

        public BindableHash<SeriesPoints> Series
        {
            get { return _Series; }
        }

        public bool IsNordic
        {
            get { return _IsNordic; }
            private set
            {
                _IsNordic = value;
                OnPropertyChanged(IsNordicEventArgs);
            }
        }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged(IsEnabledEventArgs);
            }
        }

        public List<AxisLabel> XAxisLabels
        {
            get { return _XAxisLabels; }
            set
            {
                _XAxisLabels = value;
                OnPropertyChanged(XAxisLabelsEventArgs);
            }
        }

        public List<AxisLabel> YAxisLabels
        {
            get { return _YAxisLabels; }
            set
            {
                _YAxisLabels = value;
                OnPropertyChanged(YAxisLabelsEventArgs);
            }
        }

        public bool ShowSoftTarget
        {
            get { return _ShowSoftTarget; }
            set
            {
                _ShowSoftTarget = value;
                OnPropertyChanged(ShowSoftTargetEventArgs);
            }
        }

        /// <summary>
        /// The setter stores the raw flag, but the getter also requires non-linear mode and the
        /// session's ShowInputLevel65 setting, so reading back after setting true can still give
        /// false.
        /// </summary>
        public virtual bool ShowMediumTarget
        {
            get
            {
                bool canShow = false;

                // do not display the target in linear mode, and admin says we can see it
                if (!InLinearMode && _ShowMediumTarget && _Session.ShowInputLevel65)
                {
                    canShow = true;
                }

                return canShow;
            }

            set
            {
                _ShowMediumTarget = value;
                OnPropertyChanged(_ShowMediumTargetEventArgs);
            }
        }

        /// <summary>
        /// Like ShowMediumTarget, the stored flag is masked by linear mode, but no session setting
        /// is checked.
        /// </summary>
        public virtual bool ShowLoudTarget
        {
            get { return !InLinearMode && _ShowLoudTarget; }
            set
            {
                _ShowLoudTarget = value;
                OnPropertyChanged(_ShowLoudTargetEventArgs);
            }
        }

        public bool ChartVisibility
        {
            get { return _ChartVisibility; }
            set
            {
                _ChartVisibility = value;
                OnPropertyChanged(ChartVisibilityEventArgs);
            }
        }

        public PointCollection HighlightedPoints
        {
            get { return _HighlightedPoints; }
            set
            {
                _HighlightedPoints = value;
                OnPropertyChanged(HighlightedPointsEventArgs);
            }
        }

        public double YMinimum
        {
            get { return _YMinimum; }
            set
            {
                _YMinimum = value;
                OnPropertyChanged(YMinimumEventArgs);
            }
        }

        public double YMaximum
        {
            get { return _YMaximum; }
            set
            {
                _YMaximum = value;
                OnPropertyChanged(YMaximumEventArgs);
            }
        }

        public double XMinimum
        {
            get { return _XMinimum; }
            set
            {
                _XMinimum = value;
                OnPropertyChanged(XMinimumEventArgs);
            }
        }

        public double XMaximum
        {
            get { return _XMaximum; }
            set
            {
                _XMaximum = value;
                OnPropertyChanged(XMaximumEventArgs);
            }
        }

        public bool HighlightedFreqVisibility
        {
            get { return _HighlightedFreqVisibility; }
            set
            {
                _HighlightedFreqVisibility = value;
                OnPropertyChanged(HighlightedFreqVisibilityEventArgs);
            }
        }

        public bool HighlightedFreqStart
        {
            get { return _HighlightedFreqStart; }
            set
            {
                _HighlightedFreqStart = value;
                OnPropertyChanged(HighlightedFreqStartEventArgs);
            }
        }

        /// <summary>
        /// Set by SetCompressionMode from the current program's compression mode; it is read by the
        /// target visibility getters.
        /// </summary>
        protected virtual bool InLinearMode { get; set; }

        /// <summary>
        /// Rejects a null command and a null or empty key before adding to the bindable command
        /// hash.
        /// </summary>
        protected virtual void AddCommand(string key, ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("The parameter 'key' cannot be null or empty.");
            }

            _Commands.Add(key, command);
        }

        /// <summary>
        /// Series must be registered here under a key before any LoadSeries call by that name can
        /// fill it.
        /// </summary>
        protected virtual void AddSeries(string key, SeriesPoints series)
        {
            if (series == null)
            {
                throw new ArgumentNullException("series");
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("The parameter 'key' cannot be null or empty.");
            }

            _Series.Add(key, series);
        }

        /// <summary>
        /// Returns silently on a null collection, name or frequency list. Unlike the other
        /// overloads, a missing curve does not stop it: GetFilteredCurve returns an empty curve, so
        /// the named series is still cleared.
        /// </summary>
        protected void LoadSeries(CurveCollection collection, InputLevels inputLevel, string seriesName,
            List<int> allowedFrequencies)
        {
            if (collection == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(seriesName))
            {
                return;
            }

            if (allowedFrequencies == null)
            {
                return;
            }

            var curve = collection.GetCurveByInputLevel(inputLevel);

            // this will only pass in the curve filtered by the selected frequencies
            var filteredCurve = GetFilteredCurve(allowedFrequencies, curve);

            LoadSeries(filteredCurve, seriesName);
        }

        /// <summary>
        /// Keeps a pair when its key lies strictly within Epsilon of some allowed frequency. With
        /// Epsilon 1 and allowed 1000, key 1000.5 is kept but 1001 is dropped. A null curve yields
        /// an empty curve. The frequency list must be non-null whenever the curve has pairs.
        /// </summary>
        protected SysCurve GetFilteredCurve(List<int> allowedFrequencies, SysCurve curve)
        {
            var filteredCurve = new SysCurve();

            if (curve != null)
            {
                foreach (var pair in curve.Pairs)
                {
                    if (allowedFrequencies.Any(allowedFrequency => Math.Abs(pair.Key - allowedFrequency) < Epsilon))
                    {
                        filteredCurve.Pairs.Add(pair.Key, pair.Value);
                    }
                }
            }

            return filteredCurve;
        }

        /// <summary>
        /// Returns before touching the series when the collection has no curve for the input level,
        /// so the series keeps its previous points.
        /// </summary>
        protected virtual void LoadSeries(CurveCollection collection, InputLevels inputLevel, string seriesName)
        {
            if (collection == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(seriesName))
            {
                return;
            }

            var curve = collection.GetCurveByInputLevel(inputLevel);

            if (curve == null)
            {
                return;
            }

            LoadSeries(curve, seriesName);
        }

        /// <summary>
        /// Same as the input-level overload, but the curve is chosen by type; a missing curve
        /// leaves the series unchanged.
        /// </summary>
        protected virtual void LoadSeries(CurveCollection collection, CurveTypes curveType, string seriesName)
        {
            if (collection == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(seriesName))
            {
                return;
            }

            var curve = collection.GetCurveByType(curveType);

            if (curve == null)
            {
                return;
            }

            LoadSeries(curve, seriesName);
        }

        protected virtual void LoadSeries(SysCurve curve, string seriesName)
        {
            if (curve == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(seriesName))
            {
                return;
            }

            // Only a series registered through AddSeries can be filled; a null entry is skipped.
            var series = Series[seriesName];

            if (series != null)
            {
                LoadPointsFromCurve(series, curve);
            }
        }

        protected virtual void LoadPointsFromCurve(SeriesPoints points, SysCurve curve)
        {
            if (points == null)
            {
                throw new ArgumentNullException("points");
            }

            if (curve == null)
            {
                throw new ArgumentNullException("curve");
            }

            // Points are replaced, not merged: the series is emptied and rebuilt in the order of
            // the curve's assigned frequencies.
            points.Clear();

            foreach (double frequency in curve.AssignedFrequencies)
            {
                // Assumes every assigned frequency has an entry in Pairs.
                SysCurvePoint curvePoint = curve.Pairs[frequency];
                SeriesPoint point = SeriesPointFromCurvePoint(curvePoint);
                points.Add(point);
            }
        }

        /// <summary>
        /// Copies frequency, intensity and the masked and no-response flags into a new chart point.
        /// </summary>
        protected virtual SeriesPoint SeriesPointFromCurvePoint(SysCurvePoint curvePoint)
        {
            if (curvePoint == null)
            {
                throw new ArgumentNullException("curvePoint");
            }

            var frequency = curvePoint.Frequency;
            var intensity = curvePoint.Intensity;

            return new SeriesPoint(frequency, intensity)
            {
                IsMasked = curvePoint.IsMasked,
                IsNoResponse = curvePoint.IsNoResponse
            };
        }

        /// <summary>
        /// HighlightedFreqStart is pulsed true then false, so bound UI sees a fresh change on every
        /// call even when the flag was already false.
        /// </summary>
        public void StartHighlightedFrequenciesAnimation()
        {
            HighlightedFreqVisibility = true;
            HighlightedFreqStart = true;
            HighlightedFreqStart = false;
        }

        /// <summary>
        /// The base version only refreshes InLinearMode from the current program.
        /// </summary>
        public virtual void Load()
        {
            SetCompressionMode();
        }

        /// <summary>
        /// When there is no active product or current program, InLinearMode keeps its last value.
        /// </summary>
        private void SetCompressionMode()
        {
            if (_ActiveProduct != null && _ActiveProduct.CurrentProgram != null)
            {
                InLinearMode = _ActiveProduct.CurrentProgram.CurrentCompressionMode == CurveCompressionMode.Linear;
            }
        }

        /// <summary>
        /// Builds a rectangle spanning the selection, with edges halfway to the neighbouring
        /// fit-chart frequencies. For selection {1000, 2000}, the lower neighbour is 750 and the
        /// upper is 3000, giving x edges 875 and 2500. An empty selection counts as 0, giving edges
        /// 0 and 62.5. A null collection throws from LINQ.
        /// </summary>
        public void LoadHighlightedPoints(ReadOnlyCollection<double> selectedFrequencies)
        {
            var selectedFreqsMin = selectedFrequencies.DefaultIfEmpty(0).Min();
            var selectedFreqsMax = selectedFrequencies.DefaultIfEmpty(0).Max();

            // With no fit frequency below the selection minimum, 0 is used, so a selection
            // starting at 125 gets its lower edge at 62.5.
            var lowerHighlightFrequency =
                _FitChartFrequencies.Where(x => x < selectedFreqsMin).DefaultIfEmpty(0).Max();
            // With no fit frequency above the maximum, the maximum itself is used, so a selection
            // ending at 8000 gets its upper edge at 8000.
            var upperHighlightFrequency =
                _FitChartFrequencies.Where(x => x > selectedFreqsMax).Select(x => (double) x).DefaultIfEmpty(selectedFreqsMax).Min();
            var lowerXPoint = (lowerHighlightFrequency + selectedFreqsMin)/2;
            var upperXPoint = (upperHighlightFrequency + selectedFreqsMax)/2;

            // Uses the current YMinimum and YMaximum, so the y range must be set first; later axis
            // changes are not reflected until this is called again.
            HighlightedPoints = new PointCollection
            {
                new System.Windows.Point(lowerXPoint, YMinimum),
                new System.Windows.Point(lowerXPoint, YMaximum),
                new System.Windows.Point(upperXPoint, YMaximum),
                new System.Windows.Point(upperXPoint, YMinimum)
            };
        }

        /// <summary>
        /// Same detach, Load, reattach sequence as product activation; program listeners are left
        /// as they are.
        /// </summary>
        private void InitialFitCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            DetachActiveProductListeners();
            Load();
            GetNewActiveProductAndAttachListeners();
        }

        /// <summary>
        /// _CurProgram records the program that was subscribed to, so removal targets that same
        /// program even after the product switches programs.
        /// </summary>
        private void ToggleCurrentProgramListeners(bool add)
        {
            if (add)
            {
                if (_ActiveProduct != null && _ActiveProduct.CurrentProgram != null)
                {
                    _CurProgram = _ActiveProduct.CurrentProgram;
                    _CurProgram.PropertyChanged += OnProgramPropertyChanged;
                    // GetNewActiveProductAndAttachListeners also attaches this handler to the
                    // current program, so it is removed first to avoid a double subscription.
                    _CurProgram.EnvironmentChanged -= CurrentProgramEnvironmentChanged;
                    _CurProgram.EnvironmentChanged += CurrentProgramEnvironmentChanged;
                }
            }
            else if (_CurProgram != null)
            {
                // _CurProgram is not cleared here, so NeedProgramReSet stays false after
                // detaching.
                _CurProgram.PropertyChanged -= OnProgramPropertyChanged;
                _CurProgram.EnvironmentChanged -= CurrentProgramEnvironmentChanged;
            }
        }

        /// <summary>
        /// When the session has no product for this side, nothing is attached and _ActiveProduct
        /// keeps its previous value.
        /// </summary>
        private void GetNewActiveProductAndAttachListeners()
        { 
            if (_Session.GetActiveProduct(_Side) != null)
            {
                _ActiveProduct = _Session.GetActiveProduct(_Side);
                _ActiveProduct.PropertyChanged += ActiveProductOnPropertyChanged;
                _ActiveProduct.EnvironmentFeaturesUpdated += ActiveProductOnEnvironmentFeaturesUpdated;
                _ActiveProduct.CurrentProgramChanged += ActiveProductOnCurrentProgramChanged;

                if (_ActiveProduct.CurrentProgram != null)
                {
                    _ActiveProduct.CurrentProgram.EnvironmentChanged +=
                        CurrentProgramEnvironmentChanged;
                }
            }
        }

        /// <summary>
        /// True until ToggleCurrentProgramListeners(true) has captured a program at least once.
        /// </summary>
        public bool NeedProgramReSet
        {
            get { return _CurProgram == null; }
        }

        // ReSet the current Program and attach any listeners. 
        public void ReSetProgram()
        {
            // Passing this as sender forces program listeners to be reattached even though there
            // are no event args.
            ActiveProductOnCurrentProgramChanged(this, null);
        }
        
        private void ActiveProductOnCurrentProgramChanged(object sender, EventArgs<Program, Program> eventArgs)
        {
            ToggleCurrentProgramListeners(false);

            // Listeners are reattached for a ReSetProgram call or for a change event carrying a
            // non-null Value; otherwise the chart reloads with no program listeners.
            if (sender == this || (eventArgs != null && eventArgs.Value != null))
            {
                ToggleCurrentProgramListeners(true);
            }

            Load();
            UpdateSubscriptions();
            SetCompressionMode();
        }

        private void OnProgramPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these program properties trigger a full reload. A compression mode change
            // updates InLinearMode without reloading.
            if (e.PropertyName == "Gains" || e.PropertyName == "MPO"
                || e.PropertyName == "SatisfyCurrentGains" || e.PropertyName == "Responses"
                || e.PropertyName == "SatisfyCurrentResponses" || e.PropertyName == "DisplayTargets")
            {
                Load();
            }

            if (e.PropertyName == "CurrentCompressionMode")
            {
                SetCompressionMode();
            }
        }

        /// <summary>
        /// Empty hook, called after Load whenever the current program or its environment changes.
        /// </summary>
        protected virtual void UpdateSubscriptions()
        {
        }

        /// <summary>
        /// Reloads without touching any subscriptions.
        /// </summary>
        private void ActiveProductOnEnvironmentFeaturesUpdated(object sender, System.EventArgs eventArgs)
        {
            Load();
        }

        /// <summary>
        /// Both Load and the UpdateSubscriptions hook run, so derived classes can resubscribe for
        /// the new environment.
        /// </summary>
        private void CurrentProgramEnvironmentChanged(object sender, System.EventArgs eventArgs)
        {
            Load();
            UpdateSubscriptions();
        }

        /// <summary>
        /// Load runs between detaching from the old product and attaching to the new one; program
        /// listeners are not changed here.
        /// </summary>
        private void SessionOnProductActivated(object sender, System.EventArgs eventArgs)
        {
            DetachActiveProductListeners();
            Load();
            GetNewActiveProductAndAttachListeners();
        }

        /// <summary>
        /// Mirrors GetNewActiveProductAndAttachListeners, removing the environment handler from
        /// whichever program is current at this point.
        /// </summary>
        private void DetachActiveProductListeners()
        {
            if (_ActiveProduct != null)
            {
                _ActiveProduct.PropertyChanged -= ActiveProductOnPropertyChanged;
                _ActiveProduct.EnvironmentFeaturesUpdated -= ActiveProductOnEnvironmentFeaturesUpdated;
                _ActiveProduct.CurrentProgramChanged -= ActiveProductOnCurrentProgramChanged;

                if (_ActiveProduct.CurrentProgram != null)
                {
                    _ActiveProduct.CurrentProgram.EnvironmentChanged -= CurrentProgramEnvironmentChanged;
                }
            }
        }

        /// <summary>
        /// Changes from a product for the other ear, or from a sender that is not an
        /// IActiveProduct, are ignored.
        /// </summary>
        private void ActiveProductOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var activeProduct = sender as IActiveProduct;

            if (activeProduct != null && activeProduct.EarSide.ContainsSide(_Side))
            {
                Load();
            }
        }

        /// <summary>
        /// Reloads only; product and program listeners are left in place.
        /// </summary>
        private void SessionOnActiveProductsCleared(object sender, System.EventArgs eventArgs)
        {
            Load();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each property reuses one cached args instance, so no allocation happens per
        /// notification.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, eventArgs);
            }
        }

        /// <summary>
        /// Removes listeners from the inside out: program first, then product, then session and
        /// controller. Clearing PropertyChanged drops every binding subscriber.
        /// </summary>
        public virtual void Dispose()
        {
            ToggleCurrentProgramListeners(false);
            DetachActiveProductListeners();
            ToggleEventListeners(false);
            ToggleCurrentProgramListeners(false);
            PropertyChanged = null;
        }

        /// <summary>
        /// Relative intensity factors for series display, exposed to derived classes: half, normal
        /// and double.
        /// </summary>
        protected static class SeriesSaturationLevel
        {
            public const double Dim = 0.5D;
            public const double Default = 1D;
            public const double Bright = 2D;
        }

        /// <summary>
        /// Target and chart visibility flags start true, so targets show unless turned off or
        /// masked by the getters.
        /// </summary>
        private bool _ShowSoftTarget = true;
        protected bool _ShowMediumTarget = true;
        protected bool _ShowLoudTarget = true;
        private bool _ChartVisibility = true;
        private readonly BindableCommandHash _Commands = new BindableCommandHash();
        private readonly BindableHash<SeriesPoints> _Series = new BindableHash<SeriesPoints>();
        protected readonly IFrameWorkController _FrameworkController;
        protected readonly ISession _Session;
        protected readonly IStringServiceManager _StringService;
        protected readonly EarSide _Side;
        private ActiveProduct _ActiveProduct = null;
        private IProgram _CurProgram;
        /// <summary>
        /// Tolerance used by GetFilteredCurve; the comparison is strict, so a key exactly 1 away
        /// from an allowed frequency is excluded.
        /// </summary>
        private const double Epsilon = 1;

        private bool _IsNordic;
        private bool _IsEnabled;

        private List<AxisLabel> _XAxisLabels;
        private List<AxisLabel> _YAxisLabels;
        /// <summary>
        /// Candidate neighbours for LoadHighlightedPoints. That method uses Min and Max over
        /// filtered values, so the list's order does not matter; derived classes may replace it.
        /// </summary>
        protected List<int> _FitChartFrequencies = new List<int> {125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000};
        private PointCollection _HighlightedPoints;
        private double _YMinimum;
        private double _YMaximum;
        private double _XMinimum;
        private double _XMaximum;
        private bool _HighlightedFreqVisibility;
        private bool _HighlightedFreqStart;

        /// <summary>
        /// Cached args reused on every IsNordic notification; the other fields below follow the
        /// same pattern for their properties.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsNordicEventArgs =
            new PropertyChangedEventArgs("IsNordic");

        private static readonly PropertyChangedEventArgs IsEnabledEventArgs =
            new PropertyChangedEventArgs("IsEnabled");

        private static readonly PropertyChangedEventArgs XAxisLabelsEventArgs =
            new PropertyChangedEventArgs("XAxisLabels");

        private static readonly PropertyChangedEventArgs YAxisLabelsEventArgs =
            new PropertyChangedEventArgs("YAxisLabels");

        private static readonly PropertyChangedEventArgs ShowSoftTargetEventArgs =
            new PropertyChangedEventArgs("ShowSoftTarget");

        protected static readonly PropertyChangedEventArgs _ShowMediumTargetEventArgs =
            new PropertyChangedEventArgs("ShowMediumTarget");

        protected static readonly PropertyChangedEventArgs _ShowLoudTargetEventArgs =
            new PropertyChangedEventArgs("ShowLoudTarget");

        private static readonly PropertyChangedEventArgs ChartVisibilityEventArgs =
            new PropertyChangedEventArgs("ChartVisibility");

        private static readonly PropertyChangedEventArgs HighlightedPointsEventArgs =
            new PropertyChangedEventArgs("HighlightedPoints");

        private static readonly PropertyChangedEventArgs YMinimumEventArgs =
            new PropertyChangedEventArgs("YMinimum");

        private static readonly PropertyChangedEventArgs YMaximumEventArgs =
            new PropertyChangedEventArgs("YMaximum");

        private static readonly PropertyChangedEventArgs XMinimumEventArgs =
            new PropertyChangedEventArgs("XMinimum");

        private static readonly PropertyChangedEventArgs XMaximumEventArgs =
            new PropertyChangedEventArgs("XMaximum");

        private static readonly PropertyChangedEventArgs HighlightedFreqVisibilityEventArgs =
            new PropertyChangedEventArgs("HighlightedFreqVisibility");

        private static readonly PropertyChangedEventArgs HighlightedFreqStartEventArgs =
            new PropertyChangedEventArgs("HighlightedFreqStart");
    }
}
