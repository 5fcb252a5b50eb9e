/*
 * Drives one REM measurement region: two chart view models, two mute view models, one information
 * view model, a REM host and a bridge to the running REM module. Initialize reads the session
 * (curve configuration, measured side minus any CROS transmitter side, active program index),
 * builds the child view models, then opens the host asynchronously and only afterwards marks
 * itself initialized. Callers use ShouldInitializeREM and InitializeREMAsync to start the module;
 * the RemBridge setter moves the error and connection-lost subscriptions onto each new bridge.
 * Mute changes are serialized by one semaphore and remember each side's earlier state for
 * RevertMuteStates. Dispose restores the program index, stops the module and rebuilds display
 * targets, disposing the semaphore last.
 */
using Privevex.IMC2.DataDefinitions;
using SharedLib.Models;
using Prism.Events;
using CyveZo.Fuse3.Automation.AutoREM;
using CyveZo.Fuse2.AutoREM2.Backend;
using CyveZo.Fuse2.AutoREM2.Common;
using CyveZo.Fuse2.AutoREM2.Models;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.Noah4Host;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Unity.Resolution;
using DRANOZA.Fitting.Preferences;


using Unity_IUnityContainer = Unity.IUnityContainer;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    public partial class AutoREMRegionContextViewModel : BaseViewModel
    {
        #region Private Fields

        readonly IEventAggregator _EventAggregator;
        readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        readonly IFittingAPIHostHandler _HostHandler;
        readonly IFittingAPIREMHandler _REMHandler;
        readonly IFittingAPIProgramsHandler _ProgramsHandler;
        readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        readonly IFittingAPICrosBiCrosHandler _CrosHandler;
        readonly ICyveZoLogger _Logger;
        readonly ISystemStateService _SystemStateService;
        readonly IPreferenceService _PreferenceService;
        /// <summary>
        /// Every InputLevel value, read once per instance from the enum and handed out unchanged by
        /// InputLevels.
        /// </summary>
        readonly Array _InputLevels = Enum.GetValues(typeof(InputLevel));
        /// <summary>
        /// Holds the curve visibility flags that ResetChartValuesFromCache copies onto the charts;
        /// ResetAllValues clears them.
        /// </summary>
        readonly CachedUIValues _CachedUIValues = new CachedUIValues();
        /// <summary>
        /// Created in Initialize and disposed near the end of DisposeInternal; while it is null,
        /// UpdateMuteStates falls back to a completed task and runs without a lock.
        /// </summary>
        SafeSingleSemaphoreSlim _SafeSingleSemaphoreSlim;
        /// <summary>
        /// Mute state each side had before its first dry mute since the last revert; null means no
        /// change was recorded for that side.
        /// </summary>
        bool? _IsRightPreviouslyMuted = null;
        bool? _IsLeftPreviouslyMuted = null;
        /// <summary>
        /// Only the RemBridge setter writes this, so every bridge gets exactly the handlers that
        /// DetachEvents later removes.
        /// </summary>
        RemBridge _RemBridge;
        ChartViewModel _RightChartViewModel;
        ChartViewModel _LeftChartViewModel;
        MuteViewModel _RightMuteViewModel;
        MuteViewModel _LeftMuteViewModel;
        InformationViewModel _InformationViewModel;
        MaterialSnackbarItem _MaterialSnackbarItem;
        bool _IsBusy;
        #endregion Private Fields

        #region Public Properties
        /// <summary>
        /// Raised from OnRemError for each bridge error that passes the test-mode filter, before
        /// the snackbar is built.
        /// </summary>
        public event RemEventHandlers.RemErrorHandler RemError;
        public Array InputLevels { get { return _InputLevels; } }
        /// <summary>
        /// Set in Initialize to the localized TSG string followed by " + ", with id -1.
        /// </summary>
        public ObjectName TSGAddOnTitle
        {
            get;
            private set;
        }
        public CachedUIValues CachedUIValues { get { return _CachedUIValues; } }
        public IRemHostNoah RemHostNoah { get; private set; }
        public RemBridge RemBridge
        {
            get { return _RemBridge; }
            // The old bridge loses its handlers before the field changes and the new one gains
            // them after; assigning null only detaches, because AttachEvents does nothing without
            // a bridge.
            private set
            {
                DetachEvents();
                _RemBridge = value;
                AttachEvents();
            }
        }
        public ChartViewModel RightChartViewModel
        {
            get { return _RightChartViewModel; }
            private set { SetProperty(ref _RightChartViewModel, value); }
        }
        public ChartViewModel LeftChartViewModel
        {
            get { return _LeftChartViewModel; }
            private set { SetProperty(ref _LeftChartViewModel, value); }
        }
        public MuteViewModel RightMuteViewModel
        {
            get { return _RightMuteViewModel; }
            private set { SetProperty(ref _RightMuteViewModel, value); }
        }
        public MuteViewModel LeftMuteViewModel
        {
            get { return _LeftMuteViewModel; }
            private set { SetProperty(ref _LeftMuteViewModel, value); }
        }
        public InformationViewModel InformationViewModel
        {
            get { return _InformationViewModel; }
            private set { SetProperty(ref _InformationViewModel, value); }
        }
        public MaterialSnackbarItem MaterialSnackbarItem
        {
            get { return _MaterialSnackbarItem; }
            set { SetProperty(ref _MaterialSnackbarItem, value); }
        }
        public bool IsBusy
        {
            get { return _IsBusy; }
            private set { SetProperty(ref _IsBusy, value); }
        }
        /// <summary>
        /// When true, IsValidRemSession returns true whatever the bridge or its curve data.
        /// </summary>
        public bool HasActiveREM { get; set; }
        public PowerBands PowerBand { get; private set; }
        /// <summary>
        /// Passed to StartRemModuleAsync, cleared on connection loss, and its ModuleId alone
        /// decides CheckIfInTestMode.
        /// </summary>
        public Module DeviceType { get; set; }
        /// <summary>
        /// Set in Initialize; most per-side work below (charts, mutes, offsets, cleanup) runs only
        /// for sides this contains.
        /// </summary>
        public EarSide MeasuredSide { get; set; }
        public EarSide TxSide { get; set; }
        /// <summary>
        /// When true, ShouldInitializeREM always asks for a fresh start and IsValidRemSession fails
        /// unless HasActiveREM is set.
        /// </summary>
        public bool HasPreparationChanges { get; set; }
        public bool InSilentMode { get; set; }
        public bool IsCrosEnabled
        {
            get;
            private set;
        }
        public bool IsPredictedREUGEnabled
        {
            get;
            private set;
        }
        #endregion Public Properties

        #region Constructors
        /// <summary>
        /// Chains to the main constructor with all eleven dependencies null.
        /// </summary>
        public AutoREMRegionContextViewModel()
            : this(null, null, null, null, null, null, null, null, null, null, null)
        {
        }

        /// <summary>
        /// Stays -1 until Initialize finds an active program; the left side is read after the
        /// right, so with both sides measured the left index wins and is later restored to both
        /// sides.
        /// </summary>
        int _CurrentActiveProgramIndex = -1;
        /// <summary>
        /// Only stores dependencies; no session or host work happens until Initialize.
        /// </summary>
        public AutoREMRegionContextViewModel(IStringServiceManager stringServiceManager, IEventAggregator eventAggregator, IFittingAPISessionPropertiesHandler sessionPropertiesHandler, IFittingAPIHostHandler hostHandler, IFittingAPIREMHandler remHandler, IFittingAPIProgramsHandler programsHandler, IFittingAPIFeaturesHandler featuresHandler, IFittingAPICrosBiCrosHandler crosHandler, ICyveZoLogger logger, ISystemStateService systemStateService, IPreferenceService preferenceService)
            : base(stringServiceManager)
        {
            _EventAggregator = eventAggregator;
            _SessionPropertiesHandler = sessionPropertiesHandler;
            _HostHandler = hostHandler;
            _REMHandler = remHandler;
            _ProgramsHandler = programsHandler;
            _FeaturesHandler = featuresHandler;
            _CrosHandler = crosHandler;
            _Logger = logger;
            _SystemStateService = systemStateService;
            _PreferenceService = preferenceService;
            InSilentMode = false;
        }
        #endregion Constructors

        #region Methods

        public override void Initialize()
        {
            // IsInitialized becomes true only in the continuation after the host opens, not at the
            // end of this block.
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(RunTimeStringIDs));
                // Recreated on every initialization because DisposeInternal disposes the previous
                // one.
                _SafeSingleSemaphoreSlim = new SafeSingleSemaphoreSlim();
                TSGAddOnTitle = new ObjectName(-1, GetString(RunTimeStringIDs.TSG).StringValue + " + ");

                if (_SessionPropertiesHandler != null)
                {
                    PowerBand = _SessionPropertiesHandler.GetCurveConfiguration();
                    IsPredictedREUGEnabled = _PreferenceService.GetValue<bool>("AutoREMEnablePredictedREUG");
                    MeasuredSide = GetConnectedSide();

                    // The CROS handler is used without a null check here, unlike the programs
                    // handler below.
                    IsCrosEnabled = _CrosHandler.CrosBiCrosEnabled();
                    if (IsCrosEnabled)
                    {
                        // The CROS transmitter side is removed from the measured side with
                        // ReturnExcluding and kept separately in TxSide.
                        MeasuredSide = MeasuredSide.ReturnExcluding(_CrosHandler.TxSide);
                        TxSide = _CrosHandler.TxSide;
                    }

                    if (_ProgramsHandler != null)
                    {
                        if (MeasuredSide.ContainsSide(EarSide.Right))
                        {
                            var activeProgramForRight = _ProgramsHandler.GetCurrentUIProgram(EarSide.Right);
                            if (activeProgramForRight != null)
                            {
                                _CurrentActiveProgramIndex = activeProgramForRight.ProgramIndex;
                            }
                        }
                        if (MeasuredSide.ContainsSide(EarSide.Left))
                        {
                            var activeProgramForLeft = _ProgramsHandler.GetCurrentUIProgram(EarSide.Left);
                            if (activeProgramForLeft != null)
                            {
                                _CurrentActiveProgramIndex = activeProgramForLeft.ProgramIndex;
                            }
                        }
                    }
                }
                // Both charts are built whatever MeasuredSide holds; the x-axis maximum (10000 or
                // 8000) is set before the chart's own Initialize runs.
                RightChartViewModel = new ChartViewModel(StringService);
                RightChartViewModel.MaximumXAxis = GetMaxFrequency(EarSide.Right);
                RightChartViewModel.Initialize();
                RightChartViewModel.SetTargetRule(_SessionPropertiesHandler.GetTargetRule());

                LeftChartViewModel = new ChartViewModel(StringService);
                LeftChartViewModel.MaximumXAxis = GetMaxFrequency(EarSide.Left);
                LeftChartViewModel.Initialize();
                LeftChartViewModel.SetTargetRule(_SessionPropertiesHandler.GetTargetRule());
                
                // Must follow chart creation, since it copies the cached visibility flags onto
                // both charts.
                ResetCachedUIValues();

                RightMuteViewModel = new MuteViewModel(StringService, _EventAggregator, _SessionPropertiesHandler, _Logger);
                RightMuteViewModel.Initialize();
                RightMuteViewModel.AutomationId = AutoREMAutomationIds.RightMuteAction;

                LeftMuteViewModel = new MuteViewModel(StringService, _EventAggregator, _SessionPropertiesHandler, _Logger);
                LeftMuteViewModel.Initialize();
                LeftMuteViewModel.AutomationId = AutoREMAutomationIds.LeftMuteAction;

                InformationViewModel = new InformationViewModel(StringService);
                // The back-reference is set before Initialize so the information view model can
                // use this region during its setup.
                InformationViewModel.RegionContext = this;
                InformationViewModel.Initialize();

                // When the host is not a REM host or does not open, InitializeHost still
                // completes, RemHostNoah stays null and the region is still marked initialized.
                InitializeHost().Await(() =>
                {
                    // Subscribe only once the host is initialized, otherwise text constants are not yet initialized.
                    _EventAggregator?
                       .GetEvent<IsBusyEvent>()
                       .Subscribe(OnIsBusy);
                    IsInitialized = true;
                });
                }
        }

        public override void Dispose()
        {
            // Runs the whole asynchronous teardown through the Await extension used elsewhere in
            // this class.
            DisposeInternal().Await();
        }

        /// <summary>
        /// Order matters: child view models and the busy subscription go first, then the program
        /// index is restored and cached program data dropped before the module stops, and only
        /// after that are display targets rebuilt and the semaphore disposed.
        /// </summary>
        async Task DisposeInternal()
        {
            RightChartViewModel?.Dispose();
            LeftChartViewModel?.Dispose();
            RightMuteViewModel?.Dispose();
            LeftMuteViewModel?.Dispose();
            InformationViewModel?.Dispose();

            _EventAggregator?
                .GetEvent<IsBusyEvent>()
                .Unsubscribe(OnIsBusy);

            // Cursor changes are posted to the WPF dispatcher at input priority and are skipped
            // while the system state reports shutdown.
            if (!_SystemStateService.IsShuttingDown)
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // If Fuse is not shutting down, display the wait cursor.
                    Mouse.SetCursor(Cursors.Wait);
                }, System.Windows.Threading.DispatcherPriority.Input);
            }

            // Runs on the thread pool, and the returned task is awaited before cached data is
            // removed.
            await Task.Run(RestoreActiveProgramIndex);

            _REMHandler.RemoveCachedProgramData(EarSide.Both);

            // Disposes the bridge, cleans up the REM program for the measured side and stops the
            // module, in that order.
            await DisposeREM();

            if (!_SystemStateService.IsShuttingDown)
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // If Fuse is not shutting down, restore the arrow cursor.
                    Mouse.SetCursor(Cursors.Arrow);
                }, System.Windows.Threading.DispatcherPriority.Input);
            }

            // Runs after the module has stopped, so every program of each side's active product
            // rebuilds its display targets.
            RestoreNALNL2Targets(EarSide.Both);

            // Do after closing module so that locks don't initially exist in IFC.
            // There are instances where disposing of the SafeSingleSemaphoreSlim caused the REG locks taken from RemHostNoah.OpenHost()...there commonly are not releasing.
            _SafeSingleSemaphoreSlim?.Dispose();

            base.Dispose();

            //when disposing need to set IsInitialized to false.
            IsInitialized = false;
        }

        /// <summary>
        /// Bridge error handler: filters test-mode errors, re-raises through RemError, then shows
        /// one snackbar with a status level chosen by error type.
        /// </summary>
        void OnRemError(object sender, RemErrorEventArgs e)
        {
            if (e != null)
            {
                var info = e.Info;

                // True only when the current device's ModuleId equals the value checked in
                // CheckIfInTestMode; with no device it is false.
                bool isInTestMode = CheckIfInTestMode();

                // In test mode only MaximumLevelExceeded errors are dropped: they are neither
                // raised through RemError nor shown in the snackbar. Every other error type, and
                // every error outside test mode, goes through.
                if (!isInTestMode || (isInTestMode && info.ErrorType != IMCErrorType.MaximumLevelExceeded))
                {
                    RemError?.Invoke(sender, e);
                    if (e != null)
                    {
                        var statusViewModel = new StatusViewModel();
                        // Error types not listed leave Status at its default value.
                        switch (e.Info.ErrorType)
                        {
                            case IMCErrorType.InformationOnly:
                            case IMCErrorType.MeasurementWarning:
                            case IMCErrorType.CalibrationWarning:
                                statusViewModel.Status = ProgressStates.Information;
                                break;
                            case IMCErrorType.MeasurementInvalid:
                            case IMCErrorType.MaximumLevelExceeded:
                            case IMCErrorType.CalibrationInvalid:
                            case IMCErrorType.InvalidData:
                                statusViewModel.Status = ProgressStates.Warning;
                                break;
                            case IMCErrorType.MeasurementAborted:
                            case IMCErrorType.HardwareIssue:
                            case IMCErrorType.RecoverableConnectionLoss:
                                statusViewModel.Status = ProgressStates.Error;
                                break;
                        }
                        // Multi-line status text becomes one line: "Probe\r\nloose" turns into
                        // "Probe loose", with Environment.NewLine replaced first and any lone "\n"
                        // after; blank or whitespace text falls back to the localized REMError
                        // string.
                        statusViewModel.Message = new ObjectName(-1, !string.IsNullOrWhiteSpace(e.Info.StatusText) ? e.Info.StatusText.Replace(Environment.NewLine, " ").Replace("\n", " ") : GetPhysicalString(RunTimeStringIDs.REMError));

                        // Each error replaces the previous snackbar item, so only the latest error
                        // is shown.
                        MaterialSnackbarItem = new MaterialSnackbarItem(statusViewModel, SnackbarTypes.CloseButton);
                    }
                }
            }
        }

        /// <summary>
        /// Busy flag published through the event aggregator; null arguments leave IsBusy unchanged.
        /// </summary>
        void OnIsBusy(EventArgs<bool> e)
        {
            if (e != null)
            {
                IsBusy = e.Value;
            }
        }

        /// <summary>
        /// The host must be an IRemHost and also of the concrete type that has OpenHost; in any
        /// other case opened is false and no REM host is created.
        /// </summary>
        async Task InitializeHost()
        {
            var host = _HostHandler?.Host as IRemHost;
            if (host != null)
            {
                bool opened = await ((host as NoahHost)?.OpenHost() ?? Task.FromResult(false));
                if (opened)
                {
                    // The REM host wrapper exists only after a successful open, so every later use
                    // of it is null-guarded.
                    RemHostNoah = new RemHostNoah(host, _PreferenceService, _Logger);
                }
            }
        }
        /// <summary>
        /// The connection-lost subscription follows the bridge's lifetime: it exists only while a
        /// bridge is set.
        /// </summary>
        void AttachEvents()
        {
            if (RemBridge != null)
            {
                RemBridge.RemError += OnRemError;
                _EventAggregator.GetEvent<ConnectionLostEvent>().Subscribe(OnConnectionLost);
            }
        }
        void DetachEvents()
        {
            if (RemBridge != null)
            {
                RemBridge.RemError -= OnRemError;
                _EventAggregator.GetEvent<ConnectionLostEvent>().Unsubscribe(OnConnectionLost);
            }
        }

        /// <summary>
        /// The side argument is ignored; any connection loss tears down the whole module.
        /// </summary>
        void OnConnectionLost(EarSide side)
        {
            OnConnectionLostAsync().Await();
        }

        async Task OnConnectionLostAsync()
        {
            await DisposeREM();
            // Clearing the device turns test mode off and leaves the next StartRemModuleAsync with
            // no device until a caller sets one.
            DeviceType = null;
        }

        /// <summary>
        /// Returns the earlier mute state only when a measured side actually changed; otherwise
        /// null. Example: currently unmuted and asked to mute gives a dry mute and returns false;
        /// asked for the state it already has returns null.
        /// </summary>
        async Task<bool?> UpdateMuteState(EarSide side, bool isMuted)
        {
            bool? previouslyMuted = null;
            if (MeasuredSide.ContainsSide(side))
            {
                var muteViewModel = GetMuteViewModel(side);
                if (muteViewModel != null)
                {
                    var isCurrentlyMuted = muteViewModel.IsMuted;
                    if (isCurrentlyMuted != isMuted)
                    {
                        // Performs a "dry mute", which keeps track of the Mute state and doesn't mute the signal.
                        await muteViewModel.Mute(isMuted);

                        previouslyMuted = isCurrentlyMuted;
                    }
                }
            }

            return previouslyMuted;
        }

        /// <summary>
        /// Writes the single stored index to both sides; it is passed as it stands, including -1
        /// when no active program was found.
        /// </summary>
        Task RestoreActiveProgramIndex()
        {
            if (MeasuredSide == EarSide.None)
            {
                return Task.CompletedTask;
            }

            return _ProgramsHandler?.SetActiveProgramIndexAsync(EarSide.Both, _CurrentActiveProgramIndex, true);
        }

        /// <summary>
        /// Returns at once when product target offsets cannot be applied; Both is split into one
        /// call for Right and one for Left.
        /// </summary>
        void RestoreNALNL2Targets(EarSide side = EarSide.Both)
        {
            if (!_SessionPropertiesHandler.CanApplyProductTargetOffsets)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                RestoreNALNL2Targets(EarSide.Right);
                RestoreNALNL2Targets(EarSide.Left);
            }
            else
            {
                var activeProduct = _SessionPropertiesHandler.GetActiveProduct(side);
                if (activeProduct != null)
                {
                    foreach (var program in activeProduct.AllPrograms)
                    {
                        program.InitializeDisplayTargets(true);
                    }
                }
            }
        }

        /// <summary>
        /// The stored states are written into the same fields again by UpdateMuteStates during this
        /// call, which is why both are cleared afterwards; a null side is skipped.
        /// </summary>
        public async Task RevertMuteStates()
        {
            // No need to use these "previouslyMuted" tri-state nullable values because we are only calling
            // this revert method when no blocking operations had been run.
            await UpdateMuteStates(_IsRightPreviouslyMuted, _IsLeftPreviouslyMuted);
            _IsRightPreviouslyMuted = null;
            _IsLeftPreviouslyMuted = null;
        }

        /// <summary>
        /// Serialized by the semaphore so overlapping calls cannot interleave the read and the
        /// write of a side's mute state.
        /// </summary>
        public async Task UpdateMuteStates(bool? isMutedRight, bool? isMutedLeft)
        {
            await (_SafeSingleSemaphoreSlim?.Lock()??Task.CompletedTask);
            try
            {

            // First load will have a non-null value (true / false).
            // Subsequent calls until the next blocking operation for a particular left/right ear will be null because we do not need
            // to store the current mute state for that particular side when doing a dry mute operation--we only need to store the mute
            // state the very first time, that way we know the "previous mute state" when it comes time to revert the mute states after a blocking
            // operation (connect, fit, cancel).
            if (isMutedRight != null)
            {
                // A later non-null call for this side overwrites the stored value, with null if
                // nothing changed, so callers pass null after the first call until the revert.
                _IsRightPreviouslyMuted = await UpdateMuteState(EarSide.Right, isMutedRight.Value);
            }

            if (isMutedLeft != null)
            {
                _IsLeftPreviouslyMuted = await UpdateMuteState(EarSide.Left, isMutedLeft.Value);
            }

            }
            finally
            {
                _SafeSingleSemaphoreSlim?.Unlock();
            }
        }

        /// <summary>
        /// Asks for a fresh start when preparation changed, no bridge exists, or the module reports
        /// it is not open; with no REM host the fallback of false also gives true.
        /// </summary>
        public async Task<bool> ShouldInitializeREM()
        {
            bool shouldInitializeRem = HasPreparationChanges || RemBridge == null;
            if (!shouldInitializeRem)
            {
                //Test to make sure REM is still open, it might have been forced closed in FG
                shouldInitializeRem = !(await (RemHostNoah?.IsCurrentModuleOpen() ?? Task.FromResult(false)));
            }
            return (shouldInitializeRem);
        }

        /// <summary>
        /// Without a REM host it returns false and leaves the bridge untouched; with one, the old
        /// bridge is disposed first and a new bridge for MeasuredSide is created only when the
        /// module starts.
        /// </summary>
        public async Task<bool> InitializeREMAsync()
        {
            bool opened = false;
            if (RemHostNoah != null)
            {
                if (RemBridge != null)
                {
                    RemBridge.Dispose();
                }

                opened = await RemHostNoah.StartRemModuleAsync(DeviceType);
                if (opened)
                {
                    // Going through the setter moves the error and connection-lost handlers to the
                    // new bridge.
                    RemBridge = RemHostNoah.CreateRemBridge(MeasuredSide, _REMHandler);
                }
            }

            return (opened);
        }

        /// <summary>
        /// Setting RemBridge to null also detaches its handlers; cleanup and stop are awaited in
        /// sequence and skipped when their handler or host is null.
        /// </summary>
        public async Task DisposeREM()
        {
            if (RemBridge != null)
            {
                RemBridge.Dispose();
                RemBridge = null;
            }

            await (_REMHandler?.CleanupRemProgram(MeasuredSide) ?? Task.CompletedTask);
            await (RemHostNoah?.StopRemModule() ?? Task.CompletedTask);
        }

        /// <summary>
        /// Clears the cache, then pushes the cleared flags to the charts for every input level.
        /// </summary>
        public void ResetCachedUIValues()
        {
            CachedUIValues.ResetAllValues();
            ResetChartValuesFromCache(InputLevel.All);
        }

        /// <summary>
        /// Only charts of measured sides are cleared.
        /// </summary>
        public void ClearChartCurves()
        {
            if (RightChartViewModel != null && MeasuredSide.ContainsSide(EarSide.Right))
            {
                RightChartViewModel.ClearCurves();
            }

            if (LeftChartViewModel != null && MeasuredSide.ContainsSide(EarSide.Left))
            {
                LeftChartViewModel.ClearCurves();
            }
        }

        public void ClearInformation()
        {
            InformationViewModel?.Clear();
        }

        /// <summary>
        /// Only Right or Left return a chart; Both, None or any other value give null.
        /// </summary>
        public ChartViewModel GetChartViewModel(EarSide side)
        {
            ChartViewModel viewModel = null;
            if (side == EarSide.Right)
            {
                viewModel = RightChartViewModel;
            }
            else if (side == EarSide.Left)
            {
                viewModel = LeftChartViewModel;
            }
            return (viewModel);
        }

        /// <summary>
        /// Null unless probe tube animation is available, and null for any side other than Right or
        /// Left.
        /// </summary>
        public ProbeTubeAnimationViewModel GetAnimationViewModel(EarSide side)
        {
            ProbeTubeAnimationViewModel viewModel = null;
            if (IsProbTubeAnimationAvailable())
            {
                if (side == EarSide.Right)
                {
                    viewModel = InformationViewModel?.RightProbeTubeAnimationViewModel;
                }
                else if (side == EarSide.Left)
                {
                    viewModel = InformationViewModel?.LeftProbeTubeAnimationViewModel;
                }
            }
            return (viewModel);
        }

        public MuteViewModel GetMuteViewModel(EarSide side)
        {
            MuteViewModel viewModel = null;
            if (side == EarSide.Right)
            {
                viewModel = RightMuteViewModel;
            }
            else if (side == EarSide.Left)
            {
                viewModel = LeftMuteViewModel;
            }
            return (viewModel);
        }

        /// <summary>
        /// Each measured side is cleaned separately, right before left, each awaited in turn.
        /// </summary>
        public async Task CleanupRemProgram()
        {
            if (_REMHandler != null)
            {
                if (MeasuredSide.ContainsSide(EarSide.Right))
                {
                    await _REMHandler.CleanupRemProgram(EarSide.Right);
                }
                if (MeasuredSide.ContainsSide(EarSide.Left))
                {
                    await _REMHandler.CleanupRemProgram(EarSide.Left);
                }
            }
        }

        /// <summary>
        /// Without applying to all programs, the offsets go to the program index held in the cached
        /// UI values.
        /// </summary>
        public async Task ApplyRemOffsets(EarSide side, bool applyToAllPrograms)
        {
            if (_REMHandler != null)
            {
                if (applyToAllPrograms)
                {
                    await _REMHandler.ApplyRemOffsetsToAllPrograms(side);
                }
                else
                {
                    await _REMHandler.ApplyRemOffsetsToProgram(side, CachedUIValues.MeasuredProgramIndex);
                }
            }
        }

        /// <summary>
        /// Grouping is (no preparation changes and a bridge holding any of the four curve types) or
        /// HasActiveREM. Example: HasPreparationChanges true with HasActiveREM true still returns
        /// true.
        /// </summary>
        public bool IsValidRemSession()
        {
            return (!HasPreparationChanges && RemBridge != null &&
                (RemBridge.HasCurveData(AutoRemCurveType.TubeCalibration) ||
                RemBridge.HasCurveData(AutoRemCurveType.UnaidedGain) ||
                RemBridge.HasCurveData(AutoRemCurveType.InsertionGain) ||
                RemBridge.HasCurveData(AutoRemCurveType.AidedGain))) || HasActiveREM;
        }

        /// <summary>
        /// For each measured side the offsets collection is emptied and then the product's
        /// reference is set to null.
        /// </summary>
        public void ClearRemOffsets()
        {
            IActiveProduct activeProduct = null;
            if (MeasuredSide.ContainsSide(EarSide.Right))
            {
                activeProduct = _SessionPropertiesHandler.GetActiveProduct(EarSide.Right);
                if (activeProduct?.RemOffsets != null)
                {
                    activeProduct.RemOffsets.Clear();
                    activeProduct.RemOffsets = null;
                }
            }
            if (MeasuredSide.ContainsSide(EarSide.Left))
            {
                activeProduct = _SessionPropertiesHandler.GetActiveProduct(EarSide.Left);
                if (activeProduct?.RemOffsets != null)
                {
                    activeProduct.RemOffsets.Clear();
                    activeProduct.RemOffsets = null;
                }
            }
        }

        /// <summary>
        /// A side that is not monaural is split into one call per ear; a single side updates only
        /// its chart, if any.
        /// </summary>
        public void ResetChartValuesFromCache(InputLevel inputLevel = InputLevel.All, EarSide side = EarSide.None)
        {
            if (!side.IsMonaural())
            {
                ResetChartValuesFromCache(inputLevel, EarSide.Right);
                ResetChartValuesFromCache(inputLevel, EarSide.Left);
            }
            else
            {
                var chartViewModel = GetChartViewModel(side);
                if (chartViewModel != null)
                {
                    // Soft and Loud copy only their own flag; any other level, All included,
                    // copies all three flags.
                    switch (inputLevel)
                    {
                        case InputLevel.Soft:
                            chartViewModel.IsSoftCurveVisible = _CachedUIValues.IsSoftCurveVisible;
                            break;
                        case InputLevel.Loud:
                            chartViewModel.IsLoudCurveVisible = _CachedUIValues.IsLoudCurveVisible;
                            break;
                        default:
                            chartViewModel.IsSoftCurveVisible = _CachedUIValues.IsSoftCurveVisible;
                            chartViewModel.IsMediumCurveVisible = _CachedUIValues.IsMediumCurveVisible;
                            chartViewModel.IsLoudCurveVisible = _CachedUIValues.IsLoudCurveVisible;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The charts' last frequency: 10 kHz where the side's product has the extended frequency set, else 8 kHz.
        /// </summary>
        private double GetMaxFrequency(EarSide side)
        {
            var activeProduct = _SessionPropertiesHandler.GetActiveProduct(side);
            return (activeProduct?.ProductStore?.HasFrequencySet(FrequencySet.Extended) ?? false) ? 10000 : 8000;
        }

        /// <summary>
        /// Null DeviceType gives false.
        /// </summary>
        public bool CheckIfInTestMode()
        {
            return DeviceType?.ModuleId == 65838;
        }

        /// <summary>
        /// Every assigned frequency is set to 0, each frequency cast to short as the curve's index,
        /// and the curve is tagged with the input level.
        /// </summary>
        public DomainCurve GenerateZeroDbCurve(InputLevel inputLevel)
        {
            DomainCurve zeroDbCurve = new DomainCurve();
            foreach (var frequency in zeroDbCurve.AssignedFrequencies)
            {
                zeroDbCurve[(short)frequency] = 0;
            }
            zeroDbCurve.SoundInputLevel = inputLevel;

            return zeroDbCurve;
        }

        /// <summary>
        /// Needs the preference flag set and a module name that contains neither of the two listed
        /// names; with no REM host or no name, the name checks pass.
        /// </summary>
        public bool IsProbTubeAnimationAvailable()
        {
            return (_PreferenceService?.GetValue<bool>("AutoremParkingSensorJallerix") ?? false) && !(RemHostNoah?.GetModuleName()?.Contains("Affinity") ?? false) && !(RemHostNoah?.GetModuleName()?.Contains("MedRx Studio") ?? false);
        }

        /// <summary>
        /// The session's connected side wins; when it reports None, the simulated side is used only
        /// if the preference flag is set, otherwise None.
        /// </summary>
        public EarSide GetConnectedSide()
        {
            if (_SessionPropertiesHandler?.GetConnectedSide() != EarSide.None)
            {
                return (_SessionPropertiesHandler.GetConnectedSide());
            }
            else
            {
                if (_PreferenceService?.GetValue<bool>("AutoremNoconnectionJallerix") ?? false)
                {
                    return _SessionPropertiesHandler.GetSimulatedSide();
                }
            }
            return EarSide.None;
        }

        /// <summary>
        /// Only measured sides are changed; the other chart keeps its current setting.
        /// </summary>
        public void SetTargetRuleDisplay(bool show)
        {
            if (MeasuredSide.ContainsSide(EarSide.Right))
            {
                RightChartViewModel.ShowTargetRule = show;
            }
            if (MeasuredSide.ContainsSide(EarSide.Left))
            {
                LeftChartViewModel.ShowTargetRule = show;
            }
        }

        #endregion Methods

        #region Localization

        /// <summary>
        /// (Run-time) Contains the string ids for the strings this view model (UI Vertical Slice support class) will use at run-time.
        /// </summary>
        public static class RunTimeStringIDs
        {
            /// <summary>
            /// Ids registered by AddStrings in Initialize and resolved through GetString or
            /// GetPhysicalString.
            /// </summary>
            public static readonly string RightEar = "7569";
            public static readonly string LeftEar = "7570";
            public static readonly string REMError = "10009";
            public static readonly string TSG = "5765";
            public static readonly string CROS = "10974";
        }

        /// <summary>
        /// (Design-time) Contains the original English strings for the strings this view model (UI Vertical Slice support class) will use at run-time.
        /// </summary>
        public static class DesignTimeStringIDs
        {
            /// <summary>
            /// Each entry pairs a key with English text stored as an ObjectName with id -1.
            /// </summary>
            public static readonly Tuple<string, ObjectName> RightEar = new Tuple<string, ObjectName>(
                "RightEar", new ObjectName(-1, "Right Ear"));
            public static readonly Tuple<string, ObjectName> LeftEar = new Tuple<string, ObjectName>(
                "LeftEar", new ObjectName(-1, "Left Ear"));
            public static readonly Tuple<string, ObjectName> REMError = new Tuple<string, ObjectName>(
                "REMError", new ObjectName(-1, "REMError"));
            public static readonly Tuple<string, ObjectName> TSG = new Tuple<string, ObjectName>(
                "TSG", new ObjectName(-1, "TSG"));
            public static readonly Tuple<string, ObjectName> CROS = new Tuple<string, ObjectName>(
                "CROS", new ObjectName(-1, "CROS"));
        }
        #endregion Localization
    }
}
