/*
 * Drives a two-sided (left/right) panel of environment classifier sliders, each side with an
 * on/off toggle. It reads the current program's EVFT features from the fitting framework and
 * writes changed slider values and enable states back to it. InitializeAsync builds the commands,
 * subscribes to the event aggregator and then runs DoUpdate, which rebuilds the classifier
 * collections; most aggregator events just schedule another update. Two paths build the
 * collections: InitializeClassifiers reads live program features, while InitializeDummyClassifiers
 * reads the session's dummy UI programs and edits their feature values locally. When UILinked is
 * set on the shared FittingContext, resets, toggles and slider moves on one side are mirrored to
 * the other, and side enablement is recomputed from context, products, session rights and TSG
 * state.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.EVFT.Models;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DomainFeature = CyveZo.Fuse3.DomainSupport.Feature;

namespace CyveZo.Fuse2.EVFT.ViewModels
{
    /// <summary>
    /// Implements IRegionContextAware so the region supplies the shared FittingContext, and
    /// INavigationAware so visibility follows navigation into and out of the view.
    /// </summary>
    public class EVFTViewModel : BaseViewModelEx, IRegionContextAware<FittingContext>, INavigationAware
    {

        #region DesignTime
        /// <summary>
        /// Strings registered by InitializeStrings only when IsInDesignMode is true; each field
        /// pairs a key with an ObjectName built from -1 and a literal text.
        /// </summary>
        private static class DesignTimeStringIDs
        {

            #region On/Off
            public static readonly Tuple<string, ObjectName> OnString = new Tuple<string, ObjectName>("OnString", new ObjectName(-1, "OnString"));
            public static readonly Tuple<string, ObjectName> OffString = new Tuple<string, ObjectName>("OffString", new ObjectName(-1, "OffString"));
            #endregion

            #region Classifiers
            public static readonly Tuple<string, ObjectName> Quiet = new Tuple<string, ObjectName>("Quiet", new ObjectName(-1, "Quiet"));
            public static readonly Tuple<string, ObjectName> SpeechSoft = new Tuple<string, ObjectName>("SpeechSoft", new ObjectName(-1, "SpeechSoft"));
            public static readonly Tuple<string, ObjectName> SpeechLoud = new Tuple<string, ObjectName>("SpeechLoud", new ObjectName(-1, "SpeechLoud"));
            public static readonly Tuple<string, ObjectName> SpeechInNoiseMod = new Tuple<string, ObjectName>("SpeechInNoiseMod", new ObjectName(-1, "SpeechInNoiseMod"));
            public static readonly Tuple<string, ObjectName> SpeechInNoiseLoud = new Tuple<string, ObjectName>("SpeechInNoiseLoud", new ObjectName(-1, "SpeechInNoiseLoud"));
            public static readonly Tuple<string, ObjectName> NoiseMod = new Tuple<string, ObjectName>("NoiseMod", new ObjectName(-1, "NoiseMod"));
            public static readonly Tuple<string, ObjectName> NoiseLoud = new Tuple<string, ObjectName>("NoiseLoud", new ObjectName(-1, "NoiseLoud"));
            #endregion

            #region Texts
            public static readonly Tuple<string, ObjectName> EnvironmentalOptimizer = new Tuple<string, ObjectName>("EnvironmentalOptimizer", new ObjectName(-1, "EnvironmentalOptimizer"));
            public static readonly Tuple<string, ObjectName> NotAvailable = new Tuple<string, ObjectName>("NotAvailable", new ObjectName(-1, "NotAvailable"));
            public static readonly Tuple<string, ObjectName> Reset = new Tuple<string, ObjectName>("Reset", new ObjectName(-1, "Reset"));
            public static readonly Tuple<string, ObjectName> NotSupported = new Tuple<string, ObjectName>("NotSupported", new ObjectName(-1, "Not Supported"));
            #endregion

        }
        #endregion DesignTime
        #region Run Time
        /// <summary>
        /// String-service IDs registered by InitializeStrings outside design mode; AddStrings
        /// receives this type rather than individual values, and the numeric texts are lookup IDs,
        /// not display text.
        /// </summary>
        private static class RunTimeStringIDs
        {

            #region On/Off
            public const string OnStringText = "5693";
            public const string OffStringText = "5694";
            #endregion

            #region Classifiers
            public const string QuietText = "3472";
            public const string SpeechSoftText = "3473";
            public const string SpeechLoudText = "3474";
            public const string SpeechInNoiseModText = "3475";
            public const string SpeechInNoiseLoudText = "3476";
            public const string NoiseModText = "3477";
            public const string NoiseLoudText = "3478";

            #endregion

            #region Texts
            public const string EnvironmentalOptimizerText = "3734";
            public const string EVFTInfo="9602";
            public const string NotAvailableText = "2881";
            public const string ResetText = "2891";
            public const string NoRightInstrument = "9531";
            public const string NoLeftInstrument = "9532";
            public const string NotSupported = "7650";
            public const string CrosInstrument = "10974";
            public const string BiModalInstrument = "11410";
            #endregion

       }
        #endregion Run Time

        /// <summary>
        /// Dummy UI programs for each side, taken from the session in PartialInitialize and
        /// replaced in OnDummyProgramCurrentChange; while a dummy program is active, classifier and
        /// toggle changes read and write features on these objects instead of calling the
        /// framework.
        /// </summary>
        private IDummyUIProgram _LeftDummyProgram;
        private IDummyUIProgram _RightDummyProgram;

        #region Fields
        /// <summary>
        /// Handlers taken from the fitting framework in the constructor; feature reads and writes,
        /// session state and current-program lookups all go through them.
        /// </summary>
        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPISessionPropertiesHandler _Session;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        /// <summary>
        /// Side whose slider thumb is being dragged, or None; while it is not None, value changes
        /// skip curve highlighting so ThumbDragCompleted can highlight once with the final value.
        /// </summary>
        private EarSide _DraggingSide;
        #endregion

        #region Constructor
        //This constructor is used by the ViewModelLocator to create a design time instance
        public EVFTViewModel() : this(null, null, null, null, null, null)
        {

        }

        /// <summary>
        /// Caches the features, session and programs handlers from the framework plus the CROS
        /// handler and control factory, then registers the string IDs for the current mode before
        /// any text is built.
        /// </summary>
        public EVFTViewModel(
            IEventAggregator eventAggregator,
            ICyveZoLogger logger,
            IStringServiceManager stringService,
            IFittingFrameWorkAPI fittingFramework,
            IFittingAPICrosBiCrosHandler crosHandler,
            IControlsExtendedFactory controlsExtendedFactory)
           : base(stringService, eventAggregator)
        {
            _Logger = logger;
            _FeaturesHandler = fittingFramework.Features;
            _Session = fittingFramework.SessionProperties;
            _ProgramsHandler = fittingFramework.Programs;
            _CrosHandler = crosHandler;
            _ControlsExtendedFactory = controlsExtendedFactory;
            InitializeStrings();
        }
        #endregion

        #region Initializers

        /// <summary>
        /// Runs its body once, guarded by IsInitializedAsync. UpdateEnabled is false throughout
        /// setup, so base initialization and events arriving meanwhile cannot rebuild classifiers
        /// through DoUpdate. After commands, title text, dummy-program events and aggregator
        /// subscriptions are set up on a background task, the view becomes visible, the toggles are
        /// created and DoUpdate builds both sides.
        /// </summary>
        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                // DoUpdate checks this flag and returns true without work while it is false, so
                // updates scheduled during setup are no-ops.
                UpdateEnabled = false;
                await base.InitializeAsync();
                // Command creation, text loading and subscription run on a thread-pool task;
                // awaiting it makes the visibility, toggle creation and first update below wait
                // until setup has finished.
                await Task.Run(async () =>
                {
                    // Each reset command runs its async handler through Await and carries an
                    // automation ID used for analytics.
                    ResetLeftCommand = new AnalyticsDelegateCommand(() => ResetLeftCommandEx().Await(), EVFTAutomationIds.RightResetAction);
                    ResetRightCommand = new AnalyticsDelegateCommand(() => ResetRightCommandEx().Await(), EVFTAutomationIds.LeftResetAction);
                    // The drag-started command takes a nullable side so a missing parameter
                    // becomes None in ThumbDragStarted.
                    ThumbDragStartedCommand = new DelegateCommand<EarSide?>(ThumbDragStarted);
                    ThumbDragCompletedCommand = new DelegateCommand<object>(ThumbDragCompleted);
                    UILinked = RegionContext?.IsUILinked ?? false;
                    await UpdateEnvironmentalOptimizerText();
                    _Logger.Log("EVFT module initialized", Category.UI);
                    CheckTsgMicStatus();
                    // Dummy program references and their two events are set up before the general
                    // subscriptions below.
                    PartialInitialize();
                    SubscribeToEvents();
                    
                    // In dummy mode the dummy collections are built here; InitializeClassifiers
                    // returns at once while a dummy program is active, so DoUpdate never builds
                    // them.
                    if (_Session.IsDummyProgramActive)
                        await InitializeDummyClassifiers();


                });

                // Updates are re-enabled only after the background setup has completed, and the
                // toggles are created before DoUpdate because InitializeClassifiers sets their
                // IsChecked and IsEnabled.
                IsVisible = true;
                UpdateEnabled = true;
                InitializeOnOff();

                // The level argument is not used by DoUpdate; this call performs the first full
                // build of title text and classifiers.
                await DoUpdate(int.MaxValue);
            }
        }

        

        /// <summary>
        /// Takes each dummy program from the session only when none is held yet, so a program
        /// already set by OnDummyProgramCurrentChange is kept; the two subscriptions here are
        /// removed by UnsubscribeFromDummyProgramEvents.
        /// </summary>
        private void PartialInitialize()
        {
            if (_LeftDummyProgram == null)
                _LeftDummyProgram = _Session.LeftDummyUIProgram;
            if (_RightDummyProgram == null)
                _RightDummyProgram = _Session.RightDummyUIProgram;

            EventAggregator.GetEvent<CheckDummyProgramUnselectedEvent>().Subscribe(OnDummyProgramUnselected);
            EventAggregator.GetEvent<CheckDummyProgramCurrentEvent>().Subscribe(OnDummyProgramCurrentChange);
        }

        /// <summary>
        /// Ignores the level. While UpdateEnabled is false nothing happens; otherwise it refreshes
        /// the title text and then rebuilds both sides' classifiers. It returns true in both cases.
        /// </summary>
        protected override async Task<bool> DoUpdate(uint level)
        {
            if (UpdateEnabled)
            {
                await UpdateEnvironmentalOptimizerText();
                await InitializeClassifiers();
            }

            return true;
        }

        /// <summary>
        /// Skipped when the aggregator is null, as with the design-time constructor. Every
        /// subscription here has a matching Unsubscribe in UnsubscribeFromEvents, so a handler
        /// added here must also be added there.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            if (EventAggregator != null)
            {
                base.SubscribeToEvents();
                EventAggregator.GetEvent<CurrentProgramChangedEvent>().Subscribe(OnCurrentProgramChanged);
                EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
                EventAggregator.GetEvent<ProgramFittedEvent>().Subscribe(OnProgramFitted);
                EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(ProductCleared);
                EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnInstrumentReadCompleted);
                EventAggregator.GetEvent<TsgOnHiMicOffEvent>().Subscribe(OnTsgOnHIMicOff);
                EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(HandleInitialFitCompletedEvent);
                EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompleted);
                EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
                EventAggregator.GetEvent<SolutionAppliedEvent>().Subscribe(OnSolutionApplied);
                EventAggregator.GetEvent<AlternateEnvironmentSet>().Subscribe(OnAlternateEnvironmentSet);
                EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Subscribe(OnMajorFirmwareVersionChanged);
                EventAggregator.GetEvent<FittingTypeChangedEvent>().Subscribe(OnFittingTypeChanged);
                EventAggregator.GetEvent<TxSideChangedEvent>().Subscribe(OnTxSideChanged);

            }
        }

        /// <summary>
        /// async void because the aggregator invokes it as a plain action; the rebuild runs
        /// directly instead of through ScheduleUpdate, and exceptions from it are not seen by the
        /// publisher.
        /// </summary>
        private async void OnAlternateEnvironmentSet(EventArgs obj)
        {
            await InitializeClassifiers();
        }

       


        /// <summary>
        /// Creates both toggle view models from the factory. Each command forwards to its side's
        /// OnOff handler through Await, and each tooltip stays visible while the toggle is disabled
        /// so TSG restriction messages can be read.
        /// </summary>
        private void InitializeOnOff()
        {
            RightSideToggleSwitch = _ControlsExtendedFactory?.CreateObjectToggleSwitchViewModel();
            RightSideToggleSwitch.AutomationId = EVFTAutomationIds.RightOnOffAction;
            RightSideToggleSwitch.Command = new DelegateCommand<IObjectToggleSwitchViewModel>(c => RightSideOnOffChanged(c).Await());
            RightSideToggleSwitch.ToolTipServiceShowOnDisabled = true;

            LeftSideToggleSwitch = _ControlsExtendedFactory?.CreateObjectToggleSwitchViewModel();
            LeftSideToggleSwitch.AutomationId = EVFTAutomationIds.LeftOnOffAction;
            LeftSideToggleSwitch.Command = new DelegateCommand<IObjectToggleSwitchViewModel>(c => LeftSideOnOffChanged(c).Await());
            LeftSideToggleSwitch.ToolTipServiceShowOnDisabled = true;

           // Each toggle passes itself as the parameter, so the handler reads IsChecked from the
           // toggle that was clicked.
           RightSideToggleSwitch.CommandParameter = RightSideToggleSwitch;
           LeftSideToggleSwitch.CommandParameter = LeftSideToggleSwitch;
        }

        /// <summary>
        /// Chooses the string table by mode: design time gets literal texts, run time gets
        /// string-service IDs.
        /// </summary>
        private void InitializeStrings()
        {
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }
        }

        #endregion Initializers

        #region Properties

        /// <summary>
        /// Both side flags start true and are recomputed by UpdateSidesEnableStatus whenever
        /// collections or context flags change.
        /// </summary>
        private bool _IsLeftSideEnabled = true;
        public bool IsLeftSideEnabled
        {
            get
            {
                return _IsLeftSideEnabled;
            }
            set
            {
                SetProperty(ref _IsLeftSideEnabled, value);
            }
        }

        private bool _IsRightSideEnabled = true;
        public bool IsRightSideEnabled
        {
            get
            {
                return _IsRightSideEnabled;
            }
            set
            {
                SetProperty(ref _IsRightSideEnabled, value);
            }
        }

        /// <summary>
        /// Panel title produced by EVFTName; set during initialization and on every DoUpdate.
        /// </summary>
        private ObjectName _EnvironmentalOptimizerText;
        public ObjectName EnvironmentalOptimizerText
        {
            get
            {
                return _EnvironmentalOptimizerText;
            }
            set
            {
                SetProperty(ref _EnvironmentalOptimizerText, value);
            }
        }

        /// <summary>
        /// Per-side on/off toggles; they are null until InitializeOnOff runs at the end of
        /// InitializeAsync.
        /// </summary>
        private IObjectToggleSwitchViewModel _RightSideToggleSwitch;
        public IObjectToggleSwitchViewModel RightSideToggleSwitch
        {
            get
            {
                return _RightSideToggleSwitch;
            }
            set
            {
                SetProperty(ref _RightSideToggleSwitch, value);
            }
        }

        private IObjectToggleSwitchViewModel _LeftSideToggleSwitch;
        public IObjectToggleSwitchViewModel LeftSideToggleSwitch
        {
            get
            {
                return _LeftSideToggleSwitch;
            }
            set
            {
                SetProperty(ref _LeftSideToggleSwitch, value);
            }
        }

        /// <summary>
        /// Model to hold classifiers
        /// </summary>
        private EVFTClassifiers _RightClassifiers;
        /// <summary>
        /// Set to null at the start of each rebuild and reassigned only after padding, so handlers
        /// running in between see null and return early. After padding it may contain null entries
        /// where only the left side has a classifier.
        /// </summary>
        public EVFTClassifiers RightClassifiers
        {
            get { return _RightClassifiers; }
            set { SetProperty(ref _RightClassifiers, value); }

        }

        /// <summary>
        /// Model to hold classifiers
        /// </summary>
        private EVFTClassifiers _LeftClassifiers;
        /// <summary>
        /// Mirrors RightClassifiers for the left ear; the same null-during-rebuild and null-padding
        /// rules apply.
        /// </summary>
        public EVFTClassifiers LeftClassifiers
        {
            get { return _LeftClassifiers; }
            set { SetProperty(ref _LeftClassifiers, value); }
        }

        /// <summary>
        /// Union of classifier names from the available sides, used as shared column labels; when
        /// both sides are available, its indices line up with the padded side collections.
        /// </summary>
        private ObservableCollection<ObjectName> _AvailableClassifiers;
        public ObservableCollection<ObjectName> AvailableClassifiers
        {
            get { return _AvailableClassifiers; }
            set { SetProperty(ref _AvailableClassifiers, value); }
        }

        public List<IFeature> Features { get; set; }


        /// <summary>
        /// Not backed by a field: it reads and writes the shared FittingContext, so the link state
        /// is the one other users of that context see. RegionContext must be non-null.
        /// </summary>
        public bool UILinked
        {
            get
            {
                return RegionContext.IsUILinked;
            }
            set
            {
                RegionContext.IsUILinked = value;
            }
        }

        private double _HighlightThickness;
        public double HighlightThickness
        {
            get { return _HighlightThickness; }
            set { SetProperty(ref _HighlightThickness, value); }
        }

        /// <summary>
        /// Supplied by the region through IRegionContextAware. The setter moves the PropertyChanged
        /// handler from the old context to the new one so only the current context drives
        /// OnRegionContextPropertyChanged, and after initialization it recomputes side enablement
        /// immediately.
        /// </summary>
        private FittingContext _RegionContext;
        public FittingContext RegionContext
        {
            get => _RegionContext;
            set
            {
                if (_RegionContext is not null)
                {
                    _RegionContext.PropertyChanged -= OnRegionContextPropertyChanged;
                }
                SetProperty(ref _RegionContext, value);
                if (_RegionContext is not null)
                {
                    _RegionContext.PropertyChanged += OnRegionContextPropertyChanged;
                }
                //Handle case where sides enable logic has to run before loading section
                if (IsInitialized)
                    UpdateSidesEnableStatus().Await();
            }
        }

        #region Commands

        /// <summary>
        /// The command properties stay null until InitializeAsync creates them on the background
        /// task; SetProperty notifies bindings when they are assigned.
        /// </summary>
        private ICommand _ResetLeftCommand;
        public ICommand ResetLeftCommand
        {
            get
            {
                return _ResetLeftCommand;
            }
            private set
            {
                SetProperty(ref _ResetLeftCommand, value);
            }
        }

        private ICommand _ResetRightCommand;
        public ICommand ResetRightCommand
        {
            get
            {
                return _ResetRightCommand;
            }
            private set
            {
                SetProperty(ref _ResetRightCommand, value);
            }
        }

        /// <summary>
        /// The drag-started and drag-completed commands bracket a thumb drag so curve highlighting
        /// happens once, with the value at the end of the drag.
        /// </summary>
        private ICommand _ThumbDragStartedCommand;
        public ICommand ThumbDragStartedCommand
        {
            get
            {
                return _ThumbDragStartedCommand;
            }
            private set
            {
                SetProperty(ref _ThumbDragStartedCommand, value);
            }
        }

        private ICommand _ThumbDragCompletedCommand;
        public ICommand ThumbDragCompletedCommand
        {
            get
            {
                return _ThumbDragCompletedCommand;
            }
            private set
            {
                SetProperty(ref _ThumbDragCompletedCommand, value);
            }
        }
        #endregion

        #region Automation Ids
        private string _AutomationId;
        public string AutomationId
        {
            get
            {
                return _AutomationId;
            }
            set
            {
                SetProperty(ref _AutomationId, value);
            }
        }

        #endregion
        /// <summary>
        /// Transmitter side in a CROS fitting with a single-ear Tx side, else None.
        /// InitializeClassifiers assigns the backing field directly, so no change notification is
        /// raised, and no features are read for this side.
        /// </summary>
        private EarSide _CrosTxSide = EarSide.None;
        public EarSide CrosTxSide
        {
            get => _CrosTxSide;
            set => SetProperty(ref _CrosTxSide, value);
        }

        /// <summary>
        /// Set only for non-binaural sessions: it holds the side opposite the active product when
        /// that product is a bimodal dedicated one, otherwise None. Binaural sessions keep the
        /// previous value.
        /// </summary>
        private EarSide _UIDedicatedBimodalSide;
        public EarSide UIDedicatedBimodalSide
        {
            get => _UIDedicatedBimodalSide;
            set => SetProperty(ref _UIDedicatedBimodalSide, value);
        }
        #region Icons
        /// <summary>
        /// Returns the right-instrument bimodal icon regardless of which side is dedicated.
        /// </summary>
        public IconTypes BiModalIcon
        {
            get { return IconTypes.BiModalRightInstrument; }
        }
        #endregion
        #endregion
        #region Events handlers

        #region Feature/Properties UpdatedEvents

        /// <summary>
        /// Like the other product and program handlers below, it ignores the payload and schedules
        /// an update with uint.MaxValue, using its own name as the reason text.
        /// </summary>
        private void OnCurrentProgramChanged(EventArgs<EarSide> obj)
        {
            ScheduleUpdate(uint.MaxValue, "OnCurrentProgramChanged");
        }

        private void OnInstrumentReadCompleted(EventArgs obj)
        {
            ScheduleUpdate(uint.MaxValue, "OnInstrumentReadCompleted");
        }

        private void ProductCleared(EventArgs<EarSide> obj)
        {
            ScheduleUpdate(uint.MaxValue, "ProductCleared");
        }

        private void OnProductActivated(EventArgs<EarSide> obj)
        {
            ScheduleUpdate(uint.MaxValue, "OnProductActivated");
        }

        private void OnProgramFitted(EventArgs<EarSide, int> obj)
        {
            ScheduleUpdate(uint.MaxValue, "OnProgramFitted");
        }

        private void OnSolutionApplied(EventArgs<EarSide, string> obj)
        {
            ScheduleUpdate(uint.MaxValue, "OnSolutionApplied");
        }

        /// <summary>
        /// Logs the TSG/mic condition before scheduling, because the rebuild locks and clears the
        /// toggle of a side where TSG is on with its mic off.
        /// </summary>
        private void OnTsgOnHIMicOff(EventArgs<EarSide> obj)
        {
            _Logger.Log("on TSG ON, or HI Mic OFF ", Category.Info);
            ScheduleUpdate(uint.MaxValue, "OnTsgOnHIMicOff");
        }

        private void HandleInitialFitCompletedEvent(EventArgs<EarSide> obj)
        {
	    ScheduleUpdate(uint.MaxValue, "HandleInitialFitCompletedEvent");
        }

        private void OnHostLoadCompleted(EventArgs obj)
        {
            ScheduleUpdate(uint.MaxValue, "OnHostLoadCompleted");
        }

        /// <summary>
        /// A connection change does not rebuild classifiers; it only refreshes the context flags
        /// and side enablement, which depend on whether each active product is connected.
        /// </summary>
        private void OnConnectionStatusChanged(EarSide obj)
        {
            UpdateRegionContext().Await();
        }

        private void OnMajorFirmwareVersionChanged()
        {
            ScheduleUpdate(uint.MaxValue, "OnMajorFirmwareVersionChanged");
        }

        private void OnFittingTypeChanged(EventArgs<FittingTypes, FittingTypes> args)
        {
            ScheduleUpdate(uint.MaxValue, "OnFittingTypeChanged");
        }

        private void OnTxSideChanged(EventArgs<EarSide> obj)
        {
            ScheduleUpdate(uint.MaxValue, "OnTxSideChanged");
        }


        /// <summary>
        /// A null side is recorded as None, which ThumbDragCompleted treats as no drag in progress.
        /// </summary>
        private void ThumbDragStarted(EarSide? side)
        {
            _DraggingSide = side.HasValue ? side.Value : EarSide.None;
        }

        /// <summary>
        /// Highlights once with the final slider value. For example, a Left thumb released at "3"
        /// highlights Left at 3, or Both at 3 when linked. Nothing is highlighted when no drag was
        /// recorded, v is null or its text does not parse as a double. The dragging side is cleared
        /// in every case, so later value changes highlight again.
        /// </summary>
        private void ThumbDragCompleted(object v)
        {
            if (!_DraggingSide.Equals(EarSide.None) && v != null && Double.TryParse(v.ToString(), out double value))
            {
                if (UILinked)
                {
                    _DraggingSide = EarSide.Both;
                }

                HighlightCurves(_DraggingSide, value);
            }

            _DraggingSide = EarSide.None;
        }
        #endregion

        #endregion
        #region Methods

        /// <summary>
        /// Clears IsInitialized first so that a RegionContext assignment during teardown skips
        /// UpdateSidesEnableStatus; it then detaches from the context before base disposal.
        /// </summary>
        public override void Dispose()
        {
            IsInitialized = false;
            if (_RegionContext is not null)
            {
                _RegionContext.PropertyChanged -= OnRegionContextPropertyChanged;
            }
            base.Dispose();
        }

        /// <summary>
        /// Removes exactly the subscriptions made in SubscribeToEvents, plus the dummy-program ones
        /// from PartialInitialize, under the same null-aggregator guard.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            //eventAggregator can be null in Design Time
            if (EventAggregator != null)
            {
                base.UnsubscribeFromEvents();
                EventAggregator.GetEvent<CurrentProgramChangedEvent>().Unsubscribe(OnCurrentProgramChanged);
                EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
                EventAggregator.GetEvent<ProgramFittedEvent>().Unsubscribe(OnProgramFitted);
                EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(ProductCleared);
                EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(OnInstrumentReadCompleted);
                EventAggregator.GetEvent<TsgOnHiMicOffEvent>().Unsubscribe(OnTsgOnHIMicOff);
                EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(HandleInitialFitCompletedEvent);
                EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompleted);
                EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
                EventAggregator.GetEvent<SolutionAppliedEvent>().Unsubscribe(OnSolutionApplied);
                EventAggregator.GetEvent<AlternateEnvironmentSet>().Unsubscribe(OnAlternateEnvironmentSet);
                EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Unsubscribe(OnMajorFirmwareVersionChanged);
                EventAggregator.GetEvent<FittingTypeChangedEvent>().Unsubscribe(OnFittingTypeChanged);
                EventAggregator.GetEvent<TxSideChangedEvent>().Unsubscribe(OnTxSideChanged);
                UnsubscribeFromDummyProgramEvents();
            }
        }

        /// <summary>
        /// Counterpart of the two subscriptions made in PartialInitialize; it is only reached from
        /// the guarded UnsubscribeFromEvents.
        /// </summary>
        void UnsubscribeFromDummyProgramEvents()
        {
            EventAggregator.GetEvent<CheckDummyProgramUnselectedEvent>().Unsubscribe(OnDummyProgramUnselected);
            EventAggregator.GetEvent<CheckDummyProgramCurrentEvent>().Unsubscribe(OnDummyProgramCurrentChange);
        }

        /// <summary>
        /// Shows the view only once initialized; navigating away hides it.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            IsVisible = IsInitialized;
        }

        /// <summary>
        /// Returning true makes this instance the target for every navigation request to this view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Hides the view on navigation away; the subscriptions stay active, so updates are still
        /// scheduled while it is hidden.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            IsVisible = false;
        }

        #region OnOff/Classifiers change functions
        /// <summary>
        /// Dummy counterpart of InitializeClassifiers. It reads EVFT-category features directly
        /// from the cached dummy programs and sets each toggle from the EVFT enabled feature. Names
        /// are merged and padded as in the live path, and the results are published at the end.
        /// Unlike the live path it takes no account of TSG or CROS state and does not set
        /// IsLoading.
        /// </summary>
        private async Task InitializeDummyClassifiers()
        {
            // Clearing the properties first means handlers and UpdateSidesEnableStatus see no
            // collections while the new ones are built.
            LeftClassifiers = null;
            RightClassifiers = null;
            AvailableClassifiers = null;

            var availableClassifiers = new ObservableCollection<ObjectName>();

            // The lists are null when no dummy program is held; the builder then returns a
            // collection with no classifier feature and no classifiers.
            var leftEVFTFeatures = _LeftDummyProgram?.Features?.Where(f => f.UICategory == UICategories.EVFT).ToList();
            var rightEVFTFeatures = _RightDummyProgram?.Features?.Where(f => f.UICategory == UICategories.EVFT).ToList();


            //Initialize classifiers and collect unique classifier names from both sides
            var rightClassifiers = InitializeDummyClassifiers(rightEVFTFeatures, EarSide.Right);
            var leftClassifiers = InitializeDummyClassifiers(leftEVFTFeatures, EarSide.Left);

            //Initialize On/Off toggles
            if (rightClassifiers?.HasProduct == true && rightEVFTFeatures != null)
            {
                // A toggle is set only when the side has a product and its enabled feature holds a
                // bool; otherwise the toggle keeps its state and IsAvailable is not assigned here.
                var enableFeature = rightEVFTFeatures.FirstOrDefault(f => f.FeatureID == "JALLERIX.EVFT.Enabled");
                if (enableFeature != null && enableFeature.FeatureValue is bool)
                {
                    RightSideToggleSwitch.IsChecked = (bool)enableFeature.FeatureValue;
                    RightSideToggleSwitch.IsEnabled = true;
                    // A side counts as available only when at least one classifier was built from
                    // its GainDepths feature.
                    rightClassifiers.IsAvailable = rightClassifiers.Count > 0;
                    rightClassifiers.IsEnabled = RightSideToggleSwitch.IsChecked;
                    await RightSideOnOffChanged(RightSideToggleSwitch);
                }
            }

            // Left toggle and availability follow the same rules as the right side above.
            if (leftClassifiers?.HasProduct == true && leftEVFTFeatures != null)
            {
                var enableFeature = leftEVFTFeatures.FirstOrDefault(f => f.FeatureID == "JALLERIX.EVFT.Enabled");
                if (enableFeature != null && enableFeature.FeatureValue is bool)
                {
                    LeftSideToggleSwitch.IsChecked = (bool)enableFeature.FeatureValue;
                    LeftSideToggleSwitch.IsEnabled = true;
                    leftClassifiers.IsAvailable = leftClassifiers.Count > 0;
                    leftClassifiers.IsEnabled = LeftSideToggleSwitch.IsChecked;
                    await LeftSideOnOffChanged(LeftSideToggleSwitch);
                }
            }

            //Start initializing available classifiers 
            if (rightClassifiers?.IsAvailable == true)
            {
                // Right names go in first without any check, so the union lists the right side's
                // order followed by names only the left has.
                rightClassifiers.ToList().ForEach(c =>
                {
                    availableClassifiers.Add(c.Name);
                });
            }
            if (leftClassifiers?.IsAvailable == true)
            {
                if (rightClassifiers?.IsAvailable == true)
                {

                    leftClassifiers.ToList().ForEach(c =>
                    {
                        // Adds a left name only when no name with the same StringID is already
                        // present; names are matched by ID, not by reference.
                        if (!availableClassifiers?.Any(a => a.StringID.Equals(c.Name.StringID)) == true)
                        {
                            availableClassifiers.Add(c.Name);
                        }

                    });
                }
                else
                {
                    // When only the left side is available, its names are copied as they are,
                    // without de-duplication.
                    leftClassifiers.ToList().ForEach(c =>
                    {
                            availableClassifiers.Add(c.Name);
                    });

                }

            }

            //If there are common classifers between the sides pad the missing ones, with null item to unify the column lables in the UI
            if (((leftClassifiers?.IsAvailable == true) && rightClassifiers?.IsAvailable == true))
            {
                // Padding runs only when both sides are available and one of them has fewer
                // entries than the union. Example: right [A, B] and left [A, C] give union [A, B,
                // C]; at i=1 left lacks B and becomes [A, null, C]; at i=2 right lacks C and
                // becomes [A, B, null].
                if (availableClassifiers.Count != rightClassifiers?.Count ||
                    availableClassifiers.Count != leftClassifiers?.Count)
                {
                    for (int i = 0; i < availableClassifiers.Count; i++)
                    {
                        // A null name falls back to ID 0; the ?. in the lookups below skips null
                        // padding entries inserted earlier in this loop.
                        var nameID = availableClassifiers[i]?.StringID ?? 0;
                        if (leftClassifiers.FirstOrDefault(c => c?.Name?.StringID == nameID) is null)
                        {
                            leftClassifiers.Insert(i, null);
                        }
                        if (rightClassifiers.FirstOrDefault(c => c?.Name?.StringID == nameID) is null)
                        {
                            rightClassifiers.Insert(i, null);
                        }
                    }
                }
            }

            // Collections are published only after padding, so bindings receive aligned lists;
            // UpdateRegionContext then recomputes side enablement against them.
            AvailableClassifiers = availableClassifiers;
            LeftClassifiers = leftClassifiers;
            RightClassifiers = rightClassifiers;
            await UpdateRegionContext();
        }

        /// <summary>
        /// Live rebuild run by DoUpdate and OnAlternateEnvironmentSet; it returns at once while a
        /// dummy program is active. It fetches each side's current-program EVFT features, skipping
        /// the CROS transmitter side, builds both collections, sets toggles from the enabled
        /// feature and TSG state, then merges and pads names as the dummy path does. The results
        /// are published, the context is refreshed, and loading flags are raised during the work.
        /// </summary>
        private async Task InitializeClassifiers()
        {
            if (_Session.IsDummyProgramActive)
                return;

            IsLoading = IsLoadingAsync = true;
            LeftClassifiers = null;
            RightClassifiers = null;
            AvailableClassifiers = null;

            // The CROS transmitter side is computed before the feature reads below, which depend
            // on it.
            _CrosTxSide = IsCrosFittingWithTxSet() ? _CrosHandler.TxSide : EarSide.None;
            if (!_Session.IsBinaural)
            {
                // For a one-sided session the bimodal side is derived from the active product's
                // store.
                var activeSide = _Session.GetActiveProductSide();
                UIDedicatedBimodalSide = _Session.GetActiveProduct(activeSide).ProductStore.IsBimodalDedicatedProduct() ? activeSide.ReturnOppositeSide() : EarSide.None;
            }

            // The transmitter side gets null features, so no classifiers are built for it and its
            // toggle block below is skipped.
            var leftEVFTFeatures = CrosTxSide == EarSide.Left ? null : await _FeaturesHandler.GetCurrentProgramFeatures(EarSide.Left, UICategories.EVFT, true);
            var rightEVFTFeatures = CrosTxSide == EarSide.Right ? null : await _FeaturesHandler.GetCurrentProgramFeatures(EarSide.Right, UICategories.EVFT, true);

            var availableClassifiers = new ObservableCollection<ObjectName>();

            //Initialize classifiers and collect unique classifier names from both sides
            var rightClassifiers = await InitializeClassifiers(rightEVFTFeatures, EarSide.Right);
            // Right is built before left; each build may first write EVFT.Mode on its own side
            // before classifiers are created.
            var leftClassifiers = await InitializeClassifiers(leftEVFTFeatures, EarSide.Left);

            //Initialize On/Off toggles
            if (rightClassifiers?.HasProduct == true && rightEVFTFeatures != null)
            {
                // The toggle is set only when the side has a product and a bool enabled feature;
                // otherwise it keeps its previous state.
                var enableFeature = rightEVFTFeatures.FirstOrDefault(f => f.FeatureID == "JALLERIX.EVFT.Enabled");
                if (enableFeature != null && enableFeature.FeatureValue is bool)
                {
                    // With TSG on and its mic off, the toggle is forced unchecked and disabled
                    // whatever the stored value is. For example, a stored true shows unchecked and
                    // locked; with the mic on it shows true and stays editable.
                    bool tsgOnMicOff = IsTsgOnMicOff(EarSide.Right);
                    RightSideToggleSwitch.IsChecked = !tsgOnMicOff && (bool)enableFeature.FeatureValue;
                    if (RightClassifiers != null)
                        RightClassifiers.IsEnabled = RightSideToggleSwitch.IsChecked;
                    RightSideToggleSwitch.IsEnabled = !tsgOnMicOff;
                    // Availability requires at least one built classifier, and the collection's
                    // enabled state follows the toggle.
                    rightClassifiers.IsAvailable = rightClassifiers.Count > 0;
                    rightClassifiers.IsEnabled = RightSideToggleSwitch.IsChecked;
                }
            }

            if (leftClassifiers?.HasProduct == true && leftEVFTFeatures != null)
            {
                // The left toggle follows the same TSG and enabled-feature rules as the right side
                // above.
                var enableFeature = leftEVFTFeatures.FirstOrDefault(f => f.FeatureID == "JALLERIX.EVFT.Enabled");
                if (enableFeature != null && enableFeature.FeatureValue is bool)
                {
                    bool tsgOnMicOff = IsTsgOnMicOff(EarSide.Left);
                    LeftSideToggleSwitch.IsChecked = !tsgOnMicOff && (bool)enableFeature.FeatureValue;
                    if (LeftClassifiers != null)
                        LeftClassifiers.IsEnabled = LeftSideToggleSwitch.IsChecked;
                    LeftSideToggleSwitch.IsEnabled = !tsgOnMicOff;
                    leftClassifiers.IsAvailable = leftClassifiers.Count > 0;
                    leftClassifiers.IsEnabled = LeftSideToggleSwitch.IsChecked;
                }
            }

            //Start initializing available classifiers 
            if (rightClassifiers?.IsAvailable == true)
            {
                // The union is built as in the dummy path: right names first, then left names
                // whose StringID is not yet present.
                rightClassifiers.ToList().ForEach(c =>
                {
                    availableClassifiers.Add(c.Name);
                });
            }
            if (leftClassifiers?.IsAvailable == true)
            {
                if (rightClassifiers?.IsAvailable == true)
                {
                    leftClassifiers.ToList().ForEach(c =>
                    {
                        if (!availableClassifiers?.Any(a => a.StringID.Equals(c.Name.StringID)) == true)
                        {
                            availableClassifiers.Add(c.Name);
                        }
                    });
                }
                else
                {
                    leftClassifiers.ToList().ForEach(c =>
                    {
                        availableClassifiers.Add(c.Name);
                    });
                }
            }

            //If there are common classifers between the sides pad the missing ones, with null item to unify the column lables in the UI
            if (((leftClassifiers?.IsAvailable == true) && rightClassifiers?.IsAvailable == true))
            {
                // The same null padding as the dummy path aligns both columns with the union when
                // both sides are available.
                if (availableClassifiers.Count != rightClassifiers?.Count ||
                    availableClassifiers.Count != leftClassifiers?.Count)
                {
                    for (int i = 0; i < availableClassifiers.Count; i++)
                    {
                        var nameID = availableClassifiers[i]?.StringID ?? 0;
                        if (leftClassifiers.FirstOrDefault(c => c?.Name?.StringID == nameID) is null)
                        {
                            leftClassifiers.Insert(i, null);
                        }
                        if (rightClassifiers.FirstOrDefault(c => c?.Name?.StringID == nameID) is null)
                        {
                            rightClassifiers.Insert(i, null);
                        }
                    }
                }
            }

            // Publishing after padding means bindings see the final aligned lists in one
            // assignment each.
            AvailableClassifiers = availableClassifiers;
            LeftClassifiers = leftClassifiers;
            RightClassifiers = rightClassifiers;
            await UpdateRegionContext();
            // Loading flags end equal to IsDataLoading rather than simply false.
            IsLoading = IsLoadingAsync = IsDataLoading;
        }

        /// <summary>
        /// True only for a CROS fitting with a CROS handler whose Tx side is a single ear; the
        /// handler null check runs before TxSide is read.
        /// </summary>
        private bool IsCrosFittingWithTxSet()
        {
            return _Session.FittingType == FittingTypes.CROS && _CrosHandler != null &&
                   _CrosHandler.TxSide.IsMonaural();
        }

        /// <summary>
        /// Without a GainDepths feature the side is treated as not supporting EVFT: a collection
        /// with no classifier feature is returned, recording only whether an active product store
        /// exists. Otherwise the mode feature, if present, is first set to its "Volume" value on
        /// the current program. Classifiers are then built from GainDepths, with limits read from
        /// the minimum and maximum volume features.
        /// </summary>
        private async Task<EVFTClassifiers> InitializeClassifiers(List<IFeature> evftFeatures, EarSide side)
        {

            if (evftFeatures?.FirstOrDefault(f => f.FeatureID == "EVFT.Volume.GainDepths") == null)
            {
                // Remote product does not support EVFT
                EVFTClassifiers clsf = new EVFTClassifiers(null, side, _FeaturesHandler, _Session, _Logger, false);
                clsf.HasProduct = _Session.GetActiveProduct(side)?.ProductStore != null;
                return clsf;
            }
            DomainFeature feature = evftFeatures.FirstOrDefault(feature => feature.FeatureID == "EVFT.Mode") as DomainFeature;

            //Set EVFT mode
            if (feature != null)
            {
                // When the mode feature has no "Volume" value, featureValue is null and is passed
                // to the framework as it is.
                var featureValue = feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "Volume");
                await _FeaturesHandler.SetFeatureOnCurrentProgram(side, "EVFT.Mode", featureValue, true);
            }


            //Get EVFT features
            DomainFeature classifierFeature = evftFeatures.FirstOrDefault(feature => feature.FeatureID == "EVFT.Volume.GainDepths") as DomainFeature;
            return FillEVFTClassifiers(classifierFeature, side, GetGainLimits(evftFeatures, "EVFT.VolumesMinimumValue"), GetGainLimits(evftFeatures, "EVFT.VolumesMaximumValue"));

        }

        /// <summary>
        /// Only the three context flags that affect side availability trigger a recompute; changes
        /// to other properties, including the link flag, are ignored here.
        /// </summary>
        private void OnRegionContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(FittingContext.IsBinaural):
                case nameof(FittingContext.IsOneSideSimulatedOneSideConnected):
                case nameof(FittingContext.IsLinkHiddenDueToCROSS):
                    UpdateSidesEnableStatus().Await();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Pushes session state into the shared context: binaural, one side connected with one
        /// simulated, CROS (which hides the link), and gain adjustment off. Each assignment may
        /// raise PropertyChanged and so reach UpdateSidesEnableStatus; it is also awaited once at
        /// the end.
        /// </summary>
        private async Task UpdateRegionContext()
        {
            if (RegionContext != null)
            {
                RegionContext.IsBinaural = _Session?.IsBinaural ?? false;
                RegionContext.IsOneSideSimulatedOneSideConnected = _Session?.IsOneSideConnectedOneSideSimulated() ?? false;
                RegionContext.IsLinkHiddenDueToCROSS = _Session?.FittingType == FittingTypes.CROS;
                RegionContext.IsGainAdjustment = false;
                await UpdateSidesEnableStatus();
            }
        }

        /// <summary>
        /// Reads TSG.Enabled for one ear's current UI program. Both ears, no ear, no current
        /// program, a program index of 0 or a null feature value all give false.
        /// </summary>
        private bool IsTsgEnabled(EarSide side)
        {
            bool ret = false;
            if (side.IsMonaural())
            {
                int programIdx = _ProgramsHandler.GetCurrentUIProgram(side)?.ProgramIndex ?? 0;
                if (programIdx > 0 )
                {
                    var obj = _FeaturesHandler?.GetProgramFeatureValue(side, programIdx, "TSG.Enabled");
                    ret = obj != null && (bool)obj;
                }
            }

            return ret;
        }

        /// <summary>
        /// With no collections built yet, it schedules an update and returns; the rebuild later
        /// calls back through UpdateRegionContext. A side is enabled when its collection is
        /// available, its active product exists (or is connected, in the
        /// one-connected-one-simulated case) and the session can be modified. Example: left
        /// available, mixed mode, left product not connected gives IsLeftSideEnabled false.
        /// </summary>
        private async Task UpdateSidesEnableStatus()
        {
            if (LeftClassifiers==null && RightClassifiers==null)
            {
                ScheduleUpdate(uint.MaxValue, nameof(UpdateSidesEnableStatus));
                return;
            }
            bool isLeftAvailable = LeftClassifiers?.IsAvailable ?? false;
            bool isRightAvailable = RightClassifiers?.IsAvailable ?? false;

            bool isOCCS = RegionContext?.IsOneSideSimulatedOneSideConnected ?? false;
            if (_Session != null)
            {
                if (isOCCS)
                {
                    // In the mixed simulated/connected case only a connected product counts, so
                    // the simulated side is disabled.
                    isLeftAvailable &= _Session.LeftActiveProduct?.IsConnected ?? false;
                    isRightAvailable &= _Session.RightActiveProduct?.IsConnected ?? false;
                }
                else
                {
                    isLeftAvailable &= _Session.LeftActiveProduct != null;
                    isRightAvailable &= _Session.RightActiveProduct != null;
                }
            }

            IsLeftSideEnabled = isLeftAvailable && (_Session?.CanModifySession ?? false);
            IsRightSideEnabled = isRightAvailable && (_Session?.CanModifySession ?? false);
            // Under TSG editing restriction, a side whose current program has TSG enabled is
            // disabled, and its toggle gets a tooltip containing the feature name.
            if (_Session?.IsTsgEditingRestricted() ?? false)
            {
                var enableObjName = new EVFTName(_Session, StringService, _FeaturesHandler, _CrosHandler);
                // The feature name in the tooltip comes from the same EVFTName logic as the panel
                // title.
                string enableOption = (await enableObjName.InitializeFeatureName()).StringValue;
                string tooltip = null;
                // Check if left side is enabled but TSG is also enabled
                if (IsLeftSideEnabled && IsTsgEnabled(EarSide.Left))
                {
                    tooltip = string.Format(
                        BusinessStrings.TSGRestricts_DisabledDfntContent, enableOption);
                    IsLeftSideEnabled = false;
                }
                // The tooltip is assigned on every pass, including null, so a side that is no
                // longer restricted loses its message.
                this.LeftSideToggleSwitch.ToolTip = tooltip;
                // Check if right side is enabled but TSG is also enabled
                tooltip = null;
                if (IsRightSideEnabled && IsTsgEnabled(EarSide.Right))
                {
                    tooltip = string.Format(
                        BusinessStrings.TSGRestricts_DisabledDfntContent, enableOption);
                    IsRightSideEnabled = false;
                }
                this.RightSideToggleSwitch.ToolTip = tooltip;
            }
            else
            {
                // Without the restriction both tooltips are cleared, whatever they held before.
                this.RightSideToggleSwitch.ToolTip = null;
                this.LeftSideToggleSwitch.ToolTip = null;
            }

        }

        /// <summary>
        /// Creates and fills the EVFTClassifiers container with all the
        /// classifiers information
        /// </summary>
        /// <param name="classifierFeature"></param>
        /// <param name="side"></param>
        private EVFTClassifiers FillEVFTClassifiers(DomainFeature classifierFeature, EarSide side, int min, int max)
        {
            // Logs a warning and returns null for a missing feature or a side other than Left or
            // Right; the ?. checks in the callers then treat the side as having no product and not
            // being available. The final constructor argument false distinguishes this from
            // FillDummyEVFTClassifiers, which passes true.
            if (classifierFeature == null || side == EarSide.None || side == EarSide.Both)
            {
                _Logger.Log("Please check FillEVFTClassifiers function", Category.Warning);
                return null;
            }

            //Initialize the classifiers container
            var classifiers = new EVFTClassifiers(classifierFeature, side, _FeaturesHandler, _Session, _Logger, false);
            classifiers.HasProduct = _Session.GetActiveProduct(side)?.ProductStore != null;
            InitializeEVFTClassifiers(classifiers, side, min, max);
            return classifiers;

        }

        /// <summary>
        /// Initialize the classifiers and populates the container
        /// </summary>
        /// <param name="classifiers"></param>
        /// <param name="side"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        private void InitializeEVFTClassifiers(EVFTClassifiers classifiers, EarSide side, int min, int max)
        {
            // Builds one EVFTClassifier per feature value, in order, so collection order follows
            // the feature's value order. Each classifier gets the shared min and max limits and
            // its localized name. It starts at the feature value's default, and
            // SetValueToClassifierFeature is its change callback. Initialize is called once, after
            // all classifiers are added.
            if (classifiers?.ClassifierFeature == null || !side.IsMonaural())
            {
                return;
            }

            //For each classifier on the feature
            foreach (var fv in classifiers.ClassifierFeature.FeatureValues)
            {
                var classifier = new EVFTClassifier(_Logger, SetValueToClassifierFeature, _FeaturesHandler, side, fv, min, max)
                {
                    Name = StringService.GetString(fv.FeatureValueStringId),
                    Value = fv.DefaultValue,
                };

                // The automation ID combines the side text and the classifier ID, so the same
                // classifier on the two ears gets distinct IDs.
                classifier.AutomationId = EVFTAutomationIds.GetClassifierRangeAutomationIds(classifier.Side.ToString(), classifier.ID);

                classifiers.Add(classifier);
            }
            classifiers.Initialize();
        }

        /// <summary>
        /// Parses the feature's default value as an integer. A missing feature or unparsable text
        /// leaves limit at 0, because TryParse sets its out value to zero on failure; for example
        /// "-12" gives -12 and an absent feature gives 0.
        /// </summary>
        private int GetGainLimits(List<IFeature> evftFeatures, String featureID)
        {
            DomainFeature feature = evftFeatures?.FirstOrDefault(feature => feature?.FeatureID == featureID) as DomainFeature;
            Int32.TryParse(feature?.DefaultFeatureValue?.ToString(), out int limit);
            return limit;
        }
        #endregion

        #region Button commands

        /// <summary>
        /// Resets the selected environments of all classifiers
        /// </summary>
        private async Task ResetRightCommandEx()
        {
            // Does nothing unless the right collection exists and is enabled. In dummy mode,
            // defaults are set locally and SetToDummyDefault mirrors them to the linked side
            // itself, so the method returns before the linked logic below. Otherwise right is
            // reset through the framework and, when linked, left is reset too if it is available
            // and enabled.
            if (RightClassifiers != null && RightClassifiers.IsEnabled)
            {
                if (_Session.IsDummyProgramActive)
                {
                    SetToDummyDefault(RightClassifiers);
                    return;
                }
                await (RightClassifiers?.SetToDefaultValue() ?? Task.CompletedTask);
                _Logger.Log("Right EVFT set to default value", Category.UI);
                if (UILinked)
                {
                    if (LeftClassifiers != null && LeftClassifiers.IsAvailable && LeftClassifiers.IsEnabled)
                    {
                        await (LeftClassifiers?.SetToDefaultValue() ?? Task.CompletedTask);
                    }

                }
            }

        }
        /// <summary>
        /// Resets the selected environments of all classifiers
        /// </summary>
        private async Task ResetLeftCommandEx()
        {
            // Left-side mirror of ResetRightCommandEx: reset left, then, when linked, right if it
            // is available and enabled.
            if (LeftClassifiers != null && LeftClassifiers.IsEnabled)
            {
                if (_Session.IsDummyProgramActive)
                {
                    SetToDummyDefault(LeftClassifiers);
                    return;
                }
                await (LeftClassifiers?.SetToDefaultValue() ?? Task.CompletedTask);
                _Logger.Log("Left EVFT set to default value", Category.UI);
                if (UILinked)
                {
                    if (RightClassifiers != null && RightClassifiers.IsAvailable && RightClassifiers.IsEnabled)
                    {
                        await (RightClassifiers?.SetToDefaultValue() ?? Task.CompletedTask);
                    }

                }
            }

        }
        /// <summary>
        /// Handles a right toggle click. With no collection there is nothing to do, and in dummy
        /// mode only local values and the dummy enabled feature change. Otherwise it records
        /// analytics, sets defaults when turned on or zeroes when turned off, and writes the
        /// enabled feature to the right program.
        /// </summary>
        private async Task RightSideOnOffChanged(IObjectToggleSwitchViewModel c)
        {
            if (RightClassifiers == null)
                return;
            if (_Session.IsDummyProgramActive)
            {
                DummyOnOffChanged(RightClassifiers, c.IsChecked);
                return;
            }
            AnalyticsDelegateCommand.ExecuteAnalytics(EVFTAutomationIds.GetParameterizedAutomationIds(
                c.IsChecked ? EVFTAutomationIds.OnAction : EVFTAutomationIds.OffAction,
                EarSide.Right.ToString()
           ));

            if (c.IsChecked)
            {
                await RightClassifiers.SetToDefaultValue();
                RightClassifiers.IsEnabled = true;
                _Logger.Log("Right EVFT turned on.", Category.UI);
            }
            else
            {
                await RightClassifiers.SetToZeroes();
                RightClassifiers.IsEnabled = false;
                _Logger.Log("Right EVFT turned off.", Category.UI);
            }

            await _FeaturesHandler.SetFeatureOnCurrentProgram(EarSide.Right, "JALLERIX.EVFT.Enabled", c.IsChecked, true);

            // The left side is not offered the new state while TSG is on with its mic off, which
            // keeps a toggle locked by InitializeClassifiers from being switched through the link.
            if (!IsTsgOnMicOff(EarSide.Left))
                await SetOppositeSideOnOff(EarSide.Left, c.IsChecked);

        }

        /// <summary>
        /// Left-side mirror of RightSideOnOffChanged; the opposite side offered the new state here
        /// is the right.
        /// </summary>
        private async Task LeftSideOnOffChanged(IObjectToggleSwitchViewModel c)
        {
            if (LeftClassifiers == null)
                return;
            if (_Session.IsDummyProgramActive)
            {
                DummyOnOffChanged(LeftClassifiers, c.IsChecked);
                return;
            }
            AnalyticsDelegateCommand.ExecuteAnalytics(EVFTAutomationIds.GetParameterizedAutomationIds(
                c.IsChecked ? EVFTAutomationIds.OnAction : EVFTAutomationIds.OffAction,
                EarSide.Left.ToString()
           ));

            if (c.IsChecked)
            {
                await LeftClassifiers.SetToDefaultValue();
                LeftClassifiers.IsEnabled = true;
                _Logger.Log("Left EVFT turned on.", Category.UI);
            }
            else
            {
                await LeftClassifiers.SetToZeroes();
                LeftClassifiers.IsEnabled = false;
                _Logger.Log("Left EVFT turned off.", Category.UI);
            }

            await _FeaturesHandler.SetFeatureOnCurrentProgram(EarSide.Left, "JALLERIX.EVFT.Enabled", c.IsChecked, true);
            if (!IsTsgOnMicOff(EarSide.Right))
                await SetOppositeSideOnOff(EarSide.Right, c.IsChecked);

        }

        /// <summary>
        /// Mirrors a toggle change to one ear only when UILinked is set and that side's collection
        /// is available; Both and None are rejected. Toggle and IsEnabled are set first; defaults
        /// are restored only when turning on, no SetToZeroes call is made here on turn-off, and the
        /// enabled feature is written in both cases.
        /// </summary>
        private async Task SetOppositeSideOnOff(EarSide side, bool value)
        {
            if (side == EarSide.None || side == EarSide.Both)
                return;

            var classifiers = (side == EarSide.Left) ? LeftClassifiers : RightClassifiers;
            var sideToggles = (side == EarSide.Left) ? LeftSideToggleSwitch : RightSideToggleSwitch;

            if (UILinked && classifiers != null && classifiers.IsAvailable)
            {
                sideToggles.IsChecked = value;
                classifiers.IsEnabled = value;
                if (value)
                {
                    await classifiers.SetToDefaultValue();
                }

                await _FeaturesHandler.SetFeatureOnCurrentProgram(side, "JALLERIX.EVFT.Enabled", value, true);

            }
        }

        /// <summary>
        /// Sets a featurevalue to a specific framework
        /// </summary>
        /// <param name="value"></param>
        /// <param name="id"></param>
        /// <param name="side"></param>
        private async Task SetValueToClassifierFeature(int value, string id, EarSide side)
        {
            // Change callback handed to each EVFTClassifier. Dummy mode edits the dummy program's
            // value array instead. Otherwise Both or None are rejected, curves are highlighted
            // unless a thumb drag is in progress, and the value is written through the side's
            // collection.
            if (_Session.IsDummyProgramActive)
            {
                ChangeDummyClassifiers(value, id, side);
                return;
            }
            //Don't alloew binaural sides to change
            if (side == EarSide.Both || side == EarSide.None)
            {
                _Logger.Log("Trying to set classifier on wrong side (either NO_Ears or Both_Ears", Category.Warning);
                return;
            }

            _Logger.Log(id + " value changing to " + value.ToString() + " EarSide:" + side.ToString(), Category.UI);

            // During a drag, highlighting is left to ThumbDragCompleted so it fires once instead
            // of on every intermediate value.
            if (_DraggingSide.Equals(EarSide.None))
            {
                HighlightCurves(side, value);
            }

            // The overload writes only when the collection is available; otherwise the change is
            // dropped.
            await SetValueToClassifierFeature(((side == EarSide.Right) ? RightClassifiers : LeftClassifiers), value, id);

            if (UILinked)
            {
                // When one control changes update the linked one as it's not updated via the data binding because we use WPF Listbox
                if (RightClassifiers != null && RightClassifiers.IsEnabled && LeftClassifiers != null && LeftClassifiers.IsEnabled)
                {
                    var otherSide = ((side == EarSide.Right) ? LeftClassifiers : RightClassifiers);
                    if ((otherSide != null) && otherSide.IsAvailable && otherSide.IsEnabled)
                    {
                        // The other side is matched by classifier ID; null padding entries are
                        // skipped by ?., and when that side lacks the ID nothing is copied.
                        var c = otherSide.FirstOrDefault(classifier => classifier?.ID == id);
                        if (c != null)
                        {
                            if (c.Value != value)
                            {
                                c.Value = value;
                                // Nothing else needs to be changed to update otherSide's slider (we are
                                // certain that's a one-way data binding). So we don't need to call the
                                // SetValueToClassifierFeature (that changes device value).
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards to the collection's framework write only when the collection exists and is
        /// available.
        /// </summary>
        private async Task SetValueToClassifierFeature(EVFTClassifiers classifiers, int value, string id)
        {
            if (classifiers?.IsAvailable == true)
            {
                await classifiers.SetFrameworkValue(id, value);
            }
        }

        /// <summary>
        /// True only when TSG is enabled and its mic is off on that side; for example, TSG enabled
        /// with its mic on gives false.
        /// </summary>
        private bool IsTsgOnMicOff(EarSide side)
        {
            //get DriveMicWithTSG context value
            bool isTsgEnabled = _FeaturesHandler.IsTsgEnabled(side);
            bool isTsgMicOn = _FeaturesHandler.IsTsgMicOn(side);

            return (isTsgEnabled && !isTsgMicOn);
        }

        private void CheckTsgMicStatus()
        {
        }
        /// <summary>
        /// Publishes the side and slider value on the aggregator for whatever draws the frequency
        /// curves.
        /// </summary>
        private void HighlightCurves(EarSide side, double value)
        {
            EventAggregator.GetEvent<HighlightFrequencyThicknessChanged>().Publish(new EventArgs<EarSide, double>(side, value));
        }

        /// <summary>
        /// True when the current program's TSG steering value is one of the two environmental IDs;
        /// a missing or non-FeatureValue result gives false.
        /// </summary>
        private bool IsTSGVOlumeControlIsEnvironmental(EarSide side)
        {
            var steering = _FeaturesHandler.GetCurrentProgramFeatureValue(side, "TSG.Steering") as FeatureValue;
            return steering != null && (steering.FeatureValueId == "VolumeControlEnv" ||
                    steering.FeatureValueId == "Environmental");
        }

        #endregion

        #region Updaters
        /// <summary>
        /// A new EVFTName is built on each call, so the title reflects the current session,
        /// features and CROS handler.
        /// </summary>
        private async Task UpdateEnvironmentalOptimizerText()
        {
            var evftName = new EVFTName(_Session, StringService, _FeaturesHandler, _CrosHandler);
            EnvironmentalOptimizerText = await evftName.InitializeFeatureName();
        }
        #endregion
        #region Dummy Program
        /// <summary>
        /// Applies a dummy toggle: defaults or zeroes are set locally, each mirrored to the linked
        /// side, and then the enabled flag in the dummy program's feature list is updated.
        /// </summary>
        private void DummyOnOffChanged(EVFTClassifiers classifiers, bool onOff)
        {
            if (onOff)
                SetToDummyDefault(classifiers);
            else
                SetToDummyZeroes(classifiers);
            DummyOnOffChanged(classifiers.Side, onOff);
        }

        /// <summary>
        /// Writes the enabled flag on one ear's dummy program only when it differs. When linked it
        /// recurses to the opposite ear, and the equality check ends the recursion. Example: Left
        /// turned off while linked sets left true to false, then right true to false, then finds
        /// left already false and stops.
        /// </summary>
        private void DummyOnOffChanged(EarSide side, bool onOff)
        {
            if (side.IsMonaural())
            {
                IDummyUIProgram program = (side == EarSide.Left) ? _LeftDummyProgram : _RightDummyProgram;
                if (program?.Features != null)
                {
                    var enabledFeature = program.Features.FirstOrDefault(f => f.FeatureID == "JALLERIX.EVFT.Enabled");
                    if (enabledFeature != null && (bool)enabledFeature.FeatureValue != onOff)
                    {
                        enabledFeature.FeatureValue = onOff;
                        if (_RegionContext.IsUILinked)
                        {
                            DummyOnOffChanged(side.ReturnOppositeSide(), onOff);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enables the collection and sets each non-null classifier, skipping padding entries, to
        /// its DefaultValue. The ret flag marks the mirrored call so linking recurses only one
        /// level.
        /// </summary>
        private void SetToDummyDefault(EVFTClassifiers classifiers, bool ret = false)
        {
            //Set dummy classifier to its Default Value
            if (classifiers != null)
            {
                classifiers.IsEnabled = true;
                foreach (var c in classifiers)
                {
                    if (c != null)
                    {
                        c.Value = c.DefaultValue;
                    }
                }
                if (UILinked && !ret)
                {
                    var linked = (classifiers.Side == EarSide.Left) ? RightClassifiers : LeftClassifiers;
                    SetToDummyDefault(linked, true);
                }
            }
        }
        /// <summary>
        /// Zero counterpart of SetToDummyDefault: it disables the collection, sets every non-null
        /// classifier to 0, and mirrors once to the linked side.
        /// </summary>
        private void SetToDummyZeroes(EVFTClassifiers classifiers, bool ret = false)
        {
            //Set dummy classifier to zero
            if (classifiers != null)
            {
                classifiers.IsEnabled = false;

                foreach (var c in classifiers)
                {
                    if (c != null)
                    {
                        c.Value = 0;
                    }
                }
                if (UILinked && !ret)
                {
                    var linked = (classifiers.Side == EarSide.Left) ? RightClassifiers : LeftClassifiers;
                    SetToDummyZeroes(linked, true);
                }
            }
        }

        /// <summary>
        /// Same support check as the live builder, but the EVFT.Mode feature is not written; limits
        /// come from the dummy program's minimum and maximum volume features.
        /// </summary>
        private EVFTClassifiers InitializeDummyClassifiers(List<IFeature> evftFeatures, EarSide side)
        {
            if (evftFeatures?.FirstOrDefault(f => f.FeatureID == "EVFT.Volume.GainDepths") == null)
            {
                // Remote product does not support EVFT
                EVFTClassifiers clsf = new EVFTClassifiers(null, side, _FeaturesHandler, _Session, _Logger, false);
                clsf.HasProduct = _Session.GetActiveProduct(side)?.ProductStore != null;
                return clsf;
            }
            DomainFeature classifierFeature = evftFeatures.FirstOrDefault(feature => feature.FeatureID == "EVFT.Volume.GainDepths") as DomainFeature;
            return FillDummyEVFTClassifiers(classifierFeature, side, 
                GetGainLimits(evftFeatures, "EVFT.VolumesMinimumValue"),
                GetGainLimits(evftFeatures, "EVFT.VolumesMaximumValue"));

        }

        /// <summary>
        /// Same as FillEVFTClassifiers except that the final constructor argument is true.
        /// </summary>
        private EVFTClassifiers FillDummyEVFTClassifiers(DomainFeature classifierFeature, EarSide side, int min, int max)
        {
            if (classifierFeature == null || side == EarSide.None || side == EarSide.Both)
            {
                _Logger.Log("Please check FillEVFTClassifiers function", Category.Warning);
                return null;
            }

            //Initialize the classifiers container
            var classifiers = new EVFTClassifiers(classifierFeature, side, _FeaturesHandler, _Session, _Logger, true);
            classifiers.HasProduct = _Session.GetActiveProduct(side)?.ProductStore != null;
            InitializeEVFTClassifiers(classifiers, side, min, max);
            return classifiers;

        }
        /// <summary>
        /// Finds the side's dummy GainDepths feature, whose value is an int array indexed like its
        /// FeatureValues, and stores the new value at the index of the value with the given ID.
        /// Example: [0, 2, 4] with the ID at index 1 and value 5 becomes [0, 5, 4]. A missing side,
        /// program, feature or ID gives index -1 and no write.
        /// </summary>
        private void ChangeDummyClassifiers(int value, string id, EarSide side)
        {
            var dummyProgram = side == EarSide.Right ? _RightDummyProgram :
                               side == EarSide.Left ? _LeftDummyProgram : null;
            var classifierFeature = dummyProgram?.Features?.FirstOrDefault(f => f.FeatureID == "EVFT.Volume.GainDepths") as DomainFeature;
            var v = classifierFeature?.FeatureValue as int[];
            var fv = classifierFeature?.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == id);
            int index = classifierFeature?.FeatureValues?.IndexOf(fv) ?? -1;

            if (index != -1 && v[index] != value)
            {
                classifierFeature.FeatureValue = CreateClassifierValueForFramework(v, index, value);
                // When linked, the other side's classifier with the same ID takes the value in the
                // UI only; nothing is written to that side's dummy array here.
                if (UILinked)
                {
                    var linked = (side == EarSide.Right) ? LeftClassifiers : RightClassifiers;
                    if (linked != null && linked.IsAvailable && linked.IsEnabled)
                    {
                        var c = linked.FirstOrDefault(classifier => classifier?.ID == id);
                        if (c != null)
                        {
                            if (c.Value != value)
                            {
                                c.Value = value;
                            }
                        }
                    }
                }
            }
            // Highlighting happens even when nothing was written, unless a thumb drag is in
            // progress.
            if (_DraggingSide.Equals(EarSide.None))
            {
                HighlightCurves(side, value);
            }
        }

        /// <summary>
        /// Writes into the passed array and returns that same instance, so the feature's current
        /// array is changed in place before it is reassigned.
        /// </summary>
        private int[] CreateClassifierValueForFramework(int[] featureValues, int changedValueId, int value)
        {
            featureValues[changedValueId] = value;

            return featureValues;
        }

        /// <summary>
        /// Ignores null arguments; otherwise Value becomes the left dummy program and OldValue the
        /// right, each null when it is not an IDummyUIProgram, and the dummy collections are
        /// rebuilt.
        /// </summary>
        private void OnDummyProgramCurrentChange(EventArgs<IUIProgram, IUIProgram> eventArgs)
        {
            if (eventArgs == null) return;
            _LeftDummyProgram = eventArgs.Value as IDummyUIProgram;
            _RightDummyProgram = eventArgs.OldValue as IDummyUIProgram;
            InitializeDummyClassifiers().Await();
        }
        /// <summary>
        /// Marks both held dummy programs inactive while keeping the references, so a later rebuild
        /// still reads them.
        /// </summary>
        void OnDummyProgramUnselected()
        {
            if (_RightDummyProgram != null)
            {
                _RightDummyProgram.IsActive = false;
            }
            if (_LeftDummyProgram != null)
            {
                _LeftDummyProgram.IsActive = false;
            }
        }
        #endregion
        #endregion
    }
}
