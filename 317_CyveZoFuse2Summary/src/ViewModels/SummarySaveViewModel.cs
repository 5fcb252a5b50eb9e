/*
 * Drives the summary screen's save and exit actions and the warning texts next to them. Save
 * starts one combined database, instrument and cloud save, and is enabled only while the cloud's
 * major firmware version is supported. That flag, and the tooltip explaining a mismatch, are
 * recomputed by fetching cloud instrument data and then querying the session handler. The
 * recompute runs after InitializeAsync and again on sign-in, sign-out, completed saves, connection
 * and product changes, and successful reads. These events are subscribed in the constructor and
 * released in Dispose, while the commands exist only after Initialize.
 */
using CyveZo.XPlatform.CloudCommonData;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using BaseViewModel = CyveZo.Fuse2.UICommon.BaseViewModel;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Common;
using static CyveZo.Fuse3.Shared.Common.FittingMode;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public sealed class SummarySaveViewModel : BaseViewModel
    {
        #region Private Members

        private readonly IFittingAPISessionPropertiesHandler _FittingAPISessionPropertiesHandler;

        private readonly IFittingAPIDfsCalibrationHandler _DfsCalibrationHandler;

        private readonly IEventAggregator _EventAggregator;

        private readonly ISystemStateService _SystemStateService;

        private readonly ISaveInvoker _SaveInvoker;

        private readonly ICyveZoLogger _Logger;

        private readonly ICloudServices _CloudServices;

        #endregion

        #region Public Properties

        /// <summary>
        /// Tooltip text explaining why saving is blocked by the firmware version; it is only
        /// reassigned while the version is unsupported.
        /// </summary>
        private ObjectName _CloudMajorFirmwareVersionNotSupportedToolTip;
        public ObjectName CloudMajorFirmwareVersionNotSupportedToolTip
        {
            get => _CloudMajorFirmwareVersionNotSupportedToolTip;
            set => SetProperty(ref _CloudMajorFirmwareVersionNotSupportedToolTip, value);
        }

        /// <summary>
        /// Controls whether SaveCommand can execute; the command observes this property and
        /// re-evaluates when it changes.
        /// </summary>
        private bool _IsCloudMajorFirmwareVersionSupported;
        public bool IsCloudMajorFirmwareVersionSupported
        {
            get => _IsCloudMajorFirmwareVersionSupported;
            set => SetProperty(ref _IsCloudMajorFirmwareVersionSupported, value);
        }

        /// <summary>
        /// Computed on each read, so bindings see the current calibration and cloud state only when
        /// the property is read again.
        /// </summary>
        public ObjectName SaveWarning
        {
            get
            {
                return GetSaveWarning();
            }
        }

        private ObjectName GetSaveWarning()
        {
            // Calibration takes precedence: when it is required, the cloud warning is not shown
            // even if a cloud save is mandatory. When neither applies, null is returned, which
            // means no warning.
            bool calibratingRequired = _DfsCalibrationHandler.IsCalibrationRequired();
            if (calibratingRequired)
            {
                return GetString(RunTimeStringIDs.MustCalibratToSaveForMaRIEMessage);
            }
            else if (MustSaveToCloud())
            {
                return GetString(RunTimeStringIDs.ROS_WARNING);
            }
            return null;
        }

        private bool _DisplaySaveToDatabaseWarning;
        public bool DisplaySaveToDatabaseWarning
        {
            get => _DisplaySaveToDatabaseWarning;
            set => SetProperty(ref _DisplaySaveToDatabaseWarning, value);
        }

        private bool _DisplaySaveToHIWarning;
        public bool DisplaySaveToHIWarning
        {
            get => _DisplaySaveToHIWarning;
            set => SetProperty(ref _DisplaySaveToHIWarning, value);
        }

        private string _AppDisplayName;

        public string AppDisplayName
        {
            get => _AppDisplayName;
            set => SetProperty(ref _AppDisplayName, value);
        }

        private ICommand _ExitCommand;
        /// <summary>
        /// Command for exit.
        /// </summary>
        public ICommand ExitCommand
        {
            get => _ExitCommand;
            set => SetProperty(ref _ExitCommand, value);
        }

        private ICommand _SaveCommand;
        /// <summary>
        /// Command for save.
        /// </summary>
        public ICommand SaveCommand
        {
            get => _SaveCommand;
            set => SetProperty(ref _SaveCommand, value);
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Constructor of Summary viewModel
        /// </summary>
        /// <param name="stringService">Service used for strings</param>
        /// <param name="cyvezoDialogService">Service used for dialogs</param>
        /// <param name="fittingAPISessionPropertiesHandler">Service handling session</param>
        public SummarySaveViewModel(IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IFittingAPISessionPropertiesHandler fittingAPISessionPropertiesHandler,
            IEventAggregator eventAggregator,
            IConfigMan configMan,
            ISystemStateService systemStateService,
            ISaveInvoker saveInvoker,
            IFittingAPIDfsCalibrationHandler dfsCalibrationHandler,
            ICyveZoLogger logger,
            ICloudServices cloudServices) :
            base(stringService, cyvezoDialogService)
        {
            _FittingAPISessionPropertiesHandler = fittingAPISessionPropertiesHandler;
            _DfsCalibrationHandler = dfsCalibrationHandler;
            _EventAggregator = eventAggregator;
            _SystemStateService = systemStateService;
            _SaveInvoker = saveInvoker;
            _Logger = logger;
            _CloudServices = cloudServices;

            // Read once at construction; it stays null when no configuration manager is supplied.
            AppDisplayName = configMan?.GetApplicationPreference("DisplayName");

            // Subscribing in the constructor means events can trigger a refresh before Initialize
            // has created the commands.
            SubscribeToEvents();
        }

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();
                AddStrings(typeof(RunTimeStringIDs));


                // Await blocks the command callback until the shutdown request task completes.
                ExitCommand = new AnalyticsDelegateCommand(() => ExitCommandEx().Await(), SummaryAutomationIds.ExitAction);


                // ObservesProperty ties CanExecute to IsCloudMajorFirmwareVersionSupported, so
                // each change of that flag re-queries SaveCommandCanEx and enables or disables the
                // button.
                SaveCommand = new AnalyticsDelegateCommand(() => SaveCommandEx().Await(),
                                                           () => SaveCommandCanEx(),
                                                           SummaryAutomationIds.SaveAction,
                                                           CyveZo.XPlatform.Logging.Interfaces.Category.Normal)
                .ObservesProperty(() => IsCloudMajorFirmwareVersionSupported);

                
                // Set last, so a second call skips string registration and does not rebuild the
                // commands.
                IsInitialized = true;
            }
        }


        public override async Task InitializeAsync()
        {
            // ConfigureAwait(true) resumes on the captured context, so the refresh below sets
            // bound properties on the same context that started initialization.
            await base.InitializeAsync().ConfigureAwait(true);
            await RefreshCloudMajorFirmwareVersion();
        }

        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                // These GetEvent calls assume each event exists; only the read status event is
                // null-checked.
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
                _EventAggregator.GetEvent<SaveCompletedEvent>().Subscribe(OnSaveCompleted);
                _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductCleared);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);

                _EventAggregator.GetEvent<UserSignedInEvent>().Subscribe(OnUserSignedIn);
                _EventAggregator.GetEvent<UserSignedOutEvent>().Subscribe(OnUserSignedOut);

                _EventAggregator.GetEvent<CyveZo.Fuse2.UICommon.ReadStatusChangedEvent>()?.Subscribe(OnReadStatusChanged);
            }
        }

        private void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
                _EventAggregator.GetEvent<SaveCompletedEvent>().Unsubscribe(OnSaveCompleted);
                _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductCleared);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);

                _EventAggregator.GetEvent<UserSignedInEvent>().Unsubscribe(OnUserSignedIn);
                _EventAggregator.GetEvent<UserSignedOutEvent>().Unsubscribe(OnUserSignedOut);

                _EventAggregator.GetEvent<CyveZo.Fuse2.UICommon.ReadStatusChangedEvent>()?.Unsubscribe(OnReadStatusChanged);
            }
        }

        /// <summary>
        /// A null handler, or a false result, counts as not a cloud session.
        /// </summary>
        private bool IsCloudSession()
        => _FittingAPISessionPropertiesHandler?.CanSaveFittingToCloud() == true;

        private bool IsUserSignedIn => _FittingAPISessionPropertiesHandler?.IsUserSignedIn == true;

        /// <summary>
        /// The order matters: cloud versions are stored first, then the supported flag is read, and
        /// the tooltip is built last because it depends on both.
        /// </summary>
        private async Task RefreshCloudMajorFirmwareVersion()
        {
            await SetCloudHIFirmwareVersionsAsync();
            IsCloudMajorFirmwareVersionSupported = _FittingAPISessionPropertiesHandler.IsCloudMajorFirmwareVersionSupported();
            SetCloudMajorFirmwareVersionNotSupportedTooltip();
        }

        private void SetCloudMajorFirmwareVersionNotSupportedTooltip()
        {
            if (!IsCloudMajorFirmwareVersionSupported)
            {
                EarSide earSide = _FittingAPISessionPropertiesHandler.GetCloudMajorFirmwareVersionNotSupportedSide();
                // With one side affected, the tooltip lists the info text, a blank line, the new
                // version and the current version. The new version is the higher and the current
                // version the lower of the cloud and device firmware versions for that side.
                if (earSide.IsMonaural())
                {
                    Version cloudHearingInstrumentVersion = earSide == EarSide.Left ? _FittingAPISessionPropertiesHandler.LeftCloudHIFirmwareVersion : _FittingAPISessionPropertiesHandler.RightCloudHIFirmwareVersion;
                    Version deviceFirmwareVersion = _FittingAPISessionPropertiesHandler.GetDeviceFirmwareVersion(earSide);
                    string tab = " ";
                    string lineFeed = Environment.NewLine;
                    CloudMajorFirmwareVersionNotSupportedToolTip =
                          GetString(GetString(RunTimeStringIDs.CloudMajorFirmwareVersionNotSupportedInfo),
                          lineFeed,
                          lineFeed,
                          GetString(RunTimeStringIDs.NewFirmwareVersion),
                          tab,
                          new ObjectName(-1, $"{_FittingAPISessionPropertiesHandler.GetMaximumFirmwareVersion(cloudHearingInstrumentVersion, deviceFirmwareVersion)}"),
                          lineFeed,
                          GetString(RunTimeStringIDs.CurrentFirmwareVersion),
                          tab,
                          new ObjectName(-1, $"{_FittingAPISessionPropertiesHandler.GetMinimumFirmwareVersion(cloudHearingInstrumentVersion, deviceFirmwareVersion)}")

                       );
                }
                else if (earSide.IsBinaural())
                {
                    // When both sides are affected, only the general info text is shown, without
                    // version numbers.
                    CloudMajorFirmwareVersionNotSupportedToolTip = GetString(RunTimeStringIDs.CloudMajorFirmwareVersionNotSupportedInfo);
                }
            }
        }

        public async Task SetCloudHIFirmwareVersionsAsync()
        {
            // Cloud data is fetched only for a signed-in cloud session; otherwise the previously
            // stored cloud versions are left as they are.
            if (IsCloudSession() && IsUserSignedIn)
            {
                List<HearingInstrumentDataModel> lastFittedHearingInstrumentDataModels = _FittingAPISessionPropertiesHandler.GetLastFittedHearingInstrumentDataModels(true);
                HearingInstrumentDataModelCollection cloudHearingInstrumentDataModelCollection;

                cloudHearingInstrumentDataModelCollection =
                        await _CloudServices.RemoteFirmwareUpdateServices.GetCloudHIDataModelCollection(lastFittedHearingInstrumentDataModels).ConfigureAwait(true);
                _FittingAPISessionPropertiesHandler.SetCloudHIFirmwareVersions(cloudHearingInstrumentDataModelCollection);

            }
        }

        private bool MustSaveToCloud()
        {
            // A cloud save is mandatory in remote fine tuning mode or for a fresh cloud patient,
            // and even then only if the RFT service is allowed. Every other case returns false.
            if (_FittingAPISessionPropertiesHandler.Mode == FittingMode.RemoteFineTuning ||
                _FittingAPISessionPropertiesHandler.Patient?.IsFreshCloudPatient == true)
            {
                return _FittingAPISessionPropertiesHandler.IsRftServiceAllowed();
            }
            return false;
        }

        private Task ExitCommandEx()
        {
            return _SystemStateService.RequestShutDown(false, true);
        }

        private Task SaveCommandEx()
        {
            // The four flags are combined into one mask, so a single save request covers the
            // database, the instruments and both cloud targets.
            return _SaveInvoker.BeginSave(SaveOptions.Database | SaveOptions.Instrument | SaveOptions.SaveInstrumentCloud | SaveOptions.SaveClientCloud, null);
        }
        private bool SaveCommandCanEx()
        {
            // Mirrors the observed flag, so disabling happens only through
            // IsCloudMajorFirmwareVersionSupported.
            return IsCloudMajorFirmwareVersionSupported;
        }

        #region Events Subcriptions

        private void OnUserSignedIn(bool obj)
        {
            // Every handler in this region ignores its payload and re-runs the full refresh,
            // blocking until it finishes.
            RefreshCloudMajorFirmwareVersion().Await();
        }

        private void OnUserSignedOut(bool obj)
        {
            RefreshCloudMajorFirmwareVersion().Await();
        }
        private void OnSaveCompleted(EventArgs arg)
        {
            RefreshCloudMajorFirmwareVersion().Await();
        }

        private void OnConnectionStatusChanged(EarSide earSide)
        {
            RefreshCloudMajorFirmwareVersion().Await();
        }

        private void OnProductCleared(EventArgs<EarSide> obj)
        {
            RefreshCloudMajorFirmwareVersion().Await();
        }

        private void OnProductActivated(EventArgs<EarSide> obj)
        {
            RefreshCloudMajorFirmwareVersion().Await();
        }

        private void OnReadStatusChanged(Tuple<object, int?, bool> args)
        {
            // Refreshes only for a successful read with a value present: (x, 2, true) refreshes,
            // while (x, null, true) and (x, 2, false) do not.
            if (args?.Item3 == true && args.Item2 is not null)
            {
                RefreshCloudMajorFirmwareVersion().Await();
            }
        }
        #endregion
        #region
        private void DiscardCommands()
        {
            // Only a SaveCommand of this wrapper type is disposed; any other type yields null here
            // and nothing happens.
            var autoWrapper = SaveCommand as AutoCanExecuteCommandWrapper;
            autoWrapper?.Dispose();
        }
        #endregion

        public override void Dispose()
        {
            // Unsubscribing comes before disposing the commands, so no refresh can reach a
            // disposed command.
            UnsubscribeFromEvents();
            DiscardCommands();
            base.Dispose();
        }

        /// <summary>
        /// This class holds all the string ids for the dynamic created UI Elements
        /// </summary>
        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// IDs registered through AddStrings in Initialize and resolved by GetString.
            /// </summary>
            public const string SAVE = "2184";
            public const string EXIT = "7647";
            public const string UNSAVED_CHANGES = "3023";
            public const string SAVE_CHANGES = "5441";
            public const string ROS_WARNING = "9819";
            public const string MustCalibratToSaveForMaRIEMessage = "10612";
            public const string RecalibrationRecommendedMessage = "10474";
            public const string Cancel = "2190";
            public const string LowBatteryDetected = "4024";
            public const string ContinueSaving = "9938";
            public const string CloudMajorFirmwareVersionNotSupportedInfo = "10749";
            public const string CurrentFirmwareVersion = "10748";
            public const string NewFirmwareVersion = "10747";
        }
        #endregion
    }
}
