/*
 * Builds the chart model for one ear. The constructor registers every named series, the axis
 * labels and the localized tool tips, and Load later fills those series from the session's active
 * product for that ear. Load reads the current program and first sets the MPO, hearing-loss and
 * threshold visibility flags from which curves exist. It then fills the MPO curves, hearing
 * curves, speech banana outline, targets, frequency-lowering knee point and measured outputs, and
 * finally calls the base Load. Series are matched only by the string keys registered in
 * InitSeries. UpdateSubscriptions keeps one listener on the program's frequency-lowering level
 * feature, so a change to that feature reruns Load.
 */
namespace CyveZo.Fuse.UI.Support.ViewModels
{
    #region

    using CyveZo.Fuse.Charting;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Domain;
    using CyveZo.Fuse.Domain.DomainSupport.ObjectCommunication;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.DomainFeature.Interfaces;
    using CyveZo.Fuse.DomainSupport;
    using CyveZo.Fuse.FrameWorkController.Interfaces;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.UI.Support.Models;
    using CyveZo.Fuse.UI.Support.ViewModelSupport;

    #endregion

    /// <summary>
    /// Works for exactly one ear. Because the constructor checks the side, the helpers below can
    /// choose between left and right session curves with a single two-way test.
    /// </summary>
    public class OutputChartViewModel : ResponseChartBase
    {
        #region Constants
        /// <summary>
        /// These event-argument instances are reused for every notification. Each string has to
        /// equal the name of the property it announces, or bindings will not refresh.
        /// </summary>
        private static readonly PropertyChangedEventArgs _IsTargetMPOVisibleEventArgs = new PropertyChangedEventArgs("IsTargetMPOVisible");
        private static readonly PropertyChangedEventArgs _IsDeviceMPOVisibleEventArgs = new PropertyChangedEventArgs("IsDeviceMPOVisible");
        private static readonly PropertyChangedEventArgs _IsDisplayMPOVisibleEventArgs = new PropertyChangedEventArgs("IsDisplayMPOVisible");
        private static readonly PropertyChangedEventArgs _IsDisplayTargetMPOVisibleEventArgs = new PropertyChangedEventArgs("IsDisplayTargetMPOVisible");
        private static readonly PropertyChangedEventArgs _IsNormalHearingLossVisibleEventArgs = new PropertyChangedEventArgs("IsNormalHearingLossVisible");
        private static readonly PropertyChangedEventArgs _IsHearingThresholdVisibleEventArgs = new PropertyChangedEventArgs("IsHearingThresholdVisible");
        private static readonly PropertyChangedEventArgs _SpeechBananaEventArgs = new PropertyChangedEventArgs("SpeechBanana");
        private static readonly PropertyChangedEventArgs _IsSpeechBananaVisibleEventArgs = new PropertyChangedEventArgs("IsSpeechBananaVisible");
        private static readonly PropertyChangedEventArgs _NormalHearingToolTipEventArgs = new PropertyChangedEventArgs("NormalHearingToolTip");
        private static readonly PropertyChangedEventArgs _DeviceMPOToolTipEventArgs = new PropertyChangedEventArgs("DeviceMPOToolTip");
        private static readonly PropertyChangedEventArgs _DisplayTargetMPOTooltipEventArgs = new PropertyChangedEventArgs("DisplayTargetMPOTooltip");

        /// <summary>
        /// These are keys passed to the string service in Init to fetch tool-tip text. The values
        /// are lookup identifiers, not display text.
        /// </summary>
        private static class LocalStrings
        {
            public const string NormalHearing = "6889";
            public const string DeviceMPO = "6834";
            public const string TargetMPO = "6835";
        }

        /// <summary>
        /// Series keys for curves whose names do not come from the brand customization. DeviceMPO's
        /// value is MaxMPO, so anything that addresses that series by text must use the value, not
        /// the constant's name.
        /// </summary>
        private static class SeriesNames
        {
            public const string TargetMPO = "TargetMPO";
            public const string DeviceMPO = "MaxMPO";
            public const string DisplayMPO = "DisplayMPO";
            public const string NormalHearingLoss = "NormalHearingLoss";
            public const string HearingThreshold = "HearingThreshold";
            public const string DisplayTargetMPO = "DisplayTargetMPO";
            public const string KneePoint = "Kneepoint";
        }
        #endregion

        #region Private member fields
        /// <summary>
        /// Kept so that UpdateSubscriptions can dispose it before attaching a new one. It is null
        /// when the current program has no frequency-lowering level feature.
        /// </summary>
        private FeatureListener<object> _FrequencyLoweringFeatureListener;

        private bool _IsTargetMPOVisible;
        private bool _IsDeviceMPOVisible;
        private bool _IsDisplayMPOVisible;
        private bool _IsDisplayTargetMPOVisible;
        private bool _IsNormalHearingLossVisible;
        private bool _IsHearingThresholdVisible;
        /// <summary>
        /// Set by LoadSpeechBanana to a new frozen outline on every Load that gets past its early
        /// returns. It may be an empty collection but is not null after that.
        /// </summary>
        private PointCollection _SpeechBanana;
        private bool _IsSpeechBananaVisible;
        private ObjectName _NormalHearingToolTip;
        private ObjectName _DeviceMPOToolTip;
        private ObjectName _DisplayTargetMPOTooltip; 
        #endregion

        public OutputChartViewModel(ISession session, IStringServiceManager stringService, IFrameWorkController frameworkController, ChartBrandCustomization customization, FrequencyLoweringModel frequencyLoweringModel, EarSide side)
            : base(frameworkController, session, frequencyLoweringModel, stringService, side, customization)
        {
            if (session == null)
                throw new ArgumentNullException("session");

            // Only a single ear is accepted. With NO_EARS or BOTH_EARS, the left/right choices in
            // the curve helpers would have no meaningful answer.
            if(side == EarSide.NO_EARS || EarSide.BOTH_EARS == side)
                throw new ArgumentException(string.Format("The 'side' parameter cannot be {0}.", side));

            ChartVisibility = false;
            Init();

            // These ranges enclose the labels from InitAxisLabels: -5 to 165 leaves margin around
            // the ticks from 0 to 160, and 100 to 10000 brackets the ticks from 125 to 8K. LoadMPO
            // and LoadNormalHearingLoss extend curves to exactly XMinimum and XMaximum, so these
            // must be set before Load runs.
            YMinimum = -5.0;
            YMaximum = 165.0;
            XMinimum = 100.0;
            XMaximum = 10000.0;
        }

        #region Public properties

        #region Series visibility
        /// <summary>
        /// In linear mode the medium curve follows its own flag. Otherwise it also needs the
        /// session's ShowInputLevel65 switch, so a true flag with the switch off still hides the
        /// curve. The setter stores the value through the base property.
        /// </summary>
        public override bool IsMediumCurveVisible
        {
            get
            {
                bool visibility = false;
                if(InLinearMode)
                {
                    visibility =_IsMediumCurveVisible;
                }
                else
                {
                    visibility = _IsMediumCurveVisible && _Session.ShowInputLevel65; 
                }

                return visibility;
            }
            set
            {
                base.IsMediumCurveVisible = value;
            }
        }
        /// <summary>
        /// Unlike the medium curve, the loud curve ignores both InLinearMode and ShowInputLevel65.
        /// </summary>
        public override bool IsLoudCurveVisible
        {
            get
            {
                return _IsLoudCurveVisible;
            }
            set
            {
                base.IsLoudCurveVisible = value;
            }
        }
        /// <summary>
        /// Applies the same linear-mode and ShowInputLevel65 rule as IsMediumCurveVisible, this
        /// time to the medium target.
        /// </summary>
        public override bool ShowMediumTarget
        {
            get
            {
                bool visibility = false;
                if (InLinearMode)
                {
                    visibility = _ShowMediumTarget;
                }
                else
                {
                    visibility = _ShowMediumTarget && _Session.ShowInputLevel65;
                }

                return visibility;
            }
            set
            {
                base.ShowMediumTarget = value;
            }
        }
        public override bool ShowLoudTarget
        {
            get
            {
                return _ShowLoudTarget;
            }
            set
            {
                base.ShowLoudTarget = value;
            }
        }
        /// <summary>
        /// Visibility flags with private setters raise PropertyChanged only when the value actually
        /// changes. This lets Load reassign them on every reload without sending redundant
        /// notifications.
        /// </summary>
        public bool IsTargetMPOVisible
        {
            get
            {
                return _IsTargetMPOVisible;
            }
            private set
            {
                if (value != _IsTargetMPOVisible)
                {
                    _IsTargetMPOVisible = value;
                    OnPropertyChanged( _IsTargetMPOVisibleEventArgs );
                }
            }
        }
        public bool IsDeviceMPOVisible
        {
            get
            {
                return _IsDeviceMPOVisible;
            }
            private set
            {
                if (value != _IsDeviceMPOVisible)
                {
                    _IsDeviceMPOVisible = value;
                    OnPropertyChanged( _IsDeviceMPOVisibleEventArgs );
                }
            }
        }
        public bool IsDisplayMPOVisible
        {
            get
            {
                return _IsDisplayMPOVisible;
            }
            private set
            {
                if (value != _IsDisplayMPOVisible)
                {
                    _IsDisplayMPOVisible = value;
                    OnPropertyChanged(_IsDisplayMPOVisibleEventArgs);
                }
            }
        }
        /// <summary>
        /// Unlike the private-set flags above, this setter is public and raises a notification on
        /// every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsDisplayTargetMPOVisible
        {
            get
            {
                return _IsDisplayTargetMPOVisible;
            }
            set
            {
                _IsDisplayTargetMPOVisible = value;
                OnPropertyChanged(_IsDisplayTargetMPOVisibleEventArgs);
            }
        }
        public bool IsNormalHearingLossVisible
        {
            get
            {
                return _IsNormalHearingLossVisible;
            }
            private set
            {
                if (value != _IsNormalHearingLossVisible)
                {
                    _IsNormalHearingLossVisible = value;
                    OnPropertyChanged( _IsNormalHearingLossVisibleEventArgs );
                }
            }
        }
        public bool IsHearingThresholdVisible
        {
            get
            {
                return _IsHearingThresholdVisible;
            }
            private set
            {
                if (value != _IsHearingThresholdVisible)
                {
                    _IsHearingThresholdVisible = value;
                    OnPropertyChanged( _IsHearingThresholdVisibleEventArgs );
                }
            }
        }
        /// <summary>
        /// Raises a notification on every assignment, and Load assigns a freshly built collection
        /// each time.
        /// </summary>
        public PointCollection SpeechBanana
        {
            get
            {
                return _SpeechBanana;
            }
            private set
            {
                _SpeechBanana = value;
                OnPropertyChanged(_SpeechBananaEventArgs);
            }
        }

        public bool IsSpeechBananaVisible
        {
            get
            {
                return _IsSpeechBananaVisible;
            }
            set
            {
                _IsSpeechBananaVisible = value;
                OnPropertyChanged(_IsSpeechBananaVisibleEventArgs);
            }
        }
        #endregion

        #region Tool tips
        /// <summary>
        /// The tool-tip texts are fetched once in Init from the string service and are not
        /// refreshed by Load.
        /// </summary>
        public ObjectName NormalHearingToolTip
        {
            get
            {
                return _NormalHearingToolTip;
            }
            private set
            {
                _NormalHearingToolTip = value;
                OnPropertyChanged(_NormalHearingToolTipEventArgs);
            }
        }

        public ObjectName DeviceMPOToolTip
        {
            get
            {
                return _DeviceMPOToolTip;
            }
            private set
            {
                _DeviceMPOToolTip = value;
                OnPropertyChanged(_DeviceMPOToolTipEventArgs);
            }
        }

        public ObjectName DisplayTargetMPOTooltip
        {
            get
            {
                return _DisplayTargetMPOTooltip;
            }
            set
            {
                _DisplayTargetMPOTooltip = value;
                OnPropertyChanged(_DisplayTargetMPOTooltipEventArgs);
            }
        }
        #endregion

        #endregion

        #region Protected methods
        /// <summary>
        /// Runs once, from the constructor. Series registration comes first so that the named
        /// series exist before anything is loaded into them.
        /// </summary>
        private void Init()
        {
            InitSeries();
            InitAxisLabels();
            NormalHearingToolTip = _StringService.GetString(LocalStrings.NormalHearing);
            DeviceMPOToolTip = _StringService.GetString(LocalStrings.DeviceMPO);
            DisplayTargetMPOTooltip = _StringService.GetString(LocalStrings.TargetMPO);
        }

        /// <summary>
        /// Tick positions are plain values in axis units. X ticks of 1000 and above use a K suffix,
        /// so 4000 is labelled 4K.
        /// </summary>
        protected void InitAxisLabels()
        {
            YAxisLabels = new List<AxisLabel>()
            {
                new AxisLabel() { Y = 0, Content = "0" },
                new AxisLabel() { Y = 20, Content = "20" },
                new AxisLabel() { Y = 40, Content = "40" },
                new AxisLabel() { Y = 60, Content = "60" },
                new AxisLabel() { Y = 80, Content = "80" },
                new AxisLabel() { Y = 100, Content = "100" },
                new AxisLabel() { Y = 120, Content = "120" },
                new AxisLabel() { Y = 140, Content = "140" },
                new AxisLabel() { Y = 160, Content = "160" }
            };

            XAxisLabels = new List<AxisLabel>()
            {
                new AxisLabel() { X = 125, Content = "125" },
                new AxisLabel() { X = 250, Content = "250" },
                new AxisLabel() { X = 500, Content = "500" },
                new AxisLabel() { X = 1000, Content = "1K" },
                new AxisLabel() { X = 2000, Content = "2K" },
                new AxisLabel() { X = 4000, Content = "4K" },
                new AxisLabel() { X = 8000, Content = "8K" }
            };
        }

        /// <summary>
        /// Registers one empty series for each curve the chart can show. Load and its helpers index
        /// Series by these same keys, so a new curve needs both an AddSeries here and a loader that
        /// writes to that key. The soft, medium and loud responses, the satisfy responses and the
        /// targets take their keys from the brand customization.
        /// </summary>
        private void InitSeries()
        {
            AddSeries(SeriesNames.TargetMPO, new SeriesPoints());
            AddSeries(SeriesNames.DeviceMPO, new SeriesPoints());
            AddSeries(SeriesNames.DisplayMPO, new SeriesPoints());
            AddSeries(SeriesNames.NormalHearingLoss, new SeriesPoints());
            AddSeries(SeriesNames.HearingThreshold, new SeriesPoints());
            AddSeries(_Customization.SoftResponseString, new SeriesPoints());
            AddSeries(_Customization.MediumResponseString, new SeriesPoints());
            AddSeries(_Customization.LoudResponseString, new SeriesPoints());
            AddSeries(_Customization.SoftSatisfyCurrentResponseString, new SeriesPoints());
            AddSeries(_Customization.MediumSatisfyCurrentResponseString, new SeriesPoints());
            AddSeries(_Customization.LoudSatisfyCurrentResponseString, new SeriesPoints());
            AddSeries(_Customization.SoftTargetString, new SeriesPoints());
            AddSeries(_Customization.MediumTargetString, new SeriesPoints());
            AddSeries(_Customization.LoudTargetString, new SeriesPoints());
            AddSeries(SeriesNames.KneePoint, new SeriesPoints());
            AddSeries(SeriesNames.DisplayTargetMPO, new SeriesPoints());
        }

        /// <summary>
        /// If there is no active product for this ear, or its program or environment is missing,
        /// this returns before touching any flag or series. Whatever the previous load produced
        /// stays on the chart.
        /// </summary>
        public override void Load()
        {
            ActiveProduct product = _Session.GetActiveProduct(_Side);
            if (product == null)
            {
                return;
            }

            Program curProgram = product.CurrentProgram;
            if (curProgram == null || curProgram.Environment == null)
            {
                return;
            }

            // Visibility is decided from curve presence before any series is filled. Each flag is
            // an independent test on the current program.
            IsTargetMPOVisible = ShouldShowTargetMPO(curProgram);
            IsDeviceMPOVisible = ShouldShowDeviceMPO(curProgram);
            IsDisplayMPOVisible = ShouldShowDisplayMPO(curProgram);

            IsNormalHearingLossVisible = ShouldShowNormalHearingLoss();
            IsHearingThresholdVisible = ShouldShowHearingThreshold();
            IsDisplayTargetMPOVisible = ShouldShowDisplayTargetMPO(curProgram);

            LoadTargetMPO(curProgram);
            LoadDeviceMPO(curProgram);
            LoadDisplayMPO(curProgram);
            LoadDisplayTargetMPO(curProgram);
            LoadNormalHearingLoss();
            LoadHearingThreshold();
            LoadSpeechBanana();

            LoadTargets(curProgram);
            // The knee-point series key is handed to the frequency-lowering region loader so it
            // knows which series to fill.
            LoadFreqLoweringRegion(curProgram, SeriesNames.KneePoint);
            LoadOutputs(product);

            base.Load();
        }
        #region MPO Curves

        /// <summary>
        /// True when the program's DisplayTargetMPO collection holds an MPO-type curve.
        /// ShouldShowDisplayTargetMPO applies the same test to the same collection, so both flags
        /// come out alike.
        /// </summary>
        private bool ShouldShowTargetMPO(IProgram curProgram)
        {
            if (curProgram == null)
            {
                return false;
            }
            return MPOCurveExists(curProgram.DisplayTargetMPO);
        }

        /// <summary>
        /// Tests DisplayMaxMPO, the same collection that LoadDeviceMPO draws from.
        /// </summary>
        private bool ShouldShowDeviceMPO(IProgram curProgram)
        {
            if (curProgram == null)
            {
                return false;
            }
            return MPOCurveExists(curProgram.DisplayMaxMPO);
        }

        private bool ShouldShowDisplayTargetMPO(IProgram curProgram)
        {
            if (curProgram == null)
            {
                return false;
            }
            return MPOCurveExists(curProgram.DisplayTargetMPO);
        }

        private bool ShouldShowDisplayMPO(IProgram curProgram)
        {
            if (curProgram == null)
            {
                return false;
            }

            return MPOCurveExists(curProgram.DisplayMPO);
        }

        /// <summary>
        /// A null collection, an empty one, or one with no curve of type MPO counts as absent. A
        /// single MPO curve anywhere in it is enough.
        /// </summary>
        private bool MPOCurveExists(IEnumerable<SysCurve> collection)
        {
            if (collection == null)
            {
                return false;
            }

            if (collection.Any(p => p.Type == CurveTypes.MPO))
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Normal Hearing curves / hearing thresholds
        private bool ShouldShowNormalHearingLoss()
        {
            return GetNormalHearingLossCurve() != null;
        }

        /// <summary>
        /// Any side other than the right ear reads the left-ear curve. Since the constructor allows
        /// only the two single ears, LEFT_EAR gets the left data here.
        /// </summary>
        private SysCurve GetNormalHearingLossCurve()
        {
            return (EarSide.RIGHT_EAR != _Side) ? _Session.LeftHearingLossLevelInDBSPL : _Session.RightHearingLossLevelInDBSPL;
        }

        private bool ShouldShowHearingThreshold()
        {
            return GetHearingThresholdCurve() != null;
        }

        /// <summary>
        /// Makes the same left/right choice as GetNormalHearingLossCurve, but over the threshold
        /// curves.
        /// </summary>
        private SysCurve GetHearingThresholdCurve()
        {
            return (EarSide.RIGHT_EAR != _Side) ? _Session.LeftThresoldsInDBSPL : _Session.RightThresoldsInDBSPL;
        }
        #endregion

        /// <summary>
        /// Indexes the session's audiograms by this ear. A missing audiogram yields null, which
        /// makes GetSpeechBananaPoints return an empty outline.
        /// </summary>
        private SysCurve GetAirConductionCurve()
        {
            SysCurve curve = null;
            Audiogram audiogram = _Session.Audiograms[_Side];
            if (audiogram != null)
            {
                curve = audiogram.AirConduction;
            }
            return curve;
        }

        /// <summary>
        /// The test is written the other way round from the getters above: anything other than the
        /// left ear reads the right-ear estimate. For the two sides the constructor accepts, the
        /// outcome is the same.
        /// </summary>
        private SysCurve GetUCLCurve()
        {
            return (EarSide.LEFT_EAR != _Side) ? _Session.RightEstimatedUCL : _Session.LeftEstimatedUCL;
        }

        /// <summary>
        /// Unlike the other MPO loaders, this reads curProgram.MPO and passes it to LoadSeries with
        /// a curve type, without extending it over the axis range.
        /// </summary>
        private void LoadTargetMPO(IProgram curProgram)
        {
            if (curProgram == null)
            {
                return;
            }

            LoadSeries(curProgram.MPO, CurveTypes.TargetMPO, SeriesNames.TargetMPO);
        }

        private void LoadDeviceMPO(IProgram curProgram)
        {
            if (curProgram == null)
            {
                return;
            }

            LoadMPO(curProgram.DisplayMaxMPO, SeriesNames.DeviceMPO, CurveTypes.MPO);
        }

        private void LoadDisplayTargetMPO(IProgram curProgram)
        {
            if (curProgram == null)
            {
                return;
            }

            LoadMPO(curProgram.DisplayTargetMPO, SeriesNames.DisplayTargetMPO, CurveTypes.MPO);
        }

        private void LoadDisplayMPO(IProgram curProgram)
        {
            if (curProgram == null)
            {
                return;
            }

            LoadMPO(curProgram.DisplayMPO, SeriesNames.DisplayMPO, CurveTypes.MPO);
        }


        /// <summary>
        /// Does nothing when the collection is null, the series key is empty, or no curve of the
        /// requested type exists. Otherwise the curve is extended from XMinimum to XMaximum into
        /// the named series, so on this chart it spans 100 to 10000 even if the data covers less.
        /// </summary>
        private void LoadMPO(CurveCollection collection, string seriesName, CurveTypes curveType)
        {
            if (collection == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(seriesName))
            {
                return;
            }

            SysCurve curve = collection.GetCurveByType(curveType);

            if (curve == null)
            {
                return;
            }

            CurveExtender.ExtendCurve(curve, XMinimum, XMaximum, Series[seriesName]);
        }

        private void LoadNormalHearingLoss()
        {
            SysCurve curve = GetNormalHearingLossCurve();

            if (curve == null)
            {
                return;
            }

            // The normal-hearing curve is extended like the MPO curves, whereas the hearing
            // threshold below is loaded without extension.
            CurveExtender.ExtendCurve(curve, XMinimum, XMaximum, Series[SeriesNames.NormalHearingLoss]);
        }

        private void LoadHearingThreshold()
        {
            SysCurve curve = GetHearingThresholdCurve();

            if (curve == null)
            {
                return;
            }

            LoadSeries(curve, SeriesNames.HearingThreshold);
        }

        /// <summary>
        /// Uses the measured Outputs collection as the reference for the base clipping search.
        /// curProgram is dereferenced without a null check, so callers must pass a program.
        /// </summary>
        protected override double FindHighestUnclippedFrequency(IProgram curProgram)
        {
            CurveCollection collection = curProgram.Outputs;

            return FindHighestUnclippedFrequency(collection);
        }

        /// <summary>
        /// Outputs go through GetFilteredCurves with the program before the soft, medium and loud
        /// levels are picked out. The selection look is applied last, after the response series are
        /// filled.
        /// </summary>
        private void LoadOutputs(ActiveProduct ap)
        {
            if (ap == null) return;

            Program curProgram = ap.CurrentProgram;
            if (curProgram == null) return;

            CurveCollection curOutputs = curProgram.Outputs;
            if (curOutputs == null) return;

            var filteredCurves = GetFilteredCurves(curOutputs, curProgram);

            LoadSeries(filteredCurves, _Customization.SoftLevel, _Customization.SoftResponseString);
            LoadSeries(filteredCurves, _Customization.MediumLevel, _Customization.MediumResponseString);
            LoadSeries(filteredCurves, _Customization.LoudLevel, _Customization.LoudResponseString);
            
            // Satisfy responses are loaded only when the product enables them. Otherwise this call
            // does not write their series.
            if (ap.IsSatisfyEnabled)
            {
                LoadSatisfyCurrentOutputs(curProgram);
            }

            SetResponseCurvesSelectionLook();
        }

        private void LoadSatisfyCurrentOutputs(Program curProgram)
        {
            if (curProgram == null)
            {
                return;
            }

            CurveCollection curOutputs = curProgram.SatisfyCurrentOutputs;
            if (curOutputs == null)
            {
                return;
            }

            // Filtered the same way as the regular outputs in LoadOutputs before the same three
            // levels are picked.
            var filteredCurves = GetFilteredCurves(curOutputs, curProgram);

            LoadSeries(filteredCurves, _Customization.SoftLevel, _Customization.SoftSatisfyCurrentResponseString);
            LoadSeries(filteredCurves, _Customization.MediumLevel, _Customization.MediumSatisfyCurrentResponseString);
            LoadSeries(filteredCurves, _Customization.LoudLevel, _Customization.LoudSatisfyCurrentResponseString);
        }

        /// <summary>
        /// Targets come from OutPutDisplayTargets and are loaded without filtering, one series per
        /// customization level.
        /// </summary>
        private void LoadTargets(IProgram curProgram)
        {
            if (curProgram == null)
            {
                return;
            }

            CurveCollection displayTargetCurveCollection = curProgram.OutPutDisplayTargets;

            if (displayTargetCurveCollection == null)
            {
                return;
            }

            LoadSeries(displayTargetCurveCollection, _Customization.SoftLevel, _Customization.SoftTargetString);
            LoadSeries(displayTargetCurveCollection, _Customization.MediumLevel, _Customization.MediumTargetString);
            LoadSeries(displayTargetCurveCollection, _Customization.LoudLevel, _Customization.LoudTargetString);
        }

        /// <summary>
        /// Builds a closed outline. Frequencies run upward and then back downward: for frequencies
        /// a, b, c the x sequence is a, b, c, c, b, a. They are paired with the upper offsets on
        /// the way out and the reversed lower offsets on the way back. If the upper or lower offset
        /// count differs from the frequency count, the array lengths no longer match and the
        /// outline comes out empty.
        /// </summary>
        private void LoadSpeechBanana()
        {
            IEnumerable<double> frequenciesEnvelope = FittingRuleConstants.SpeechBananaFrequencies.Concat(FittingRuleConstants.SpeechBananaFrequencies.Reverse());
            IEnumerable<double> upperLowerOffsetEnvelope = FittingRuleConstants.SpeechBananaUpperDecibels.Concat(FittingRuleConstants.SpeechBananaLowerDecibels.Reverse());

            double[] frequencies = frequenciesEnvelope.ToArray();
            double[] upperLowerOffsets = upperLowerOffsetEnvelope.ToArray();

            PointCollection postPoints = GetSpeechBananaPoints(frequencies, upperLowerOffsets);

            // Freezing makes the collection read-only, so WPF can share it across threads without
            // change tracking. It is done only when CanFreeze allows it.
            if (postPoints.CanFreeze)
            {
                postPoints.Freeze();
            }

            SpeechBanana = postPoints;
        }

        /// <summary>
        /// Returns an empty collection rather than null when an array is missing, the array lengths
        /// differ, or the air-conduction or UCL curve is unavailable.
        /// </summary>
        private PointCollection GetSpeechBananaPoints(double[] frequencies, double[] offsets)
        {
            PointCollection postPoints = new PointCollection();

            if (frequencies == null || offsets == null || frequencies.Length != offsets.Length)
            {
                return postPoints;
            }

            SysCurve airCondition = GetAirConductionCurve();
            SysCurve uclCurve = GetUCLCurve();

            if (airCondition == null || uclCurve == null)
            {
                return postPoints;
            }

            for (int i = 0; i < frequencies.Length; i++)
            {
                double frequency = frequencies[i];
                // Offsets below 1 are raised to 1.
                double upperLowerOffset = Math.Max(1, offsets[i]);
                double startDb = airCondition[frequency];
                double uclDb = uclCurve[frequency];

                // Each offset is scaled against a span of 110 between the air-conduction level and
                // the UCL. For example, air conduction 40, UCL 95 and offset 30 give 40 + (55 /
                // 110) * 30 = 55. An offset of 110 lands exactly on the UCL.
                double y = startDb + ((uclDb - startDb)/110)*upperLowerOffset;
                Point point = new Point(frequency, y);
                postPoints.Add(point);
            }
            return postPoints;
        } 
        #endregion

        #region Protected methods and handling subscriptions
        /// <summary>
        /// Disposes any previous listener first, so at most one subscription to the
        /// frequency-lowering feature exists. A new listener is attached only when the current
        /// program's environment has a feature with ID FreqLow.Level; with no product, program,
        /// environment or matching feature, the field stays null. The base subscriptions are
        /// refreshed last.
        /// </summary>
        protected override void UpdateSubscriptions()
        {
            IFeature feature = null;
            IProgram curProgram = null;
            IActiveProduct ap = _Session.GetActiveProduct(_Side);

            if (_FrequencyLoweringFeatureListener != null)
            {
                _FrequencyLoweringFeatureListener.Dispose();
                _FrequencyLoweringFeatureListener = null;
            }

            if (ap != null)
            {
                curProgram = ap.CurrentProgram;
            }

            if (curProgram != null && curProgram.Environment != null)
            {
                feature = curProgram.Environment.Features.Values.FirstOrDefault(x => x.ID == "FreqLow.Level");
            }

            if (feature != null)
            {
                _FrequencyLoweringFeatureListener = new FeatureListener<object>(feature, OnFreqLoweringChanged, ConversionStrategy);
            }

            base.UpdateSubscriptions();
        }

        /// <summary>
        /// Any change to the frequency-lowering level reloads the whole chart. Load already ends
        /// with base.Load, and base.Load then runs once more here.
        /// </summary>
        private void OnFreqLoweringChanged(object o) 
        {
            Load();
            base.Load();
        }

        /// <summary>
        /// Passes the feature value through to OnFreqLoweringChanged unchanged, and that handler
        /// does not read it.
        /// </summary>
        private object ConversionStrategy(object o)
        {
            return o;
        }
        #endregion
    }
}
