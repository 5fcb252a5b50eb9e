/*
 * Drives a full-screen screen that finds wireless hearing instruments. It subscribes to backend
 * events through the event aggregator, runs a timed detection period while showing search
 * progress, and asks the connection handler to detect instruments. Each detected device goes to a
 * discovered-devices view model, which owns the list. Communication-device events recheck the
 * device's availability and version, decide whether the AutoFit button shows, and start detection
 * automatically on the first change after initialization. One cancellation token source is shared
 * by the timed period, Search, detection and disposal, and detection only starts while that source
 * exists. The AutoFit, Continue and Back footer commands are disabled while busy, and the final
 * continue step is left to derived classes through HandleContinue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Connection;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    /// <summary>
    /// Base for the discovery screens. Subclasses must supply HandleContinue and may override
    /// IncludeHeader, HandleExit and the navigation callbacks.
    /// </summary>
    public abstract class WirelessDetectionBaseViewModel : FullScreenViewModel, INavigationAware
    {
        /// <summary>
        /// Keys passed to GetString for header, footer, dialog and tooltip text. InitializeAsync
        /// hands this whole class to AddStrings before the header and footers look any key up.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string FullScreenTitle = "8885";

            public const string InstructionalTextInstruments = "7611";

            public const string InstructionalTextInstruments_BT_A = "10504";

            public const string InstructionalTextInstruments_BT_B = "10505";

            public const string Find = "7612";

            public const string FindInformation = "7613";

            public const string Refresh = "8889";

            public const string StopInformation = "7615";

            public const string Continue = "7616";

            public const string Back = "7617";

            public const string Right = "7618";

            public const string Left = "7619";

            public const string RightInstrument = "7620";

            public const string LeftInstrument = "7621";

            public const string AssignTo = "7622";

            public const string Unassign = "7623";

            public const string Instrument = "7624";

            public const string Family = "7625";

            public const string Model = "7626";

            public const string Beep = "7627";

            public const string SerialNumber = "7628";

            public const string SerialNumberColon = "7631";

            public const string Assignment = "7629";

            public const string FoundInstruments = "7630";

            public const string SerialNumberShort = "7632";

            public const string FamilyNameShort = "7633";

            public const string ProductNameShort = "7634";

            public const string ConfigNameShort = "7635";

            public const string Close = "8888";

            public const string NoInstrumentsDiscovered = "8896";

            public const string EnsureYourHearingAidsHaveBatteries = "8897";

            public const string R = "5933";

            public const string L = "5934";

            public const string UnpairDevices = "8965";

            public const string PairDevices = "8966";

            public const string SelectDevice = "8967";

            public const string Airlink2 = "9022";

            public const string Speedlink = "830";

            public const string HiPro = "828";

            public const string NoahLink = "829";

            public const string Search = "918";

            public const string Next = "7773";

            public const string Cancel = "2190";

            public const string MobileDeviceTitle = "9699";

            public const string MobileDeviceMessage = "9700";

            public const string RebootTitle = "9733";

            public const string RebootMessage = "9734";

            public const string RebootMessageRHI = "9961";

            public const string RebootTitleRHI = "9962";

            public const string UnknownInstrument = "4034";

            public const string DeviceRechargingTitle = "9898";

            public const string DeviceRechargingMessage = "9899";

            public const string UpdateAirlink = "9810";

            public const string Update = "6733";

            public const string VerifyInstrument = "9922";

            public const string Standard = "3390";

            public const string High = "248";

            public const string Medium = "247";

            public const string Low = "246";

            public const string ChangeReceiverHint = "10350";

            public const string DetectedLeftReceiver = "10349";

            public const string DetectedRightReceiver = "10348";

            public const string PowerLevel = "10347";

            public const string ReceiverSize = "10346";

            public const string Receiver = "10345";

            public const string Type = "10344";

            public const string UnknownSide = "10355";

            public const string DetectableReceiverSideInfo = "10357";

            public const string ReceiverEnsure = "10419";

            public const string ReceiverVerify = "10420";

            public const string ReceiverDetected = "10421";

            public const string Exit = "2937";

            public const string IPhonePairWarning = "10643";

            public const string ConnectionAssistance = "8943";

            public const string ConnectionHelp = "8874";

            public const string NotSeeing = "10735";

            public const string AutoFit = "2165";

            public const string GuidedFitting = "11114";

            public const string ManualFitting = "11115";

            public const string AutoFitLessHasThan3PointsWarning = "5200";

            public const string AutoFitWarningTitle = "9257";

            public const string Yes = "874";

            public const string No = "875";

            public const string AutoFitNotAvailableTooltip = "11284";
        }

        /// <summary>
        /// Length of the detection period in milliseconds for most devices: 15000 ms is 15 s,
        /// passed to Task.Delay by HandleAllowedDetectionPeriod.
        /// </summary>
        private const int _MinimumDetectionTime = 15000;

        /// <summary>
        /// Longer 30 s period, chosen by GetMinimumDetectionTime only when the current
        /// communication device is WebLink.
        /// </summary>
        private const int _MinimumLiveAssistanceDetectionTime = 30000;

        /// <summary>
        /// Id given to the AutoFit footer item when it is created and used again to look it up in
        /// Refresh and OnEvaluateCanContinue. Creation and lookup must use the same value.
        /// </summary>
        private const string AutoFitId = nameof(AutoFitId);

        /// <summary>
        /// Id of the Continue footer item, looked up by OnEvaluateCanContinue to set its tooltip.
        /// </summary>
        private const string ContinueId = nameof(ContinueId);

        private readonly IFullContentScreenLayout _ScreenLayout;

        /// <summary>
        /// Most recent detection task. It is reset to a completed task whenever detection is
        /// stopped, so it never refers to a stopped run.
        /// </summary>
        private Task _CurrentDetectionTask = Task.CompletedTask;

        /// <summary>
        /// Last device recorded by the change handler. Starting at NotSet makes the first
        /// CommunicationDeviceChangedEvent carrying any other value count as a change.
        /// </summary>
        private CommunicationDeviceTypes _SelectedCommunicationDevice = CommunicationDeviceTypes.NotSet;

        /// <summary>
        /// Present only during a detection period. HandleAllowedDetectionPeriod creates it; it is
        /// disposed and set to null when the period ends, when Search or a failed auto-start
        /// cancels it, or on Dispose. DetectHearingInstruments starts detection only while it is
        /// non-null.
        /// </summary>
        private CancellationTokenSource? _CancellationTokenSource;

        /// <summary>
        /// Set in InitializeAsync and cleared by the first device change event, so that event
        /// starts detection exactly once.
        /// </summary>
        private bool _AutoStartSearch;

        private ProgressStates _SearchProgress;

        private ObjectName? _SearchProgressToolTip;

        private bool _IsAnyDeviceSelected;

        private bool _CanAutoFitWithSelection;

        private bool _IsBusy;

        private bool _ShowAutoFitButton;

        /// <summary>
        /// The event aggregator gives access to the backend.
        /// </summary>
        protected IEventAggregator EventAggregator { get; private set; }

        /// <inheritdoc />
        public virtual bool IncludeHeader => true;

        /// <summary>
        /// Gets the discovered devices view model.
        /// </summary>
        /// <value>ViewModel object with the discovered items</value>
        protected IDiscoveredDevicesViewModel? DiscoveredDevicesViewModel { get; private set; }

        /// <summary>
        /// Gets the connection handler.
        /// </summary>
        /// <value>The connection interface</value>
        protected IFittingAPIConnectionHandler ConnectionHandler { get; private set; }

        /// <summary>
        /// Gets the host handler.
        /// </summary>
        /// <value>The host interface.</value>
        protected IFittingAPIHostHandler HostHandler { get; private set; }

        /// <summary>
        /// Gets the presentation factory.
        /// </summary>
        /// <value>Factory that provides helper method for UI binding</value>
        protected IStatemachinePresentationFactory PresentationFactory { get; private set; }

        /// <summary>
        /// Gets the session handler.
        /// </summary>
        /// <value>
        /// Interface to work with a fitting session
        /// </value>
        protected IFittingAPISessionPropertiesHandler SessionHandler { get; private set; }

        /// <summary>
        /// Provides access to the system state manager
        /// </summary>
        /// <value>
        /// The system state service
        /// </value>
        protected ISystemStateService SystemStateService { get; private set; }

        /// <summary>
        /// SearchProgress that is shown on a toolbar next to PatientName and ConnectionState.
        /// </summary>
        public ProgressStates SearchProgress
        {
            get => _SearchProgress;
            // SearchCommand observes this property, so every change re-queries CanSearch and
            // enables or disables the Search button.
            set => SetProperty(ref _SearchProgress, value);
        }

        /// <summary>
        /// Tool tip shown for the search progress.
        /// </summary>
        public ObjectName? SearchProgressToolTip
        {
            get => _SearchProgressToolTip;
            set => SetProperty(ref _SearchProgressToolTip, value);
        }

        /// <summary>
        /// Gets the search command
        /// </summary>
        /// <value>The search command</value>
        public ICommand SearchCommand { get; private set; }

        /// <summary>
        /// Gets the connection assistance command
        /// </summary>
        /// <value>The connection assistance command</value>
        public ICommand ConnectionAssistanceCommand { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance can continue with selection.
        /// </summary>
        /// <value><see langword="true"/> if this instance can continue with selection; otherwise, <see langword="false"/>.</value>
        public bool CanContinueWithSelection
        {
            get => _IsAnyDeviceSelected;
            // Written only by OnEvaluateCanContinue. The Continue command observes this property
            // and re-evaluates CanContinue on each change.
            private set => SetProperty(ref _IsAnyDeviceSelected, value);
        }

        /// <summary>
        /// Gets a value indicating whether this instance can continue with AutoFit.
        /// </summary>
        /// <value><see langword="true"/> if this instance can continue with AutoFit; otherwise, <see langword="false"/>.</value>
        public bool CanAutoFitWithSelection
        {
            get => _CanAutoFitWithSelection;
            private set => SetProperty(ref _CanAutoFitWithSelection, value);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is busy.
        /// </summary>
        /// <value><see langword="true"/> if this instance is busy; otherwise, <see langword="false"/>.</value>
        public bool IsBusy
        {
            get => _IsBusy;
            // Set by OnContinue, HandleExit and beep status events. All three footer commands
            // observe it and are disabled while it is true.
            private set => SetProperty(ref _IsBusy, value);
        }

        /// <summary>
        /// Gets a value indicating whether user has performed connection assistance.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is connection assistance performed; otherwise, <c>false</c>.
        /// </value>
        public bool IsRequestSmartLauncher { get; private set; }

        /// <summary>
        /// A value indicating whether remote assistance session is in progress.
        /// </summary>
        public bool IsTAInSession { get; private set; }

        /// <inheritdoc/>
        public bool PerformAutoFit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the auto fit button should be shown.
        /// </summary>
        protected bool ShowAutoFitButton
        {
            get => _ShowAutoFitButton;
            set
            {
                // SetProperty returns true only when the value actually changes, so the footer
                // visibility is refreshed only then.
                if (SetProperty(ref _ShowAutoFitButton, value))
                {
                    Refresh();
                }
            }
        }
        
        /// <inheritdoc />
        protected WirelessDetectionBaseViewModel(
            IStringServiceManager stringServiceManager,
            ICyveZoDialogService cyvezoDialogService,
            IFullContentScreenLayout screenLayout,
            IEventAggregator eventAggregator,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIHostHandler hostHandler,
            IDiscoveredDevicesViewModel? discoveredDevicesViewModel,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPISessionPropertiesHandler sessionHandler,
            ISystemStateService systemStateService)
            : base(stringServiceManager, cyvezoDialogService, screenLayout)
        {
            _ScreenLayout = screenLayout;
            EventAggregator = eventAggregator;
            ConnectionHandler = connectionHandler;
            HostHandler = hostHandler;
            // The selection callback is wired only when a list view model is supplied. Many
            // methods below dereference it with ! and therefore assume it is not null.
            if (discoveredDevicesViewModel != null)
            {
                DiscoveredDevicesViewModel = discoveredDevicesViewModel;
                // Selection changes in the list call OnEvaluateCanContinue, which decides whether
                // Continue and AutoFit are available.
                DiscoveredDevicesViewModel.EvaluateCanContinueAction = OnEvaluateCanContinue;
            }

            PresentationFactory = presentationFactory;
            // OnSearch runs without being awaited through Await. ObservesProperty re-queries
            // CanSearch on each SearchProgress change, so the command is disabled during a
            // detection period.
            SearchCommand = new AnalyticsDelegateCommand(() => OnSearch().Await(), CanSearch, WirelessAutomationIds.SearchAction)
                .ObservesProperty(() => SearchProgress);
            ConnectionAssistanceCommand = new AnalyticsDelegateCommand(() => OnConnectionAssistance().Await(), WirelessAutomationIds.ConnectionAssistance);
            SessionHandler = sessionHandler;
            SystemStateService = systemStateService;
            // Read once at construction. Both footer visibility checks use this stored value.
            IsTAInSession = SessionHandler.IsTAInSession;
        }

        /// <inheritdoc />
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Arms the one-time automatic detection that OnCommunicationDeviceChangedAsync starts
            // on its next call.
            _AutoStartSearch = true;
            AddStrings(typeof(RuntimeStrings));

            // Each subscription here and the beep subscription below is undone in Dispose.
            EventAggregator.GetEvent<DeviceDetectedEvent>().Subscribe(OnDeviceDetected);
            EventAggregator.GetEvent<CommunicationDeviceAdded>().Subscribe(OnCommunicationDeviceAdded);
            EventAggregator.GetEvent<CommunicationDeviceRemoved>().Subscribe(OnCommunicationDeviceRemoved);
            EventAggregator.GetEvent<CommunicationDeviceChangedEvent>().Subscribe(OnCommunicationDeviceChanged);

            // The header with its Exit command is built only when IncludeHeader is true; derived
            // screens can override that property.
            if (IncludeHeader)
            {
                _ScreenLayout.InitializeHeader(GetString(RuntimeStrings.FullScreenTitle), new DelegateCommand(() => OnExit().Await()), GetString(RuntimeStrings.Exit), "");
            }

            // The list becomes the main content. OnDeviceDetected puts it back if something else
            // has replaced it.
            _ScreenLayout.MainContent = DiscoveredDevicesViewModel;
            _ScreenLayout.InitializePrimaryFooter(GetPrimaryFooterItems());
            _ScreenLayout.InitializeSecondaryFooter(GetSecondaryFooterItems());

            // Awaits list initialization, or a completed task when no list was supplied.
            await (DiscoveredDevicesViewModel?.InitializeAsync() ?? Task.CompletedTask);

            EventAggregator.GetEvent<BeepInProgressEvent>().Subscribe(HandleStatusChanged);

            // Started without await, so InitializeAsync returns while the period keeps running.
            // The method creates the token source before its first await, so a device change event
            // that arrives during the period can still start detection.
            HandleAllowedDetectionPeriod();
        }

        /// <summary>
        /// Checks the version of DeviceVersion.
        /// </summary>
        /// <returns>Whether the communication device version is available and valid.</returns>
        private Task<(bool, bool)> CheckCommunicationDeviceVersionAsync()
        {
            // Wireless devices ask the connection handler. The tuple is read as (success, valid)
            // by SetCommunicationDeviceStatusAsync.
            if (ConnectionHandler.IsCommunicationDeviceWireless)
            {
                return ConnectionHandler.IsWirelessCommunicationDeviceVersionValid();
            }

            bool isCommunicationDeviceOpen = ConnectionHandler.IsCommunicationDeviceOpen;
            // Non-wireless devices always report success and a valid version, so they are never
            // marked outdated here.
            return Task.FromResult((true, true));
        }

        private void OnCommunicationDeviceAdded(string obj)
        {
            // The event carries a device id. Only the currently selected device is handled and
            // other ids are ignored.
            if (ConnectionHandler.GetCurrentCommunicationDeviceId() == obj)
            {
                // The event callback is synchronous, so the async work is run through Await.
                OnCommunicationDeviceAddedAsync().Await();
            }
        }

        private async Task OnCommunicationDeviceAddedAsync()
        {
            // Availability is set first because SetCommunicationDeviceStatusAsync checks the
            // version only for an available device.
            DiscoveredDevicesViewModel!.IsCommunicationDeviceAvailable = await InitializeCommunicationDevice();
            await SetCommunicationDeviceStatusAsync();
        }

        private void OnCommunicationDeviceChanged(EventArgs<CommunicationDeviceTypes> args)
        {
            OnCommunicationDeviceChangedAsync(args).Await();
        }

        private async Task OnCommunicationDeviceChangedAsync(EventArgs<CommunicationDeviceTypes> args)
        {
            // Once auto-start has been used, switching to a different device first stops any
            // running detection. The first call after initialization stops nothing.
            if (!_AutoStartSearch && _SelectedCommunicationDevice != args.Value)
            {
                await ConnectionHandler.StopDetectionAsync();
                _CurrentDetectionTask = Task.CompletedTask;
            }

            if (_SelectedCommunicationDevice != args.Value)
            {
                DiscoveredDevicesViewModel!.IsCommunicationDeviceAvailable = await InitializeCommunicationDevice();
                // Records the handler's current device rather than args.Value. The next event is
                // compared against this stored value.
                _SelectedCommunicationDevice = ConnectionHandler.CurrentCommunicationDevice;

                await SetCommunicationDeviceStatusAsync();
            }

            // Only the first call after InitializeAsync gets here. Clearing the flag means later
            // device changes do not start detection on their own.
            if (_AutoStartSearch)
            {
                _AutoStartSearch = false;
                if (DiscoveredDevicesViewModel!.IsCommunicationDeviceAvailable && !DiscoveredDevicesViewModel.IsCommunicationDeviceOutdated)
                {
                    // DetectHearingInstruments returns a completed task if the period's token is
                    // already gone. For example, a first change arriving after the 15 s period has
                    // ended starts no detection.
                    _CurrentDetectionTask = DetectHearingInstruments();
                    await _CurrentDetectionTask;
                }
                else
                {
                    // The device is unavailable or outdated, so cancelling the token ends the
                    // detection period early and its finally block clears the progress indicator.
                    await DisposeTokenAsync(true);
                }
            }
        }

        private void OnCommunicationDeviceRemoved(string obj)
        {
            if (ConnectionHandler.GetCurrentCommunicationDeviceId() == obj)
            {
                // Removing the current device marks it unavailable and also clears the outdated
                // flag, so no stale outdated state remains for the next device.
                DiscoveredDevicesViewModel!.IsCommunicationDeviceAvailable = false;
                DiscoveredDevicesViewModel.IsCommunicationDeviceOutdated = false;
            }
        }

        private Task<bool> InitializeCommunicationDevice()
        {
            return ConnectionHandler.IsSelectedCommunicationDeviceAvailable();
        }

        /// <summary>
        /// Triggers the abstract dispose method.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c>, indicates whether the call was issued by the Dispose method.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The list view model is disposed here along with this screen.
            DiscoveredDevicesViewModel?.Dispose();

            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<DeviceDetectedEvent>().Unsubscribe(OnDeviceDetected);
                EventAggregator.GetEvent<BeepInProgressEvent>().Unsubscribe(HandleStatusChanged);
                EventAggregator.GetEvent<CommunicationDeviceAdded>().Unsubscribe(OnCommunicationDeviceAdded);
                EventAggregator.GetEvent<CommunicationDeviceRemoved>().Unsubscribe(OnCommunicationDeviceRemoved);
                EventAggregator.GetEvent<CommunicationDeviceChangedEvent>().Unsubscribe(OnCommunicationDeviceChanged);
            }

            // Uses the synchronous variant because Dispose cannot await. Cancelling ends any
            // running period's delay.
            DisposeToken(true);
        }

        /// <summary>
        /// Called when [navigated to].
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The "Context" parameter is passed on only if it is an IFuseContext; otherwise, or
            // with no navigation context, the list receives null.
            DiscoveredDevicesViewModel!.SetContext(navigationContext?.Parameters["Context"] as IFuseContext);
        }

        /// <summary>
        /// Determines whether [is navigation target] [the specified navigation context].
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        /// <returns>A value indicating whether navigation is target or not.</returns>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext) => true;

        /// <summary>
        /// Called when [navigated from].
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Publishes SearchForHiEvent true, shows progress and waits the minimum detection time. If
        /// the wait completes, the token is disposed without cancelling, which closes the window in
        /// which DetectHearingInstruments starts detection. Cancellation by Search, a failed
        /// auto-start or Dispose makes Task.Delay throw into the empty catch. The finally block
        /// then always resets progress, lets the list evaluate its results, updates the tooltip and
        /// publishes false.
        /// </summary>
        private async Task HandleAllowedDetectionPeriod()
        {
            // An existing source is reused, so a second call while a period runs shares its token.
            _CancellationTokenSource ??= new CancellationTokenSource();
            EventAggregator.GetEvent<SearchForHiEvent>().Publish(true);
            SearchProgress = ProgressStates.Progress;
            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the property updates in
                // finally run there.
                await Task.Delay(GetMinimumDetectionTime(), _CancellationTokenSource.Token).ConfigureAwait(true);
                await DisposeTokenAsync(false);
            }
            catch
            {
            }
            finally
            {
                SearchProgress = ProgressStates.None;
                DiscoveredDevicesViewModel!.EvaluateDevicesDiscovered();
                UpdateProgressToolTip();
                EventAggregator.GetEvent<SearchForHiEvent>().Publish(false);
            }
        }

        private void UpdateProgressToolTip()
        {
            // Example: if the left side has UnpairingRequired and the right side has no error, the
            // tooltip still uses MobileDeviceMessage.
            var rightInstrument = DiscoveredDevicesViewModel!.GetDiscoveredItemErrorForSide(EarSide.Right);
            var leftInstrument = DiscoveredDevicesViewModel.GetDiscoveredItemErrorForSide(EarSide.Left);
            if (leftInstrument?.DeviceError == DeviceError.UnpairingRequired || rightInstrument?.DeviceError == DeviceError.UnpairingRequired)
            {
                SearchProgressToolTip = GetString(RuntimeStrings.MobileDeviceMessage);
            }
            else
            {
                SearchProgressToolTip = GetString(RuntimeStrings.InstructionalTextInstruments);
            }
        }

        private int GetMinimumDetectionTime()
        {
            // WebLink gives 30000 ms. Every other device type, including NotSet, gives 15000 ms.
            if (ConnectionHandler.CurrentCommunicationDevice == CommunicationDeviceTypes.WebLink)
            {
                return _MinimumLiveAssistanceDetectionTime;
            }

            return _MinimumDetectionTime;
        }

        private bool CanSearch()
        {
            // Search is disabled while a detection period shows progress and enabled again once
            // its finally block resets the state to None.
            return SearchProgress != ProgressStates.Progress;
        }

        private async Task OnSearch()
        {
            CyveZoLogger.Instance.Log("Workflow:: Wireless discovery screen - Search");
            // Cancels any running period first; that period's finally block then resets progress
            // and publishes SearchForHiEvent false.
            if (_CancellationTokenSource != null)
            {
                await DisposeTokenAsync(true);
            }

            // Not awaited. It creates a new token synchronously before the check below, so
            // DetectHearingInstruments sees a token and requests detection.
            HandleAllowedDetectionPeriod();
            if (DiscoveredDevicesViewModel!.IsCommunicationDeviceAvailable && !DiscoveredDevicesViewModel.IsCommunicationDeviceOutdated)
            {
                // Stops the previous detection run before starting a new one.
                await ConnectionHandler.StopDetectionAsync();
                _CurrentDetectionTask = Task.CompletedTask;
                _CurrentDetectionTask = DetectHearingInstruments();
                await _CurrentDetectionTask.ConfigureAwait(false);
            }
            else
            {
                // The device is unusable, so the new period shows progress for 1 s and is then
                // cancelled, which clears the indicator.
                await Task.Delay(1000);
                await DisposeTokenAsync(true);
            }
        }

        private async Task SetCommunicationDeviceStatusAsync()
        {
            // Only an available device is checked, so for an unavailable device ShowAutoFitButton
            // keeps its previous value.
            if (DiscoveredDevicesViewModel!.IsCommunicationDeviceAvailable)
            {
                var (success, isCommunicationDeviceValid) = await CheckCommunicationDeviceVersionAsync();
                if (success == false)
                {
                    // A failed check marks the device unavailable and leaves the outdated flag as
                    // it was.
                    DiscoveredDevicesViewModel!.IsCommunicationDeviceAvailable = false;
                }
                else
                {
                    DiscoveredDevicesViewModel.IsCommunicationDeviceOutdated = !isCommunicationDeviceValid;
                }

                // AutoFit is shown only outside a fitting session, outside AutoFit, and when the
                // device last recorded by the change handler is not WebLink. The setter refreshes
                // the footer when the value changes.
                ShowAutoFitButton = !SystemStateService.IsInFittingSession
                                    && !SessionHandler.IsInAutoFit
                                    && _SelectedCommunicationDevice != CommunicationDeviceTypes.WebLink;
            }
        }

        private async Task OnConnectionAssistance()
        {
            CyveZoLogger.Instance.Log("Workflow:: Wireless discovery screen - Connection Assistance");
            var parameters = new DialogParameters { { "Title", GetString(RuntimeStrings.ConnectionHelp) } };
            // Without a dialog service the result is None, so OnConnectionAssistanceClosed does
            // nothing.
            var result = await (CyveZoDialogService?.ShowDialogAsync("ConnectionAssistanceDialog", parameters) ?? Task.FromResult(new DialogResult(ButtonResult.None) as IDialogResult));
            await OnConnectionAssistanceClosed(result);
        }

        private async Task OnConnectionAssistanceClosed(IDialogResult? dialogResult)
        {
            // Only Yes records the request and exits the screen. Any other result keeps the user
            // here.
            if (dialogResult?.Result == ButtonResult.Yes)
            {
                IsRequestSmartLauncher = true;
                await OnExit();
            }
        }

        private Task DetectHearingInstruments()
        {
            // Detection is requested only while a period token exists. Otherwise a completed task
            // is returned and nothing is detected.
            if (_CancellationTokenSource != null)
            {
                return ConnectionHandler.DetectHearingInstrumentsAsync();
            }

            return Task.CompletedTask;
        }

        private Task OnAutoFitWarningClosed(IDialogResult dialogResult)
        {
            // Yes turns on PerformAutoFit before continuing. Any other result, including None when
            // there is no dialog service, leaves the screen unchanged.
            if (dialogResult.Result == ButtonResult.Yes)
            {
                PerformAutoFit = true;
                return OnContinue();
            }

            return Task.CompletedTask;
        }

        private async Task PromptAutoFitCurveCountWarning()
        {
            CyveZoLogger.Instance.Log("Workflow:: Wireless discovery screen - Autofit audiogram insufficient curves prompt");
            // The answer is handled by OnAutoFitWarningClosed, which proceeds only on
            // ButtonResult.Yes.
            IMessageViewParameter parameter = new MessageViewParameter
            {
                Message = GetString(RuntimeStrings.AutoFitLessHasThan3PointsWarning),
                Thumbnail = ProgressStates.Error,
                PositiveLabel = GetString(RuntimeStrings.Yes),
                NeutralLabel = GetString(RuntimeStrings.No)
            };

            var parameters = new DialogParameters
            {
                { "Title", GetString(RuntimeStrings.AutoFitWarningTitle) },
                { "MessageViewParameter", parameter }
            };
            var result = await (CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.FromResult(new DialogResult(ButtonResult.None) as IDialogResult));
            await OnAutoFitWarningClosed(result);
        }

        private async Task AutoFit()
        {
            // With too few audiogram curve points the user is asked first, and continuing then
            // depends on the answer.
            if (SessionHandler.HasValidMainCurvePoints() == false)
            {
                await PromptAutoFitCurveCountWarning();
                return;
            }

            PerformAutoFit = true;
            await OnContinue();
        }

        /// <summary>
        /// The async lambda is wrapped in a Func and invoked at once, giving a Task that callers
        /// can await.
        /// </summary>
        private Task OnContinue() => new Func<Task>(async () =>
        {
            // Setting IsBusy first disables all three footer commands, so a second press cannot
            // start another continue.
            IsBusy = true;
            CyveZoLogger.Instance.Log("Workflow:: after IsBusy = true");
            DiscoveredDevicesViewModel!.HandleContinue(); // Continue in parallel with backend actions 
            CyveZoLogger.Instance.Log("Workflow:: after DiscoveredDevicesViewModel.HandleContinue()");
            // ConfigureAwait(false) means the rest of the method, including HandleContinue, may
            // resume off the captured context.
            await ConnectionHandler.StopDetectionAsync().ConfigureAwait(false);
            CyveZoLogger.Instance.Log("Workflow:: after ConnectionHandler.StopDetectionAsync()");
            await HandleContinue();
        }).Invoke();

        /// <summary>
        /// Logic to handle continue
        /// </summary>
        protected abstract Task HandleContinue();

        /// <summary>
        /// Continue is enabled only when OnEvaluateCanContinue allows it and nothing is busy.
        /// </summary>
        private bool CanContinue() => CanContinueWithSelection && !IsBusy;

        /// <summary>
        /// AutoFit is enabled only when the selection allows AutoFit and nothing is busy.
        /// </summary>
        private bool CanAutoFit() => CanAutoFitWithSelection && !IsBusy;

        private async Task OnExit()
        {
            // Derived exit logic runs before detection is stopped. The default HandleExit marks
            // the screen busy.
            await HandleExit();
            await ConnectionHandler.StopDetectionAsync();
        }

        /// <summary>
        /// Override this method to handle additional logic for exit
        /// </summary>
        protected virtual Task HandleExit()
        {
            // Marking the screen busy disables Back, Continue and AutoFit; nothing in this class
            // resets IsBusy after exit.
            IsBusy = true;
            return Task.CompletedTask;
        }

        private bool CanExit() => !IsBusy;

        /// <summary>
        /// Refreshes AutoFit and Continue buttons
        /// </summary>
        protected void Refresh()
        {
            // Applies to the AutoFit footer item the same visibility rule used when it was created
            // in GetPrimaryFooterItems.
            var autoFitButton = _ScreenLayout.GetFooterItem(AutoFitId, false);
            if (autoFitButton != null)
            {
                autoFitButton.IsVisible = !IsTAInSession && ShowAutoFitButton;
            }
        }

        private void OnEvaluateCanContinue(bool isAnySelected)
        {
            if (isAnySelected)
            {
                CyveZoLogger.Instance.Log("Workflow:: Instrument selected in Wireless discovery screen");
            }
            else
            {
                CyveZoLogger.Instance.Log("Workflow:: Instrument unselected in Wireless discovery screen");
            }

            // Example: with something selected and neither side Flex, both flags are true. With a
            // Flex device on the left, AutoFit becomes false.
            CanContinueWithSelection = isAnySelected;
            var isLeftFlex = DiscoveredDevicesViewModel?.IsFlexDevice(EarSide.Left) ?? false;
            var isRightFlex = DiscoveredDevicesViewModel?.IsFlexDevice(EarSide.Right) ?? false;
            CanAutoFitWithSelection = CanContinueWithSelection && !isLeftFlex && !isRightFlex;
            // During an AutoFit session Continue follows AutoFit, so a Flex selection also blocks
            // Continue.
            if (SessionHandler.IsInAutoFit)
            {
                CanContinueWithSelection = CanAutoFitWithSelection;
            }
            
            // The AutoFit tooltip is empty when AutoFit is allowed. The tooltip shows on the
            // disabled button only when Continue is possible.
            var autoFitButton = _ScreenLayout.GetFooterItem(AutoFitId, false);
            (autoFitButton as BindableFrameworkElementViewModel)!.ToolTip = CanAutoFitWithSelection ? string.Empty : GetString(RuntimeStrings.AutoFitNotAvailableTooltip);
            (autoFitButton as BindableFrameworkElementViewModel)!.ToolTipServiceShowOnDisabled = CanContinueWithSelection;
            // The Continue tooltip shows on the disabled button only in an AutoFit session where
            // something is selected but Continue is blocked.
            var continueButton = _ScreenLayout.GetFooterItem(ContinueId, false);
            (continueButton as BindableFrameworkElementViewModel)!.ToolTip = CanContinueWithSelection ? string.Empty : GetString(RuntimeStrings.AutoFitNotAvailableTooltip);
            (continueButton as BindableFrameworkElementViewModel)!.ToolTipServiceShowOnDisabled = SessionHandler.IsInAutoFit && !CanContinueWithSelection && isAnySelected;
        }

        private void OnDeviceDetected(EventArgs<IDeviceInformation> e)
        {
            // Restores the list as main content before the device is added.
            if (_ScreenLayout.MainContent is not IDiscoveredDevicesViewModel)
            {
                _ScreenLayout.MainContent = DiscoveredDevicesViewModel;
            }

            CyveZoLogger.Instance.Log("DetectedDevice::" + e.Value!.SerialNumber + " received in viewmodel", Category.Exception);
            // The item is added asynchronously through Await because the event callback is
            // synchronous.
            DiscoveredDevicesViewModel!.AddDiscoveredItem(e?.Value).Await();
        }

        private void HandleStatusChanged(bool isBeepInProgress)
        {
            // A beep in progress marks the screen busy and disables the footer commands until a
            // false status arrives.
            IsBusy = isBeepInProgress;
        }

        private IList<IBindableUIElementViewModel> GetPrimaryFooterItems()
        {
            IList<IBindableUIElementViewModel> primaryFooterItems = new List<IBindableUIElementViewModel>();
            // The AutoFit command re-evaluates CanAutoFit whenever CanAutoFitWithSelection or
            // IsBusy changes.
            IBindableUIElementViewModel footerItem = PresentationFactory.CreateFooterItem(new DelegateCommand(() => AutoFit().Await(), CanAutoFit)
                                        .ObservesProperty(() => CanAutoFitWithSelection)
                                        .ObservesProperty(() => IsBusy),
                                    GetString(RuntimeStrings.AutoFit),
                                    null, AutoFitId);
            // ShowAutoFitButton starts false, so the button stays hidden until
            // SetCommunicationDeviceStatusAsync decides otherwise.
            footerItem.IsVisible = !IsTAInSession && ShowAutoFitButton;
            primaryFooterItems.Add(footerItem);
            // The Continue button is the primary footer button and observes the same two kinds of
            // state.
            footerItem = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnContinue().Await(), CanContinue)
                                            .ObservesProperty(() => CanContinueWithSelection)
                                            .ObservesProperty(() => IsBusy),
                                        GetString(RuntimeStrings.Continue),
                                        null, ContinueId, "", FooterButtonType.Primary);
            primaryFooterItems.Add(footerItem);
            // Building the primary footer sets the session's GpsState to Guided whenever
            // InitializeAsync runs.
            SessionHandler.GpsState = GpsState.Guided;
            return primaryFooterItems;
        }

        private void OnGpsComboBoxViewModelSelectionChanged(IBindableComboBoxViewModel<IBindableContentControlViewModel<GpsState>> obj)
        {
            // Copies the content of the selected combo box item into the session's GpsState.
            SessionHandler.GpsState = obj.SelectedItem.Content;
        }

        private IList<IBindableUIElementViewModel> GetSecondaryFooterItems()
        {
            IList<IBindableUIElementViewModel> secondaryFooterItems = new List<IBindableUIElementViewModel>();
            // Back runs the same exit path as the header's Exit command and is disabled while
            // busy.
            IBindableUIElementViewModel footerItem = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnExit().Await(), CanExit)
                                        .ObservesProperty(() => IsBusy),
                                    GetString(RuntimeStrings.Back),
                                    null, null, "", FooterButtonType.Secondary);
            secondaryFooterItems.Add(footerItem);
            return secondaryFooterItems;
        }

        /// <summary>
        /// Synchronous counterpart of DisposeTokenAsync, used by Dispose.
        /// </summary>
        private void DisposeToken(bool isCancel)
        {
            if (_CancellationTokenSource != null)
            {
                if (isCancel)
                {
                    // Cancelling before disposing lets a pending detection-period delay end
                    // through its catch.
                    _CancellationTokenSource.Cancel();
                }

                _CancellationTokenSource.Dispose();
                // Null marks that no period is active, so DetectHearingInstruments starts nothing
                // and the next HandleAllowedDetectionPeriod creates a new source.
                _CancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Passing false, as when a period ends normally, only disposes the source. Passing true
        /// first cancels it with CancelAsync.
        /// </summary>
        private async Task DisposeTokenAsync(bool isCancel)
        {
            if (_CancellationTokenSource != null)
            {
                if (isCancel)
                {
                    await _CancellationTokenSource.CancelAsync();
                }

                _CancellationTokenSource.Dispose();
                _CancellationTokenSource = null;
            }
        }
    }
}
