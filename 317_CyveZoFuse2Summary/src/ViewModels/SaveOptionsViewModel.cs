/*
 * Drives a save-options screen with three mutually exclusive choices: save to database and
 * instruments, instruments only, or database only. Three checked flags hold the choice and two
 * enabled flags gate the instrument options. InitializeEnableFlags and UpdateSelectedSaveMode set
 * them from the fitting session's mode, calibration state and modifiability, and Prism events
 * re-derive them later. Any change to a checked flag re-runs UpdateAvailableSaveOptions through
 * the OnPropertyChanged override, which refreshes CanModify and the two warning flags. Save folds
 * the flags into a SaveOptions mask for the save invoker, and the Save command is enabled only
 * while the cloud firmware version is reported as supported.
 */
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    /// <summary>
    /// Implements INavigationAware so Prism region navigation toggles IsVisible. Commands and event
    /// subscriptions exist only after Initialize has run, not after construction.
    /// </summary>
    public class SaveOptionsViewModel : BaseViewModelEx, INavigationAware
    {
        /// <summary>
        /// Injected once in the constructor. Only the event aggregator is null-checked, in the
        /// subscribe and unsubscribe methods; the others are used directly.
        /// </summary>
        private readonly IEventAggregator _EventAggregator;
        private readonly ISaveInvoker _SaveInvoker;
        private readonly ICyveZoLogger _Logger;
        private readonly ISystemStateService _SystemStateService;
        private readonly IFittingAPISessionPropertiesHandler _FittingAPISessionPropertiesHandler;
        private readonly IFittingAPIDfsCalibrationHandler _DfsCalibrationHandler;

        #region State
        /// <summary>
        /// Written only when the cloud firmware check fails, so it keeps its last text after the
        /// check passes again.
        /// </summary>
        private ObjectName _CloudMajorFirmwareVersionNotSupportedToolTip;
        private bool _IsCloudMajorFirmwareVersionSupported;
        /// <summary>
        /// Whenever code assigns these three, it leaves exactly one true, except the
        /// unsupported-firmware path, which clears all three.
        /// </summary>
        private bool _SaveToDbHiChecked;
        private bool _SaveToHiChecked;
        private bool _SaveToDbChecked;
        /// <summary>
        /// Assigned only in InitializeEnableFlags. They start false and stay false in Normal mode
        /// until one of its branches sets them.
        /// </summary>
        private bool _SaveToDbHiEnabled;
        private bool _SaveToHiEnabled;
        /// <summary>
        /// Written through the SaveWarning setter, but the getter never reads it back.
        /// </summary>
        private ObjectName _SaveWarning;
        private bool _DisplaySaveToDatabaseWarning;
        private bool _DisplaySaveToHIWarning;
        private string _AppDisplayName;
        #endregion

        #region ViewModel Members
        public ObjectName CloudMajorFirmwareVersionNotSupportedToolTip
        {
            get { return _CloudMajorFirmwareVersionNotSupportedToolTip; }
            set { SetProperty(ref _CloudMajorFirmwareVersionNotSupportedToolTip, value); }
        }

        /// <summary>
        /// The Save command observes this property, so each change re-queries CanSave.
        /// </summary>
        public bool IsCloudMajorFirmwareVersionSupported        
        {
            get { return _IsCloudMajorFirmwareVersionSupported; }
            set { SetProperty(ref _IsCloudMajorFirmwareVersionSupported, value); }
        }

        public bool SaveToDbHiChecked
        {
            get { return _SaveToDbHiChecked; }
            set { SetProperty(ref _SaveToDbHiChecked, value); }
        }

        public bool SaveToHiChecked
        {
            get { return _SaveToHiChecked; }
            set { SetProperty(ref _SaveToHiChecked, value); }
        }

        public bool SaveToDbChecked
        {
            get { return _SaveToDbChecked; }
            set { SetProperty(ref _SaveToDbChecked, value); }
        }

        public bool SaveToDbHiEnabled
        {
            get { return _SaveToDbHiEnabled; }
            set { SetProperty(ref _SaveToDbHiEnabled, value); }
        }

        public bool SaveToHiEnabled
        {
            get { return _SaveToHiEnabled; }
            set { SetProperty(ref _SaveToHiEnabled, value); }
        }

        public ObjectName SaveWarning
        {
            // Recomputed on every read, so a binding sees calibration and cloud state as of the
            // last change notification for SaveWarning.
            get { return GetSaveWarning(); }
            set { SetProperty(ref _SaveWarning, value); }
        }

        /// <summary>
        /// Calibration takes priority: if calibration is required, its message is returned even
        /// when cloud saving is also required. Null is returned when neither applies.
        /// </summary>
        private ObjectName GetSaveWarning()
        {
            if (_DfsCalibrationHandler.IsCalibrationRequired())
                return GetString(RunTimeStringIDs.MustCalibratToSaveForMaRIEMessage);

            if (MustSaveToCloud())
                return GetString(RunTimeStringIDs.ROS_WARNING);
            
            return null;
        }

        /// <summary>
        /// Set only in UpdateAvailableSaveOptions: true when the DB-only box is checked and either
        /// cloud saving or calibration is required.
        /// </summary>
        public bool DisplaySaveToDatabaseWarning
        {
            get { return _DisplaySaveToDatabaseWarning; }
            set { SetProperty(ref _DisplaySaveToDatabaseWarning, value); }
        }

        public bool DisplaySaveToHIWarning
        {
            get { return _DisplaySaveToHIWarning; }
            set { SetProperty(ref _DisplaySaveToHIWarning, value); }
        }

        /// <summary>
        /// Taken from the "DisplayName" application preference in the constructor; stays null when
        /// no config is injected.
        /// </summary>
        public string AppDisplayName
        {
            get { return _AppDisplayName; }
            set { SetProperty(ref _AppDisplayName, value); }
        }
        #endregion

        #region ViewModel Commands

        /// <summary>
        /// Null until Initialize calls InitializeCommands.
        /// </summary>
        private ICommand _SaveDataBaseAndHiCommand;
        private ICommand _SaveHiOnlyCommand;
        private ICommand _SaveDataBaseOnlyCommand;
        private ICommand _SaveCommand;

        private ICommand _ExitCommand;

        public ICommand SaveDataBaseAndHiCommand
        {
            get { return _SaveDataBaseAndHiCommand; }
            set { SetProperty(ref _SaveDataBaseAndHiCommand, value); }
        }

        public ICommand SaveHiOnlyCommand
        {
            get { return _SaveHiOnlyCommand; }
            set { SetProperty(ref _SaveHiOnlyCommand, value); }
        }

        public ICommand SaveDataBaseOnlyCommand
        {
            get { return _SaveDataBaseOnlyCommand; }
            set { SetProperty(ref _SaveDataBaseOnlyCommand, value); }
        }

        public ICommand SaveCommand
        {
            get { return _SaveCommand; }
            set { SetProperty(ref _SaveCommand, value); }
        }

        public ICommand ExitCommand
        {
            get { return _ExitCommand; }
            set { SetProperty(ref _ExitCommand, value); }
        }
        #endregion

        #region ViewModel Construction
        /// <summary>
        /// config may be null because both of its uses go through ?.; the base then receives a null
        /// string service. Nothing here subscribes or builds commands, since Initialize does that.
        /// </summary>
        public SaveOptionsViewModel(IEventAggregator eventAggregator,
                                    ICyveZoDialogService cyvezoDialogService,
                                    IConfigMan config,
                                    ISaveInvoker saveInvoker,
                                    ISystemStateService systemStateService,
                                    IFittingAPISessionPropertiesHandler fittingAPISessionPropertiesHandler,
                                    IFittingAPIDfsCalibrationHandler dfsCalibrationHandler,
                                    ICyveZoLogger logger)
            : base(config?.StrServiceManager, cyvezoDialogService, eventAggregator)
        {
            _EventAggregator = eventAggregator;
            _SaveInvoker = saveInvoker;
            _Logger = logger;
            _SystemStateService = systemStateService;
            _FittingAPISessionPropertiesHandler = fittingAPISessionPropertiesHandler;
            _DfsCalibrationHandler = dfsCalibrationHandler;

            AppDisplayName = config?.GetApplicationPreference("DisplayName");
        }

        /// <summary>
        /// Sets what can be picked and the default pick. Simulation mode has the final say because
        /// its block runs last.
        /// </summary>
        private async Task InitializeEnableFlags()
        {
            if (_FittingAPISessionPropertiesHandler.Mode == FittingMode.Normal)
            {
                bool mustCalFirst = _DfsCalibrationHandler.IsCalibrationRequired();
                // && binds tighter than ||, so this reads mustCalFirst || (monaural read from a
                // paired device && !IsBinaural). When mustCalFirst is true the awaited call is
                // short-circuited and never made.
                bool unNamedPatientSystemMonaural = mustCalFirst || await _FittingAPISessionPropertiesHandler.IsMonauralReadFromBinaurallyPairedDevice() && !_FittingAPISessionPropertiesHandler.IsBinaural;
                // In Normal mode, when neither this branch nor CanModifySession applies, the
                // enable and checked flags keep whatever values they already had.
                if (unNamedPatientSystemMonaural)
                {
                    SaveToDbHiEnabled = SaveToHiEnabled = false;
                    SaveToDbHiChecked = SaveToHiChecked = false;
                    SaveToDbChecked = true;
                }
                else if (_FittingAPISessionPropertiesHandler.CanModifySession)
                {
                    SaveToDbHiEnabled = SaveToHiEnabled = true;

                    SaveToHiChecked = SaveToDbChecked = false;
                    SaveToDbHiChecked = true;
                }
            }

            // A simulation always ends DB-only with both instrument options disabled, whatever ran
            // before in this method.
            if (_FittingAPISessionPropertiesHandler.Mode == FittingMode.SimulationMode)
            {
                SaveToDbHiEnabled = SaveToHiEnabled = false;

                SaveToDbHiChecked = SaveToHiChecked = false;
                SaveToDbChecked = true;
            }
        }

        /// <summary>
        /// Each command carries an automation ID. The async Save and Exit bodies are wrapped with
        /// the Await extension. ObservesProperty makes the Save command re-evaluate CanSave
        /// whenever IsCloudMajorFirmwareVersionSupported raises a change.
        /// </summary>
        private void InitializeCommands()
        {
            SaveDataBaseAndHiCommand = new AnalyticsDelegateCommand(SaveDataBaseAndHiCommandEx, SummaryAutomationIds.SelectToSaveDataBaseAndHiAction);
            SaveHiOnlyCommand = new AnalyticsDelegateCommand(SaveHiOnlyCommandEx, SummaryAutomationIds.SelectToSaveHiOnlyAction);
            SaveDataBaseOnlyCommand = new AnalyticsDelegateCommand(SaveDataBaseOnlyCommandEx, SummaryAutomationIds.SelectToSaveDataBaseOnlyAction);

            ExitCommand = new AnalyticsDelegateCommand(() => ExitCommandEx().Await(), SummaryAutomationIds.ExitAction);

            SaveCommand = new AnalyticsDelegateCommand(() => Save().Await(), CanSave, SummaryAutomationIds.SaveAction)
                .ObservesProperty(() => IsCloudMajorFirmwareVersionSupported);
        }

        /// <summary>
        /// Runs its body once, guarded by IsInitialized. The commands are created before
        /// UpdateSelectedSaveMode assigns IsCloudMajorFirmwareVersionSupported, so the Save
        /// command's observation covers that first value. IsInitialized becomes true only in the
        /// callback after InitializeEnableFlags completes, so an OnNavigatedTo arriving earlier
        /// skips the flag refresh.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(RunTimeStringIDs));

                InitializeCommands();

                SubscribeToEvents();

                UpdateSelectedSaveMode();

                InitializeEnableFlags().Await(() => { IsInitialized = true; });
            }
        }

        /// <summary>
        /// When no aggregator was injected, the base subscriptions are skipped too. Connection,
        /// receiver and calibration events re-derive the enable flags; save completion refreshes
        /// the warnings; product and sign-in events reset the default selection.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                base.SubscribeToEvents();
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
                _EventAggregator.GetEvent<SaveCompletedEvent>().Subscribe(OnSaveCompleted);
                _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductCleared);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
                _EventAggregator.GetEvent<UserSignedInEvent>().Subscribe(OnUserSignedIn);
                _EventAggregator.GetEvent<UserSignedOutEvent>().Subscribe(OnUserSignedOut);
                _EventAggregator.GetEvent<DFSCalibrationCompletedEvent>().Subscribe(OnDFSCalibrationCompleted);
                _EventAggregator.GetEvent<ReceiverConnectionStatusChangedEvent>().Subscribe(OnReceiverConnectionStatusChanged);
            }
        }

        /// <summary>
        /// Must mirror SubscribeToEvents handler for handler; Dispose relies on it.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                base.UnsubscribeFromEvents();
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
                _EventAggregator.GetEvent<SaveCompletedEvent>().Unsubscribe(OnSaveCompleted);
                _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductCleared);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
                _EventAggregator.GetEvent<UserSignedInEvent>().Unsubscribe(OnUserSignedIn);
                _EventAggregator.GetEvent<UserSignedOutEvent>().Unsubscribe(OnUserSignedOut);
                _EventAggregator.GetEvent<DFSCalibrationCompletedEvent>().Unsubscribe(OnDFSCalibrationCompleted);
                _EventAggregator.GetEvent<ReceiverConnectionStatusChangedEvent>().Unsubscribe(OnReceiverConnectionStatusChanged);
            }
        }

        /// <summary>
        /// Re-runs InitializeEnableFlags, which can overwrite the checked flags as well as the
        /// enabled ones. The same holds for the calibration and connection handlers below.
        /// </summary>
        private void OnReceiverConnectionStatusChanged(EarSide obj)
        {
            InitializeEnableFlags().Await();
        }

        private void OnDFSCalibrationCompleted(EventArgs<EarSide> obj)
        {
            InitializeEnableFlags().Await();
        }

        private void OnConnectionStatusChanged(EarSide obj)
        {
            InitializeEnableFlags().Await();
        }

        /// <summary>
        /// After a save only CanModify and the warnings are refreshed; the user's current selection
        /// is kept.
        /// </summary>
        private void OnSaveCompleted(EventArgs arg)
        {
            UpdateAvailableSaveOptions();
        }

        /// <summary>
        /// Product and sign-in changes go through UpdateSelectedSaveMode, replacing any pick the
        /// user made with the default.
        /// </summary>
        private void OnProductCleared(EventArgs<EarSide> obj)
        {
            UpdateSelectedSaveMode();
        }

        private void OnProductActivated(EventArgs<EarSide> obj)
        {            
            UpdateSelectedSaveMode();
        }

        private void OnUserSignedIn(bool obj)
        {
            UpdateSelectedSaveMode();
        }

        private void OnUserSignedOut(bool obj)
        {
            UpdateSelectedSaveMode();
        }
        #endregion

        private Task ExitCommandEx()
        {
            return _SystemStateService.RequestShutDown(false, true);
        }

        /// <summary>
        /// Radio-style handlers: each sets its own flag and clears the other two. Every flag that
        /// actually changes triggers UpdateAvailableSaveOptions through OnPropertyChanged.
        /// </summary>
        private void SaveDataBaseAndHiCommandEx()
        {
            SaveToDbHiChecked = true;
            SaveToHiChecked = SaveToDbChecked = false;
        }

        private void SaveHiOnlyCommandEx()
        {
            SaveToHiChecked = true;
            SaveToDbHiChecked = SaveToDbChecked = false;
        }

        private void SaveDataBaseOnlyCommandEx()
        {
            SaveToDbChecked = true;
            SaveToDbHiChecked = SaveToHiChecked = false;
        }

        private void UpdateAvailableSaveOptions()
        {
            // CanModify holds only in Normal mode, with no calibration pending and a modifiable
            // session; UpdateSelectedSaveMode uses it to choose between the combined default and
            // DB-only.
            CanModify = !_DfsCalibrationHandler.IsCalibrationRequired() && _FittingAPISessionPropertiesHandler.CanModifySession &&
                _FittingAPISessionPropertiesHandler.Mode == FittingMode.Normal;            

            // Example: DB-only checked in Normal mode with the RFT service allowed makes
            // MustSaveToCloud true, so the database warning shows. With the combined option
            // checked, neither warning shows, whatever the cloud or calibration state.
            DisplaySaveToDatabaseWarning = SaveToDbChecked && (MustSaveToCloud() || _DfsCalibrationHandler.IsCalibrationRequired());
            DisplaySaveToHIWarning = SaveToHiChecked && (MustSaveToCloud() || _DfsCalibrationHandler.IsCalibrationRequired());
        }

        /// <summary>
        /// Example: simulation mode with a patient who is not a fresh cloud patient returns false
        /// without querying the RFT service.
        /// </summary>
        private bool MustSaveToCloud()
        {
            var patient = _FittingAPISessionPropertiesHandler.Patient;
            // Cloud saving applies in Normal mode or for a fresh cloud patient; a null patient
            // counts as not fresh. Even then it is required only when the RFT service is allowed.
            if (_FittingAPISessionPropertiesHandler.Mode == FittingMode.Normal || (patient?.IsFreshCloudPatient ?? false))
                return _FittingAPISessionPropertiesHandler.IsRftServiceAllowed();
            
            return false;
        }

        /// <summary>
        /// Example: with only SaveToHiChecked set, the mask is None | Instrument = Instrument. With
        /// all three cleared, the mask stays None and is still passed on, although CanSave blocks
        /// the command in that firmware state.
        /// </summary>
        private Task Save()
        {
            SaveOptions saveOptions = SaveOptions.None;

            // The combined option sets both flags at once. The checks are OR-ed rather than
            // exclusive, so if several boxes were set the result is still the union, for example
            // Database | Instrument.
            if (SaveToDbHiChecked)
                saveOptions = saveOptions | SaveOptions.Database | SaveOptions.Instrument;

            if (SaveToHiChecked)
                saveOptions = saveOptions | SaveOptions.Instrument;

            if (SaveToDbChecked)
                saveOptions = saveOptions | SaveOptions.Database;

            return _SaveInvoker.BeginSave(saveOptions);
        }

        private bool CanSave()
        {
            return IsCloudMajorFirmwareVersionSupported;
        }

        /// <summary>
        /// Computes the default selection: the combined option when CanModify holds, DB-only
        /// otherwise. UpdateAvailableSaveOptions must run first because CanModify is refreshed
        /// there. The firmware check runs last and can clear whatever was just selected.
        /// </summary>
        void UpdateSelectedSaveMode()
        {
            UpdateAvailableSaveOptions();
            // In the else branch only the DB box is checked and the other two checked flags are
            // cleared.
            if (CanModify)
            {
                SaveToDbHiChecked = true;
                SaveToHiChecked = false;
                SaveToDbChecked = false;
            }
            else
            {
                SaveToDbHiChecked = false;
                SaveToHiChecked = false;
                SaveToDbChecked = true;
            }            

            IsCloudMajorFirmwareVersionSupported = _FittingAPISessionPropertiesHandler.IsCloudMajorFirmwareVersionSupported();
            UpdateSaveOptionsIfCloudMajorFirmwareNotSupported();
        }
        
        /// <summary>
        /// All three boxes end cleared, so nothing is selected while the Save command is already
        /// disabled by the same flag.
        /// </summary>
        private void UpdateSaveOptionsIfCloudMajorFirmwareNotSupported()
        {
            if (!IsCloudMajorFirmwareVersionSupported)
            {
                SetCloudMajorFirmwareVersionNotSupportedTooltip();
                SaveToDbHiChecked = SaveToHiChecked = SaveToDbChecked = false;
            }
        }

        /// <summary>
        /// Builds the tooltip from the side the handler reports. A single side gets the info text,
        /// two line breaks, then the "new" and "current" firmware lines. Both sides get only the
        /// info text. For any other side value, the tooltip keeps its previous content.
        /// </summary>
        private void SetCloudMajorFirmwareVersionNotSupportedTooltip()
        {
            if (!IsCloudMajorFirmwareVersionSupported)
            {
                EarSide side = _FittingAPISessionPropertiesHandler.GetCloudMajorFirmwareVersionNotSupportedSide();
                if (side.IsMonaural())
                {
                    // The cloud-recorded version for the reported side is compared against the
                    // version read from the device on that side.
                    Version currentHiFirmware = side == EarSide.Left ? _FittingAPISessionPropertiesHandler.LeftCloudHIFirmwareVersion : _FittingAPISessionPropertiesHandler.RightCloudHIFirmwareVersion;
                    Version newHiFirmware = _FittingAPISessionPropertiesHandler.GetDeviceFirmwareVersion(side);

                    string space = " ";
                    // A real local named _, not a discard, because it is read below as the line
                    // break.
                    string _ = Environment.NewLine;

                    // The maximum of the two versions is always shown under the "new" label and
                    // the minimum under "current", regardless of which source each came from.
                    CloudMajorFirmwareVersionNotSupportedToolTip = GetString(GetString(RunTimeStringIDs.CloudMajorFirmwareVersionNotSupportedInfo), _, _,
                        GetString(RunTimeStringIDs.NewFirmwareVersion), space, new ObjectName(0, $"{_FittingAPISessionPropertiesHandler.GetMaximumFirmwareVersion(currentHiFirmware, newHiFirmware)}"), _,
                        GetString(RunTimeStringIDs.CurrentFirmwareVersion), space, new ObjectName(0, $"{_FittingAPISessionPropertiesHandler.GetMinimumFirmwareVersion(currentHiFirmware, newHiFirmware)}"));
                }
                else if (side.IsBinaural())
                {
                    CloudMajorFirmwareVersionNotSupportedToolTip = GetString(RunTimeStringIDs.CloudMajorFirmwareVersionNotSupportedInfo);
                }
            }
        }

        #region Navigation Aware
        /// <summary>
        /// Always true, so Prism reuses this instance for every navigation to the view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            IsVisible = false;
        }

        /// <summary>
        /// Before initialization, only the warning and visibility are set, since Initialize already
        /// schedules the flag setup. Afterwards the flags are re-derived first, and the warning and
        /// visibility are set once that completes. Assigning the recomputed warning through the
        /// setter lets it raise a change, so the binding reads the getter again.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            void AwaitInitializeEnableFlags()
            {
                SaveWarning = GetSaveWarning();
                IsVisible = true;
            }

            if (IsInitialized)
                InitializeEnableFlags().Await(AwaitInitializeEnableFlags);
            else
                AwaitInitializeEnableFlags();
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Reports success at once. IsLoading and IsLoadingAsync end equal to IsDataLoading,
        /// because the preceding true assignment is overwritten immediately.
        /// </summary>
        protected override Task<bool> DoUpdate(uint level)
        {
            IsLoading = IsLoadingAsync = true;

            IsLoading = IsLoadingAsync = IsDataLoading;

            return Task.FromResult(true);
        }

        /// <summary>
        /// Links the three checked flags to the warnings: a change from a command, from
        /// initialization or from the view re-runs UpdateAvailableSaveOptions after the base
        /// notification.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName == nameof(SaveToDbHiChecked) || args.PropertyName == nameof(SaveToHiChecked) || args.PropertyName == nameof(SaveToDbChecked))
            {
                UpdateAvailableSaveOptions();
            }
        }

        /// <summary>
        /// Clearing IsInitialized lets a later Initialize call run the full setup again.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeFromEvents();

            IsInitialized = false;
        }
        #endregion

        /// <summary>
        /// Registered through AddStrings in Initialize; GetString receives these members as IDs.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string DbAndHi = "3019";
            public const string HiOnly = "3020";
            public const string DbOnly = "3021";
            public const string DbOnlyFooter = "10821";
            public const string Save = "2184";
            public const string Exit = "7647";
            public const string ROS_WARNING = "9819";
            public const string MustCalibratToSaveForMaRIEMessage = "10612";
            public const string CloudMajorFirmwareVersionNotSupportedInfo = "10749";
            public const string CurrentFirmwareVersion = "10748";
            public const string NewFirmwareVersion = "10747";
        }
    }
}
