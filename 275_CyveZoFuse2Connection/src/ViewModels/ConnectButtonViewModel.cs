/*
 * Drives a connect button. It builds the button's layout and a command whose availability follows
 * the CanConnect flag. When pressed, it logs where the request came from and publishes a
 * connection request rather than connecting itself. Initialize subscribes to connection, product,
 * teleaudiology, pause, termination and access-change events. Most handlers funnel into
 * UpdateCanConnect, which combines the hearing instrument connection state, the TA session and
 * live assistance flags, the session's modify permission, the pause flag and the access flag.
 * Dispose unsubscribes the same handlers.
 */
using System;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Connection;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Extensions;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class ConnectButtonViewModel : CyveZo.Fuse3.Presentation.BaseViewModel, IConnectButtonViewModel
    {
        #region RuntimeStrings

        /// <summary>
        /// Identifiers handed to AddStrings in Initialize and resolved with GetString; the shown
        /// text comes from the string service.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Connect = "2182";
            public const string UpdateAirlink = "9810";
        }

        #endregion

        #region  Fields

        private readonly IBindableFactory _BindableFactory;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IConnectionInvoker _ConnectionInvoker;
        private readonly IComponentFactory _ComponentFactory;
        private readonly ISystemStateService _SystemStateService;
        private readonly ICyveZoLogger _Logger;
        /// <summary>
        /// Set while a teleaudiology session is in progress, so the end of that session can be
        /// recognised and CanConnect forced back to true once.
        /// </summary>
        private bool _IsLiveAssistanceStarted;
        /// <summary>
        /// True only when the teleaudiology view model reports both a connected session and a
        /// simulate request; UpdateCanConnect consults it while a TA session is active.
        /// </summary>
        private bool _IsLiveAssistanceConnected;
        /// <summary>
        /// Taken from IsTAInSession on a pause event and cleared on connection termination; while
        /// set, the button stays disabled.
        /// </summary>
        private bool _IsPauseViewModel;
        /// <summary>
        /// Snapshot of SessionHandler.IsTAInSession, refreshed on teleaudiology events so that a
        /// change can be detected by comparison.
        /// </summary>
        private bool _IsTaInSession;
        /// <summary>
        /// Starts true, so the command can execute before the first UpdateCanConnect; every write
        /// goes through the CanConnect setter so the command is notified.
        /// </summary>
        private bool _CanConnect = true;
        /// <summary>
        /// Mirrors the latest navigation and controls access value and starts true, so access is
        /// assumed until an event says otherwise.
        /// </summary>
        private bool _IsEnabled = true;

        #endregion

        #region Properties

        public IEventAggregator EventAggregator { get; }
        public IFittingAPISessionPropertiesHandler SessionHandler { get; }
        public IBindableButtonViewModel<ILayoutViewModel> ConnectAction { get; }

        /// <summary>
        /// SetProperty raises a change only when the value differs, and the command's
        /// ObservesProperty turns that change into a CanExecute re-query.
        /// </summary>
        public bool CanConnect
        {
            get => _CanConnect;
            private set => SetProperty(ref _CanConnect, value);
        }

        #endregion

        #region Constructor

        public ConnectButtonViewModel(IStringServiceViewModel stringServiceViewModel, IBindableFactory bindableFactory, IFittingAPIConnectionHandler connectionHandler,IEventAggregator eventAggregator, ICyveZoLogger logger, IFittingAPISessionPropertiesHandler sessionHandler, IConnectionInvoker connectionInvoker, IComponentFactory componentFactory, ISystemStateService systemStateService, ICyveZoDialogService cyvezoDialogService) : base(stringServiceViewModel, cyvezoDialogService)
        {
            _BindableFactory = bindableFactory;
            _ConnectionHandler = connectionHandler;
            EventAggregator = eventAggregator;
            SessionHandler = sessionHandler;
            _ConnectionInvoker = connectionInvoker;
            _ComponentFactory = componentFactory;
            _SystemStateService = systemStateService;
            _Logger = logger;
            // The button wrapper exists from construction, but Initialize fills in its content and
            // command.
            ConnectAction = _BindableFactory.CreateBindableButtonViewModel<ILayoutViewModel>();
        }

        #endregion
        #region Initialization

        public override void Initialize()
        {
            base.Initialize();
            SubscribeToEvents();
            // Strings are added before InitializeConnectAction, which reads the connect caption
            // through GetString.
            AddStrings(typeof(RuntimeStrings));
            // Captured before the first UpdateCanConnect, so the TA branch there sees the current
            // state and the first teleaudiology event has something to compare against.
            _IsTaInSession = SessionHandler.IsTAInSession;
            InitializeConnectAction();
            // Runs after the command exists, so the first computed CanConnect reaches the command
            // through ObservesProperty.
            UpdateCanConnect();
        }

        #endregion

        #region Automation

        /// <summary>
        /// Set the AutomationId for the control and the command
        /// </summary>
        /// <param name="id"></param>
        public void SetAutomationId(string id)
        {
            // The command keeps its own automation ID for analytics, so both are updated; for any
            // other command type the cast yields null and the second update is skipped.
            ConnectAction.AutomationId = id;
            ((ConnectAction.Command as AnalyticsDelegateCommand))?.UpdateAutomationId(id);
        }

        #endregion

        #region Event Subscribing

        /// <summary>
        /// Subscribe to the events used to determine which state the model is in
        /// </summary>
        private void SubscribeToEvents()
        {
            EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
            EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductCleared);
            EventAggregator.GetEvent<TeleaudiologySessionEvent>().Subscribe(OnTeleaudiologySession);
            EventAggregator.GetEvent<ConnectionCancelled>().Subscribe(OnConnectionCancelled);
            EventAggregator.GetEvent<PauseViewModelUpdatesEvent>().Subscribe(OnPauseViewModelUpdates);
            EventAggregator.GetEvent<ConnectionTerminatedEvent>().Subscribe(OnResumeViewModelUpdates);
            EventAggregator.GetEvent<NavigationAndControlsAccessChangedEvent>().Subscribe(OnNavigationAndControlsAccessChanged);
        }

        /// <summary>
        /// Unsubscribe to the events used to determine which state the model is in
        /// </summary>
        private void UnsubscribeToEvents()
        {
            EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
            EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductCleared);
            EventAggregator.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(OnTeleaudiologySession);
            EventAggregator.GetEvent<ConnectionCancelled>().Unsubscribe(OnConnectionCancelled);
            EventAggregator.GetEvent<PauseViewModelUpdatesEvent>().Unsubscribe(OnPauseViewModelUpdates);
            EventAggregator.GetEvent<ConnectionTerminatedEvent>().Unsubscribe(OnResumeViewModelUpdates);
            EventAggregator.GetEvent<NavigationAndControlsAccessChangedEvent>().Unsubscribe(OnNavigationAndControlsAccessChanged);
        }
        #endregion
        #region Initializations

        /// <summary>
        /// Setup the connect action. This is the 'action' portion of the connect state
        /// </summary>
        private void InitializeConnectAction()
        {
            ConnectAction.Content = _ComponentFactory.CreateLayoutViewModel();
            ConnectAction.Content.IsThumbnailSizeRestrictedToTitle = true;
            ConnectAction.Content.ThumbnailTitleSpacing = MaterialAllSizes.Small;
            ConnectAction.Content.Title.Text = GetString(RuntimeStrings.Connect);
            ConnectAction.Content.Title.FontForeground = PresentationBrush.Primary;
            ConnectAction.Content.Title.TextTrimming = TextTrimming.None;
            ConnectAction.Content.Title.TextWrapping = TextWrapping.Wrap;
            ConnectAction.IsContentBoundToToolTip = true;
            // CanExecute reads CanConnect and is re-queried whenever CanConnect changes; the
            // parameters function is evaluated lazily, attaching the current communication device
            // name to the analytics entry.
            ConnectAction.Command = new AnalyticsDelegateCommand(OnConnectionRequested,
                () => CanConnect, ConnectionAutomationIds.ConnectAction, Category.Workflow,
                parameters: null, parametersFunction: AnalyticsExtensions.CreateParametersFunction(() => _ConnectionHandler?.CurrentCommunicationDevice.ToString())).ObservesProperty(() => CanConnect);
            ConnectAction.AutomationId = ConnectionAutomationIds.ConnectAction;
        }
        #endregion
        #region Event handlers

        /// <summary>
        /// Logs the connect request and publishes a request for a connection
        /// </summary>
        private void OnConnectionRequested()
        {
            // Only the log text differs between the launch pad and the sidebar; in both cases the
            // connection itself is left to whoever handles RequestConnectionEvent.
            if(_SystemStateService.IsInLaunchPad)
            {
                _Logger.Log("Workflow:: Smart Launcher - Connect", Category.Workflow);
            }
            else
            {
                _Logger.Log("Workflow:: Sidebar - Connect", Category.Workflow);
            }
            EventAggregator.GetEvent<RequestConnectionEvent>().Publish();
        }

        private Task ShowCommunicationDeviceUpdateNeeded()
        {
            var parameters = new DialogParameters
            {
                { "Title", GetString("9810") },
                {"DialogContext", true }
            };
            // A missing dialog service yields a completed task rather than null, so awaiting the
            // result never meets a null task.
            return CyveZoDialogService?.ShowDialogAsync("AirlinkUpdateNeededDialog", parameters, true) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Callback for a teleaudiology session event. Updates the live assistance state and the CanConnect flag
        /// </summary>
        /// <param name="e"></param>
        private void OnTeleaudiologySession(ITeleAudiologyViewModel e)
        {
            // The TA flag is refreshed before the null check, so even a null payload keeps
            // _IsTaInSession current; taSessionChanged remembers whether it flipped.
            var taSessionChanged = !_IsTaInSession.Equals(SessionHandler.IsTAInSession);

            if (taSessionChanged)
            {
                _IsTaInSession = SessionHandler.IsTAInSession;
            }

            if (e is null) return;
            // Example: a connected session without a simulate request gives false, which keeps the
            // button disabled while a TA session is active and no instruments are connected.
            _IsLiveAssistanceConnected = e.IsSessionConnected && e.SimulateRequested;
            
            // While a session is in progress, the flag is recomputed on every event and the
            // started marker is set so the session's end can be recognised.
            if (e.IsSessionInProgress)
            {
                UpdateCanConnect();
                if(!_IsLiveAssistanceStarted)
                {
                    _IsLiveAssistanceStarted = true;
                }
            }
            else
            {
                if (_IsLiveAssistanceStarted)
                {
                    // Ending a started session forces CanConnect to true directly, bypassing the
                    // connection, permission, pause and access checks in UpdateCanConnect.
                    _IsLiveAssistanceStarted = false;
                    CanConnect = true;
                }
                else
                {
                    // With no session started before or now, a recompute happens only if the TA
                    // flag flipped, so repeated idle events leave CanConnect alone.
                    if (taSessionChanged)
                    {
                        UpdateCanConnect();
                    }
                }
            }
        }

        /// <summary>
        /// Callback for a product has been cleared on either side.
        /// </summary>
        private void OnProductCleared(EventArgs<EarSide> e)
        {
            UpdateCanConnect();
        }

        /// <summary>
        /// Callback for a connection status changed event
        /// </summary>
        /// <param name="e"></param>
        private void OnConnectionStatusChanged(EarSide e)
        {
            UpdateCanConnect();
        }

        /// <summary>
        /// Callback for a connection cancelled event. This will move the model back to the connect state
        /// </summary>
        /// <param name="e"></param>
        private void OnConnectionCancelled(EventArgs e)
        {
            // Cancelling sets CanConnect to true without consulting UpdateCanConnect, returning
            // the button to its connect state.
            _Logger.Log("Workflow:: Connection cancelled", Category.Workflow);
            CanConnect = true;
        }
        #endregion
        #region View updating

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing stops the event aggregator from calling these handlers after disposal,
            // and IsInitialized is reset to match.
            base.Dispose(disposing);
            UnsubscribeToEvents();
            IsInitialized = false;
        }

        /// <summary>
        /// Updates the CanConnect flag that dictates whether the connect button is enabled or not
        /// </summary>
        protected void UpdateCanConnect()
        {
            // Example: a binaural connection makes canConnect false whatever the TA state; with
            // nothing connected and a TA session active, it follows _IsLiveAssistanceConnected.
            var canConnect = !HearingInstrumentsConnected();
            // Communication devices have been connected but how about the TA session? ie have both HI's been connected.
            // We should only disable the CanConnect flag when both are connected.
            if (canConnect && _IsTaInSession)
            {
                canConnect = _IsLiveAssistanceConnected;
            }
            // The session must also allow modification, with no pause and with access granted; any
            // one of these failing disables the button.
            CanConnect = SessionHandler.CanModifySession && canConnect && !_IsPauseViewModel && _IsEnabled;
        }
        #endregion
        #region Helper methods

        /// <summary>
        /// The hearing instruments count as connected when both sides are connected,
        /// or when one side is connected and the opposite side has no active product
        /// </summary>
        private bool HearingInstrumentsConnected()
        {
            // Example: only the right side is connected and no left product is active, so true is
            // returned; with an active left product, false is returned and connecting stays
            // possible for the other side.
            return _ConnectionHandler.ConnectedSide.IsBinaural() ||
                (_ConnectionHandler.ConnectedSide.IsMonaural() &&
                    ((_ConnectionHandler.ConnectedSide.ReturnOppositeSide() == EarSide.Left &&
                        SessionHandler.LeftActiveProduct == null) ||
                    (_ConnectionHandler.ConnectedSide.ReturnOppositeSide() == EarSide.Right &&
                        SessionHandler.RightActiveProduct == null)));
        }
        #endregion
        #region Pause View Model updates
        /// <summary>
        /// Wired to ConnectionTerminatedEvent: the pause is lifted unconditionally and CanConnect
        /// is recomputed.
        /// </summary>
        private void OnResumeViewModelUpdates()
        {
            _IsPauseViewModel = false;
            UpdateCanConnect();
        }

        private void OnPauseViewModelUpdates(bool obj)
        {
            // The payload is ignored; a pause only blocks the button while a TA session is active,
            // and a pause event outside a session clears an earlier pause.
            _IsPauseViewModel = SessionHandler.IsTAInSession;
            UpdateCanConnect();
        }
        private void OnNavigationAndControlsAccessChanged(bool access)
        {
            // The value is stored rather than applied once, so recomputations triggered by other
            // events keep honouring it.
            _IsEnabled = access;
            UpdateCanConnect();
        }

        #endregion
    }
}
