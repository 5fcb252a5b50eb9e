/*
 * Drives a multi-step REM measurement wizard hosted in a Prism region, owning an
 * AutoREMRegionContextViewModel that holds the measurement state. Assigning RegionContext disposes
 * the old context, initializes the new one, marks the view busy and, at or before the Preparation
 * step, starts a background loop that polls every 100 ms under _ProcessLock whether the
 * measurement module is open. The loop posts its results to the UI dispatcher and recomputes which
 * navigation items are enabled, which in turn drives CanAdvance and the command states. USB
 * changes arrive through UpdateUSBDevices and may raise an unplugged dialog. Leaving the wizard
 * goes through ConfirmNavigationRequest, which may show an unsaved-changes dialog and allows the
 * exit only once CloseAutoREM has set _OKToClose.
 */
using DRANOZA.Fitting.Preferences;
using Privevex.IMC2.DataDefinitions;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.AutoREM2.Backend;
using CyveZo.Fuse2.AutoREM2.Common;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.FittingAPI.FittingHandlers.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    public class AutoREMViewModel : NavigationBaseViewModel, IRegionContextAware<AutoREMRegionContextViewModel>, IConfirmNavigationRequest, INavigationAware
    {
        /// <summary>
        /// String IDs resolved through GetString; Initialize registers them with
        /// AddStrings(typeof(RunTimeStringIDs)). Close compares InCompleteAutoRemMessage against
        /// the StringID of the message returned by GetDialogMessage, so these values must match the
        /// IDs the string service hands back.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public static readonly string AutoREM = "6079";
            public static readonly string Next = "7773";
            public static readonly string Exit = "8290";
            public static readonly string Save = "2184";
            public static readonly string SaveAndClose = "9993";
            public static readonly string NotApplied = "10046";
            public static readonly string NotSaved = "10047";
            public static readonly string NotAppledOrSaved = "10048";
            public static readonly string Yes = "840";
            public static readonly string No = "841";
            public static readonly string OK = "2197";
            public static readonly string DeviceUnplugged = "10055";
            public static readonly string ExecutableOpen = "10063";
            public static readonly string AcceptanceManagerMessage = "8045";
            public static readonly string UnsavedChanges = "5867";
            public static readonly string InCompleteAutoRemMessage = "10970";
            public static readonly string StayInAutoREM = "10971";
            public static readonly string LeaveAutoREM = "10972";
        }

        /// <summary>
        /// Each entry pairs a key with an ObjectName whose id is -1 and whose text is a readable
        /// label, such as "Save and Close" for SaveAndClose.
        /// </summary>
        public static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> AutoREM = new Tuple<string, ObjectName>("AutoREM", new ObjectName(-1, "AutoREM"));
            public static readonly Tuple<string, ObjectName> Next = new Tuple<string, ObjectName>("Next", new ObjectName(-1, "Next"));
            public static readonly Tuple<string, ObjectName> Exit = new Tuple<string, ObjectName>("Exit", new ObjectName(-1, "Exit"));
            public static readonly Tuple<string, ObjectName> Save = new Tuple<string, ObjectName>("Save", new ObjectName(-1, "Save"));
            public static readonly Tuple<string, ObjectName> SaveAndClose = new Tuple<string, ObjectName>("SaveAndClose", new ObjectName(-1, "Save and Close"));
            public static readonly Tuple<string, ObjectName> NotApplied = new Tuple<string, ObjectName>("NotApplied", new ObjectName(-1, "NotApplied"));
            public static readonly Tuple<string, ObjectName> NotSaved = new Tuple<string, ObjectName>("NotSaved", new ObjectName(-1, "NotSaved"));
            public static readonly Tuple<string, ObjectName> NotAppledOrSaved = new Tuple<string, ObjectName>("NotAppledOrSaved", new ObjectName(-1, "NotAppledOrSaved"));
            public static readonly Tuple<string, ObjectName> Yes = new Tuple<string, ObjectName>("Yes", new ObjectName(-1, "Yes"));
            public static readonly Tuple<string, ObjectName> No = new Tuple<string, ObjectName>("No", new ObjectName(-1, "No"));
            public static readonly Tuple<string, ObjectName> OK = new Tuple<string, ObjectName>("OK", new ObjectName(-1, "OK"));
            public static readonly Tuple<string, ObjectName> DeviceUnplugged = new Tuple<string, ObjectName>("DeviceUnplugged", new ObjectName(-1, "DeviceUnplugged"));
            public static readonly Tuple<string, ObjectName> ExecutableOpen = new Tuple<string, ObjectName>("ExecutableOpen", new ObjectName(-1, "ExecutableOpen"));
            public static readonly Tuple<string, ObjectName> AcceptanceManagerMessage = new Tuple<string, ObjectName>("AcceptanceManagerMessage", new ObjectName(-1, "AcceptanceManagerMessage"));
            public static readonly Tuple<string, ObjectName> UnsavedChanges = new Tuple<string, ObjectName>("UnsavedChanges", new ObjectName(-1, "UnsavedChanges"));
            public static readonly Tuple<string, ObjectName> UnsavedChangesMessage = new Tuple<string, ObjectName>("UnsavedChangesMessage", new ObjectName(-1, "UnsavedChangesMessage"));
            public static readonly Tuple<string, ObjectName> StayInAutoREM = new Tuple<string, ObjectName>("StayInAutoREM", new ObjectName(-1, "StayInAutoREM"));
            public static readonly Tuple<string, ObjectName> LeaveAutoREM = new Tuple<string, ObjectName>("LeaveAutoREM", new ObjectName(-1, "LeaveAutoREM"));
        }
        /// <summary>
        /// Injected services. The parameterless constructor leaves every one of them null, which is
        /// why most uses below go through ?. or a null check.
        /// </summary>
        private readonly IStringServiceManager _StringServiceManager;
        private readonly ICyveZoDialogService _CyvezoDialogService;
        private readonly ISyneNia _SyneNia;
        private readonly IRegionManager _RegionManager;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IFittingAPIREMHandler _RemHandler;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
        private readonly ICyveZoLogger _Logger;
        private readonly AutoREMConfiguration _AutoREMConfiguration;
        private readonly ISystemStateService _SystemStateService;
        private readonly IMenuService _MenuService;
        private readonly IFittingAPISatisfyHandler _SatisfyHandler;
        private readonly IPreferenceService _PreferenceService;
        /// <summary>
        /// Latest device list passed to UpdateUSBDevices. It stays null until the first call, and
        /// while it is null CheckIfIsRemDeviceConnected can only report true in test mode or for a
        /// module marked IsIgnoreConnection.
        /// </summary>
        private List<USBDevice> _ConnectedDevices;
        /// <summary>
        /// Non-null only while the polling loop is meant to run. StartThread treats null as "not
        /// running", and StopThread sets it back to null so the loop can be started again.
        /// </summary>
        private CancellationTokenSource _CancellationTokenSource;
        /// <summary>
        /// Set when the unplugged dialog is shown and cleared when a matching device is seen again.
        /// While it is set, a second unplug shows no dialog, and Close skips the unsaved-changes
        /// dialog and permits the exit at once.
        /// </summary>
        private bool _IsClosingDialogOpen;
        /// <summary>
        /// Set by CloseAutoREM. ConfirmNavigationRequest reads it after Close finishes and resets
        /// it after allowing an exit, so a stale true cannot let a later exit through unconfirmed.
        /// </summary>
        private bool _OKToClose;
        /// <summary>
        /// Marked volatile because StartThread replaces the instance while the polling task may be
        /// reading the field on another thread.
        /// </summary>
        private volatile SafeSingleSemaphoreSlim _ProcessLock;
        private AutoREMRegionContextViewModel _RegionContext;
        private AutoREMViews _CurrentStep;
        private bool _IsBusy;
        private bool _IsRemDeviceConnected;
        private bool _IsRemModuleOpen;
        private bool _CanAdvance;
        /// <summary>
        /// Setting a new context stops the poll loop first, so the loop never runs against a
        /// context that is about to be disposed. The old context is disposed, the new one is stored
        /// and initialized, and then the view is marked busy. Busy is cleared either immediately,
        /// when CurrentStep is past Preparation, or by the first poll cycle.
        /// </summary>
        public AutoREMRegionContextViewModel RegionContext
        {
            get => _RegionContext;
            set
            {
                StopThread();

                RegionContext?.Dispose();

                SetProperty(ref _RegionContext, value);

                RegionContext?.Initialize();

                SetIsBusy(true);

                IsRemDeviceConnected = CheckIfIsRemDeviceConnected();
                // The module is assumed open until the first poll reports otherwise. This keeps
                // the AutoREMTubeCalibration step incomplete, and its ExecutableOpen tooltip
                // shown, until the poll result arrives.
                IsRemModuleOpen = true;
                UpdateNavigationProperties();
                // Relies on the declared order of AutoREMViews. Only steps that compare at or
                // below Preparation run the poll loop, because later steps work through RemBridge,
                // and the loop skips its work once a bridge exists.
                if (CurrentStep <= AutoREMViews.Preparation)
                    StartThread();
                else
                    SetIsBusy(false);
            }
        }
        public AutoREMViews CurrentStep { get => _CurrentStep; private set => SetProperty(ref _CurrentStep, value); }
        public bool IsBusy { get => _IsBusy; private set => SetProperty(ref _IsBusy, value); }

        public bool IsRemDeviceConnected { get => _IsRemDeviceConnected; private set => SetProperty(ref _IsRemDeviceConnected, value); }
        public bool IsRemModuleOpen { get => _IsRemModuleOpen; private set => SetProperty(ref _IsRemModuleOpen, value); }
        public bool CanAdvance { get => _CanAdvance; private set => SetProperty(ref _CanAdvance, value); }

        private ICommand _ContinueCommand;
        public ICommand ContinueCommand { get => _ContinueCommand; private set => SetProperty(ref _ContinueCommand, value); }

        private ICommand _SaveCommand;
        public ICommand SaveCommand { get => _SaveCommand; private set => SetProperty(ref _SaveCommand, value); }

        private ICommand _CloseCommand;
        public ICommand CloseCommand { get => _CloseCommand; private set => SetProperty(ref _CloseCommand, value); }

        private ICommand _NavigateCommand;
        public ICommand NavigateCommand { get => _NavigateCommand; private set => SetProperty(ref _NavigateCommand, value); }

        private ICommand _SaveAndCloseCommand;
        public ICommand SaveAndCloseCommand { get => _SaveAndCloseCommand; private set => SetProperty(ref _SaveAndCloseCommand, value); }

        /// <summary>
        /// Chains to the main constructor with every dependency null. The base class still receives
        /// the name "AutoREM".
        /// </summary>
        public AutoREMViewModel() : this(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null)
        {
        }

        public AutoREMViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, ISyneNia syneNia, IRegionManager regionManager, IEventAggregator eventAggregator, IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
            IFittingAPIHostHandler hostHandler, IFittingAPIREMHandler remHandler, IFittingAPIProgramsHandler programsHandler, IFittingAPIFeaturesHandler featuresHandler, IFittingAPICrosBiCrosHandler crosHandler, ICyveZoLogger logger,
            IAutoREMConfiguration autoREMConfiguration, ISystemStateService systemStateService, IMenuService menuService, IFittingAPISatisfyHandler satisfyHandler, IPreferenceService preferenceService) : base(stringServiceManager, cyvezoDialogService, syneNia, "AutoREM")
        {
            _StringServiceManager = stringServiceManager;
            _CyvezoDialogService = cyvezoDialogService;
            _RegionManager = regionManager;
            _EventAggregator = eventAggregator;
            _SessionPropertiesHandler = sessionPropertiesHandler;
            _RemHandler = remHandler;
            _HostHandler = hostHandler;
            _ProgramsHandler = programsHandler;
            _FeaturesHandler = featuresHandler;
            _CrosHandler = crosHandler;
            _Logger = logger;
            // A direct cast: a configuration object of any other IAutoREMConfiguration type throws
            // InvalidCastException here, while null passes through as null.
            _AutoREMConfiguration = (AutoREMConfiguration)autoREMConfiguration;
            _SyneNia = syneNia;
            _SystemStateService = systemStateService;
            _MenuService = menuService;
            _SatisfyHandler = satisfyHandler;
            _PreferenceService = preferenceService;
            // Created up front so RemProcessThread and StopThread have a lock even before
            // StartThread first runs. StartThread replaces it on every start.
            _ProcessLock = new SafeSingleSemaphoreSlim();

            // RegionContext is still null here, so UpdateNavigationProperties treats the wizard as
            // silent mode and enables every navigation item, provided _SyneNia is not null.
            UpdateNavigationProperties();
        }

        /// <summary>
        /// Runs its body once per initialization; Dispose clears IsInitialized so a later call
        /// rebuilds everything. Strings are added before RegionContext is assigned because the
        /// setter builds tooltips through GetString. Commands are created after that assignment, so
        /// the first setter call runs while the command properties are still null.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(RunTimeStringIDs));
                // Publishes false to access listeners while the setup below runs.
                SetMenuAndNavigationAccess(false);
                RegionContext = new AutoREMRegionContextViewModel(StringService, _EventAggregator, _SessionPropertiesHandler, _HostHandler, _RemHandler, _ProgramsHandler, _FeaturesHandler, _CrosHandler, _Logger, _SystemStateService, _PreferenceService);
                RegionContext.SetTargetRuleDisplay(false);
                InitializeCommands();
                SubscribeToEvents();

                IsInitialized = true;
            }
        }

        /// <summary>
        /// Teardown order: reset the "AutoREM" selection, dispose the context, stop polling, then
        /// publish RefreshAfterAutoREMEvent so other listeners can refresh. Unsubscribing comes
        /// after that publish, then the base teardown runs. Clearing IsInitialized lets Initialize
        /// run its full body again.
        /// </summary>
        public override void Dispose()
        {
            _SyneNia.ResetSelection("AutoREM");

            RegionContext?.Dispose();

            StopThread();

            _EventAggregator?.GetEvent<RefreshAfterAutoREMEvent>().Publish(EventArgs.Empty);

            UnsubscribeFromEvents();

            base.Dispose();

            IsInitialized = false;
        }

        /// <summary>
        /// Raised by other components; it re-evaluates device presence against the stored USB list
        /// before recomputing navigation.
        /// </summary>
        private void OnRefreshNavigationState()
        {
            IsRemDeviceConnected = CheckIfIsRemDeviceConnected();

            UpdateNavigationProperties();
        }

        /// <summary>
        /// SetIsBusy publishes this same event, so the view model's own busy changes also arrive
        /// here. Reassigning an equal value raises no second property-change notification, but
        /// navigation is recomputed each time.
        /// </summary>
        private void OnIsBusy(CyveZo.Fuse3.Shared.Common.EventArgs<bool> e)
        {
            if(e != null)
            {
                IsBusy = e.Value;

                UpdateNavigationProperties();
            }
        }

        private void OnShutDownRequested(ShutDownRequest request)
        {
            // Any shutdown request other than Declined disposes this view model.
            if (request != ShutDownRequest.Declined)
                Dispose();
        }

        /// <summary>
        /// The side argument is ignored. Any lost connection sends the wizard back to its
        /// preparation step and refreshes the navigation state.
        /// </summary>
        private void OnConnectionLost(EarSide side)
        {
            _SyneNia.GetNavigationItem("AutoREMPreparation").NavigateCommand.Execute(null);
            UpdateNavigationProperties();
        }

        /// <summary>
        /// Saving is offered only on the AdjustGain step when the view is not busy.
        /// GetDialogMessage also uses this check to decide whether applied and saved state matter
        /// at close time.
        /// </summary>
        private bool CanSave() => !IsBusy && CurrentStep == AutoREMViews.AdjustGain;

        /// <summary>
        /// With no context or no bridge, the result is treated as OcerCommunication, so IsSaved is
        /// left unchanged. Only OcerOk marks the session as saved.
        /// </summary>
        private async Task Save()
        {
            IMC2RetParam result = await (RegionContext?.RemBridge?.SaveToNoah() ?? Task.FromResult(IMC2RetParam.OcerCommunication));

            if (result == IMC2RetParam.OcerOk)
                RegionContext.CachedUIValues.IsSaved = true;
        }

        /// <summary>
        /// Continue is hidden on AdjustGain, where Save takes its place. CanAdvance comes from
        /// UpdateNavigationProperties.
        /// </summary>
        private bool CanContinue() => !IsBusy && CurrentStep != AutoREMViews.AdjustGain && CanAdvance;

        /// <summary>
        /// Navigation items are indexed by the numeric value of the step enum. For example, with
        /// CurrentStep cast to 2, the item at position 3 is the next step. Past the end,
        /// ElementAtOrDefault returns null and nothing happens. A disabled next item is also
        /// skipped.
        /// </summary>
        private void Continue()
        {
            IEnumerable<NavigationItem> navigationItems = _SyneNia.GetNavigationItems("AutoREM");

            if(navigationItems != null)
            {
                NavigationItem navigationItem = navigationItems.ElementAtOrDefault((int)CurrentStep + 1);

                if (navigationItem?.NavigateCommand != null && navigationItem.IsEnabled)
                    navigationItem.NavigateCommand.Execute(null);
            }
        }

        private bool CanClose() => !IsBusy;

        /// <summary>
        /// When the unplugged dialog is already open, the exit is permitted without asking again.
        /// Otherwise GetDialogMessage decides whether a confirmation dialog is needed. A null
        /// message means nothing is pending, and the exit is permitted directly.
        /// </summary>
        private async Task Close()
        {
            if (_IsClosingDialogOpen)
            {
                await CloseAutoREM();
                return;
            }
            ObjectName dialogMessage = GetDialogMessage();
                
            if (dialogMessage != null)
            {
                // The incomplete-session message gets Leave and Stay labels, and all other
                // messages get Yes and No. Only the positive choice runs CloseAutoREM, so any
                // other answer leaves _OKToClose false and ConfirmNavigationRequest refuses the
                // navigation.
                IMessageViewParameter messageViewParameter = new MessageViewParameter()
                {
                    Message = dialogMessage,
                    Thumbnail = ProgressStates.Warning,
                    PositiveLabel = dialogMessage.StringID.ToString() == RunTimeStringIDs.InCompleteAutoRemMessage ? GetString(RunTimeStringIDs.LeaveAutoREM) : GetString(RunTimeStringIDs.Yes),
                    NegativeLabel = dialogMessage.StringID.ToString() == RunTimeStringIDs.InCompleteAutoRemMessage ? GetString(RunTimeStringIDs.StayInAutoREM) : GetString(RunTimeStringIDs.No),
                    PositiveAction = CloseAutoREM,
                };

                IDialogParameters parameters = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.UnsavedChanges) },
                    { "MessageViewParameter", messageViewParameter }
                };

                // With no dialog service, this completes at once without setting _OKToClose, so
                // the exit is refused.
                await (CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.CompletedTask);
            }
            else
                await CloseAutoREM();
        }

        /// <summary>
        /// Used by NavigateCommand and by SaveAndCloseCommand after its save. Nothing happens if
        /// the "FineTuning" item or its command is missing.
        /// </summary>
        private void NavigateToFineTuning()
        {
            NavigationItem navigationItem = _SyneNia.GetNavigationItem("FineTuning");

            navigationItem?.NavigateCommand?.Execute(null); 
        }

        /// <summary>
        /// Publishes the access flag to listeners and then enables "MainScreenNavigation" whatever
        /// the flag is. SetIsBusy is the code that disables it while work is running.
        /// </summary>
        private void SetMenuAndNavigationAccess(bool access)
        {
            _EventAggregator.GetEvent<NavigationAndControlsAccessChangedEvent>().Publish(access);

            _SyneNia.EnableNavigation("MainScreenNavigation");
        }

        /// <summary>
        /// Each handler is later removed by UnsubscribeFromEvents through the same method
        /// reference. With no event aggregator, no events are wired at all.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<CyveZo.Fuse2.UICommon.ShuttingDownEvent>().Subscribe(OnShutDownRequested);
                _EventAggregator.GetEvent<RefreshNavigationStateEvent>().Subscribe(OnRefreshNavigationState);
                _EventAggregator.GetEvent<IsBusyEvent>().Subscribe(OnIsBusy);
                _EventAggregator.GetEvent<CyveZo.Fuse2.UICommon.ConnectionLostEvent>().Subscribe(OnConnectionLost);
            }
        }

        private void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<CyveZo.Fuse2.UICommon.ShuttingDownEvent>().Unsubscribe(OnShutDownRequested);
                _EventAggregator.GetEvent<RefreshNavigationStateEvent>().Unsubscribe(OnRefreshNavigationState);
                _EventAggregator.GetEvent<IsBusyEvent>().Unsubscribe(OnIsBusy);
                _EventAggregator.GetEvent<CyveZo.Fuse2.UICommon.ConnectionLostEvent>().Unsubscribe(OnConnectionLost);
            }
        }

        /// <summary>
        /// ObservesProperty raises CanExecuteChanged whenever a listed property changes, so each
        /// observed property must be one that the matching Can… method reads. CanAdvance is
        /// included because UpdateNavigationProperties sets it outside any command.
        /// </summary>
        private void InitializeCommands()
        {
            ContinueCommand = new DelegateCommand(Continue, CanContinue).
                ObservesProperty(() => CurrentStep).
                ObservesProperty(() => IsBusy).
                ObservesProperty(() => CanAdvance).
                ObservesProperty(() => IsRemDeviceConnected);
            SaveCommand = new DelegateCommand(async () => await Save(), CanSave).
                ObservesProperty(() => CurrentStep).
                ObservesProperty(() => IsBusy);
            CloseCommand = new DelegateCommand(async () => await Close(), CanClose).
                ObservesProperty(() => IsBusy);
            NavigateCommand = new DelegateCommand(NavigateToFineTuning);
            // Save's result is not checked before NavigateToFineTuning runs, so the move to
            // FineTuning follows any save outcome.
            SaveAndCloseCommand = new DelegateCommand(async () => { await Save(); NavigateToFineTuning(); }, CanSave).
                ObservesProperty(() => CurrentStep).
                ObservesProperty(() => IsBusy);
        }

        /// <summary>
        /// Walks the "AutoREM" navigation items in order, treating each position as a step index.
        /// It decides whether each step is completed, enables an item only when it and all earlier
        /// items are completed (or the wizard is in silent mode), sets CanAdvance from the item
        /// right after CurrentStep, and picks each tooltip. For example, with CurrentStep 1 and not
        /// busy, CanAdvance follows item 2's completion, but item 2 stays disabled if item 1 is
        /// incomplete.
        /// </summary>
        private void UpdateNavigationProperties()
        {
            if (_SyneNia != null)
            {
                IEnumerable<NavigationItem> navigationItems = _SyneNia.GetNavigationItems("AutoREM");

                if (navigationItems != null)
                {
                    // Test mode is read once per pass. In test mode, every step up to and
                    // including the next one counts as completed.
                    bool inTestMode = RegionContext?.CheckIfInTestMode() ?? false;
                    int currentStep = (int)CurrentStep;
                    // Index of the step after the current one. Only the item at this index sets
                    // CanAdvance.
                    int capturedStep = currentStep + 1;
                    int stepIndex = 0;
                    // Starts true so the first item depends only on its own completion.
                    bool previousCompleted = true;
                    // With no context, the wizard behaves as in silent mode: every item is enabled
                    // and advancing is always allowed.
                    bool silentModeActive = RegionContext == null || RegionContext.InSilentMode;

                    foreach (NavigationItem navigationItem in navigationItems)
                    {
                        bool completed = false;

                        if (navigationItem != null)
                        {
                            // While busy, only the current step counts as completed. The current
                            // item stays enabled only if all earlier items were completed, and
                            // every later item is disabled unless in silent mode.
                            if (IsBusy)
                                completed = stepIndex == currentStep;
                            else if (inTestMode)
                                completed = stepIndex <= capturedStep;
                            else
                            {
                                if (RegionContext != null)
                                {
                                    switch (navigationItem.NavigationID)
                                    {
                                        case "AutoREMPreparation":
                                            completed = true;
                                            break;
                                        case "AutoREMTubeCalibration":
                                            // Tube calibration becomes reachable only once power
                                            // band, measured side and device type are known, the
                                            // device is present and the measurement module has
                                            // been reported closed.
                                            completed =
                                                RegionContext.PowerBand != PowerBands.Unknown &&
                                                RegionContext.MeasuredSide != EarSide.None &&
                                                RegionContext.DeviceType != null &&
                                                IsRemDeviceConnected &&
                                                !IsRemModuleOpen;
                                            break;
                                        default:

                                            // The remaining steps depend on recorded curves, so
                                            // without a bridge they, and any unrecognized IDs,
                                            // stay incomplete.
                                            if (RegionContext.RemBridge != null)
                                            {
                                                switch (navigationItem.NavigationID)
                                                {
                                                    case "AutoREMUnaidedGain":
                                                        completed = RegionContext.RemBridge.HasCurveData(AutoRemCurveType.TubeCalibration);
                                                        break;
                                                    case "AutoREMInsertionGain":
                                                        completed = true;
                                                        break;
                                                    case "AutoREMAdjustGain":
                                                        // Either insertion-gain or aided-gain data is enough
                                                        // to reach the adjustment step.
                                                        completed = RegionContext.RemBridge.HasCurveData(AutoRemCurveType.InsertionGain) || RegionContext.RemBridge.HasCurveData(AutoRemCurveType.AidedGain);
                                                        break;
                                                }
                                            }
                                            break;
                                    }
                                }
                            }

                            if (stepIndex == capturedStep)
                                CanAdvance = silentModeActive || completed;

                            // A null item leaves completed false, so, outside silent mode, every
                            // later item is disabled as well.
                            navigationItem.IsEnabled = silentModeActive || (completed && previousCompleted);

                            // Tooltip priority: none while busy or in test mode, then the
                            // open-module message, then the unplugged message, and otherwise none.
                            if (IsBusy || inTestMode)
                                navigationItem.ToolTip = null;
                            else if (IsRemModuleOpen)
                                navigationItem.ToolTip = GetString(RunTimeStringIDs.ExecutableOpen);
                            else if (!IsRemDeviceConnected)
                                navigationItem.ToolTip = GetString(RunTimeStringIDs.DeviceUnplugged);
                            else
                                navigationItem.ToolTip = null;
                        }

                        previousCompleted = silentModeActive || completed;
                        stepIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Only records consent. The navigation itself is released by ConfirmNavigationRequest's
        /// continuation once the Close task has completed.
        /// </summary>
        private Task CloseAutoREM()
        {
            _OKToClose = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads the "PageType" navigation parameter and parses its string form into AutoREMViews.
        /// A missing context, parameter collection or value yields Undefined. If a value is present
        /// but unparsable, Enum.TryParse overwrites result with the enum's default value, and
        /// numeric text such as "3" parses to that numeric value.
        /// </summary>
        private AutoREMViews GetPageTypeParameter(NavigationContext navigationContext)
        {
            AutoREMViews result = AutoREMViews.Undefined;

            if (navigationContext?.Parameters != null)
            {
                object returnedProductName = navigationContext.Parameters["PageType"];

                if (returnedProductName != null)
                {
                    Enum.TryParse(returnedProductName.ToString(), out result);
                }
            }

            return result;
        }

        /// <summary>
        /// Chooses the close-confirmation message. On the AdjustGain step with gain curves present,
        /// applied means AppliedSides equals MeasuredSide. For example, unsaved and applied gives
        /// NotSaved, while saved and applied gives null, so no dialog appears. Before that step, or
        /// without gain curves, any tube-calibration data gives the incomplete-session message, and
        /// with no data at all the result is null.
        /// </summary>
        private ObjectName GetDialogMessage()
        {
            ObjectName dialogMessage = null;

            if (RegionContext != null && RegionContext.RemBridge != null)
            {
                if (CanSave() && (RegionContext.RemBridge.HasCurveData(AutoRemCurveType.InsertionGain) || RegionContext.RemBridge.HasCurveData(AutoRemCurveType.AidedGain)))
                {
                    bool currentSessionSidesApplied = false;

                    if (RegionContext.CachedUIValues.AppliedSides == RegionContext.MeasuredSide)
                    {
                        currentSessionSidesApplied = true;
                    }

                    if (!RegionContext.CachedUIValues.IsSaved && !currentSessionSidesApplied)
                    {
                        dialogMessage = GetString(RunTimeStringIDs.NotAppledOrSaved);
                    }
                    else if (!RegionContext.CachedUIValues.IsSaved && currentSessionSidesApplied)
                    {
                        dialogMessage = GetString(RunTimeStringIDs.NotSaved);
                    }
                    else if (RegionContext.CachedUIValues.IsSaved && !currentSessionSidesApplied)
                    {
                        dialogMessage = GetString(RunTimeStringIDs.NotApplied);
                    }
                }
                else if(RegionContext.RemBridge.HasCurveData(AutoRemCurveType.TubeCalibration))
                {
                    dialogMessage = GetString(RunTimeStringIDs.InCompleteAutoRemMessage);
                }
            }

            return dialogMessage;
        }

        /// <summary>
        /// True in test mode, or when the configuration whose name equals the device type either
        /// ignores the connection or lists a USB vendor ID matched by any connected device. The
        /// inner break leaves only the configuration loop, but result stays true. If several
        /// configurations share a name, a non-matching one is passed over and the next is tried.
        /// </summary>
        private bool CheckIfIsRemDeviceConnected()
        {
            bool result = false;

            if (RegionContext != null)
            {
                if (RegionContext.CheckIfInTestMode())
                {
                    result = true;
                }
                else if (RegionContext.DeviceType?.Name != null)
                {
                    if (_AutoREMConfiguration?.ModuleConfigurations != null)
                    {
                        foreach (ModuleConfiguration moduleConfiguration in _AutoREMConfiguration.ModuleConfigurations)
                        {
                            if (moduleConfiguration != null && moduleConfiguration.Name == RegionContext.DeviceType.Name)
                            {
                                if (moduleConfiguration.IsIgnoreConnection)
                                {
                                    result = true;
                                }
                                else if (_ConnectedDevices != null && moduleConfiguration.ModuleUSBConfigurations != null)
                                {
                                    foreach (USBDevice device in _ConnectedDevices)
                                    {
                                        foreach (ModuleUSBConfiguration moduleUSBConfiguration in moduleConfiguration.ModuleUSBConfigurations)
                                        {
                                            if (moduleUSBConfiguration != null && device.IsVendorIdMatch(moduleUSBConfiguration.VendorID))
                                            {
                                                result = true;

                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            if (result)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// A fresh lock is created because StopThread disposes the previous one. The null check
        /// keeps a second loop from starting while one is already running.
        /// </summary>
        private void StartThread()
        {
            if (_CancellationTokenSource == null)
            {
                _ProcessLock = new SafeSingleSemaphoreSlim();
                _CancellationTokenSource = new CancellationTokenSource();
                _ = Task.Run(() => RemProcessThread(_CancellationTokenSource.Token));
            }
        }

        /// <summary>
        /// Cancellation is only observed at the top of each loop iteration, so a cycle already in
        /// progress finishes its pass. Nulling the source lets StartThread start a new loop.
        /// </summary>
        private void StopThread()
        {
            if (_CancellationTokenSource != null)
            {
                _CancellationTokenSource.Cancel();
                _CancellationTokenSource.Dispose();
                _CancellationTokenSource = null;

                _ProcessLock?.Dispose();
            }
        }

        /// <summary>
        /// Runs until cancelled, polling only while an initialized view has a host but no bridge
        /// yet. Once RemBridge exists the loop idles. The UI update is awaited inside the lock, so
        /// the next poll cannot start before the previous result is applied. The first applied
        /// result clears the busy state set by the RegionContext setter.
        /// </summary>
        private async Task RemProcessThread(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                await (_ProcessLock?.Lock() ?? Task.CompletedTask);

                if (IsInitialized && RegionContext != null && RegionContext.RemHostNoah != null && RegionContext.RemBridge == null)
                {
                    bool isRemModuleOpen = await RegionContext.RemHostNoah.IsMeasurmentModuleOpen();

                    // Property changes and navigation items are updated on the UI thread at
                    // Background priority, so other queued UI work runs first.
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (IsBusy)
                        {
                            SetIsBusy(false);
                        }

                        IsRemModuleOpen = isRemModuleOpen;

                        UpdateNavigationProperties();
                    }), DispatcherPriority.Background);
                }

                _ProcessLock?.Unlock();

                // The wait between polls happens outside the lock, so StopThread or other lock
                // holders are not blocked for the 100 ms delay.
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Publishing IsBusyEvent also reaches OnIsBusy, which recomputes navigation. Main-screen
        /// navigation is locked for the whole busy period.
        /// </summary>
        private void SetIsBusy(bool isBusy)
        {
            IsBusy = isBusy;
            _EventAggregator?.GetEvent<IsBusyEvent>().Publish(new CyveZo.Fuse3.Shared.Common.EventArgs<bool>(isBusy));

            if (isBusy)
            {
                _SyneNia.DisableNavigation("MainScreenNavigation");
            }
            else
            {
                _SyneNia.EnableNavigation("MainScreenNavigation");
            }
        }

        /// <summary>
        /// Shows an informational message with only an OK button. IsNavigationTarget calls it
        /// without awaiting, so the result of the dialog is never observed.
        /// </summary>
        private async Task AutoREM()
        {
            IMessageViewParameter messageViewParameter = new MessageViewParameter()
            {
                Message = GetString(RunTimeStringIDs.AcceptanceManagerMessage),
                Thumbnail = ProgressStates.Progress,
                PositiveLabel = GetString(RunTimeStringIDs.OK),
            };

            IDialogParameters parameters = new DialogParameters
            {
                { "Title", _StringServiceManager?.GetString(RunTimeStringIDs.AutoREM) },
                { "MessageViewParameter", messageViewParameter }
            };

            await (_CyvezoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.CompletedTask);
        }

        /// <summary>
        /// Reconnecting clears _IsClosingDialogOpen, so each new disconnect can show the dialog
        /// again. The dialog appears only once per disconnect and only while the context reports a
        /// valid session. Its OK action disposes the REM session, returns to the preparation step
        /// and refreshes navigation. Without a dialog service, only the exit flag is set.
        /// </summary>
        public async Task UpdateUSBDevices(List<USBDevice> connectedDevices)
        {
            _ConnectedDevices = connectedDevices;
            IsRemDeviceConnected = CheckIfIsRemDeviceConnected();
            if (IsRemDeviceConnected)
            {
                _IsClosingDialogOpen = false;
            }
            UpdateNavigationProperties();

            if (!_IsClosingDialogOpen && !IsRemDeviceConnected && RegionContext != null && RegionContext.IsValidRemSession())
            {
                if (CyveZoDialogService != null)
                {
                    _IsClosingDialogOpen = true;

                    IMessageViewParameter messageViewParameter = new MessageViewParameter()
                    {
                        Message = GetString(RunTimeStringIDs.DeviceUnplugged),
                        Thumbnail = ProgressStates.Error,
                        PositiveLabel = GetString(RunTimeStringIDs.OK),
                        PositiveAction = async () => {  await RegionContext.DisposeREM(); _SyneNia.GetNavigationItem("AutoREMPreparation").NavigateCommand.Execute(null); UpdateNavigationProperties(); },
                        IsPositiveActionTriggeredOnCloseAction = true
                    };

                    IDialogParameters parameters = new DialogParameters
                    {
                        { "Title", GetString(RunTimeStringIDs.AutoREM) },
                        { "MessageViewParameter", messageViewParameter }
                    };

                    await CyveZoDialogService.ShowDialogAsync("MessageView", parameters);
                }
                else
                {
                    await CloseAutoREM();
                }
            }
        }

        /// <summary>
        /// When Satisfy is enabled for both ears, the message is shown without awaiting and false
        /// is returned, so Prism does not reuse this instance as the navigation target.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            if (_SatisfyHandler != null && _SatisfyHandler.IsSatisfyEnabled( EarSide.Both))
            {
                _ = AutoREM();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the Preparation step owns a running loop started through navigation, so leaving any
        /// other step leaves the loop state as it is.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (CurrentStep == AutoREMViews.Preparation)
                StopThread();
        }


        /// <summary>
        /// The step comes from the "PageType" parameter. Entering Preparation restricts access and
        /// starts polling again. Device presence and navigation are refreshed even before
        /// initialization.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (IsInitialized)
            {
                CurrentStep = GetPageTypeParameter(navigationContext);

                if (CurrentStep == AutoREMViews.Preparation)
                {
                    SetMenuAndNavigationAccess(false);
                    StartThread();
                }
            }

            IsRemDeviceConnected = CheckIfIsRemDeviceConnected();
            UpdateNavigationProperties();

        }

        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // If either active product is disconnected, or the "AutoremNoconnectionJallerix" preference
            // is set, leaving is allowed without any confirmation.
            if ((_SessionPropertiesHandler.RightActiveProduct != null && !_SessionPropertiesHandler.RightActiveProduct.IsConnected)
                || (_SessionPropertiesHandler.LeftActiveProduct != null && !_SessionPropertiesHandler.LeftActiveProduct.IsConnected)
                || (_PreferenceService?.GetValue<bool>("AutoremNoconnectionJallerix") ?? false))
            {
                SetMenuAndNavigationAccess(true);
                continuationCallback?.Invoke(true);
                // Cleared so that a consent recorded earlier cannot permit a later exit.
                _OKToClose = false;
            }
            else
            {
                // An Undefined page type means the target is not a wizard page, so the exit needs
                // confirmation. Navigation between wizard pages is allowed immediately.
                AutoREMViews pageTypeReturned = GetPageTypeParameter(navigationContext);

                if (pageTypeReturned == AutoREMViews.Undefined)
                {
                    // The continuation runs on the UI synchronization context captured here and
                    // decides the navigation from _OKToClose once Close has finished, including
                    // any dialog it showed.
                    _ = Close().ContinueWith((_) =>
                    {
                        if (_OKToClose)
                        {
                            SetMenuAndNavigationAccess(true);
                            continuationCallback?.Invoke(true);
                            _OKToClose = false;
                        }
                        else
                        {
                            continuationCallback?.Invoke(false);
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    continuationCallback?.Invoke(true);
                }
            }
        }
    }
}
