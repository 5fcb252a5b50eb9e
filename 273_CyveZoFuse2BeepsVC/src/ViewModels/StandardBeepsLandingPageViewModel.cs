using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse2.BeepsVC.ViewModels.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Pattern.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    // This class handles all functionality for the Standard Beeps Landing Page
    // Functionality includes toggling Melodies on/off, changing the tone of the melodies, playing/stopping melodies, etc.
    public partial class StandardBeepsLandingPageViewModel : BaseViewModelEx, INavigationAware
    {
        #region Private Variables
        private readonly IFittingAPIFeaturesHandler _Features;
        private readonly IFittingAPISessionPropertiesHandler _Session;

        /// <summary>
        /// A melody level of 0 counts as off when deciding the Program Change toggle.
        /// </summary>
        private const int DB_OFF = 0;

        private ObservableCollection<FeatureValueViewModel> _StandardBeepsFrequencyComboBoxItems = new();

        /// <summary>
        /// Keyed by FeatureID. Each entry holds the left and right feature of the same ID, filled
        /// from both ears.
        /// </summary>
        private readonly Dictionary<string, MelodyFeatureSideData> _FeaturesBySide = new();

        private readonly IPatternFactory _PatternFactory;

        private bool _IsBeepsFrequencyEnabled;
        /// <summary>
        /// Null until the first setup. They are cleared (not replaced) on a rebuild or dispose.
        /// </summary>
        private List<IMelodyFeature> _LeftFeatures;
        private List<IMelodyFeature> _RightFeatures;
        private IMelodyFeature _LeftBeepsFrequency;
        private IMelodyFeature _RightBeepsFrequency;

        private bool _IsLeftSideEnabled = true;
        private bool _IsRightSideEnabled = true;

        private bool _IsLeftSideConnected;
        private bool _IsRightSideConnected;
        /// <summary>
        /// Recomputed by IsOneSideSimulatedOneSideConnected, and used by every section when
        /// enabling sides.
        /// </summary>
        private bool _IsRightSimulatedWithLeftConnected;
        private bool _IsLeftSimulatedWithRightConnected;
        private bool _IsCopySideToSideAvailable;

        private bool _IsButtonEventsMessageVisible;
        private bool _IsRightSideCrosTx;
        private bool _IsLeftSideCrosTx;
        private FeatureValueViewModel _StandardBeepsFrequency;
        private CombinedHearingInstrumentViewModel _CombinedHearingInstrumentViewModel;
        private ICommand _CopySideToSideCommand;

        private readonly IComponentFactory _ComponentFactory;

        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidation;
        private ObjectName _CloudMajorFirmwareVersionNotSupportedToolTip;
        private bool _IsCloudMajorFirmwareVersionSupported;

        #endregion

        #region Properties

        // Each StandardBeepItemViewModel represents a single header in the left navigation panel.
        // When the header is selected, the header notifications are populated in the right side of the page.
        // Notifications can also expand to have children notifications.
        public ObservableCollection<StandardBeepItemViewModel> StandardBeepItems { get; set; } = new ObservableCollection<StandardBeepItemViewModel>();

        public BeepsVCSoundServiceManager SoundManager { get; private set; }

        public bool IsLeftSideEnabled
        {
            get => _IsLeftSideEnabled;
            set => SetProperty(ref _IsLeftSideEnabled, value);
        }

        public bool IsRightSideEnabled
        {
            get => _IsRightSideEnabled;
            set => SetProperty(ref _IsRightSideEnabled, value);
        }

        private ICyveZoLogger Logger
        {
            get;
        }

        public bool IsBeepsFrequencyEnabled
        {
            get
            {
                return _IsBeepsFrequencyEnabled;
            }
            set
            {
                SetProperty(ref _IsBeepsFrequencyEnabled, value);
            }
        }

        public bool IsCopySideToSideAvailable
        {
            get
            {
                return _IsCopySideToSideAvailable;
            }
            set
            {
                SetProperty(ref _IsCopySideToSideAvailable, value);
            }
        }

        public bool IsButtonEventsMessageVisible
        {
            get
            {
                return _IsButtonEventsMessageVisible;
            }

            set
            {
                SetProperty(ref _IsButtonEventsMessageVisible, value);
            }
        }

        public StandardBeepItemViewModel SmartStart { get; set; }
        public StandardBeepItemViewModel ProgramChange { get; set; }
        public StandardBeepItemViewModel LowBatteryWarning { get; set; }
        public StandardBeepItemViewModel WirelessNotifications { get; set; }
        public StandardBeepItemViewModel AdditionalProgramBeeps { get; set; }
        public StandardBeepItemViewModel VolumeControl { get; set; }

        public ICommand VolumeUpCommand { get; set; }
        public ICommand VolumeDownCommand { get; set; }
        public ICommand CopySideToSideCommand
        {
            get
            {
                return _CopySideToSideCommand;
            }
            set
            {
                SetProperty(ref _CopySideToSideCommand, value);
            }
        }

        public bool IsLeftSideConnected
        {
            get
            {
                return _IsLeftSideConnected;
            }
            set
            {
                SetProperty(ref _IsLeftSideConnected, value);
            }
        }

        public bool IsRightSideConnected
        {
            get
            {
                return _IsRightSideConnected;
            }
            set
            {
                SetProperty(ref _IsRightSideConnected, value);
            }
        }

        public ObservableCollection<FeatureValueViewModel> StandardBeepsFrequencyComboBoxOptions
        {
            get { return _StandardBeepsFrequencyComboBoxItems; }
            set { SetProperty(ref _StandardBeepsFrequencyComboBoxItems, value); }
        }

        public FeatureValueViewModel StandardBeepsFrequency
        {
            get
            {
                return _StandardBeepsFrequency;
            }
            set
            {
                SetProperty(ref _StandardBeepsFrequency, value);
            }
        }

        public CombinedHearingInstrumentViewModel CombinedHearingInstrumentViewModel
        {
            get { return _CombinedHearingInstrumentViewModel; }
            set { SetProperty(ref _CombinedHearingInstrumentViewModel, value); }
        }

        public bool IsRightSideCrosTx
        {
            get { return _IsRightSideCrosTx; }
            set { SetProperty(ref _IsRightSideCrosTx, value); }
        }

        public bool IsLeftSideCrosTx
        {
            get { return _IsLeftSideCrosTx; }
            set { SetProperty(ref _IsLeftSideCrosTx, value); }
        }

        public ObjectName CloudMajorFirmwareVersionNotSupportedToolTip
        {
            get
            {
                return _CloudMajorFirmwareVersionNotSupportedToolTip;
            }
            set
            {
                SetProperty(ref _CloudMajorFirmwareVersionNotSupportedToolTip, value);
            }
        }

        public bool IsCloudMajorFirmwareVersionSupported
        {
            get
            {
                return _IsCloudMajorFirmwareVersionSupported;
            }
            set
            {
                SetProperty(ref _IsCloudMajorFirmwareVersionSupported, value);
            }
        }

        #endregion Properties

        #region Constructor
        public StandardBeepsLandingPageViewModel(
            IFittingAPIFeaturesHandler fittingAPIFeaturesHandler,
             IFittingAPISessionPropertiesHandler fittingAPISessionPropertiesHandler,
            IStringServiceManager stringServiceManager,
            IEventAggregator events,
            ICyveZoLogger logger,
            IPatternFactory patternFactory,
            IComponentFactory componentFactory,
            IControlsExtendedFactory controlsExtendedFactory,
            IFittingAPICrosBiCrosHandler crosBiCrosHandler,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIConnectionValidation connectionValidation)
            : base(stringServiceManager, events)
        {
            _Features = fittingAPIFeaturesHandler;
            _Session = fittingAPISessionPropertiesHandler;
            _PatternFactory = patternFactory;
            _ComponentFactory = componentFactory;
            _ControlsExtendedFactory = controlsExtendedFactory;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _ConnectionHandler = connectionHandler;
            _ConnectionValidation = connectionValidation;

            Logger = logger;

            Logger?.Log("Creating view model", Category.Info);

            AddStrings(typeof(StandardBeepsViewModelStringIDs));

            // This is used to play the melodies.
            SoundManager = new BeepsVCSoundServiceManager(_Features, logger);

            // The commands take a nullable ear side. A null or Both parameter changes nothing.
            VolumeUpCommand = new DelegateCommand<EarSide?>(c => OnVolumeUp(c).Await());
            VolumeDownCommand = new DelegateCommand<EarSide?>(c => OnVolumeDown(c).Await());

            // Created here but initialized in Initialize, and asynchronously again during each
            // page setup.
            CombinedHearingInstrumentViewModel = new CombinedHearingInstrumentViewModel(_Session, StringService, EventAggregator,
                _PatternFactory, _ComponentFactory, _CrosBiCrosHandler, _ConnectionHandler);
        }

        public override void Initialize()
        {
            // CROS flags are set here before the first build, so the sections start with the right
            // transmitter side.
            base.Initialize();

            InitializeCROS();
            CombinedHearingInstrumentViewModel?.Initialize();
        }

        public override async Task InitializeAsync()
        {
            // Initializes the Standard Beeps Page and all the headers for the left nav.
            // Headers are created according to the features present on the product.
            if (!IsInitializedAsync)
            {
                Logger.Log("Initializing standard beeps page", Category.Info);

                // Updates are held back while the base initializes. They are released just before
                // the full DoUpdate below.
                UpdateEnabled = false;

                await base.InitializeAsync().ConfigureAwait(false);

                // Runs on a pool thread. CanModify must be read before the page is built, because
                // HandleControlsEnabled uses it.
                await Task.Run(() =>
                {
                    CanModify = _Session.CanModifySession;

                    SubscribeToEvents();
                });

                IsVisible = true;

                UpdateEnabled = true;

                // int.MaxValue requests the full update level.
                await DoUpdate(int.MaxValue);

                Logger.Log("standard beeps page initializing completed", Category.Info);
            }
        }

        // Used to handle what happens when IsLeftSideConnected, IsRightSideConnected, IsLeftSideEnabled, or IsRightSideEnabled properties are changed.
        // Disables/Enables controls and also updates the CheckBoxes correctly.
        protected override async void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            switch (args.PropertyName)
            {
                case nameof(IsLeftSideEnabled):
                    EnableDisableSide(EarSide.Left, IsLeftSideEnabled);
                    break;
                case nameof(IsRightSideEnabled):
                    EnableDisableSide(EarSide.Right, IsRightSideEnabled);
                    break;
                case nameof(IsLeftSideConnected):
                    // Each item is updated on a copy of the list, so the loop does not iterate the
                    // live collection.
                    StandardBeepItems?.ToList().ForEach(x => x.IsLeftSideConnected = IsLeftSideConnected);
                    break;
                case nameof(IsRightSideConnected):
                    StandardBeepItems?.ToList().ForEach(x => x.IsRightSideConnected = IsRightSideConnected);
                    break;
                // A new frequency is written to every ear that has the themes feature, and then
                // the session is synchronised once. A null selection writes nothing.
                case nameof(StandardBeepsFrequency) when _StandardBeepsFrequency != null:
                    if (_LeftBeepsFrequency != null)
                        FeatureHelper.SetFeatureValueOnInstrument(_Features, EarSide.Left, _LeftBeepsFrequency, _StandardBeepsFrequency.FeatureValue);

                    if (_RightBeepsFrequency != null)
                        FeatureHelper.SetFeatureValueOnInstrument(_Features, EarSide.Right, _RightBeepsFrequency, _StandardBeepsFrequency.FeatureValue);

                    await _Session.SynchronizeWithDevice();
                    break;
            }
        }

        #endregion Constructor

        #region INavigationAware

        /// <summary>
        /// Navigation request, set this page to visible
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The page becomes visible on navigation only once initialized.
            IsVisible = IsInitialized;
        }

        /// <summary>
        /// Navigation request, let the region navigate here
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Navigating away from here, hide this page
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            IsVisible = false;
        }

        #endregion INavigationAware

        #region Event Handlers

        // This event handler is for the ProductClearedEvent.
        // This one gets called whenever the devices are cleared.
        private void OnProductCleared(EventArgs<EarSide> side)
        {
            // Clearing an ear marks it disconnected and drops its instrument view. Both only
            // matches if Both equals Left or Right.
            if (side.Value == EarSide.Left)
            {
                IsLeftSideConnected = false;
                CombinedHearingInstrumentViewModel.LeftHearingInstrumentViewModel = null;
            }

            if (side.Value == EarSide.Right)
            {
                IsRightSideConnected = false;
                CombinedHearingInstrumentViewModel.RightHearingInstrumentViewModel = null;
            }
        }

        // This event handler is for the ProductActivatedEvent.
        // This one gets called whenever the devices are re-activated after being cleared.
        private void OnProductActivated(EventArgs<EarSide> side)
        {
            // Reactivation schedules a rebuild for the affected side.
            ScheduleUpdate(side.Value);
        }

        #endregion Event Handlers methods

        #region Standard Beeps Page Composition
        /////////////////////////////////////////////////////////////////////////////////////////////////
        // This section handles all the features/components processing and creation for the entire page. 
        // Creates the headers for each landing page and populates the page with the relevant programs.
        /////////////////////////////////////////////////////////////////////////////////////////////////

        // Uses the assistance category to get the melody features for the category.
        // Uses the features by side to do this.
        private List<MelodyFeatureSideData> GetMelodyFeatureSideDataByMelodyCategory(MelodyFeatureCategory category)
        {
            // _FeaturesBySide is never null, so this returns an empty list rather than null when
            // nothing matches.
            return _FeaturesBySide
                ?.Values
                .Where(x => x.MelodyCategory == category)
                .ToList();
        }

        // This handles the creation of the list contained in the _FeaturesBySide object.
        // Only finds the features that correspond to the devices in the session.
        // For example, if a device on the left only was in the session, then we only populate the left side features into the list.
        // We also want to get the feature id to get the feature name to print up.
        // I have condensed this function to work by getting both the left and right features of the device(s) in the session and only adds the features of the appropriate device(s).
        // This section is important to make sure we get the appropriate list of features for each standard beeps header.
        private void FindFeaturesBySide(EarSide side)
        {
            Logger.Log("Finding features according to side", Category.Info);

            // Only Left or Right is handled. Any other side value adds nothing.
            if (side.IsMonaural())
            {
                List<IMelodyFeature> features = side == EarSide.Left ? _LeftFeatures : _RightFeatures;

                if (features != null)
                {
                    foreach (var feature in features)
                    {
                        // The left pass runs first and creates entries. The right pass then fills
                        // the right slot of a shared ID or adds a right-only entry.
                        if (_FeaturesBySide.Keys.Contains(feature.FeatureID))
                        {
                            if (_FeaturesBySide.TryGetValue(feature.FeatureID, out MelodyFeatureSideData fsd))
                            {
                                if (side == EarSide.Left)
                                {
                                    fsd.LeftMelodyFeature = feature;
                                }
                                else
                                {
                                    fsd.RightMelodyFeature = feature;
                                }
                            }
                        }
                        else
                        {
                            // A new entry starts with only this side filled. The other side stays
                            // null until its own pass.
                            if (side.ContainsSide(EarSide.Left))
                            {
                                _FeaturesBySide.Add(feature.FeatureID, new MelodyFeatureSideData(feature, null, StringService));
                            }
                            else   // right
                            {
                                _FeaturesBySide.Add(feature.FeatureID, new MelodyFeatureSideData(null, feature, StringService));
                            }
                        }
                    }
                }
            }
        }

        #endregion Standard Beeps Page Composition

        #region Event Handlers

        private void OnTeleAudiologySessionEvent(ITeleAudiologyViewModel obj)
        {
            // An active tele-audiology link stops all melody previews on both ears.
            if (obj?.WeblinkStatus == WeblinkStatus.Connected)
            {
                StopPlaying().Await();
            }
        }

        // Event Handler for MajorFirmwareVersionChangedEvent
        // When this event gets fired, an update of the Page is scheduled
        private void OnMajorFirmwareVersionChanged()
        {
            // A firmware change rebuilds the whole page.
            ScheduleUpdate(uint.MaxValue);
        }

        // Event Handler for FittingTypeChangedEvent
        // When this event gets fired, an update of the Page is scheduled
        private void OnFittingTypeChanged(EventArgs<FittingTypes, FittingTypes> args)
        {
            // A unilateral fitting has no transmitter, so both flags are cleared before the
            // rebuild.
            if (args.Value == FittingTypes.Monaural)
            {
                IsLeftSideCrosTx = false;
                IsRightSideCrosTx = false;
            }

            ScheduleUpdate(uint.MaxValue);
        }

        // Event Handler for TxSideChangedEvent
        // When this event gets fired, an update of the Page is scheduled
        private void OnTxSideChanged(EventArgs<EarSide> args)
        {
            // Exactly one side becomes the transmitter. Any other value clears both.
            IsRightSideCrosTx = args.Value == EarSide.Right;
            IsLeftSideCrosTx = args.Value == EarSide.Left;

            ScheduleUpdate(uint.MaxValue);
        }

        // Event Handler for InitialFitCompletedEvent
        // When this event gets fired, an update of the Page is scheduled
        private void OnInitialFitCompleted(EventArgs<EarSide> obj)
        {
            ScheduleUpdate(obj.Value);
        }

        // Event Handler for InstrumentReadCompletedEvent
        // When this event gets fired, an update of the Page is scheduled
        private void OnInstrumentReadCompleted(EventArgs obj)
        {
            ScheduleUpdate(uint.MaxValue);
        }

        // Event Handler for ConnectionLostEvent
        // When this event gets fired, an update of the Page is scheduled
        private void OnConnectionLost(EarSide side)
        {
            // Playback on the side is stopped first. The rebuild is scheduled only after the stop
            // completes.
            StopPlaying(side).Await(() =>
            {
                ScheduleUpdate(uint.MaxValue);
            });
        }

        // Event Handler for ConnectionEstablishedEvent
        // When this event gets fired, an update of the Page is scheduled
        private void OnConnectionEstablished(EarSide side)
        {
            StopPlaying(side).Await(() =>
            {
                ScheduleUpdate(uint.MaxValue);
            });
        }

        // Event Handler for ConnectionStatusChangedEvent
        // When this event gets fired, an update of the Page is scheduled
        private void OnConnectionStatusChanged(EarSide side)
        {
            StopPlaying(side).Await(() =>
            {
                ScheduleUpdate(uint.MaxValue);
            });
        }

        #endregion Event Handlers methods

        #region Page setup methods

        // Used to setup the page.
        // Gets the device features, assigns them to either the left or right collection
        // Finds the corresponding features based on the side and populates the _FeaturesBySide object.
        // Each Standard Beeps Header is created here.
        private async Task SetupPage()
        {
            // Without a features handler, the lists keep their previous (cleared or null) state.
            if (_Features != null)
            {
                _RightFeatures = _Features.GetMelodyFeatures(EarSide.Right);
                _LeftFeatures = _Features.GetMelodyFeatures(EarSide.Left);
            }

            // we populate the features by side dictionary differently depending on the side.
            FindFeaturesBySide(EarSide.Left);
            FindFeaturesBySide(EarSide.Right);

            // Create beeps frequency section.
            CreateBeepsFrequencySection();

            // Create program change section.
            CreateProgramChangeSection();

            // Create smart start section.
            CreateSmartStartSection();

            //Create low battery warning section
            CreateLowBatteryWarningSection();

            // Create volumn control section.
            CreateVolumeControlSection();

            // Create wireless notifications section.
            CreateWirelessNotificationsSection();

            // Create additional program beeps section. This is the last section according to UI design.
            CreateAdditionalProgramBeepsSection();

            // Recreated on every rebuild.
            CopySideToSideCommand = new DelegateCommand<EarSide?>(p => OnCopySideToSide(p).Await());

            await CombinedHearingInstrumentViewModel.InitializeAsync();

            // Runs after the instrument views are initialized. It reads _LeftFeatures and
            // _RightFeatures, which must not be null here.
            HandleCopySideToSideAvailability();
        }

        /// <summary>
        /// Side effect: the two simulated-beside-connected flags are reset and recomputed. Only a
        /// binaural session can set them, and then both active products must be non-null.
        /// </summary>
        private bool IsOneSideSimulatedOneSideConnected()
        {
            bool isOneSideSimulatedOneSideConnected = false;

            _IsRightSimulatedWithLeftConnected = false;
            _IsLeftSimulatedWithRightConnected = false;

            if (_Session.IsBinaural)
            {
                _IsRightSimulatedWithLeftConnected = _Session.LeftActiveProduct.State == ActiveProductState.Connected && _Session.RightActiveProduct.State == ActiveProductState.Simulated;
                _IsLeftSimulatedWithRightConnected = _Session.LeftActiveProduct.State == ActiveProductState.Simulated && _Session.RightActiveProduct.State == ActiveProductState.Connected;
                isOneSideSimulatedOneSideConnected = _Session.LeftActiveProduct.State == ActiveProductState.Connected && _Session.RightActiveProduct.State == ActiveProductState.Simulated ||
                    _Session.LeftActiveProduct.State == ActiveProductState.Simulated && _Session.RightActiveProduct.State == ActiveProductState.Connected;
            }

            return isOneSideSimulatedOneSideConnected;
        }

        // Handles the 'Copy Side to Side' Button functionality.
        // If either device is not there, turns this service off automatically.
        // If we are in binaural, one is connected and the other is not then also turn this off.
        private void HandleCopySideToSideAvailability()
        {
            // Starts unavailable. It is switched on only for a binaural, non-CROS session where
            // both ears are real and both have melody features.
            IsCopySideToSideAvailable = false;

            // we should only allow the 'Copy Side to Side' service button to be on when we are binaural
            // and only when the features are in each side
            // also we should not show it while in CROS.
            if (_Session.IsBinaural &&
                !IsOneSideSimulatedOneSideConnected() &&
                _LeftFeatures.Count > 0 &&
                _RightFeatures.Count > 0 &&
                _Session.FittingType != FittingTypes.CROS)
            {
                IsCopySideToSideAvailable = true;
            }
        }

        // Handles when we should have the item controls.
        private void HandleControlsEnabled()
        {
            // A side is enabled when it has an active product. Beeps frequency is editable only
            // when the session can be modified.
            IsLeftSideEnabled = _Session.LeftActiveProduct != null;
            IsRightSideEnabled = _Session.RightActiveProduct != null;
            IsBeepsFrequencyEnabled = CanModify;

            // With one ear simulated and the other connected, only the connected ear stays
            // enabled, and beeps frequency is disabled.
            if (IsOneSideSimulatedOneSideConnected())
            {
                IsLeftSideEnabled = IsLeftSideEnabled && _Session.LeftActiveProduct.IsConnected;
                IsRightSideEnabled = IsRightSideEnabled && _Session.RightActiveProduct.IsConnected;
                IsBeepsFrequencyEnabled = false; // beeps frequency should not be visible at all during bimodal + disconnected
            }
        }

        // Handles when we should have the item controls.
        private void EnableDisableSide(EarSide side, bool value)
        {
            // Called through property changes on IsLeftSideEnabled and IsRightSideEnabled, so it
            // only fires when the value actually changes. Absent sections are skipped.
            switch (side)
            {
                case EarSide.Left:
                    if (ProgramChange != null)
                    {
                        ProgramChange.IsLeftSideEnabled = value;
                        ProgramChange.IsLeftSideCheckBoxEnabled = value;
                    }

                    if (SmartStart != null)
                    {
                        SmartStart.IsLeftSideEnabled = value;
                        SmartStart.IsLeftSideCheckBoxEnabled = value;
                    }

                    if (LowBatteryWarning != null)
                    {
                        LowBatteryWarning.IsLeftSideEnabled = value;
                        LowBatteryWarning.IsLeftSideCheckBoxEnabled = value;
                    }

                    if (VolumeControl != null)
                    {
                        VolumeControl.IsLeftSideEnabled = value;
                        VolumeControl.IsLeftSideCheckBoxEnabled = value;
                    }

                    if (WirelessNotifications != null)
                    {
                        WirelessNotifications.IsLeftSideEnabled = value;
                        WirelessNotifications.IsLeftSideCheckBoxEnabled = value;
                        // For wireless, the on state also follows the enabled state of the side.
                        WirelessNotifications.IsLeftSideOn = value;
                    }

                    if (AdditionalProgramBeeps != null)
                    {
                        AdditionalProgramBeeps.IsLeftSideEnabled = value;
                        AdditionalProgramBeeps.IsLeftSideCheckBoxEnabled = value;
                    }

                    break;
                case EarSide.Right:
                    if (ProgramChange != null)
                    {
                        ProgramChange.IsRightSideEnabled = value;
                        ProgramChange.IsRightSideCheckBoxEnabled = value;
                    }

                    if (SmartStart != null)
                    {
                        SmartStart.IsRightSideEnabled = value;
                        SmartStart.IsRightSideCheckBoxEnabled = value;
                    }

                    if (LowBatteryWarning != null)
                    {
                        LowBatteryWarning.IsRightSideEnabled = value;
                        LowBatteryWarning.IsRightSideCheckBoxEnabled = value;
                    }

                    if (VolumeControl != null)
                    {
                        VolumeControl.IsRightSideEnabled = value;
                        VolumeControl.IsRightSideCheckBoxEnabled = value;
                    }

                    if (WirelessNotifications != null)
                    {
                        WirelessNotifications.IsRightSideEnabled = value;
                        WirelessNotifications.IsRightSideCheckBoxEnabled = value;
                        WirelessNotifications.IsRightSideOn = value;
                    }

                    if (AdditionalProgramBeeps != null)
                    {
                        AdditionalProgramBeeps.IsRightSideEnabled = value;
                        AdditionalProgramBeeps.IsRightSideCheckBoxEnabled = value;
                    }

                    break;
            }
        }

        // This is used only during the setup of the page.
        // Populates the Standard Beeps Headers(sections) with the features associated with that header(section).
        // Also sets that headers(sections) controls correctly,
        private void InitializePage()
        {
            // Side enabling runs first, and the populate steps then refine each item. Moving it
            // after them would overwrite their per-item values.
            HandleControlsEnabled();

            // CROS flags must be current before the populate steps read IsLeftSideCrosTx and
            // IsRightSideCrosTx.
            InitializeCROS();

            PopulateProgramChangeSection();

            PopulateSmartStartSection();

            PopulateLowBatteryWarningSection();

            // volume control section should look the same as program beeps section with respect to populating
            // wireless notifications and additional program beeps sections
            PopulateVolumeControlSection();

            PopulateWirelessNotificationsSection();

            PopulateAdditionalProgramBeepsSection();

            // Since we dont want to get connected events when we dont have the product in the session yet,
            // we are checking whether the devices are present or not and setting these flags to the appropriate values.
            IsRightSideConnected = _RightFeatures != null;
            IsLeftSideConnected = _LeftFeatures != null;
        }

        // Handles what happens when the Copy Side to Side Button is pressed.
        private async Task OnCopySideToSide(EarSide? side)
        {
            if (side.HasValue)
            {
                // Copies from the given side to its opposite. A null parameter does nothing.
                await CopySideToSide(side.Value, side.Value.ReturnOppositeSide());
            }
        }
        #endregion Page setup methods

        #region CROS

        private void InitializeCROS()
        {
            // Only a CROS fitting sets a transmitter. A TxSide other than Left or Right leaves the
            // flags as they were.
            if (_Session.FittingType == FittingTypes.CROS)
            {
                switch (_CrosBiCrosHandler.TxSide)
                {
                    case EarSide.Right:
                        IsRightSideCrosTx = true;
                        IsLeftSideCrosTx = false;
                        break;

                    case EarSide.Left:
                        IsRightSideCrosTx = false;
                        IsLeftSideCrosTx = true;
                        break;
                }
            }
            else
            {
                IsRightSideCrosTx = false;
                IsLeftSideCrosTx = false;
            }
        }

        #endregion CROS

        #region General Background Interface methods
        // Resets the page and rebuilds it for further usage.
        protected override async Task<bool> DoUpdate(uint level)
        {
            // The loading flags stay set for the whole rebuild. Afterwards they fall back to the
            // data loading state.
            IsLoading = IsLoadingAsync = true;
            await RebuildPage();
            IsLoading = IsLoadingAsync = IsDataLoading;
            return true;
        }

        /// <summary>
        /// The sound manager is disposed first so no preview keeps playing. Then the sections and
        /// feature lists are released before the base.
        /// </summary>
        public override void Dispose()
        {
            SoundManager?.Dispose();
            StandardBeepItems.Clear();
            SmartStart?.Dispose();
            SmartStart = null;
            ProgramChange?.Dispose();
            ProgramChange = null;
            LowBatteryWarning?.Dispose();
            LowBatteryWarning = null;
            WirelessNotifications?.Dispose();
            WirelessNotifications = null;
            AdditionalProgramBeeps?.Dispose();
            AdditionalProgramBeeps = null;
            VolumeControl?.Dispose();
            VolumeControl = null;
            _FeaturesBySide?.Clear();
            _LeftFeatures?.Clear();
            _RightFeatures?.Clear();
            base.Dispose();
        }
        #endregion General Background Interface methods

        #region Event Subscription methods

        // Used to subscribe to application wide events in this class.
        // Base subscribes to some of them, the others are subscribed to here.
        protected override void SubscribeToEvents()
        {
            // Without an event aggregator, no event is subscribed, including those from the base.
            if (EventAggregator != null)
            {
                base.SubscribeToEvents();
                EventAggregator.GetEvent<ConnectionLostEvent>().Subscribe(OnConnectionLost);

                EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductCleared);

                EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);

                EventAggregator.GetEvent<ConnectionEstablishedEvent>().Subscribe(OnConnectionEstablished);

                EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnInstrumentReadCompleted);

                EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(OnInitialFitCompleted);

                EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);

                EventAggregator.GetEvent<TeleaudiologySessionEvent>().Subscribe(OnTeleAudiologySessionEvent);

                EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Subscribe(OnMajorFirmwareVersionChanged);

                EventAggregator.GetEvent<FittingTypeChangedEvent>().Subscribe(OnFittingTypeChanged);

                EventAggregator.GetEvent<TxSideChangedEvent>().Subscribe(OnTxSideChanged);
            }
        }

        // Used to unsubscribe from application wide events in this class.
        // Base unsubscribes from some of them, the others are unsubscribed from here.
        protected override void UnsubscribeFromEvents()
        {
            if (EventAggregator != null)
            {
                base.UnsubscribeFromEvents();
                EventAggregator.GetEvent<ConnectionLostEvent>().Unsubscribe(OnConnectionLost);

                EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductCleared);

                EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);

                EventAggregator.GetEvent<ConnectionEstablishedEvent>().Unsubscribe(OnConnectionEstablished);

                EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(OnInstrumentReadCompleted);

                EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(OnInitialFitCompleted);

                EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);

                EventAggregator.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(OnTeleAudiologySessionEvent);

                EventAggregator.GetEvent<MajorFirmwareVersionChangedEvent>().Unsubscribe(OnMajorFirmwareVersionChanged);

                EventAggregator.GetEvent<FittingTypeChangedEvent>().Unsubscribe(OnFittingTypeChanged);

                EventAggregator.GetEvent<TxSideChangedEvent>().Unsubscribe(OnTxSideChanged);
            }
        }

        #endregion Event Subscription methods

        #region Tile Methods

        // This function is used to copy from one side to another.
        // For example, if the right side was the side we wanted to copy then we pass EarSide.Right to this function.
        // If the left side we wanted to copy then we pass EarSide.Left to this function.
        // Then this function handles the copy between those sides.
        // We handle both Binaural copies and also CROS copies.
        private async Task<bool> CopySideToSide(EarSide fromSide, EarSide toSide)
        {
            // some sections are only created and then populated if certain features and side of those features are present to reduce extra processing assuming it exists.
            // that is the reason for the ?.
            try
            {
                // The sections are copied one after another. The first exception stops the rest,
                // is logged, and returns false, so a copy can be partly applied.
                await (SmartStart?.CopySideToSide(fromSide, toSide) ?? Task.CompletedTask);
                await (ProgramChange?.CopySideToSide(fromSide, toSide) ?? Task.CompletedTask);
                await (LowBatteryWarning?.CopySideToSide(fromSide, toSide) ?? Task.CompletedTask);
                await (WirelessNotifications?.CopySideToSide(fromSide, toSide) ?? Task.CompletedTask);
                await (AdditionalProgramBeeps?.CopySideToSide(fromSide, toSide) ?? Task.CompletedTask);
                await (VolumeControl?.CopySideToSide(fromSide, toSide) ?? Task.CompletedTask);
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
                return false;
            }

            return true;
        }

        // Used to stop playing all melodies on the given side.
        // Also has error handling logic if no side was chosen then defaults to both.
        internal async Task StopPlaying(EarSide side = EarSide.Both)
        {
            // The default Both stops both ears. A side with no player is skipped.
            if (side.ContainsSide(EarSide.Left))
            {
                await Task.Run(async () =>
                {
                    await (SoundManager.Left?.Stop() ?? Task.CompletedTask).ConfigureAwait(false);
                });
            }

            if (side.ContainsSide(EarSide.Right))
            {
                await Task.Run(async () =>
                {
                    await (SoundManager.Right?.Stop() ?? Task.CompletedTask);
                }).ConfigureAwait(false);
            }
        }

        #endregion Tile Methods

        #region Volume

        // Adds an offset to the given side by 1 and updates all notifications that may be on.
        // Only will update the notifications that are visible.
        // For example if CROS is on we handle update based on the CROS TX side.
        private async Task OnVolumeUp(EarSide? es)
        {
            // Null, Both or any other side does nothing.
            if (es == EarSide.Left)
            {
                await ChangeVolumes(EarSide.Left, 1);
            }
            else if (es == EarSide.Right)
            {
                await ChangeVolumes(EarSide.Right, 1);
            }
        }

        // Adds an offset to the given side by -1 and updates all notifications that may be on.
        // Only will update the notifications that are visible.
        // For example if CROS is on we handle update based on the CROS TX side.
        private async Task OnVolumeDown(EarSide? es)
        {
            if (es == EarSide.Left)
            {
                await ChangeVolumes(EarSide.Left, -1);
            }
            else if (es == EarSide.Right)
            {
                await ChangeVolumes(EarSide.Right, -1);
            }
        }

        // This functionality allows us to change the volume of the given side.
        // VolumeControl and Wireless Notifications has volume control so we call the appropriate function per side to do this.
        // Each control has this functionality so we just call each ones function.
        // Only the sections we need to move will be moved.
        // Example: if volumeControl not there then that section will not be moved.
        private async Task ChangeVolumes(EarSide side, int offset)
        {
            // Every existing section receives the same step, in a fixed order. Absent sections are
            // skipped.
            await (SmartStart?.SetVolumeOffsetForSide(side, offset) ?? Task.CompletedTask);
            await (ProgramChange?.SetVolumeOffsetForSide(side, offset) ?? Task.CompletedTask);
            await (LowBatteryWarning?.SetVolumeOffsetForSide(side, offset) ?? Task.CompletedTask);
            await (WirelessNotifications?.SetVolumeOffsetForSide(side, offset) ?? Task.CompletedTask);
            await (AdditionalProgramBeeps?.SetVolumeOffsetForSide(side, offset) ?? Task.CompletedTask);
            await (VolumeControl?.SetVolumeOffsetForSide(side, offset) ?? Task.CompletedTask);
        }

        // Used to determine the state of the Program Change toggle after the page is rebuilt or when the Left and Right devices switch sides.
        // The propogation of active product states does not occur so when we come back after rebuilding a page we need to determine the state of the toggle again.
        // Now also have this property for CROS so when using CROS we must find the toggle state based on the TX side that is on.
        private void DetermineProgramChangeOnOffState()
        {
            // A side is switched off only when every one of its non-UI features reads DB_OFF. An
            // empty list also counts as all off (0 equals 0). This method never switches a side
            // on.
            if (ProgramChange != null)
            {
                var count = 0;
                foreach (var feature in ProgramChange.LeftSideNonUIFeatures)
                {
                    // Features that are not melody features are not counted, so their presence
                    // keeps the side on.
                    if (feature is IMelodyFeature prgFeature && Convert.ToInt32(prgFeature.FeatureValue) == DB_OFF)
                    {
                        count++;
                    }
                }

                if (count == ProgramChange.LeftSideNonUIFeatures.Count)
                {
                    ProgramChange.IsLeftSideOn = false;
                }

                count = 0;
                foreach (var feature in ProgramChange.RightSideNonUIFeatures)
                {
                    if (feature is IMelodyFeature prgFeature && Convert.ToInt32(prgFeature.FeatureValue) == DB_OFF)
                    {
                        count++;
                    }
                }

                if (count == ProgramChange.RightSideNonUIFeatures.Count)
                {
                    ProgramChange.IsRightSideOn = false;
                }
            }
        }

        #endregion Volume

        #region Rebuild Page
        // Called from DoUpdate.
        // Resets the page and rebuilds it for further usage.
        private async Task RebuildPage()
        {
            // Old sections are disposed and the feature lists cleared before setup, so nothing
            // from the previous build survives.
            StandardBeepItems.Clear();

            SmartStart?.Dispose();
            SmartStart = null;

            ProgramChange?.Dispose();
            ProgramChange = null;

            LowBatteryWarning?.Dispose();
            LowBatteryWarning = null;

            WirelessNotifications?.Dispose();
            WirelessNotifications = null;

            AdditionalProgramBeeps?.Dispose();
            AdditionalProgramBeeps = null;

            VolumeControl?.Dispose();
            VolumeControl = null;

            _FeaturesBySide?.Clear();
            _LeftFeatures?.Clear();
            _RightFeatures?.Clear();

            // Setup creates the headers. InitializePage fills them afterwards, and it needs the
            // headers to exist.
            await SetupPage();

            InitializePage();
        }

        #endregion Rebuild Methods

        /// <summary>
        /// Keys passed to the string service for the page's labels.
        /// </summary>
        internal static class StandardBeepsViewModelStringIDs
        {
            public const string BeepsFrequency = "9228";
            public const string AdjustAllBeepsDbSPL = "7531";
            public const string SmartStart = "1899";
            public const string ProgramChange = "2992";
            public const string LowBatteryWarning = "7007";
            public const string WirelessNotifications = "7534";
            public const string AdditionalProgramBeeps = "7533";
            public const string VolumeControl = "1755";
            public const string Copy = "5488";
            public const string RightInstrument = "3760";
            public const string LeftInstrument = "3761";
            public const string CopyFromRight = "9658";
            public const string CopyFromLeft = "9659";
            public const string BeepsControlledByReceiver = "11037";
        }
    }
}
