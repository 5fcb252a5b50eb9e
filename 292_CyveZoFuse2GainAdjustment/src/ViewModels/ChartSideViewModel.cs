/*
 * Builds and maintains one ear side's gain and output chart from the current program, or from a
 * dummy program during a product switch, and exposes the side's mute toggle and chart info rows.
 * InitializeAsync wires events on a background thread and then requests a full update. DoUpdate
 * uses the update flags to choose between a full rebuild and a partial update. A full rebuild
 * creates new curve collections and swaps them in on the UI thread. A partial update overwrites
 * points of existing chart curves matched by curve type and input level. Curves shown are clones
 * or resampled copies, limited before display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Mvvm;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels
{
    /// <summary>
    /// ViewModel class for chart.
    /// </summary>
    public sealed class ChartSideViewModel : BaseSideViewModel
    {
        #region fields

        /// <summary>
        /// Dummy program from the last GenerateDummyCurves call. UpdateDummyCurves reads its
        /// response collections, and while it is null those updates change no points.
        /// </summary>
        private IDummyUIProgram _DummyProgram;

        private const double MIN_INTENSITY = 0;
        /// <summary>
        /// Upper limit passed to ApplyMaxLimit by both CloneOf overloads for every cloned curve.
        /// </summary>
        private const double MAX_INTENSITY = 200;
        private const string _SPACE = " ";

        private readonly IFittingAPIFittingRuleHandler _FittingRuleHandler;
        private readonly IBindableFactory _BindableFactory;
        private readonly IComponentFactory _ComponentFactory;
        private readonly IFittingAPIDfsCalibrationHandler _CalibrationHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        /// <summary>
        /// The constructor passes the same sessionHandler to the base class. This reference is used
        /// for minimum gain limits, fitting type and patient data.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        /// <summary>
        /// Read only for the ShowTSGControls preference when building the chart info rows.
        /// </summary>
        private readonly IPreferenceService _PreferenceService;

        /// <summary>
        /// Replaced as a whole by InitializeGainCurves and GenerateDummyGainCurves, and set to null
        /// by ClearCurves. Partial updates edit points inside whatever collection is current.
        /// </summary>
        private ObservableCollection<ICurve> _GainCurves;
        /// <summary>
        /// InitializeOutputCurves replaces this collection, but GenerateDummyOutputCurves clears
        /// and refills the existing instance.
        /// </summary>
        private ObservableCollection<ICurve> _OutputCurves;
        private short _FrequencyLoweringStartFrequency;
        private short _FrequencyLoweringEndFrequency;
        private bool _IsFrequencyLoweringVisible;
        private ObjectName _FrequencyLoweringToolTipObjectName;
        private bool _IsRFTVisible;
        /// <summary>
        /// Set from FrequenciesHighlightRequestEvent. UpdateResponseCurves raises its notification
        /// again after point updates when the list is not empty.
        /// </summary>
        private List<int> _HighLightedFrequencies;
        private bool _IsMSGClampingVisible;
        private DisplayOptionsViewModel _DisplayOptions;
        private TargetMultipliersViewModel _TargetMultiplierViewModel;
        /// <summary>
        /// HandleHighlightFrequencyThicknessChanged sets this false and then true, so a binding
        /// sees a change even when it was already true.
        /// </summary>
        private bool _IsCurveHighlightedRequested;
        private double _HighlightFrequencyThickness;

        /// <summary>
        /// Backing flag for DisplayChartInfo. Its setter rebuilds the info rows before this becomes
        /// true.
        /// </summary>
        private bool _DisplayChartInfo;
        private string _Header1;
        private string _Header2;
        private ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>> _ChartUpperInfo;
        private ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>> _ChartLowerInfo;

        /// <summary>
        /// Re-read from the CROS/BiCROS handler on each DoUpdate and each TxSideChangedEvent.
        /// Together with a CROS fitting type, it makes the chart drop all its curves.
        /// </summary>
        private bool _IsTxSide;
        private bool _CanMute;
        private bool _HasCalibrationData;
        private string _GainFrequencyTitle;

        #endregion fields

        /// <summary>
        /// Generates dummy curves for init during product switch
        /// </summary>
        /// <param name="program"></param>
        public void GenerateDummyCurves(IDummyUIProgram program)
        {
            // The program is stored even when null. GenerateDummyGainCurves and
            // GenerateDummyOutputCurves then return early, and later UpdateDummyCurves calls find
            // no response points.
            _DummyProgram = program;
            GenerateDummyGainCurves(program);
            GenerateDummyOutputCurves(program);
        }

        /// <summary>
        /// Refreshes only the collection for the current view: gain curves from Responses in gain
        /// mode, output curves from ResponsesdbSPL in output mode. The hidden collection is left as
        /// it is.
        /// </summary>
        public void UpdateDummyCurves(int changeValue)
        {
            if (!IsInOutputMode)
            {
                UpdateDummyCurves(GainCurves, _DummyProgram?.Responses, changeValue);
            }
            else
            {
                UpdateDummyCurves(OutputCurves, _DummyProgram?.ResponsesdbSPL, changeValue);
            }
        }

        #region properties

        /// <summary>
        /// Gets or sets GainCurves.
        /// </summary>
        public ObservableCollection<ICurve> GainCurves
        {
            get => _GainCurves;
            set => SetProperty(ref _GainCurves, value);
        }

        /// <summary>
        /// Gets or sets OutputCurves.
        /// </summary>
        public ObservableCollection<ICurve> OutputCurves
        {
            get => _OutputCurves;
            set => SetProperty(ref _OutputCurves, value);
        }

        /// <summary>
        /// Gets or sets FrequencyLoweringStartFrequency.
        /// </summary>
        public short FrequencyLoweringStartFrequency
        {
            get => _FrequencyLoweringStartFrequency;
            set => SetProperty(ref _FrequencyLoweringStartFrequency, value);
        }

        /// <summary>
        /// Gets or sets FrequencyLoweringEndFrequency.
        /// </summary>
        public short FrequencyLoweringEndFrequency
        {
            get => _FrequencyLoweringEndFrequency;
            set => SetProperty(ref _FrequencyLoweringEndFrequency, value);
        }

        /// <summary>
        /// Gets or sets value bool deciding visiblity of FrequencyLowering curves.
        /// </summary>
        public bool IsFrequencyLoweringVisible
        {
            get => _IsFrequencyLoweringVisible;
            set => SetProperty(ref _IsFrequencyLoweringVisible, value);
        }

        /// <summary>
        /// Gets or sets FrequencyLoweringToolTipObjectName.
        /// </summary>
        public ObjectName FrequencyLoweringToolTipObjectName
        {
            get => _FrequencyLoweringToolTipObjectName;
            // FrequencyLoweringToolTip is derived from this object, so its change is raised only
            // when SetProperty reports that the value actually changed.
            set
            {
                if (SetProperty(ref _FrequencyLoweringToolTipObjectName, value))
                {
                    RaisePropertyChanged(nameof(FrequencyLoweringToolTip));
                }
            }
        }

        /// <summary>
        /// Gets the text required to display on tooltip of the FrequencyLowering curve.
        /// </summary>
        public string FrequencyLoweringToolTip => FrequencyLoweringToolTipObjectName?.StringValue;

        /// <summary>
        /// Gets or sets a value whether RFT is been applied to the current Fitting
        /// </summary>
        public bool IsRFTVisible
        {
            get => _IsRFTVisible;
            set => SetProperty(ref _IsRFTVisible, value);
        }

        /// <summary>
        /// Gets or sets the Highlighted Frequencies
        /// </summary>
        public List<int> HighLightedFrequencies
        {
            get => _HighLightedFrequencies;
            set => SetProperty(ref _HighLightedFrequencies, value);
        }

        /// <summary>
        /// Gets or sets the MSG Clipping visiblity
        /// </summary>
        public bool IsMSGClampingVisible
        {
            get => _IsMSGClampingVisible;
            set => SetProperty(ref _IsMSGClampingVisible, value);
        }

        /// <summary>
        /// Must be assigned before InitializeAsync runs, because EvaluateSatisfyActive and
        /// CloneCurrentProgramGainsFromApp dereference it without a null check. IsInOutputMode and
        /// UpdateResponseCurves do tolerate null.
        /// </summary>
        public DisplayOptionsViewModel DisplayOptions
        {
            get => _DisplayOptions;
            set => SetProperty(ref _DisplayOptions, value);
        }

        /// <summary>
        /// Also dereferenced without a null check by EvaluateSatisfyActive during InitializeAsync.
        /// </summary>
        public TargetMultipliersViewModel TargetMultiplierViewModel
        {
            get => _TargetMultiplierViewModel;
            set => SetProperty(ref _TargetMultiplierViewModel, value);
        }

        public bool IsCurveHighlightedRequested
        {
            get => _IsCurveHighlightedRequested;
            set => SetProperty(ref _IsCurveHighlightedRequested, value);
        }

        /// <summary>
        /// Thickness taken from the last HighlightFrequencyThicknessChanged event that covered this
        /// side.
        /// </summary>
        public double HighlightFrequencyThickness
        {
            get => _HighlightFrequencyThickness;
            set => SetProperty(ref _HighlightFrequencyThickness, value);
        }

        /// <summary>
        /// The rows are rebuilt on each change from false to true, before the notification is
        /// raised, so the view reads fresh rows. Setting false only updates the flag, and setting
        /// the same value does nothing.
        /// </summary>
        public bool DisplayChartInfo
        {
            get => _DisplayChartInfo;
            set
            {
                if (_DisplayChartInfo != value)
                {
                    if (value)
                    {
                        InitializeChartInfo();
                    }
                    _DisplayChartInfo = value;
                    RaisePropertyChanged(nameof(DisplayChartInfo));
                }
            }
        }

        public string Header1
        {
            get => _Header1;
            set => SetProperty(ref _Header1, value);
        }

        public string Header2
        {
            get => _Header2;
            set => SetProperty(ref _Header2, value);
        }

        /// <summary>
        /// Created on first read and never replaced, so bindings keep one instance that
        /// InitializeChartInfo clears and refills.
        /// </summary>
        public ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>> ChartUpperInfo
        {
            get
            {
                if (_ChartUpperInfo == null)
                {
                    _ChartUpperInfo = new ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>>();
                }
                return _ChartUpperInfo;
            }
        }

        /// <summary>
        /// Lower rows use the same single lazily created instance as ChartUpperInfo.
        /// </summary>
        public ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>> ChartLowerInfo
        {
            get
            {
                if (_ChartLowerInfo == null)
                {
                    _ChartLowerInfo = new ObservableCollection<Tuple<ChartInfoItem, ChartInfoItem>>();
                }
                return _ChartLowerInfo;
            }
        }

        /// <summary>
        /// The value lives in DisplayOptions, not here. It reads false and writes are dropped while
        /// DisplayOptions is null. UpdateDummyCurves uses it to choose between the gain and output
        /// collections.
        /// </summary>
        public override bool IsInOutputMode
        {
            get => DisplayOptions?.IsOutputViewVisible ?? false;
            set
            {
                if (DisplayOptions != null)
                {
                    DisplayOptions.IsOutputViewVisible = value;
                }
            }
        }

        public bool IsTxSide
        {
            get => _IsTxSide;
            set => SetProperty(ref _IsTxSide, value);
        }

        /// <summary>
        /// Built once by the constructor. SetSide sets its automation id and tag again, because the
        /// side can be set after construction.
        /// </summary>
        public IBindableSimpleToggleButtonViewModel<ILayoutViewModel> MuteViewModel
        {
            get; private set;
        }

        /// <summary>
        /// Drives the toggle command's CanExecute through ObservesProperty. InitializeMute sets it
        /// from whether this side is connected.
        /// </summary>
        public bool CanMute
        {
            get => _CanMute;
            set => SetProperty(ref _CanMute, value);
        }

        public bool HasCalibrationData
        {
            get => _HasCalibrationData;
            set => SetProperty(ref _HasCalibrationData, value);
        }

        /// <summary>
        /// Localized title, looked up again on each language change and on each gain curve rebuild
        /// that has data.
        /// </summary>
        public string GainFrequencyTitle
        {
            get => _GainFrequencyTitle;
            set => SetProperty(ref _GainFrequencyTitle, value);
        }

        #endregion properties

        /// <summary>
        /// One cell of a chart info row. Each row pairs a label item with a value item, and
        /// StringValue already holds the localized text.
        /// </summary>
        public struct ChartInfoItem
        {
            public bool IsHeader { get; set; }

            public string StringValue { get; set; }
        }

        #region Constructor

        /// <summary>
        /// CreateMuteViewModel runs last because it needs _BindableFactory and _ComponentFactory,
        /// which are assigned above. Event subscriptions and curve data wait for InitializeAsync.
        /// </summary>
        public ChartSideViewModel(
            IEventAggregator eventAggregator,
            IStringServiceManager stringServiceManager,
            ICyveZoDialogService cyvezoDialogService,
            IPreferenceService preferenceService,
            IFittingAPISatisfyHandler satisfyHandler,
            IFittingAPIHostHandler hostHandler,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIProgramsHandler programsHandler,
            ICyveZoLogger logger,
            IFittingAPIFeaturesHandler featuresHandler,
            IFittingAPIFittingRuleHandler fittingRuleHandler,
            IBindableFactory bindableFactory,
            IComponentFactory componentFactory,
            IFittingAPIDfsCalibrationHandler calibrationHandler,
            IFittingAPICrosBiCrosHandler crosBiCrosHandler
            )
            : base(eventAggregator, stringServiceManager, cyvezoDialogService, preferenceService, hostHandler, sessionHandler, programsHandler, featuresHandler, satisfyHandler, logger)
        {
            _SessionProperties = sessionHandler;
            _FittingRuleHandler = fittingRuleHandler;
            _BindableFactory = bindableFactory;
            _ComponentFactory = componentFactory;
            _CalibrationHandler = calibrationHandler;

            _CrosBiCrosHandler = crosBiCrosHandler;
            _PreferenceService = preferenceService;

            CreateMuteViewModel();
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Returns true if Satisfy is enabled and supported by the compression mode on either side.
        /// </summary>
        public bool IsSatisfyActiveForSide()
        {
            // Both ears are checked, not just Side, so the result does not depend on which chart
            // asks. An ear counts only if Satisfy is enabled and its compression mode supports
            // Satisfy.
            return (SatisfyHandler.IsSatisfyEnabled(EarSide.Right) && SatisfyHandler.CompressionModeValueSupportsSatisfy(EarSide.Right))
                || (SatisfyHandler.IsSatisfyEnabled(EarSide.Left) && SatisfyHandler.CompressionModeValueSupportsSatisfy(EarSide.Left));
        }

        #region dummy curves

        /// <summary>
        /// Method to generate dummy curves into gain curves
        /// </summary>
        /// <param name="program"></param>
        private void GenerateDummyGainCurves(IDummyUIProgram program)
        {
            if (program == null)
            {
                return;
            }

            // The new collection is filled in draw order and published with one assignment: soft
            // maximum gain, then soft, medium and loud targets, then responses resampled to the
            // session gain frequencies.
            var curves = new ObservableCollection<ICurve>();

            // Display Max Gains Curves
            AddCurve(curves, CloneOf(program.DisplayMaximumGains.FirstOrDefault(x => x.SoundInputLevel == InputLevel.Soft)), nameof(program.DisplayMaximumGains));

            // Target curves, drawn first so the gain curves are on top
            AddCurve(curves, CloneOf(program.DisplayTargets.FirstOrDefault(x => x.SoundInputLevel == InputLevel.Soft)), CurveType.Target.ToString());
            AddCurve(curves, CloneOf(program.DisplayTargets.FirstOrDefault(x => x.SoundInputLevel == InputLevel.Medium)), CurveType.Target.ToString());
            AddCurve(curves, CloneOf(program.DisplayTargets.FirstOrDefault(x => x.SoundInputLevel == InputLevel.Loud)), CurveType.Target.ToString());

            // Product Curves
            AddCurves(curves, GetCurvesForMainFrequencies(program.Responses), CurveType.DisplayResponses.ToString());

            // Assigned directly, without going through RunOnUIThread, unlike InitializeGainCurves.
            GainCurves = curves;
        }

        /// <summary>
        /// Method to generate dummy curves into output curves
        /// </summary>
        /// <param name="program"></param>
        private void GenerateDummyOutputCurves(IDummyUIProgram program)
        {
            if (program == null)
            {
                return;
            }

            // Unlike the gain collection, the output collection is reused. It is created only when
            // missing, then cleared and refilled in place.
            if (OutputCurves == null)
            {
                OutputCurves = new ObservableCollection<ICurve>();
            }

            OutputCurves.Clear();

            // Target curves, drawn first so the gain curves are on top
            AddCurves(OutputCurves, CloneOf(program.DisplayTargetsdbSPL), CurveType.Target + "dbSPL");

            // Product Curves
            AddCurves(OutputCurves, CloneOf(GetCurvesForMainFrequencies(program.ResponsesdbSPL)), CurveType.DisplayResponses + "dbSPL");

            // DisplayMPO
            AddCurve(OutputCurves, CloneOf(program.DisplayMPO), nameof(program.DisplayMPO));

            // DisplayTargetMPO
            AddCurve(OutputCurves, CloneOf(program.DisplayTargetMPO), "DisplayMPOTarget");

            // DisplayMaxMPO
            AddCurve(OutputCurves, CloneOf(program.DisplayMaxMPO), nameof(program.DisplayMaxMPO));

            // Audiograms
            AddAudiogramCurves(OutputCurves);
        }

        /// <summary>
        /// Method to update gain or output dummy curves
        /// </summary>
        /// <param name="curves">gain or output curves</param>
        /// <param name="responseCurves">correspong response curves</param>
        /// <param name="changeValue">Dummy step change value</param>
        private void UpdateDummyCurves(ObservableCollection<ICurve> curves, CurveCollection responseCurves, int changeValue)
        {
            // Only DisplayResponses curves are touched. For each of their points, the first
            // DisplayResponses curve in responseCurves with the same input level supplies the
            // intensity at the same frequency. For example, a medium chart point at 1000 takes the
            // medium response's intensity at 1000. Points with no match, or a null responseCurves,
            // keep their current intensity.
            foreach (DomainCurve curve in curves.Where(
                curve => curve is DomainCurve domainCurve && domainCurve.CurveType == CyveZo.XPlatform.Curves.CurveType.DisplayResponses))
            {
                foreach (var point in curve.CurvePoints)
                {
                    var changingPoint = responseCurves?
                        .Where(responseCurve => responseCurve.CurveType == CyveZo.XPlatform.Curves.CurveType.DisplayResponses)?
                        .Where(c => c.SoundInputLevel == curve.SoundInputLevel)?
                        .FirstOrDefault()?.CurvePoints?
                        .Where(cp => cp.Frequency == point.Frequency)?
                        .FirstOrDefault();

                    if (changingPoint != null)
                    {
                        point.Intensity = changingPoint.Intensity;
                    }
                }
            }
        }

        /// <summary>
        /// Method to handle EventAggregator event of program curves gain
        /// </summary>
        /// <param name="eventArgs"></param>
        private void OnDummyProgramGainChanged(EventArgs<int, EarSide> eventArgs)
        {
            // The event carries the step in Value and the ear in OldValue. It is applied only for
            // this side, and only while the session reports an active dummy program.
            if (eventArgs != null && Side == eventArgs.OldValue && SessionHandler.IsDummyProgramActive)
            {
                UpdateDummyCurves(eventArgs.Value);
            }
        }

        #endregion dummy curves

        #region Base Overrides

        public override async Task InitializeAsync()
        {
            // Updates stay disabled during setup, so any DoUpdate triggered meanwhile returns true
            // without touching the curves.
            UpdateEnabled = false;
            await base.InitializeAsync();

            // String registration, event subscriptions and mute setup run on a thread-pool thread.
            // UI-bound changes inside them go through RunOnUIThread.
            await Task.Run(() =>
            {
                // Only FreqLow.Level and JALLERIX.CompressionMode get specific handling in
                // OnCurrentProgramFeatureChanged. Any other feature id schedules an update with
                // UpdateFeatures.None.
                this.FeatureIdsToRefresh = new[] { "FreqLow.Level", "Directionality.BandSplitCutOffFrequency", "DirectionalityBandSplitCutOffFrequency", "JALLERIX.CompressionMode" };
                AddStrings(typeof(RuntimeStrings));
                // DisplayOptions and TargetMultiplierViewModel must already be set at this point.
                EvaluateSatisfyActive();
                SubscribeToEvents();
                InitializeMute();

                UpdateIsRFTShown();

                PartialInitialize();
            });

            // The chart is made visible before the first update, so UpdateMSGCurve skips the
            // rebuild it performs for a hidden chart.
            IsVisible = true;
            UpdateEnabled = true;

            // int.MaxValue has all 31 low bits set, so each HasFlag test on those bits in DoUpdate
            // passes and the first branch, a full rebuild, is taken.
            await DoUpdate(int.MaxValue);
        }

        private void PartialInitialize()
        {
            // The dummy program gain subscription is added here, outside SubscribeToEvents, and
            // removed by UnsubscribeFromDummyProgramEvents.
            this.EventAggregator.GetEvent<DummyProgramGainChangeEvent>().Subscribe(OnDummyProgramGainChanged);
        }

        protected override async Task<bool> DoUpdate(uint level)
        {
            // When updates are disabled, the method reports success without doing anything.
            if (UpdateEnabled)
            {
                // When the user moves the slider quickly, there might be multiple event that cause the update.
                // Without this delay, hearing test prompts and audio surge can block the UI thread and the
                // multiple updates will cause the graphs to stall with lengthy delays. This delay will
                // allow the slider to settle during a quick user movement before initiating a single update.
                bool isComplete = false;

                // Fire-and-forget watchdog. If the update is still running after the delay (10000
                // ms when IsTAInSession, 5000 ms otherwise), it turns the loading indicators on. A
                // quick update sets isComplete first, so nothing is shown.
                _ = Task.Run(async () =>
                {
                    await Task.Delay(SessionHandler.IsTAInSession ? 10000 : 5000);
                    if (!isComplete)
                    {
                        RunOnUIThread(() =>
                        {
                            IsLoading = IsLoadingAsync = true;
                        });
                    }
                });

                var ret = await base.DoUpdate(level);

                // The transmitter role is refreshed before the CROS check below, which reads
                // IsTxSide.
                EvaluateCrosBiCrosActive();

                if (FittingCrosTxSide())
                {
                    // A CROS transmitter chart shows no curves, so the update flags are ignored
                    // for it.
                    ClearCurves();
                }
                else
                {
                    // The branches are tested in priority order and only the first match runs. For
                    // example, a level with both MpoCurve and TargetCurves set refreshes MPO and
                    // response curves but not targets.
                    var updateFeature = (UpdateFeatures)(int)level;

                    if (updateFeature.HasFlag(UpdateFeatures.AllCurves) || updateFeature.HasFlag(UpdateFeatures.CompressionMode))
                    {
                        InitializeCurves();
                    }
                    else if (updateFeature.HasFlag(UpdateFeatures.MpoCurve))
                    {
                        UpdateMPOCurves();
                    }
                    else if (updateFeature.HasFlag(UpdateFeatures.ResponseCurves))
                    {
                        UpdateResponseCurves();
                    }
                    else if (updateFeature.HasFlag(UpdateFeatures.TargetCurves))
                    {
                        UpdateTargetCurves();
                    }

                    // The mute button is shown once data exists. Nothing here hides it again.
                    RunOnUIThread(() =>
                    {
                        if (HasData)
                        {
                            MuteViewModel.IsVisible = true;
                        }
                    });

                    // Runs after every non-CROS update, whichever curve branch was taken.
                    await UpdateMSGCurve();
                }

                isComplete = true;

                // The loading flags fall back to IsDataLoading, which also turns off a spinner
                // that the watchdog may have switched on.
                IsLoading = IsLoadingAsync = IsDataLoading;

                return ret;
            }

            return true;
        }

        protected override void HandleProductCleared(EventArgs<EarSide> obj)
        {
            // if Supervisor is starting off with both products, the application may be busy
            // initializing fitting algorithm which is not ready for side-specific data requests
            // yet. While not ideal, it'l be ok to just wait for events causing DoUpdate to get
            // called rather than attempting to update the curves here.
            base.HandleProductCleared(obj);
        }

        /// <summary>
        /// Every subscription here has a matching Unsubscribe in UnsubscribeFromEvents. A handler
        /// added here must also be removed there.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<FrequenciesHighlightRequestEvent>().Subscribe(HandleFrequenciesHighlightRequested);
                EventAggregator.GetEvent<FrequencyLoweringChanged>().Subscribe(HandleFrequencyLoweringChanged);
                EventAggregator.GetEvent<IndicateRFTChangedEvent>().Subscribe(HandleIndicateRFTChanged);
                EventAggregator.GetEvent<RemoteServiceRequestLaunched>().Subscribe(HandleRemoteServiceRequestLaunched);
                EventAggregator.GetEvent<HighlightFrequencyThicknessChanged>().Subscribe(HandleHighlightFrequencyThicknessChanged);
                EventAggregator.GetEvent<DFSCalibrationCompletedEvent>().Subscribe(HandleDFSCalibrationCompleted);
                EventAggregator.GetEvent<SaveCompletedEvent>().Subscribe(HandleSaveCompleted);
                EventAggregator.GetEvent<TsgOnHiMicOffEvent>().Subscribe(HandleTSGChanged);
                EventAggregator.GetEvent<GainsUpdatedEvent>().Subscribe(HandleGainsUpdated);
                EventAggregator.GetEvent<MuteChangedEvent>().Subscribe(OnMuteChanged);
                EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
                ////Interim solution to avoid deadlocks in update of chart
                EventAggregator.GetEvent<CurrentProgramFeatureChangedEvent>()?.Subscribe(HandleCurrentProgramFeatureChanged);
                EventAggregator.GetEvent<CurrentProgramChangedEvent>()?.Subscribe(OnCurrentProgramChanged);
                EventAggregator.GetEvent<TxSideChangedEvent>().Subscribe(OnTxSideChangedEvent);
                EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(HandleHostLoadCompleted);
                // Language changes come through the string service event, not through the event
                // aggregator.
                StringService.AfterLanguageChange += OnAfterLanguageChange;
            }
        }

        /// <summary>
        /// The event payload is ignored. This side's transmitter role is re-read from the
        /// CROS/BiCROS handler.
        /// </summary>
        private void OnTxSideChangedEvent(EventArgs<EarSide> eventArgs)
        {
            IsTxSide = _CrosBiCrosHandler.IsTxSide(Side);

            if (FittingCrosTxSide())
            {
                ClearCurves();
            }
        }

        /// <summary>
        /// Both collections are set to null rather than emptied. The response, target and MSG
        /// updates check for null and skip this side until the next rebuild.
        /// </summary>
        private void ClearCurves()
        {
            RunOnUIThread(() =>
            {
                GainCurves = null;
                OutputCurves = null;
            });
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            if (this.EventAggregator != null)
            {
                EventAggregator.GetEvent<FrequenciesHighlightRequestEvent>().Unsubscribe(HandleFrequenciesHighlightRequested);
                EventAggregator.GetEvent<FrequencyLoweringChanged>()?.Unsubscribe(HandleFrequencyLoweringChanged);
                EventAggregator.GetEvent<IndicateRFTChangedEvent>().Unsubscribe(HandleIndicateRFTChanged);
                EventAggregator.GetEvent<RemoteServiceRequestLaunched>().Unsubscribe(HandleRemoteServiceRequestLaunched);
                EventAggregator.GetEvent<HighlightFrequencyThicknessChanged>().Unsubscribe(HandleHighlightFrequencyThicknessChanged);
                EventAggregator.GetEvent<DFSCalibrationCompletedEvent>().Unsubscribe(HandleDFSCalibrationCompleted);
                EventAggregator.GetEvent<SaveCompletedEvent>().Unsubscribe(HandleSaveCompleted);
                EventAggregator.GetEvent<TsgOnHiMicOffEvent>()?.Unsubscribe(HandleTSGChanged);
                EventAggregator.GetEvent<GainsUpdatedEvent>()?.Unsubscribe(HandleGainsUpdated);
                EventAggregator.GetEvent<MuteChangedEvent>().Unsubscribe(OnMuteChanged);
                EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
                ////Interim solution to avoid deadlocks in update of chart
                EventAggregator.GetEvent<CurrentProgramFeatureChangedEvent>()?.Unsubscribe(HandleCurrentProgramFeatureChanged);
                EventAggregator.GetEvent<CurrentProgramChangedEvent>()?.Unsubscribe(OnCurrentProgramChanged);
                EventAggregator.GetEvent<TxSideChangedEvent>().Unsubscribe(OnTxSideChangedEvent);
                EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(HandleHostLoadCompleted);
                StringService.AfterLanguageChange -= OnAfterLanguageChange;

                // The dummy program subscription is removed here as well, even though
                // PartialInitialize added it.
                UnsubscribeFromDummyProgramEvents();
            }
        }

        /// <summary>
        /// Mute availability and state are re-read after a host load completes.
        /// </summary>
        private void HandleHostLoadCompleted(EventArgs obj)
        {
            InitializeMute();
        }

        /// <summary>
        /// After updates resume, the mute state is re-read and the MSG curves are reloaded. The
        /// dispatcher call starts UpdateMSGCurve from the UI thread.
        /// </summary>
        protected override void OnResumeUpdates()
        {
            base.OnResumeUpdates();
            InitializeMute();

            RunOnUIThread(() =>
            {
                // Responsible for updating GainGraph for TinySI/MaxInsert when Gain updated in local/Fit All mode
                UpdateMSGCurve().Await();
            });
        }

        private void UnsubscribeFromDummyProgramEvents()
        {
            this.EventAggregator.GetEvent<DummyProgramGainChangeEvent>().Unsubscribe(OnDummyProgramGainChanged);
        }

        /// <summary>
        /// A frequency lowering change raises visibility and schedules FreqLoweringFeature. A
        /// compression mode change schedules CompressionMode, which DoUpdate handles like
        /// AllCurves. Any other feature schedules None.
        /// </summary>
        protected override void OnCurrentProgramFeatureChanged(string feature)
        {
            var updateFeatures = UpdateFeatures.None;

            if (feature == "FreqLow.Level")
            {
                RaisePropertyChanged(nameof(IsFrequencyLoweringVisible));
                updateFeatures = UpdateFeatures.FreqLoweringFeature;
            }
            else if (feature == "JALLERIX.CompressionMode")
            {
                OnCompressionModeChanged();
                updateFeatures = UpdateFeatures.CompressionMode;
            }

            ScheduleUpdate((uint)updateFeatures);
        }

        /// <summary>
        /// Satisfy state feeds both the display options and the target multipliers, so it is
        /// re-evaluated before the update is scheduled.
        /// </summary>
        protected override void OnSatisfyEnabledChanged()
        {
            EvaluateSatisfyActive();
            ScheduleUpdate();
        }

        /// <summary>
        /// Preview progress only moves response points. No collection is rebuilt.
        /// </summary>
        protected override void OnSatisfyPreviewProgressChanged()
        {
            UpdateResponseCurves();
        }

        #endregion Base Overrides

        /// <summary>
        /// Applies the side-specific automation id and tag to the mute toggle again, because
        /// CreateMuteViewModel read Side before this method ran.
        /// </summary>
        public override void SetSide(EarSide side)
        {
            base.SetSide(side);

            if (MuteViewModel != null)
            {
                MuteViewModel.AutomationId = Side == EarSide.Right ? GainAutomationIds.MuteRightAction : GainAutomationIds.MuteLeftAction;
                MuteViewModel.Tag = Side;
            }
        }

        private void OnAfterLanguageChange(object sender, EventArgs e)
        {
            // The title is looked up by its string id each time, so it follows the current
            // language.
            GainFrequencyTitle = StringService.GetStringValueByID(RuntimeStrings.GainFrequencyTitle.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A completed save schedules an update at the base class's default level.
        /// </summary>
        private void HandleSaveCompleted(EventArgs obj)
        {
            ScheduleUpdate();
        }

        /// <summary>
        /// Only GainCurves is checked for null. A null OutputCurves is tolerated because
        /// UpdateChartPointsFromCurve searches it with a null-conditional.
        /// </summary>
        private void UpdateTargetCurves()
        {
            if (GainCurves != null)
            {
                UpdateChartCurves(this.GainCurves, CurrentProgram.DisplayTargets);
                UpdateChartCurves(this.OutputCurves, CurrentProgram.DisplayTargetsdbSPL);
            }
        }

        /// <summary>
        /// MPO changes also move the response curves, so both are refreshed. Only the single
        /// DisplayMPO curve is written into OutputCurves here.
        /// </summary>
        private void UpdateMPOCurves()
        {
            UpdateChartPointsFromCurve(OutputCurves, CurrentProgram.DisplayMPO);
            UpdateResponseCurves();
        }

        /// <summary>
        /// Runs entirely on the UI thread. It first refreshes the vent offset and DFS display
        /// flags, then copies new points into the existing curves. With Satisfy on, Satisfy
        /// responses fill the DisplayResponses curves and program responses fill the
        /// ProductDisabled curves, the same layout InitializeGainCurves builds.
        /// </summary>
        private void UpdateResponseCurves()
        {
            RunOnUIThread(() =>
            {
                if (DisplayOptions != null)
                {
                    DisplayOptions.IsDisplayVentOffsetsEnabled = SessionHandler.IsDisplayVentOffsetsEnabled;
                    DisplayOptions.DisplayVentOffsets = SessionHandler.DisplayVentOffsets;
                    DisplayOptions.IsDisplayDFSCalibrationEnabled = _CalibrationHandler.DoesSessionHaveDFS(EarSide.Left) || _CalibrationHandler.DoesSessionHaveDFS(EarSide.Right);
                }

                // when the current program is initially set or removed, it can be null briefly during the transition.
                var program = CurrentProgram;

                if (program == null)
                {
                    return;
                }

                var isSatisfyEnabled = SatisfyHandler.IsSatisfyEnabled(Side);

                // Update Satisfy curves if enabled
                if (isSatisfyEnabled)
                {
                    // These run even when a collection is null. The lookup inside
                    // UpdateChartPointsFromCurve then finds no target curve.
                    UpdateChartCurves(GainCurves, program.SatisfyCurrentResponses, CurveType.DisplayResponses);
                    UpdateChartCurves(OutputCurves, program.SatisfyCurrentdbSPL, CurveType.DisplayResponses);
                }

                if (GainCurves != null && OutputCurves != null)
                {
                    // gain curve update
                    UpdateChartCurves(GainCurves, program.Responses, isSatisfyEnabled ? CurveType.ProductDisabled : CurveType.DisplayResponses);

                    // output curves update
                    UpdateChartCurves(OutputCurves, program.ResponsesdbSPL, isSatisfyEnabled ? CurveType.ProductDisabled : CurveType.DisplayResponses);

                    // Only notify when the curves are found to be available for highlight.
                    if (this.HighLightedFrequencies?.Any() == true)
                    {
                        RaisePropertyChanged(nameof(HighLightedFrequencies));
                    }
                }
            });
        }

        private void HandleIndicateRFTChanged(EventArgs<bool> isRFT)
        {
            Logger.Log($"Indicate RFT is {isRFT} in Chart {Side} side", Category.Debug);

            if (isRFT != null)
            {
                IsRFTVisible = isRFT.Value;
            }
        }

        /// <summary>
        /// Gains from the app are added to the displayed collection only when no
        /// CalculatedUncomittedGains curve exists, so repeated launches do not stack copies. RFT
        /// visibility is re-read from the session in every case.
        /// </summary>
        private void HandleRemoteServiceRequestLaunched(RemoteServiceRequestModel remoteRequestModel)
        {
            if (this.RequeryHasData() && this.GainCurves != null)
            {
                //ADD ONLY FOR FIRST TIME
                if (!GainCurves.OfType<IDomainCurve>().Any(x => x.CurveType == CurveType.CalculatedUncomittedGains))
                {
                    AddCurves(GainCurves, CloneCurrentProgramGainsFromApp(), "GainsFromAPP");
                }
            } 
            IsRFTVisible = SessionHandler.GetRemoteServiceRequestModel()?.IsApplied ?? false;
        }

        /// <summary>
        /// Only a calibration whose side value covers this chart's side schedules an update.
        /// </summary>
        private void HandleDFSCalibrationCompleted(EventArgs<EarSide> e)
        {
            if (e.Value.ContainsSide(Side))
            {
                ScheduleUpdate();
            }
        }

        /// <summary>
        /// Value holds the side and OldValue the thickness. Setting the request flag false and then
        /// true raises two notifications, so the view sees a new request even when the flag was
        /// already true.
        /// </summary>
        private void HandleHighlightFrequencyThicknessChanged(EventArgs<EarSide, double> args)
        {
            if (args.Value.ContainsSide(Side))
            {
                this.IsCurveHighlightedRequested = false;
                this.HighlightFrequencyThickness = args.OldValue;
                this.IsCurveHighlightedRequested = true;
            }
        }

        /// <summary>
        /// The MSG reload runs only when MaRIE blending is active. The continuation then rebuilds
        /// and refreshes the curves, unless a dummy program is active or this is the CROS
        /// transmitter.
        /// </summary>
        private void HandleGainsUpdated(EventArgs<EarSide, uint> args)
        {
            //for directionality with MaRIE, Compression label is not updated while clamping curves. ref - Bug - 502732
            UpdateMSGCurveBasedOnDirectionality().Await(() =>
            {
                // For fit-all/local, the offset mode should be updated after the band level offsets are updated.
                // This will also ensure that for selective mode, product curves are updated only when required.
                if (!SessionHandler.IsDummyProgramActive && !FittingCrosTxSide())
                {
                    InitializeCurves();
                    UpdateResponseCurves();
                }
            });
        }

        /// <summary>
        /// Method to handle the FrequencyLoweringChanged event.
        /// </summary>
        /// <param name="e">The side, the frequency lowering level and its start and end frequencies.</param>
        private void HandleFrequencyLoweringChanged(GenericEventArgs<EarSide, string, short?, short?> e)
        {
            // Only events for this side are applied, and missing frequencies become 0. Only
            // Level1, Level2, Level4 and Level6 map to a tooltip and show the band. Any other
            // level, including null, gets an ObjectName with id -1 and empty text and hides the
            // band.
            if (e.ValueOne.ContainsSide(this.Side))
            {
                string loadEvaluation = string.Empty;

                FrequencyLoweringStartFrequency = e.ValueThree.GetValueOrDefault();
                FrequencyLoweringEndFrequency = e.ValueFour.GetValueOrDefault();

                switch (e.ValueTwo)
                {
                    case "Level1":
                        loadEvaluation = RuntimeStrings.FrequencyLoweringToolTipVeryMild;
                        break;
                    case "Level2":
                        loadEvaluation = RuntimeStrings.FrequencyLoweringToolTipMild;
                        break;
                    case "Level4":
                        loadEvaluation = RuntimeStrings.FrequencyLoweringToolTipModerate;
                        break;
                    case "Level6":
                        loadEvaluation = RuntimeStrings.FrequencyLoweringToolTipStrong;
                        break;
                    default:
                        {
                            this.FrequencyLoweringToolTipObjectName = new ObjectName(-1, string.Empty);
                            this.IsFrequencyLoweringVisible = false;
                            return;
                        }
                }

                this.FrequencyLoweringToolTipObjectName = GetString(loadEvaluation);
                this.IsFrequencyLoweringVisible = true;
            }
        }

        /// <summary>
        /// Turning TSG on hides the frequency lowering band. Turning it off does not show the band
        /// again here.
        /// </summary>
        private void HandleTSGChanged(EventArgs<EarSide> obj)
        {
            IFeature feature = FeaturesHandler.GetProgramFeatureById(Side, "TSG.Enabled");
            if (feature != null)
            {
                var currentVal = feature.FeatureValue;
                if (currentVal is bool && (bool)currentVal)
                {
                    IsFrequencyLoweringVisible = false;
                }
            }
        }

        /// <summary>
        /// Requests for the other ear are ignored, and the frequency list is stored as given.
        /// </summary>
        private void HandleFrequenciesHighlightRequested(ChartContext context)
        {
            if (context.Side.ContainsSide(Side))
            {
                HighLightedFrequencies = context.Frequencies;
            }
        }

        private void OnConnectionStatusChanged(EarSide e)
        {
            InitializeMute();
        }

        /// <summary>
        /// Here OldValue carries the feature name. Only a Directionality change reloads the MSG
        /// curves.
        /// </summary>
        private void HandleCurrentProgramFeatureChanged(EventArgs<EarSide, string> obj)
        {
            // Interim solution to avoid deadlocks while updating chart.
            if (obj.OldValue == "Directionality")
            {
                UpdateMSGCurve().Await();
            }
        }

        /// <summary>
        /// Only logs this side's MSG curves. The curves themselves change through other handlers.
        /// </summary>
        private void OnCurrentProgramChanged(EventArgs<EarSide> earSide)
        {
            var side = earSide.Value;
            if (this.HasData && side.ContainsSide(Side))
            {
                _CalibrationHandler.LogMSGCurves(Side).Await();
            }
        }

        /// <summary>
        /// A missing patient or remote service request reads as not applied.
        /// </summary>
        private void UpdateIsRFTShown()
        {
            this.IsRFTVisible = _SessionProperties.Patient?.RemoteServiceRequest?.IsApplied ?? false;

        }

        /// <summary>
        /// True only for a CROS fitting on its transmitter side. BiCROS fittings and the receiver
        /// side keep their curves.
        /// </summary>
        private bool FittingCrosTxSide()
        {
            return _SessionProperties.FittingType == FittingTypes.CROS && IsTxSide;
        }

        async private Task UpdateMSGCurveBasedOnDirectionality()
        {
            if (HasData && HasMaRIEBlending)
            {
                await UpdateMSGCurve();
            }
        }

        /// <summary>
        /// The order matters. The MSG curve is loaded for the current program index, gain clamping
        /// is applied, and only then are the chart's MSG curves rebuilt and logged. When the chart
        /// is hidden, curves are built first so HandleMSGCurves has a collection to work on.
        /// </summary>
        async private Task UpdateMSGCurve()
        {
            if (HasData && !FittingCrosTxSide())
            {
                if (!IsVisible)
                {
                    InitializeCurves();
                    UpdateResponseCurves();
                }

                await _CalibrationHandler.LoadMSGCurve(Side, CurrentProgramIndex);

                // apply gain clamping curves to gain value
                await _CalibrationHandler.CheckAndApplyGainClamping(Side, false);

                HandleMSGCurves();
                await _CalibrationHandler.LogMSGCurves(Side);
            }
        }

        /// <summary>
        /// Check whether directionality with MaRIE is enabled.
        /// whenever MIE is applied, MSG curve should be loaded from json irrespective of clamping.
        /// </summary>
        private bool HasMaRIEBlending
        {
            get
            {
                // True only when the Directionality feature holds one of the six listed Mie value
                // ids. A missing feature, or a value that is not an IFeatureValue, gives false.
                IFeature feature = FeaturesHandler.GetProgramFeatureById(Side, "Directionality");
                IFeatureValue value = feature?.FeatureValue as IFeatureValue;
                return (value?.FeatureValueId == "PinnaRestorationMie"
                    || value?.FeatureValueId == "SpatialHearingLiteMie"
                    || value?.FeatureValueId == "MonitorEar5Mie"
                     || value?.FeatureValueId == "FocusEar5Mie"
                    || value?.FeatureValueId == "MonitorEar6Mie"
                     || value?.FeatureValueId == "FocusEar6Mie");
            }
        }

        /// <summary>
        /// Does nothing while data is loading. Otherwise it rebuilds the gain and output
        /// collections and the frequency lowering band, or clears the chart when there is no data
        /// or this is the CROS transmitter.
        /// </summary>
        private void InitializeCurves()
        {
            if (IsDataLoading)
            {
                return;
            }

            if (HasData && !FittingCrosTxSide())
            {
                InitializeGainCurves();
                InitializeOutputCurves();
                InitializeFeatureSpecificCurves();
            }
            else
            {
                ClearCurves();
            }
        }

        /// <summary>
        /// Initializes the Gain curves based on user changes.
        /// </summary>
        private void InitializeGainCurves()
        {
            // Draw order in the new collection: soft maximum gain, then responses (Satisfy
            // responses plus ProductDisabled copies when Satisfy is on), gains from the app,
            // targets, and finally MSG curves from HandleMSGCurves.
            var gainCurves = new ObservableCollection<ICurve>();
            if (HasData)
            {
                AddCurve(
                    gainCurves,
                    CloneOf(CurrentProgram.DisplayMaximumGains.FirstOrDefault(x => x.SoundInputLevel == InputLevel.Soft)),
                    nameof(CurrentProgram.DisplayMaximumGains));

                SatisfyDirection satisfyDirection = SatisfyHandler.GetSatisfyDirection(Side);
                if (SatisfyHandler.IsSatisfyEnabled(Side))
                {
                    AddCurves(gainCurves, GetCurvesForMainFrequencies(CurrentProgram.SatisfyCurrentResponses), CurveType.DisplayResponses.ToString());

                    CurveType satisfyCurveType = CurveType.ProductDisabled;
                    // Program responses are cloned before being retyped to ProductDisabled, so the
                    // program's own curves keep their type.
                    CurveCollection productCurves = CloneOf(CurrentProgram.Responses);
                    SetSatisfyCurveType(productCurves, satisfyCurveType);

                    // ProductDisabled curves
                    AddCurves(gainCurves, GetCurvesForMainFrequencies(productCurves), satisfyCurveType.ToString());
                }
                else
                {
                    AddCurves(gainCurves, GetCurvesForMainFrequencies(CurrentProgram.Responses), CurveType.DisplayResponses.ToString());
                }

                // GainsFromAPP curves
                AddCurves(gainCurves, CloneCurrentProgramGainsFromApp(), nameof(CurveType.CalculatedUncomittedGains));

                AddCurves(gainCurves, CloneOf(CurrentProgram.DisplayTargets), CurveType.Target.ToString());

                // The title is refreshed as part of each rebuild that has data.
                OnAfterLanguageChange(this, EventArgs.Empty);
            }

            // MSG curves are added to the new collection, not the displayed one. This call and the
            // assignment below both go through RunOnUIThread, in that order.
            HandleMSGCurves(gainCurves);
            RunOnUIThread(() =>
            {
                this.GainCurves = gainCurves;
            });
        }

        /// <summary>
        /// Changes the curves in place, so callers pass a clone.
        /// </summary>
        private void SetSatisfyCurveType(CurveCollection satisfyCurves, CurveType curveType)
        {
            foreach (IDomainCurve curve in satisfyCurves)
            {
                curve.CurveType = curveType;
            }
        }

        /// <summary>
        /// To call any curve chart handler that is dependent on user feature change
        /// </summary>
        private void InitializeFeatureSpecificCurves()
        {
            DisplayFrequencyLoweringFrequency();
        }

        /// <summary>
        /// Adds at most one curve per input level: the first soft, medium and loud curve, in that
        /// order. Other levels and duplicates are ignored, and each added curve is logged under its
        /// level name rather than logLabel. A null or empty source is logged as an exception,
        /// except for gains from the app.
        /// </summary>
        private void AddCurves(ObservableCollection<ICurve> destinationCurves, CurveCollection sourceCurves, string logLabel)
        {
            string displayName = CurrentProgram?.DisplayName ?? "null";

            if (sourceCurves != null && sourceCurves.Any())
            {
                IDomainCurve curve = sourceCurves.FirstOrDefault(x => x.SoundInputLevel == InputLevel.Soft);
                if (curve != null)
                {
                    AddCurve(destinationCurves, curve, nameof(InputLevel.Soft));
                }

                curve = sourceCurves.FirstOrDefault(x => x.SoundInputLevel == InputLevel.Medium);
                if (curve != null)
                {
                    AddCurve(destinationCurves, curve, nameof(InputLevel.Medium));
                }

                curve = sourceCurves.FirstOrDefault(x => x.SoundInputLevel == InputLevel.Loud);
                if (curve != null)
                {
                    AddCurve(destinationCurves, curve, nameof(InputLevel.Loud));
                }
            }
            else if (logLabel != nameof(CurveType.CalculatedUncomittedGains))
            {
                Logger.Log($"{displayName}, [{Side.ToString()}]: {logLabel} curves null or empty", Category.Exception);
            }
        }

        /// <summary>
        /// Only IDomainCurve curves are added, after applying a minimum limit: 0, or the device
        /// minimum gain for curve types that allow negative values. Other curve types and null are
        /// only logged.
        /// </summary>
        private void AddCurve(ObservableCollection<ICurve> destinationCurves, ICurve curve, string logLabel)
        {
            if (curve != null)
            {
                if (curve is IDomainCurve domainCurve)
                {
                    var minCurveLimit = 0.0;
                    if(DomainCurveExtension.IsCurveTypeSupportingNegativeValues(domainCurve))
                    {
                       minCurveLimit = _SessionProperties.GetMinimumGainLimit(Side);
                    }
                    domainCurve?.ApplyMinLimit(minCurveLimit);
                    destinationCurves.Add(curve);

                    Logger.Log($"{CurrentProgram?.DisplayName ?? "null"} [{Side.ToString()}]: {domainCurve.CurveType} {domainCurve.SoundInputLevel} {curve.ToString()}", Category.Info);
                }
                else
                {
                    Logger.Log($"{CurrentProgram?.DisplayName ?? "null"} [{Side.ToString()}]: {logLabel} {curve.ToString()}", Category.Info);
                }
            }
            else
            {
                Logger.Log($"{CurrentProgram?.DisplayName ?? "null"} [{Side.ToString()}]: {logLabel} curve is null", Category.Exception);
            }
        }

        /// <summary>
        /// Initializes the output curves based on user changes.
        /// </summary>
        private void InitializeOutputCurves()
        {
            // Draw order: dB SPL targets first, then responses, MPO, target MPO, maximum MPO, and
            // the audiogram last.
            var outputCurves = new ObservableCollection<ICurve>();
            if (HasData)
            {
                // Target curves, drawn first so the gain curves are on top
                AddCurves(outputCurves, CloneOf(CurrentProgram.DisplayTargetsdbSPL), CurveType.Target + "dbSPL");

                AddResponseDBSPLCurves(outputCurves);

                // DisplayMPO
                AddCurve(outputCurves, CloneOf(CurrentProgram.DisplayMPO), nameof(CurrentProgram.DisplayMPO));

                // DisplayTargetMPO
                AddCurve(outputCurves, CloneOf(CurrentProgram.DisplayTargetMPO), "DisplayMPOTarget");

                // DisplayMaxMPO
                AddCurve(outputCurves, CloneOf(CurrentProgram.DisplayMaxMPO), nameof(CurrentProgram.DisplayMaxMPO));

                // add audiograms
                AddAudiogramCurves(outputCurves);
            }

            RunOnUIThread(()=> {
                this.OutputCurves = outputCurves;
            });
        }

        /// <summary>
        /// Mirrors the gain-side Satisfy layout for dB SPL: Satisfy output is added as
        /// DisplayResponses, and cloned program output retyped to ProductDisabled is added after
        /// it.
        /// </summary>
        private void AddResponseDBSPLCurves(ObservableCollection<ICurve> outputCurves)
        {
            if (HasData)
            {
                if (SatisfyHandler.IsSatisfyEnabled(Side))
                {
                    AddCurves(outputCurves, CloneOf(GetCurvesForMainFrequencies(CurrentProgram.SatisfyCurrentdbSPL)), CurveType.DisplayResponses.ToString() + "dbSPL");

                    CurveType satisfyCurveType = CurveType.ProductDisabled;
                    CurveCollection productDisabledCurves = CloneOf(CurrentProgram.ResponsesdbSPL);
                    SetSatisfyCurveType(productDisabledCurves, satisfyCurveType);

                    // ProductDisabled curves
                    AddCurves(outputCurves, GetCurvesForMainFrequencies(productDisabledCurves), satisfyCurveType.ToString() + "dbSPL");
                }
                else
                {
                    AddCurves(outputCurves, CloneOf(GetCurvesForMainFrequencies(CurrentProgram.ResponsesdbSPL)), CurveType.DisplayResponses.ToString() + "dbSPL");
                }
            }
        }

        /// <summary>
        /// Adds a clone of the program's dB SPL audiogram as the last output curve.
        /// </summary>
        private void AddAudiogramCurves(ObservableCollection<ICurve> outputCurves)
        {
            IAudiogramCurve audiogramCurve = Utils.Clone(CurrentProgram?.DisplayAudiogramdbSPL) as IAudiogramCurve;

            outputCurves.Add(audiogramCurve);
        }

        /// <summary>
        /// A null or empty stringId keeps stringValue as it is. Otherwise the id is looked up, and
        /// a failed lookup gives an empty string. For example, InfoItem(null, "Yes", false) holds
        /// "Yes".
        /// </summary>
        private ChartInfoItem InfoItem(string stringId, string stringValue, bool header)
        {
            ChartInfoItem item = new ChartInfoItem();

            item.IsHeader = header;
            item.StringValue = string.IsNullOrEmpty(stringId) ? stringValue : GetString(stringId)?.StringValue ?? string.Empty;

            return item;
        }

        /// <summary>
        /// Both row lists are cleared first, so they stay empty when there is no data. Upper rows
        /// are stimulus, coupler, bone conduction and, when a target rule exists, the audiogram
        /// used. Lower rows are auto-related, then TSG and acceptance manager when supported.
        /// </summary>
        private void InitializeChartInfo()
        {
            ChartUpperInfo.Clear();
            ChartLowerInfo.Clear();

            if (!RequeryHasData())
            {
                return;
            }

            Header1 = GetString(RuntimeStrings.FittingRule).StringValue;
            // Header2 prefers the localized target rule name, then the rule's default name text,
            // and otherwise stays empty.
            if (!string.IsNullOrEmpty(_FittingRuleHandler?.TargetRule?.Name))
            {
                Header2 = GetString(_FittingRuleHandler.TargetRule.Name).StringValue;
            }
            else if (!string.IsNullOrEmpty(_FittingRuleHandler?.TargetRule?.NameId?.DefaultValue))
            {
                Header2 = _FittingRuleHandler.TargetRule.NameId.DefaultValue;
            }
            else
            {
                Header2 = string.Empty;
            }

            // Any stimulus type other than PureTone is labeled with the SpeechWeight string.
            string key = SessionHandler.StimulusType.Equals(StimulusTypes.PureTone) ? RuntimeStrings.PureTone : RuntimeStrings.SpeechWeight;
            ChartUpperInfo.Add(new Tuple<ChartInfoItem, ChartInfoItem>(InfoItem(RuntimeStrings.Stimulus, string.Empty, false), InfoItem(null, GetString(key).StringValue, false)));

            // Only InsertionGain has its own label. Every other coupler type shows the
            // Two_CC_Coupler string.
            switch (SessionHandler.CouplerType)
            {
                case CouplerTypes.InsertionGain:
                    key = RuntimeStrings.InsertionGain;
                    break;

                default:
                    key = RuntimeStrings.Two_CC_Coupler;
                    break;
            }

            ChartUpperInfo.Add(new Tuple<ChartInfoItem, ChartInfoItem>(InfoItem(RuntimeStrings.Coupler, string.Empty, false), InfoItem(null, GetString(key).StringValue, false)));
            ChartUpperInfo.Add(new Tuple<ChartInfoItem, ChartInfoItem>(InfoItem(RuntimeStrings.UsesBoneConduction, string.Empty, false), InfoItem(null, GetString(SessionHandler.UseBoneConduction ? RuntimeStrings.Yes : RuntimeStrings.No).StringValue, false)));

            key = GetDescription();
            if (_FittingRuleHandler?.TargetRule != null)
            {
                ChartUpperInfo.Add(new Tuple<ChartInfoItem, ChartInfoItem>(InfoItem(RuntimeStrings.TargetsBasedOn, string.Empty, false), InfoItem(null, GetString(key).StringValue, false)));
            }

            ChartLowerInfo.Add(new Tuple<ChartInfoItem, ChartInfoItem>(InfoItem(RuntimeStrings.AutoRelated, string.Empty, false), InfoItem(null, GetString(CurrentProgram.IsAutorelated ? RuntimeStrings.Yes : RuntimeStrings.No).StringValue, false)));

            // The TSG row needs both product support and the ShowTSGControls preference. It reads
            // On only when TSG is enabled and the noise level is above 0; missing values count as
            // disabled and 0.
            var isEnableTSG = _PreferenceService.GetValue<bool>("ShowTSGControls");
            if (Product.IsTSGSupported && isEnableTSG)
            {
                var progEnabledStatus = FeaturesHandler?.GetProgramFeatureValue(Side, CurrentProgram.ProgramIndex, "TSG.Enabled");
                var isTsgEnabled = progEnabledStatus != null ? (bool)progEnabledStatus : false;
                var progTsgLevel = FeaturesHandler?.GetProgramFeatureValue(Side, CurrentProgram.ProgramIndex, "TSG.NoiseLevel");
                var tsgNoiseLevel = progTsgLevel != null ? (short)progTsgLevel : (short)0;
                ChartLowerInfo.Add(new Tuple<ChartInfoItem, ChartInfoItem>(InfoItem(RuntimeStrings.TSG, string.Empty, false), InfoItem(null, GetString(isTsgEnabled && tsgNoiseLevel > 0 ? RuntimeStrings.On : RuntimeStrings.Off).StringValue, false)));
            }

            if (Product.IsSatisfySupported)
            {
                ChartLowerInfo.Add(new Tuple<ChartInfoItem, ChartInfoItem>(InfoItem(RuntimeStrings.AcceptanceManager, string.Empty, false), InfoItem(null, GetString(SatisfyHandler.IsSatisfyEnabled(Side) ? RuntimeStrings.On : RuntimeStrings.Off).StringValue, false)));
            }
        }

        /// <summary>
        /// Picks the audiogram label from this side's audiogram: InSituAudiogram when it uses
        /// in-situ curves, SessionAudiogram otherwise.
        /// </summary>
        private string GetDescription()
        {
            var key = string.Empty;

            bool isAudiogramUsedForFitting = Side.Equals(EarSide.Left)
                ? SessionHandler.LeftAudiogram.UsingInSituCurves : SessionHandler.RightAudiogram.UsingInSituCurves;

            if (isAudiogramUsedForFitting)
            {
                key = RuntimeStrings.InSituAudiogram;
            }
            else
            {
                key = RuntimeStrings.SessionAudiogram;
            }

            return key;
        }

        /// <summary>
        /// Only DomainCurve instances are cloned; any other type and null give null, which AddCurve
        /// then logs. The clone is capped at MAX_INTENSITY and given a minimum of 0, or the device
        /// minimum gain for types that allow negative values.
        /// </summary>
        private ICurve CloneOf(IDomainCurve curve)
        {
            DomainCurve clone = (curve as DomainCurve)?.Clone() as DomainCurve;

            if (clone != null)
            {
                double minCurveLimit = 0.0;
                if (clone.IsCurveTypeSupportingNegativeValues())
                {
                     minCurveLimit = _SessionProperties.GetMinimumGainLimit(Side);
                }
                clone.ApplyMaxLimit(MAX_INTENSITY);
                clone.ApplyMinLimit(minCurveLimit);
            }

            return clone;
        }

        /// <summary>
        /// Applies the same limits to each curve, reading the device minimum once for the whole
        /// collection. A null input gives null.
        /// </summary>
        private CurveCollection CloneOf(CurveCollection curves)
        {
            CurveCollection clone = curves?.Clone() as CurveCollection;
            var deviceMinGainOutput = _SessionProperties.GetMinimumGainLimit(Side);

            clone?.ToList().ForEach(c =>
            {
                double minCurveLimit = 0.0;
                if (c.IsCurveTypeSupportingNegativeValues())
                {
                    minCurveLimit = deviceMinGainOutput;
                }
                c.ApplyMaxLimit(MAX_INTENSITY);
                c.ApplyMinLimit(minCurveLimit);
            });

            return clone;
        }

        /// <summary>
        /// When the medium gain band is unavailable, the medium curve is removed from the clone,
        /// and the other input levels stay.
        /// </summary>
        private CurveCollection CloneCurrentProgramGainsFromApp()
        {
            var gainsFromApp = CloneOf(CurrentProgram.GainsFromApp);
            if (!this.DisplayOptions.IsMediumGainBandAvailable)
            {
                var mediumGainCurve = gainsFromApp?.FirstOrDefault(c => c.SoundInputLevel == InputLevel.Medium);
                if (mediumGainCurve != null)
                {
                    gainsFromApp.Remove(mediumGainCurve);
                }
            }

            return gainsFromApp;
        }

        /// <summary>
        /// With no argument, it works on the displayed GainCurves: it returns if that is null,
        /// otherwise removes MSGClampingCurve and MSGClampingBase curves before re-adding. With a
        /// collection from InitializeGainCurves, it only adds. The clamping curve is added, and
        /// IsMSGClampingVisible set, only when gain clamping is enabled for the program.
        /// </summary>
        private void HandleMSGCurves(ObservableCollection<ICurve> gainCurves = null)
        {
            RunOnUIThread(() =>
            {
                if (gainCurves == null)
                {
                    gainCurves = this.GainCurves;
                    var clampingCurves = gainCurves?.OfType<DomainCurve>().Where(c =>
                    c.CurveType == CurveType.MSGClampingCurve
                    || c.CurveType == CurveType.MSGClampingBase)
                    .ToList();

                    if (clampingCurves == null)
                    {
                        return;
                    }

                    clampingCurves.ForEach(c => gainCurves.Remove(c));
                }

                var isMSGClampingActive = false;
                if (RequeryHasData())
                {
                    AddCurve(gainCurves, CloneOf(CurrentProgram.DisplayMSGCurve), nameof(CurrentProgram.DisplayMSGCurve));
                    // The calibration flag is refreshed on each MSG pass, and a null handler
                    // counts as no DFS.
                    HasCalibrationData = _CalibrationHandler?.DoesSessionHaveDFS(Side)
                        ?? false;
                    if (CurrentProgram.IsGainClampingEnabled(true))
                    {
                        AddCurve(gainCurves, CloneOf(CurrentProgram.DisplayMSGClampingCurve), nameof(CurrentProgram.DisplayMSGClampingCurve));
                        isMSGClampingActive = true;
                    }
                }

                this.IsMSGClampingVisible = isMSGClampingActive;
            });
        }

        /// <summary>
        /// Method to display frequency lowering band(if available for current program).
        /// </summary>
        private void DisplayFrequencyLoweringFrequency()
        {
            // Reads the level and band edges from the features handler and publishes
            // FrequencyLoweringChanged. HandleFrequencyLoweringChanged receives it, and only the
            // chart for the matching side applies it.
            RunOnUIThread(() =>
            {
                string loadEvaluation;
                short? frequencyLoweringStartFrequency = (short)0;
                short? frequencyLoweringStopFrequency = (short)0;

                FeaturesHandler.GetFrequencyLoweringEvaluationGraph(Side, out loadEvaluation, out frequencyLoweringStartFrequency, out frequencyLoweringStopFrequency);

                EventAggregator.GetEvent<FrequencyLoweringChanged>().Publish(new GenericEventArgs<EarSide, string, short?, short?>(this.Side, loadEvaluation, frequencyLoweringStartFrequency, frequencyLoweringStopFrequency));
            });
        }

        /// <summary>
        /// Return only the about the main 6 frequencies from the product curve.
        /// </summary>
        /// <param name="sourceCurves"></param>
        /// <returns></returns>
        private CurveCollection GetCurvesForMainFrequencies(CurveCollection sourceCurves)
        {
            // Resamples each curve onto this side's gain frequencies, keeping its type and input
            // level. A new curve is created at those frequencies with NaN intensities, and each
            // point takes the source curve's indexer value at that frequency. For example,
            // frequencies 500, 1000 and 2000 give three-point curves. With no gain frequencies the
            // result is empty, and sourceCurves must not be null.
            List<DomainCurve> workCurves = new List<DomainCurve>(sourceCurves.Count);

            short[] gainFrequencies = SessionHandler.GainFrequencies(Side);
            if (gainFrequencies != null)
            {
                foreach (DomainCurve curveToCopy in sourceCurves)
                {
                    DomainCurve curveCopy = new DomainCurve(curveToCopy.CurveType, gainFrequencies, curveToCopy.SoundInputLevel, double.NaN);
                    foreach (var point in curveCopy.CurvePoints)
                    {
                        point.Intensity = curveToCopy[point.Frequency];
                    }

                    workCurves.Add(curveCopy);
                }
            }

            return new CurveCollection(workCurves);
        }

        /// <summary>
        /// Each incoming curve updates the chart curve with the same input level and destCurveType.
        /// Unknown means each incoming curve keeps its own type.
        /// </summary>
        private void UpdateChartCurves(ObservableCollection<ICurve> curvesToUpdate, CurveCollection updatedCurves, CurveType destCurveType = CurveType.Unknown)
        {
            foreach (IDomainCurve curve in updatedCurves)
            {
                UpdateChartPointsFromCurve(curvesToUpdate, curve, destCurveType);
            }
        }

        /// <summary>
        /// Works on a clone given the same minimum limit as AddCurve, then finds the first chart
        /// curve with matching type and input level. Chart points at matching frequencies are
        /// replaced. Incoming frequencies not on the chart are dropped, and nothing is added when
        /// no chart curve matches.
        /// </summary>
        private void UpdateChartPointsFromCurve(ObservableCollection<ICurve> chartCurves, IDomainCurve inCurve, CurveType destCurveType = CurveType.Unknown)
        {
            RunOnUIThread(() =>
            {
                if (inCurve != null)
                {
                    if (destCurveType == CurveType.Unknown)
                    {
                        destCurveType = inCurve.CurveType;
                    }

                    InputLevel soundInputLevel = inCurve.SoundInputLevel;
                    DomainCurve workCurve = (inCurve as DomainCurve).Clone() as DomainCurve;
                    var minCurveLimit = 0.0;
                    if(inCurve.IsCurveTypeSupportingNegativeValues())
                    {
                        minCurveLimit = _SessionProperties.GetMinimumGainLimit(Side);
                    }
                    workCurve.ApplyMinLimit(minCurveLimit);
                    ICurve chartCurve = chartCurves?.OfType<IDomainCurve>()?.FirstOrDefault(c => (c.CurveType == destCurveType) && (c.SoundInputLevel == soundInputLevel));

                    if (chartCurve != null)
                    {
                        foreach (var curvePoint in workCurve.CurvePoints)
                        {
                            IPoint chartCurvePoint = chartCurve.CurvePoints.FirstOrDefault(x => x.Frequency.Equals(curvePoint.Frequency));

                            int pointIndex = chartCurve.CurvePoints.IndexOf(chartCurvePoint);
                            if (pointIndex >= 0)
                            {
                                // The element is replaced with a new DomainPoint instead of the
                                // existing point's Intensity being set.
                                chartCurve.CurvePoints[pointIndex] = new DomainPoint { Frequency = curvePoint.Frequency, Intensity = curvePoint.Intensity };
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Method to evaluate if ANY side has Satisfy active, then the property IsSatisfyActive is true
        /// </summary>
        private void EvaluateSatisfyActive()
        {
            // The same either-ear result goes to both the display options and the target
            // multipliers.
            var isActive = IsSatisfyActiveForSide();
            this.DisplayOptions.IsSatisfyActive = isActive;
            this.TargetMultiplierViewModel.IsSatisfyActive = isActive;
        }

        private void EvaluateCrosBiCrosActive()
        {
            IsTxSide = _CrosBiCrosHandler.IsTxSide(Side);
        }

        /// <summary>
        /// Builds the toggle as a layout view model with a small thumbnail and a medium title. Side
        /// is read here, before SetSide may have run, which is why SetSide applies the automation
        /// id and tag again. The command runs OnMuteToggled and is enabled by CanMute, re-evaluated
        /// whenever CanMute changes.
        /// </summary>
        private void CreateMuteViewModel()
        {
            this.MuteViewModel = _BindableFactory.CreateBindableSimpleToggleButtonViewModel<ILayoutViewModel>();

            this.MuteViewModel.SetContent(_ComponentFactory.CreateLayoutViewModel());
            this.MuteViewModel.Content.Content.Title.FontSize = FontSize.Medium;
            this.MuteViewModel.Content.Content.Title.FontForeground = PresentationBrush.Primary;
            this.MuteViewModel.Content.Content.Title.TextTrimming = CyveZo.Fuse3.Bindable.Interfaces.TextTrimming.CharacterEllipsis;
            this.MuteViewModel.Content.Content.IsThumbnailSizeRestrictedToTitle = true;
            this.MuteViewModel.Content.Content.ThumbnailTitleSpacing = MaterialAllSizes.XSmall;
            this.MuteViewModel.Content.Content.Thumbnail.SetWidthAndHeight(MaterialAllSizes.Small, MaterialAllSizes.Small);

            MuteViewModel.IsVisible = true;
            this.MuteViewModel.AutomationId = Side == EarSide.Right ? GainAutomationIds.MuteRightAction : GainAutomationIds.MuteLeftAction;
            this.MuteViewModel.Tag = Side;

            this.MuteViewModel.ToggleCommand = new AnalyticsDelegateCommand(
              () => OnMuteToggled().Await(), () => CanMute, this.MuteViewModel.AutomationId, Category.Debug)
              .ObservesProperty(() => this.CanMute);
        }

        /// <summary>
        /// By the time this runs, IsChecked already holds the new state. A null IsChecked is sent
        /// to the session as unmuted.
        /// </summary>
        private Task OnMuteToggled()
        {
            SetMuteIcon();
            return SessionHandler.SetIsMuted(Side, this.MuteViewModel.IsChecked.GetValueOrDefault());
        }

        /// <summary>
        /// Checked means muted. The mic-off icon is shown with the Unmute label, offering the
        /// opposite action, and unchecked shows the reverse.
        /// </summary>
        private void SetMuteIcon()
        {
            if (this.MuteViewModel.IsChecked.GetValueOrDefault(false))
            {
                this.MuteViewModel.Content.Content.Thumbnail.Content = IconTypes.MicOff; //Mute
                MuteViewModel.Content.Content.Title.Text = GetString(RuntimeStrings.Unmute);
            }
            else
            {
                this.MuteViewModel.Content.Content.Thumbnail.Content = IconTypes.MicOn; //Unmute
                MuteViewModel.Content.Content.Title.Text = GetString(RuntimeStrings.Mute);
            }
        }

        /// <summary>
        /// Value holds the side and OldValue the muted state. The toggle changes only when the
        /// state differs, so a change this toggle already made is not applied twice.
        /// </summary>
        private void OnMuteChanged(EventArgs<EarSide, bool> e)
        {
            if (e.Value.ContainsSide(Side) && (e.OldValue != this.MuteViewModel.IsChecked))
            {
                this.MuteViewModel.IsChecked = e.OldValue;

                SetMuteIcon();
            }
        }

        /// <summary>
        /// Mute is allowed only when this side is connected. The checked state and the icon come
        /// from the session.
        /// </summary>
        private void InitializeMute()
        {
            CanMute = MuteViewModel.IsEnabled = SessionHandler.GetConnectedSide().ContainsSide(Side);
            this.MuteViewModel.IsChecked = SessionHandler.GetIsMuted(this.Side);

            SetMuteIcon();
        }

        /// <summary>
        /// Runs the action inline when already on the UI thread. From any other thread it queues
        /// the action with BeginInvoke and returns at once, so the caller continues before the
        /// action runs. A null action is ignored.
        /// </summary>
        private void RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Send)
        {
            if (action != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(action, priority);
                }
            }
        }

        #endregion Methods

        #region Inner Classes

        /// <summary>
        /// Identifiers passed to the string service lookups (GetString, GetStringValueByID), not
        /// display text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string GainFrequencyTitle = "2836";
            public const string GainDecibleText = "3801";
            public const string OutputFrequencyTitle = "3806";
            public const string OutputDecibleText = "3802";
            public const string NODATA = "3385";
            public const string MPOToolTip = "5343";
            public const string DeviceMPOToolTip = "6834";
            public const string TargetMPOTooltip = "6835";
            public const string MSGToolTip = "9654";
            public const string MSGClampingToolTip = "5342";
            public const string SpeechBananaToolTip = "226";
            public const string HearingLossToolTip = "6889";

            public const string FrequencyLoweringToolTipVeryMild = "9956";
            public const string FrequencyLoweringToolTipMild = "9869";
            public const string FrequencyLoweringToolTipModerate = "9870";
            public const string FrequencyLoweringToolTipStrong = "9871";

            public const string FittingRule = "5297";
            public const string UsesBoneConduction = "8377";
            public const string TargetsBasedOn = "6024";
            public const string Coupler = "5298";
            public const string Stimulus = "5299";
            public const string AutoRelated = "5300";
            public const string TSG = "5872";
            public const string AcceptanceManager = "9262";

            public const string Two_CC_Coupler = "833";
            public const string InsertionGain = "832";
            public const string PureTone = "2949";
            public const string SpeechWeight = "2950";
            public const string Yes = "840";
            public const string No = "841";
            public const string Off = "1759";
            public const string On = "1760";

            public const string ConventionalAudiogram = "5834";
            public const string SessionAudiogram = "11397";
            public const string InSituAudiogram = "5846";

            public const string Mute = "9502";
            public const string Unmute = "9601";

            public const string OtherFeatures = "10845";
        }

        #endregion Inner Classes
    }
}
