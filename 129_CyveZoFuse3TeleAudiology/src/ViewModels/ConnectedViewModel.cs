/*
 * Runs a live tele-audiology call once the video session is up. It relays data between the patient
 * app, reached through OpenTok session signals, and the locally connected hearing instruments,
 * reached through the fitting connection handler. Incoming signals, remote-channel status events
 * and command replies all feed UpdateWeblinkStatus, a single state machine that stores the status,
 * publishes the session event and runs that status's side effect, often by moving on to the next
 * status. Outgoing commands are tracked as one active command whose reply is matched by request
 * id, with a background timer that reports a timeout if no reply arrives. A separate stats loop
 * polls network quality about every ten seconds. Most work runs only while the session is docked,
 * and teardown in Dispose runs only when it is both docked and closing.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using CefSharp;
using CefSharp.Wpf;

using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;

using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.TeleAudiology;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.TeleAudiology.Common;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.TeleAudiology.MoveToDLL;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.OpenTok.Signals;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using DataReceivedEventArgs = CyveZo.XPlatform.RemoteCommunication.Contracts.DataReceivedEventArgs;

using Unity.Resolution;

using CommandType = CyveZo.XPlatform.OpenTok.Signals.CommandType;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed partial class ConnectedViewModel : CallBaseViewModel, IConnectedViewModel, ITeleAudiologyViewModel
    {
        /// <summary>
        /// Ids passed to GetString to look up display text. Close and OK share one id, as do
        /// ConnectDevicesTitle and SelectDevicesTitle, so each pair resolves to the same string.
        /// </summary>
        internal static class RunTimeStringIDs
        {

            public const string Airlink1NotSupported = "9740";

            public const string Airlink2NotInitialized = "10422";

            public const string Airlink2UpdateNeeded = "10410";

            public const string AppDemoMode = "10383";

            public const string AppJALLERIXNotCompatible = "10384";

            public const string AppVersion = "10382";

            public const string Authenticating = "10604";

            public const string Calling = "10605";

            public const String CallingError = "10608";

            public const string Cancel = "2190";

            public const string Close = "2874";

            public const string Connect = "7601";

            public const string ConnectDevicesMessage = "10638";

            public const string ConnectDevicesTitle = "10430";



            public const string Connected = "8406";

            public const string Connecting = "10368";

            public const string DoNotShowAgain = "10658";

            public const string JALLERIXVersion = "10381";

            public const string Information = "5038";

            public const string LiveAssistEndSessionTitle = "10594";

            public const string NoConnectedHearingInstruments = "10464";

            public const string NoInternetConnection = "10633";

            public const string OK = "2874";



            public const string PatientAudioOff = "10361";

            public const string PatientDisconnected = "10628";

            public const string PatientUnavailable = "10606";

            public const string PatientVideoOff = "10360";

            public const string PermissionsDenied = "10607";

            public const string RatatoskHandShakeTimeout = "10387";

            public const string Retry = "6756";

            public const string SaveFailed = "10465";

            public const string SelectDevicesTitle = "10430";

            public const string Simulate = "7716";

            public const string Undock = "10362";

            public const string UndockTitle = "10194";

            public const string PoorNetworkQuality = "10695";

            public const string Error = "8352";

            public const string HandoverBLEError = "10389";

            public const string RebootFailed = "10466";

        }

        /// <summary>
        /// Seconds the HandoverBLE command may wait for its reply. StartThead turns this into 30000
        /// ms, and on expiry ThreadFinished moves the status to HandoverBLEError, which opens a
        /// retry dialog.
        /// </summary>
        private const int _HandoverBLETimeoutInSeconds = 30;

        /// <summary>
        /// Seconds allowed for the TakeBackBLEConnection reply, 120000 ms on the timer. On expiry
        /// ThreadFinished moves to TakeBackBLEConnectionTimeout, which in turn falls straight back
        /// to Connected.
        /// </summary>
        private const int _TakeBackBLETimeoutInSeconds = 120;

        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;

        private readonly IConnectionInvoker _ConnectionInvoker;

        private readonly ICyveZoLogger _Logger;

        private readonly ITypeInstanceStorageService<ITeleAudiologyViewModel> _TeleAudiologyViewModelStorage;

        private readonly INetworkQualityChecker _NetworkQualityChecker;

        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// Cancels the command-timeout loop started by StartThead. It is non-null while a timer
        /// runs. StopThread cancels, disposes and nulls it, and StartThead does nothing while it is
        /// set.
        /// </summary>
        private CancellationTokenSource _CancellationTokenSource;

        /// <summary>
        /// Cancels StatsThread. It is non-null while stats polling runs, so StartStats and
        /// StopStats each act at most once per start/stop cycle.
        /// </summary>
        private CancellationTokenSource _StatsCancellationTokenSource;

        /// <summary>
        /// Set once TerminateSession has raised the action on the context. It keeps the action from
        /// being raised twice and stops a later RemoteChannelStatus.OK from restarting Ratatosk
        /// initialization.
        /// </summary>
        private bool _IsRaiseActionPerformed;

        /// <summary>
        /// Local handshake read from the navigation parameters in OnNavigatedTo and sent on
        /// entering SendingJallerixHandShake. It is null if the parameter was absent, and then
        /// SendSignalAsync sends nothing.
        /// </summary>
        private HandShakeInfo _JALLERIXHandShakeInfo;

        /// <summary>
        /// Handshake received from the app. Until it arrives its ShouldBase64Encode is unknown, so
        /// non-handshake packets are converted with a null encoding flag in both directions.
        /// </summary>
        private HandShakeInfo _AppHandShakeInfo;

        /// <summary>
        /// The single outstanding command. HandleCommandRs accepts only a reply whose RqId matches
        /// it. Both HandleCommandRs and ThreadFinished clear it, so a reply that arrives after a
        /// timeout no longer matches and is ignored.
        /// </summary>
        private CommandRq _ActiveCommand;

        /// <summary>
        /// True until the connect-or-simulate prompt is first considered, so the prompt can appear
        /// at most once per view model. Later Initialized statuses go straight to the simulate
        /// action.
        /// </summary>
        private bool _DisplayConnectSimulatePrompt;

        private bool _IsRatatoskInitialized;

        /// <summary>
        /// Result of the last network-quality check. CheckNetworkQuality uses it to show the
        /// poor-network snackbar only on the change from good to poor. ShowNetworkQuality uses it
        /// to re-show that snackbar after other snackbars or a dock change.
        /// </summary>
        private bool _IsNetworkPoor;

        /// <summary>
        /// Set by patient audio/video or disconnect events. StatsThread then cuts its current
        /// ten-second wait short at its next one-second tick and re-shows the poor-network snackbar
        /// if the last check was poor.
        /// </summary>
        private bool _IsForceNetworkPoor;

        #region Public Properties

        public bool IsPatientVideoOn { get; private set; } = true;

        public bool IsPatientAudioOn { get; private set; } = true;

        public bool IsSessionConnected { get; private set; } = true;

        public WeblinkStatus WeblinkStatus { get; private set; }

        public bool SimulateRequested { get; private set; }

        /// <summary>
        /// Evaluated on every read from the current handshakes, so its value can change once the
        /// app handshake arrives.
        /// </summary>
        public bool CanReadFromDataBase => GetCanReadFromDatabase();

        /// <summary>
        /// These three are constants: the view model always reports the in-progress phase, and
        /// never initializing or connecting.
        /// </summary>
        public bool IsSessionInitializing => false;

        public bool IsSessionConnecting => false;

        public bool IsSessionInProgress => true;

        /// <summary>
        /// Set when the patient disconnects or the call ends while the patient is still connected,
        /// and cleared in Initialize. Dispose tears down only while it is true.
        /// </summary>
        public bool IsSessionClosing { get; private set; }

        /// <summary>
        /// False while the call is shown in the undocked dialog. Initialize, OnNavigatedTo and
        /// InitializeWebBrowser do their work only while it is true, and Dispose only while it is
        /// true.
        /// </summary>
        public bool IsSessionDocked { get; private set; }

        public object DockView { get; set; }

        /// <summary>
        /// Button that opens the undocked dialog; it is built once in the constructor.
        /// </summary>
        public IBindableSimpleButtonViewModel<Geometries> UndockAction { get; }

        #endregion

        #region Constructor

        public ConnectedViewModel(IStringServiceViewModel stringServiceViewModel,
            ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator,
            INetworkQualityChecker networkQualityChecker,
            IComponentFactory componentFactory,
            IPresentationFactory presentationFactory,
            IBindableFactory bindableFactory,
            IBindableKeyBoard bindableKeyBoard,
            IStartViewModel startViewModel,
            ICallActionsViewModel callActionsViewModel,
            ICallVolumeViewModel callVolumeViewModel,
            IChatViewModel chatViewModel,
            IStatsViewModel statsViewModel,
            IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
            IFittingAPIConnectionHandler connectionHandler,
            IConnectionInvoker connectionInvoker,
            ICyveZoLogger logger,
            ITypeInstanceStorageService<ITeleAudiologyViewModel> teleAudiologyViewModelStorage)
                : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, presentationFactory, bindableFactory, bindableKeyBoard, startViewModel, callActionsViewModel, callVolumeViewModel, chatViewModel, statsViewModel)
        {
            _SessionPropertiesHandler = sessionPropertiesHandler;
            _ConnectionHandler = connectionHandler;
            _ConnectionInvoker = connectionInvoker;
            _Logger = logger;
            _TeleAudiologyViewModelStorage = teleAudiologyViewModelStorage;
            _EventAggregator = eventAggregator;
            _NetworkQualityChecker = networkQualityChecker;

            // Ending the call from the actions bar goes through EndCallCompletedAction. That
            // method publishes the wrapped-action event and then ends the OpenTok session.
            CallActionsViewModel.Content.EndCallCompletedAction = () => EndCallCompletedAction();

            UndockAction = CreateUndockAction();

            _DisplayConnectSimulatePrompt = true;

            // Starts docked. This also starts the stats state in the base class, re-shows any
            // known poor-network state, publishes the session event and makes the view visible.
            SetIsSessionDocked(true).Await();
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Stores this instance in the shared storage, which Dispose clears again. It also resets
        /// IsSessionClosing, so a later Dispose is ignored until a disconnect or end of call sets
        /// it. Does nothing while undocked.
        /// </summary>
        public override void Initialize()
        {
            if (IsSessionDocked)
            {
                base.Initialize();
                _TeleAudiologyViewModelStorage.Instance = this;
                IsSessionClosing = false;

                SetStatsRuns(IsSessionDocked);
            }
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (IsSessionDocked)
            {
                base.OnNavigatedTo(navigationContext);

                // GetValueAs runs only if the parameter is present; otherwise the field becomes
                // null and no local handshake will be sent.
                _JALLERIXHandShakeInfo = Context.Parameters["JALLERIXHandShakeInfo"]?.GetValueAs<HandShakeInfo>();
            }
        }

        /// <summary>
        /// Order matters. The network checker needs the wrapper before StartStats starts publisher
        /// and subscriber stats. The handlers, including GetStreamCompleted, are attached before
        /// GetStreamAsync asks for the patient stream. Only then does the status move to
        /// SendingJallerixHandShake, which sends the local handshake.
        /// </summary>
        public override async Task InitializeWebBrowser(IWebBrowser webBrowser)
        {
            if (IsSessionDocked)
            {
                await base.InitializeWebBrowser(webBrowser);

                _NetworkQualityChecker.OpenTokJSWrapperViewModel = OpenTokJSWrapperViewModel;

                SubscribeToEvents();

                StartStats();

                await OpenTokJSWrapperViewModel.OpenTokSubscriber.GetStreamAsync();

                await UpdateWeblinkStatus(WeblinkStatus.SendingJallerixHandShake);
            }
        }

        public override void OnKeyDownCommand(KeyCommandParameter parameter)
        {
            base.OnKeyDownCommand(parameter);
        }

        /// <summary>
        /// Teardown runs only when the session is docked and closing; any other call is ignored.
        /// That includes the call OnDockedClosed makes after re-docking, unless a disconnect or end
        /// of call has set IsSessionClosing. Teardown stops the command timer and stats, detaches
        /// every handler and clears snackbars and the chat toggle. It then publishes the session
        /// event with IsSessionConnected now false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsSessionDocked && IsSessionClosing)
            {
                base.Dispose(disposing);

                DockView = null;
                _TeleAudiologyViewModelStorage.Instance = null;

                StopThread();
                UnsubscribeToEvents();
                StopStats();

                MaterialSnackbarItem = MaterialSnackbarItem.ClearMaterialSnackbarItems();

                CallActionsViewModel.Content.ChatAction.IsChecked = false;

                IsSessionConnected = false;

                PublishTeleAudiologySessionEvent().Await();
            }
        }

        #endregion

        #region Subscribe

        /// <summary>
        /// Subscriber and session handlers are attached only if those objects exist at this moment,
        /// and UnsubscribeToEvents repeats the same checks. From the event aggregator: connection
        /// changes republish the session event, send and device-data events carry data out to the
        /// app, and remote-channel status drives the state machine.
        /// </summary>
        private void SubscribeToEvents()
        {
            OpenTokJSWrapperViewModel.IsPublisherConnectedChanged += OpenTokJSWrapperViewModel_IsPublisherConnectedChanged;
            OpenTokJSWrapperViewModel.IsSubscriberConnectedChanged += OpenTokJSWrapperViewModel_IsSubscriberConnectedChanged;

            if (OpenTokJSWrapperViewModel.OpenTokSubscriber != null)
            {
                OpenTokJSWrapperViewModel.OpenTokSubscriber.GetStreamCompleted += OpenTokSubscriber_GetStreamCompleted;
            }

            if (OpenTokJSWrapperViewModel.OpenTokSession != null)
            {
                OpenTokJSWrapperViewModel.OpenTokSession.StreamCreated += OpenTokSession_StreamCreated;
                OpenTokJSWrapperViewModel.OpenTokSession.StreamPropertyChanged += OpenTokSession_StreamPropertyChanged;
                OpenTokJSWrapperViewModel.OpenTokSession.SignalReceived += OpenTokSession_SignalReceived;
                OpenTokJSWrapperViewModel.OpenTokSession.SignalException += OpenTokSession_SignalException;
            }

            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
                EventAggregator.GetEvent<TeleAudiologySendRemoteDataEvent>().Subscribe(OnSendRemoteData);
                EventAggregator.GetEvent<TeleAudiologyDeviceDataReceivedEvent>().Subscribe(OnRemoteDataReceived);
                EventAggregator.GetEvent<RemoteChannelStatusChangedEvent>().Subscribe(OnRemoteChannelStatusChanged);
                EventAggregator.GetEvent<ShuttingDownEvent>().Subscribe(OnShutdownRequested);
            }
        }

        private void UnsubscribeToEvents()
        {
            OpenTokJSWrapperViewModel.IsPublisherConnectedChanged -= OpenTokJSWrapperViewModel_IsPublisherConnectedChanged;
            OpenTokJSWrapperViewModel.IsSubscriberConnectedChanged -= OpenTokJSWrapperViewModel_IsSubscriberConnectedChanged;

            if (OpenTokJSWrapperViewModel.OpenTokSubscriber != null)
            {
                OpenTokJSWrapperViewModel.OpenTokSubscriber.GetStreamCompleted -= OpenTokSubscriber_GetStreamCompleted;
            }

            if (OpenTokJSWrapperViewModel.OpenTokSession != null)
            {
                OpenTokJSWrapperViewModel.OpenTokSession.StreamCreated -= OpenTokSession_StreamCreated;
                OpenTokJSWrapperViewModel.OpenTokSession.StreamPropertyChanged -= OpenTokSession_StreamPropertyChanged;
                OpenTokJSWrapperViewModel.OpenTokSession.SignalReceived -= OpenTokSession_SignalReceived;
                OpenTokJSWrapperViewModel.OpenTokSession.SignalException -= OpenTokSession_SignalException;
            }

            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
                EventAggregator.GetEvent<TeleAudiologySendRemoteDataEvent>().Unsubscribe(OnSendRemoteData);
                EventAggregator.GetEvent<TeleAudiologyDeviceDataReceivedEvent>().Unsubscribe(OnRemoteDataReceived);
                EventAggregator.GetEvent<RemoteChannelStatusChangedEvent>().Unsubscribe(OnRemoteChannelStatusChanged);
                EventAggregator.GetEvent<ShuttingDownEvent>().Unsubscribe(OnShutdownRequested);
            }
        }

        /// <summary>
        /// When the local publisher drops while devices are connected, OnEndOpenTokSessionAsync is
        /// started on the thread pool and not awaited here. That method only acts while the
        /// subscriber is still connected. The status then moves to TerminateSession.
        /// </summary>
        private void OpenTokJSWrapperViewModel_IsPublisherConnectedChanged(object sender, EventArgs e)
        {
            if (TeleAudiologySettings.IsLogingEnabled)
            {
                _Logger.Log("TA", $"IsPublisherConnectedChanged event received. Connected={OpenTokJSWrapperViewModel.IsPublisherConnected}", Category.Info);
            }

            if (!OpenTokJSWrapperViewModel.IsPublisherConnected)
            {
                if (_ConnectionHandler.IsConnected)
                {
                    _ = Task.Run(async () => { await OnEndOpenTokSessionAsync().ConfigureAwait(false); });
                }

                UpdateWeblinkStatus(WeblinkStatus.TerminateSession).Await();
            }
        }

        /// <summary>
        /// When the patient's stream drops, the snackbar and the forced network recheck come first.
        /// If devices are connected, endSession is handed to the disconnect's Await; otherwise it
        /// is invoked directly. Either way SubscriberDisconnected is recorded on the context,
        /// IsSessionClosing is set and the session terminates.
        /// </summary>
        private void OpenTokJSWrapperViewModel_IsSubscriberConnectedChanged(object sender, EventArgs e)
        {
            if (TeleAudiologySettings.IsLogingEnabled)
            {
                _Logger.Log("TA", $"IsSubscriberConnectedChanged event received. Connected={OpenTokJSWrapperViewModel.IsSubscriberConnected}", Category.Info);
            }

            if (!OpenTokJSWrapperViewModel.IsSubscriberConnected)
            {
                ShowMaterialSnackbarItem(GetString(RunTimeStringIDs.PatientDisconnected), SnackbarTypes.CloseButton, IsSessionDocked);

                _IsForceNetworkPoor = true;

                Action endSession = new Action(() =>
                {
                    Context.Parameters.Add("SubscriberDisconnected", true);

                    IsSessionClosing = true;
                    UpdateWeblinkStatus(WeblinkStatus.TerminateSession).Await();
                });

                if (_ConnectionHandler.IsConnected)
                {
                    DisconnectDevicesAsync().Await(() =>
                    {
                        endSession.Invoke();
                    });
                }
                else
                {
                    endSession.Invoke();
                }
            }
        }

        private void OpenTokSubscriber_GetStreamCompleted(object sender, OpenTokStreamEventArgs e)
        {
            SetPatientPropertiesFromStream(e?.Stream).Await();
        }

        private void OpenTokSession_StreamCreated(object sender, OpenTokStreamEventArgs e)
        {
            SetPatientPropertiesFromStream(e?.Stream).Await();
        }

        /// <summary>
        /// GetStreamCompleted and StreamCreated always refresh the patient flags from the stream.
        /// Property changes do so only for HasAudio or HasVideo and ignore every other property.
        /// </summary>
        private void OpenTokSession_StreamPropertyChanged(object sender, OpenTokStreamPropertyChangedEventArgs e)
        {
            if (e?.ChangedProperty != null && (e.ChangedProperty == OpenTokStreamProperty.HasAudio || e.ChangedProperty == OpenTokStreamProperty.HasVideo))
            {
                SetPatientPropertiesFromStream(e?.Stream).Await();
            }
        }

        private void OpenTokSession_SignalReceived(object sender, OpenTokSignalEventArgs e)
        {
            OpenTokSession_SignalReceivedAsync(sender, e).Await();
        }

        /// <summary>
        /// Routes each signal by its type string. The app handshake is stored and advances the
        /// state machine. A command request is handled on the thread pool. A command reply is
        /// matched against the active command. Remote fitting data is passed to the device
        /// connection as text. Unknown types are only logged, and any exception is caught and
        /// logged only when logging is on.
        /// </summary>
        private async Task OpenTokSession_SignalReceivedAsync(object sender, OpenTokSignalEventArgs e)
        {
            try
            {
                // Signals sent by this side are echoed back by the session. They are skipped so
                // the JALLERIX does not act on its own handshake or commands.
                if (OpenTokJSWrapperViewModel?.IsOwnSignal(e?.From) == false)
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    object data = null;

                    switch (e.Type.DataChannelFromString())
                    {
                        case DataChannel.HandShakeInfo:

                            // Decoded with the encoding flag fixed to true, matching
                            // SendSignalAsync, which always encodes the handshake channel. Every
                            // other channel uses the flag carried by this handshake.
                            data = SignalPacket.ConvertToValue(e.Type, e.Data, true);

                            if (TeleAudiologySettings.IsLogingEnabled)
                            {
                                _Logger.Log("TA", $"Start {data}", Category.Info);
                            }

                            _AppHandShakeInfo = data as HandShakeInfo;
                            ChatViewModel.Content.AppHandShakeInfo = _AppHandShakeInfo;

                            await UpdateWeblinkStatus(WeblinkStatus.ReceivedAppHandShake);
                            break;
                        case DataChannel.CommandRq:
                            data = SignalPacket.ConvertToValue(e.Type, e.Data, _AppHandShakeInfo?.ShouldBase64Encode);

                            if (TeleAudiologySettings.IsLogingEnabled)
                            {
                                _Logger.Log("TA", $"Start {data}", Category.Info);
                            }

                            // This handler does not continue until the request, such as a device
                            // reboot, has been handled, but that work itself runs on the thread
                            // pool.
                            await Task.Run(async () => { await HandleCommandRqAsync(data).ConfigureAwait(false); });
                            break;
                        case DataChannel.CommandRs:
                            data = SignalPacket.ConvertToValue(e.Type, e.Data, _AppHandShakeInfo?.ShouldBase64Encode);

                            if (TeleAudiologySettings.IsLogingEnabled)
                            {
                                _Logger.Log("TA", $"Start {data}", Category.Info);
                            }

                            await HandleCommandRs(data);
                            break;
                        case DataChannel.RemoteFittingData:
                            data = SignalPacket.ConvertToValue(e.Type, e.Data, _AppHandShakeInfo?.ShouldBase64Encode);

                            if (TeleAudiologySettings.IsLogingEnabled)
                            {
                                _Logger.Log("TA", $"Start {data}", Category.Info);
                            }

                            // Fitting data from the app goes to the local devices as a string. The
                            // reverse direction is OnRemoteDataReceived, which sends device data
                            // as a RemoteFittingData signal.
                            await _ConnectionHandler.SendRemoteData(data.ToString());
                            break;
                        default:
                            if (TeleAudiologySettings.IsLogingEnabled)
                            {
                                _Logger.Log("TA", $"Start Default DataChannel: {e.Type.DataChannelFromString()}", Category.Info);
                            }
                            break;
                    }
                    if (TeleAudiologySettings.IsLogingEnabled)
                    {
                        _Logger.Log("TA", $"Done in {sw.ElapsedMilliseconds}ms, {data}", Category.Info);
                    }
                }
                else if(TeleAudiologySettings.IsLogingEnabled)
                {
                    _Logger.Log("TA", $"OpenTokSession_SignalReceivedAsync Ignore From: {e?.From}", Category.Info);
                }
            }
            catch (Exception ex)
            {
                if (TeleAudiologySettings.IsLogingEnabled)
                {
                    _Logger.Log("TA", $"OpenTokSession_SignalReceivedAsync : {ex}", Category.Error);
                }
            }
        }

        /// <summary>
        /// Signal failures are logged as warnings and also reported through OpenTokService.Notify
        /// under the jallerix sender.
        /// </summary>
        private void OpenTokSession_SignalException(object sender, OpenTokSignalExceptionEventArgs e)
        {
            if (TeleAudiologySettings.IsLogingEnabled)
            {
                _Logger.Log("TA", e?.ToString(), Category.Warning);
            }

            OpenTokService.Notify("jallerix", e?.ToString()).Await();
        }

        /// <summary>
        /// Data from the local devices goes to the app as a RemoteFittingData signal. A null
        /// payload makes SendSignalAsync send nothing.
        /// </summary>
        private void OnRemoteDataReceived(DataReceivedEventArgs e)
        {
            if (TeleAudiologySettings.IsLogingEnabled)
            {
                _Logger.Log("TA", e?.ToString(), Category.Info);
            }

            SendSignalAsync(DataChannel.RemoteFittingData, e?.Data).Await();
        }

        private void OnSendRemoteData(EventArgs<DataChannel, object> arg)
        {
            SendRemoteData(arg).Await();
        }

        /// <summary>
        /// Any ear's connection change republishes the session event; the ear side itself is not
        /// used.
        /// </summary>
        private void OnConnectionStatusChanged(EarSide arg)
        {
            PublishTeleAudiologySessionEvent().Await();
        }

        private void OnRemoteChannelStatusChanged(RemoteChannelStatus status)
        {
            OnRemoteChannelStatusChangedAsync(status).Await();
        }

        /// <summary>
        /// Maps remote-channel statuses to Weblink statuses. Initialized marks the channel ready,
        /// reports Connected and then offers connect or simulate. Disconnect releases the devices
        /// before terminating. SaveFailed and RebootFailed stop the command timer and release the
        /// devices, then show an error dialog whose default action terminates the session. OK
        /// restarts initialization only while the session has not been terminated.
        /// </summary>
        private async Task OnRemoteChannelStatusChangedAsync(RemoteChannelStatus status)
        {
            if (TeleAudiologySettings.IsLogingEnabled)
            {
                _Logger.Log("TA", status.ToString(), Category.Debug);
            }

            switch (status)
            {
                case RemoteChannelStatus.Airlink2NotInitialized:
                    await UpdateWeblinkStatus(WeblinkStatus.Airlink2NotInitialized);
                    break;
                case RemoteChannelStatus.Airlink2UpdateNeeded:
                    await UpdateWeblinkStatus(WeblinkStatus.Airlink2UpdateNeeded);
                    break;
                case RemoteChannelStatus.Airlink1NotSupported:
                    await UpdateWeblinkStatus(WeblinkStatus.Airlink1NotSupported);
                    break;
                case RemoteChannelStatus.InitializationTimeout:
                    await UpdateWeblinkStatus(WeblinkStatus.RatatoskHandShakeTimeout);
                    break;
                case RemoteChannelStatus.RatatoskMismatch:
                    await UpdateWeblinkStatus(WeblinkStatus.RatatoskHandShakeMismatch);
                    break;
                case RemoteChannelStatus.Initialized:
                    _IsRatatoskInitialized = true;

                    await UpdateWeblinkStatus(WeblinkStatus.Connected);
                    await ShowConnectOrSimulateDialog(() => StartConnectionAsync(), () => OnSimulate());
                    break;
                case RemoteChannelStatus.Reset:
                    await UpdateWeblinkStatus(WeblinkStatus.TakeBackBLEConnection);
                    break;
                case RemoteChannelStatus.Disconnect:
                    await DisconnectDevicesAsync().ConfigureAwait(true);
                    await UpdateWeblinkStatus(WeblinkStatus.TerminateSession);
                    break;
                case RemoteChannelStatus.SaveFailed:
                    StopThread();
                    await DisconnectDevicesAsync().ConfigureAwait(true);
                    await ShowDialog(GetString(RunTimeStringIDs.SaveFailed), title:null, positiveActionLabel: null, positiveAction: null, messageType: ProgressStates.Error);
                    break;
                case RemoteChannelStatus.RebootFailed:
                    StopThread();
                    await DisconnectDevicesAsync().ConfigureAwait(true);
                    await ShowDialog(GetString(RunTimeStringIDs.RebootFailed), title: null, positiveActionLabel: null, positiveAction: null, messageType: ProgressStates.Error);
                    break;
                case RemoteChannelStatus.OK:
                    if (!_IsRaiseActionPerformed)
                    {
                        await UpdateWeblinkStatus(WeblinkStatus.RatatoskInitialize);
                    }
                    break;
                default:
                    break;
            }
        }

        private void OnShutdownRequested(ShutDownRequest request)
        {
            OnShutdownRequestedAsync(request).Await();
        }

        private async Task OnShutdownRequestedAsync(ShutDownRequest request)
        {
            if (TeleAudiologySettings.IsLogingEnabled)
            {
                _Logger.Log("TA", request.ToString(), Category.Debug);
            }

            switch (request)
            {
                default:
                    break;
            }
        }

        #endregion

        #region Private Methods

        private Task StartConnectionAsync()
        {
            return DoStartConnectionAsync();
        }

        /// <summary>
        /// Clears any simulate flag, publishing the change, before asking for a device connection
        /// through RequestConnectionEvent.
        /// </summary>
        private async Task DoStartConnectionAsync()
        {
            if (TeleAudiologySettings.IsLogingEnabled)
            {
                _Logger.Log("TA", string.Empty, Category.Debug);
            }

            await SetSimulateRequested(false);
            _EventAggregator.GetEvent<RequestConnectionEvent>().Publish();
        }

        /// <summary>
        /// Sorts the stream by owner. The patient's stream updates the patient flags, the
        /// subscriber checks and a snackbar. This side's own stream only switches the publisher
        /// checks. A HasAudio or HasVideo without a value counts as off.
        /// </summary>
        private async Task SetPatientPropertiesFromStream(OpenTokStream stream)
        {
            bool isPatientAudioOn = stream.HasAudio.HasValue && stream.HasAudio.Value;
            bool isPatientVideoOn = stream.HasVideo.HasValue && stream.HasVideo.Value;

            if (OpenTokJSWrapperViewModel?.IsOwnSignal(stream?.Connection) == false)
            {
                _NetworkQualityChecker.ShouldCheckSubscriberAudio(isPatientAudioOn);
                _NetworkQualityChecker.ShouldCheckSubscriberVideo(isPatientVideoOn);

                IsPatientAudioOn = isPatientAudioOn;
                IsPatientVideoOn = isPatientVideoOn;

                ObjectName message = null;

                // Example: audio off with video on gives only the audio-off message, and both off
                // joins the two messages with a line break. A shown message also sets
                // _IsForceNetworkPoor, so an active poor-network warning comes back within about a
                // second.
                if (IsPatientAudioOn == false &&
                    IsPatientVideoOn == false)
                {
                    message = StringService.GetString(GetString(RunTimeStringIDs.PatientVideoOff),  "\r\n", GetString(RunTimeStringIDs.PatientAudioOff));
                }
                else if (IsPatientVideoOn == false)
                {
                    message = GetString(RunTimeStringIDs.PatientVideoOff);
                }
                else if (IsPatientAudioOn == false)
                {
                    message = GetString(RunTimeStringIDs.PatientAudioOff);
                }

                if (message != null)
                {
                    ShowMaterialSnackbarItem(message, SnackbarTypes.CloseButton, IsSessionDocked);

                    _IsForceNetworkPoor = true;
                }

                // Published after the flags change so listeners see the new audio and video state.
                await PublishTeleAudiologySessionEvent();
            }
            else
            {
                 _NetworkQualityChecker.ShouldCheckPublisherAudio(isPatientAudioOn);
                _NetworkQualityChecker.ShouldCheckPublisherVideo(isPatientVideoOn);
            }
        }

        /// <summary>
        /// Waits 10000 ms (10 s) on the captured context before setting the flag. HandleCommandRs
        /// awaits this, so after a successful take-back everything that follows waits ten seconds.
        /// </summary>
        private async Task DelayedSetSimulateRequested(bool isSimulateRequested)
        {
            await Task.Delay(10000).ConfigureAwait(true);
            await SetSimulateRequested(isSimulateRequested);
        }

        /// <summary>
        /// Every call publishes the session event, even when the value does not change.
        /// </summary>
        private Task SetSimulateRequested(bool isSimulateRequested)
        {
            SimulateRequested = isSimulateRequested;
            return PublishTeleAudiologySessionEvent();
        }

        /// <summary>
        /// Stats and the poor-network snackbar follow the docked state. The event is published
        /// before IsVisible changes, so listeners learn of the new state before the view shows or
        /// hides.
        /// </summary>
        private async Task SetIsSessionDocked(bool isSessionDocked)
        {
            IsSessionDocked = isSessionDocked;

            SetStatsRuns(IsSessionDocked);
            ShowNetworkQuality();

            await PublishTeleAudiologySessionEvent();

            IsVisible = IsSessionDocked;
        }

        /// <summary>
        /// Only a RebootHI request is acted on. The devices are rebooted without waiting for the
        /// reboot, and a reply with the same RqId carries OK, or Failed when RebootDevicesAsync
        /// caught an exception. Any other or unreadable request gets no reply.
        /// </summary>
        private async Task HandleCommandRqAsync(object data)
        {
            if (TeleAudiologySettings.IsLogingEnabled)
            {
                _Logger.Log("TA", data.ToString(), Category.Debug);
            }

            CommandRq commandRq = data as CommandRq;

            if (commandRq?.InstructionID == CommandType.RebootHI)
            {
                CommandStatusCode rebootStatus = CommandStatusCode.OK;

                var result = await RebootDevicesAsync(false).ConfigureAwait(true);
                if (result == false)
                {
                    rebootStatus = CommandStatusCode.Failed;
                }

                CommandRs commandRs = new CommandRs("jallerix", commandRq.RqId, rebootStatus);
                await SendSignalAsync(DataChannel.CommandRs, commandRs).ConfigureAwait(true); ;
            }
        }

        /// <summary>
        /// A reply counts only if it matches the active command's RqId. The timer is stopped and
        /// the command cleared before the outcome becomes a status. Example: a HandoverBLE reply
        /// with NoConnectedHearingInstruments gives that status, and its retry dialog sends
        /// HandoverBLE again.
        /// </summary>
        private async Task HandleCommandRs(object data)
        {
            if (TeleAudiologySettings.IsLogingEnabled)
            {
                _Logger.Log("TA", data.ToString(), Category.Debug);
            }

            CommandRs commandRs = data as CommandRs;

            if (commandRs != null && _ActiveCommand?.RqId == commandRs.RqId)
            {
                StopThread();

                CommandType id = _ActiveCommand.InstructionID;

                _ActiveCommand = null;

                WeblinkStatus? status = null;

                switch (id)
                {
                    case CommandType.HandoverBLE:
                        if (commandRs.StatusCode == CommandStatusCode.OK)
                        {
                            status = WeblinkStatus.HandoverBLEDone;
                        }
                        else if (commandRs.StatusCode == CommandStatusCode.NoConnectedHearingInstruments)
                        {
                            status = WeblinkStatus.NoConnectedHearingInstruments;
                        }
                        else
                        {
                            status = WeblinkStatus.HandoverBLEError;
                        }
                        break;
                    case CommandType.TakeBackBLEConnection:
                        // On a successful take-back the ten-second delay runs first, then the
                        // hand-over callback is queued on the UI thread, then Connected is set. On
                        // failure only the callback and NoConnectedHearingInstruments follow.
                        if (commandRs.StatusCode == CommandStatusCode.OK)
                        {
                            status = WeblinkStatus.Connected;

                            await DelayedSetSimulateRequested(true).ConfigureAwait(true);
                        }
                        else
                        {
                            status = WeblinkStatus.NoConnectedHearingInstruments;

                        }

                        RunOnUIThread(() =>
                        {
                            CallBackHandOverReady();
                        }, DispatcherPriority.Normal);
                        break;
                    default:
                        break;
                }

                if (status != null)
                {
                    await UpdateWeblinkStatus(status.Value);
                }
            }
        }

        /// <summary>
        /// Starts the timeout loop for the active command, converting seconds to milliseconds (30 s
        /// gives 30000 ms). A call while a loop runs is ignored, which is why ExecuteActiveCommand
        /// calls StopThread first.
        /// </summary>
        private void StartThead(int timeoutTimeSpanInSeconds)
        {
            if (_CancellationTokenSource == null)
            {
                _CancellationTokenSource = new CancellationTokenSource();
                _ = Task.Run(() => OnThread(timeoutTimeSpanInSeconds * 1000, _CancellationTokenSource.Token));
            }
        }

        /// <summary>
        /// Cancelling before nulling lets a running OnThread see the request at its next one-second
        /// wake and exit without reporting a timeout.
        /// </summary>
        private void StopThread()
        {
            if (_CancellationTokenSource != null)
            {
                _CancellationTokenSource.Cancel();
                _CancellationTokenSource.Dispose();
                _CancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Checks elapsed time once a second, so the timeout fires at the first check after the
        /// limit. For 30000 ms the loop breaks on the tick after 30 s has passed, at most about one
        /// second late.
        /// </summary>
        private async Task OnThread(int timeoutTimeSpanInMilliseconds, CancellationToken token)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            while (!token.IsCancellationRequested)
            {
                if (stopWatch.ElapsedMilliseconds > timeoutTimeSpanInMilliseconds)
                {
                    break;
                }

                await Task.Delay(1000);
            }

            stopWatch.Stop();

            // ThreadFinished runs only after a timeout, not after StopThread's cancellation, so it
            // cannot report a command that replaced the one being timed.
            if (!token.IsCancellationRequested)
            {
                await ThreadFinished();
            }
        }

        /// <summary>
        /// Reports the timeout for whichever command is still active, then clears it in every case
        /// so a late reply no longer matches.
        /// </summary>
        private async Task ThreadFinished()
        {
            if (_ActiveCommand != null)
            {
                if (TeleAudiologySettings.IsLogingEnabled)
                {
                    _Logger.Log("TA", $"Timeout for command '{_ActiveCommand.InstructionID}' elapsed.", Category.Warning);
                }

                switch (_ActiveCommand.InstructionID)
                {
                    case CommandType.HandoverBLE:
                        await UpdateWeblinkStatus(WeblinkStatus.HandoverBLEError);
                        break;
                    case CommandType.TakeBackBLEConnection:
                        await UpdateWeblinkStatus(WeblinkStatus.TakeBackBLEConnectionTimeout);
                        break;
                    default:
                        break;
                }
            }

            _ActiveCommand = null;
        }

        /// <summary>
        /// Core of the state machine. Setting the same status again does nothing, so a status's
        /// side effect runs once per entry; retries work because they move to a different status.
        /// Many cases recurse into a next status, so one call can walk several states. Example:
        /// ReceivedAppHandShake with equal protocol versions goes on to RatatoskInitialize, which
        /// sends that name to the device side.
        /// </summary>
        private async Task UpdateWeblinkStatus(WeblinkStatus weblinkStatus)
        {
            if (WeblinkStatus == weblinkStatus)
            {
                return;
            }

            WeblinkStatus = weblinkStatus;

            if (TeleAudiologySettings.IsLogingEnabled)
            {
                _Logger.Log("TA", $"{nameof(WeblinkStatus)}: {WeblinkStatus}", Category.Info);
            }

            await PublishTeleAudiologySessionEvent();

            switch (WeblinkStatus)
            {

                case WeblinkStatus.SendingJallerixHandShake:
                    await SendSignalAsync(DataChannel.HandShakeInfo, _JALLERIXHandShakeInfo);
                    break;
                case WeblinkStatus.ReceivedAppHandShake:
                    // Demo mode takes precedence over the version check.
                    if (_AppHandShakeInfo.IsDemoMode)
                    {
                        await UpdateWeblinkStatus(WeblinkStatus.AppInDemoMode);
                    }
                    else
                    {
                        WeblinkStatus nextStatus;
                        // Protocol versions are compared as JALLERIX against app. If the JALLERIX version is
                        // lower, the JALLERIX is reported as not compatible; if it is higher, the app
                        // is. Only equal versions complete the handshake.
                        int compare = VersionComparer.CompareVersions(_JALLERIXHandShakeInfo.ProtocolVersion, (_AppHandShakeInfo.ProtocolVersion));

                        if (compare < 0)
                        {
                            nextStatus = WeblinkStatus.HandShakeMismatchJALLERIX;
                        }
                        else if (compare > 0)
                        {
                            nextStatus = WeblinkStatus.HandShakeMismatchApp;
                        }
                        else
                        {
                            nextStatus = WeblinkStatus.RatatoskInitialize;
                        }
                        await UpdateWeblinkStatus(nextStatus);
                    }
                    break;
                case WeblinkStatus.HandShakeMismatchJALLERIX:
                    await ShowDialog(GetString(RunTimeStringIDs.JALLERIXVersion), null, null, null, ProgressStates.Error);
                    break;
                case WeblinkStatus.HandShakeMismatchApp:
                    await ShowDialog(GetString(RunTimeStringIDs.AppVersion), null, null, null, ProgressStates.Error);
                    break;
                case WeblinkStatus.AppInDemoMode:
                    await ShowDialog(GetString(RunTimeStringIDs.AppDemoMode), null, null, null, ProgressStates.Error);
                    break;
                // Entering initialization clears a pending simulate request before the device-side
                // handshake is sent.
                case WeblinkStatus.RatatoskInitialize:
                    if (SimulateRequested)
                    {
                        await SetSimulateRequested(false);
                    }

                    //// Handshake to start waiting for hearing instruments
                    await _ConnectionHandler.SendRemoteData(WeblinkStatus.RatatoskInitialize.ToString());
                    break;
                case WeblinkStatus.RatatoskHandShakeMismatch:
                    // Same comparison as the protocol check, applied to the Ratatosk versions.
                    // When the versions are equal, the general not-compatible message is used. The
                    // dialog's action leads to FittingDisabled instead of termination.
                    int ratatoskComparison = VersionComparer.CompareVersions(_JALLERIXHandShakeInfo.RatatoskVersion, _AppHandShakeInfo.RatatoskVersion);
                    string message;

                    if (ratatoskComparison < 0)
                    {
                        message = RunTimeStringIDs.JALLERIXVersion;
                    }
                    else if (ratatoskComparison > 0)
                    {
                        message = RunTimeStringIDs.AppVersion;
                    }
                    else
                    {
                        message = RunTimeStringIDs.AppJALLERIXNotCompatible;
                    }

                    await ShowDialog(GetString(message), null, null, () => UpdateWeblinkStatus(WeblinkStatus.FittingDisabled), ProgressStates.Error);
                    break;
                case WeblinkStatus.RatatoskHandShakeTimeout:
                    // In every retry dialog here, Retry moves to RatatoskInitialize again, and
                    // Cancel or closing the dialog moves to FittingDisabled.
                    await ShowRetryDialog(GetString(RunTimeStringIDs.RatatoskHandShakeTimeout), null, () => UpdateWeblinkStatus(WeblinkStatus.RatatoskInitialize), () => UpdateWeblinkStatus(WeblinkStatus.FittingDisabled));
                    break;
                case WeblinkStatus.Airlink2NotInitialized:
                    await ShowRetryDialog(GetString(RunTimeStringIDs.Airlink2NotInitialized), null, () => UpdateWeblinkStatus(WeblinkStatus.RatatoskInitialize), () => UpdateWeblinkStatus(WeblinkStatus.FittingDisabled));
                    break;
                case WeblinkStatus.Airlink1NotSupported:
                    // The Airlink1 and Airlink2-update messages are each followed by the Airlink2
                    // not-initialized text, separated by a blank line.
                    await ShowRetryDialog(StringService.GetString(GetString(RunTimeStringIDs.Airlink1NotSupported), "\r\n\r\n", GetString(RunTimeStringIDs.Airlink2NotInitialized)), null, () => UpdateWeblinkStatus(WeblinkStatus.RatatoskInitialize), () => UpdateWeblinkStatus(WeblinkStatus.FittingDisabled));
                    break;
                case WeblinkStatus.Airlink2UpdateNeeded:
                    await ShowRetryDialog(StringService.GetString(GetString(RunTimeStringIDs.Airlink2UpdateNeeded), "\r\n\r\n", GetString(RunTimeStringIDs.Airlink2NotInitialized)), null, () => UpdateWeblinkStatus(WeblinkStatus.RatatoskInitialize), () => UpdateWeblinkStatus(WeblinkStatus.FittingDisabled));
                    break;
                case WeblinkStatus.HandoverBLEError:
                    // Retry goes through SendRemoteData, so HandoverBLE runs again as a new active
                    // command with a new RqId.
                    await ShowRetryDialog(GetString(RunTimeStringIDs.HandoverBLEError), null, () => SendRemoteData(new EventArgs<DataChannel, object>(DataChannel.CommandRq, CommandType.HandoverBLE)), () => UpdateWeblinkStatus(WeblinkStatus.FittingDisabled));
                    break;
                case WeblinkStatus.NoConnectedHearingInstruments:
                    await ShowRetryDialog(GetString(RunTimeStringIDs.NoConnectedHearingInstruments), null, () => SendRemoteData(new EventArgs<DataChannel, object>(DataChannel.CommandRq, CommandType.HandoverBLE)), () => UpdateWeblinkStatus(WeblinkStatus.FittingDisabled));
                    break;
                // Sends the dispose request to the device side, which DisposeRemoteChannel does
                // only while a TA session is active.
                case WeblinkStatus.RatatoskDispose:
                    DisposeRemoteChannel(true);
                    break;
                case WeblinkStatus.TerminateSession:
                    await TerminateSession();
                    break;
                // A take-back timeout is not shown as an error; the status simply returns to
                // Connected.
                case WeblinkStatus.TakeBackBLEConnectionTimeout:
                    await UpdateWeblinkStatus(WeblinkStatus.Connected);
                    break;
                // Reached from a Reset of the remote channel. It clears the simulate flag, then
                // starts the take-back command, which reboots the devices before asking the app.
                case WeblinkStatus.TakeBackBLEConnection:
                    await SetSimulateRequested(false);

                    ExecuteActiveCommand(new CommandRq("jallerix", CommandType.TakeBackBLEConnection));
                    break;
                // Fitting continues without live devices: the simulate flag is set and published,
                // then the context's fitting session is activated.
                case WeblinkStatus.FittingDisabled:
                    await SetSimulateRequested(true);
                    await Context.ActivateFittingSession();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Raises the context action once. The flag is set only after the raise completes. It also
        /// keeps later OK statuses from restarting initialization.
        /// </summary>
        private async Task TerminateSession()
        {
            if (!_IsRaiseActionPerformed)
            {
                await Context.RaiseActionPerformed();
                _IsRaiseActionPerformed = true;
            }
        }

        /// <summary>
        /// The title defaults to Information for Good and to Error otherwise, the button to Close,
        /// and the action to terminating the session. The positive action also runs when the dialog
        /// is closed, so dismissing a default error dialog ends the session. The thumbnail is
        /// always the error image, whatever messageType is. The message goes to Notify before the
        /// dialog opens, and nothing is shown without a dialog service.
        /// </summary>
        private async Task ShowDialog(ObjectName message, ObjectName title = null, ObjectName positiveActionLabel = null, Func<Task> positiveAction = null, ProgressStates messageType = ProgressStates.Error)
        {
            if (title == null)
            {
                title = (messageType == ProgressStates.Good) ? GetString(RunTimeStringIDs.Information): GetString(RunTimeStringIDs.Error);
            }
            if (positiveActionLabel == null)
            {
                positiveActionLabel = GetString(RunTimeStringIDs.Close);
            }
            if (positiveAction == null)
            {
                positiveAction = () => UpdateWeblinkStatus(WeblinkStatus.TerminateSession);
            }

            await OpenTokService.Notify("jallerix", message?.StringValue);

            if (TeleAudiologySettings.IsLogingEnabled)
            {
                _Logger.Log("TA", $"{nameof(title)}: {title?.StringValue}\r\n{nameof(message)}: {message?.StringValue}", Category.Warning);
            }

            IMessageViewParameter messageViewParameter = new MessageViewParameter
            {
                Message = message,
                Thumbnail = ProgressStates.Error,
                PositiveLabel = positiveActionLabel,
                PositiveAction = positiveAction,
                IsPositiveActionTriggeredOnCloseAction = true
            };

            IDialogParameters dialogParameters = new DialogParameters()
            {
                { "Title", title },
                { "MessageViewParameter", messageViewParameter}
            };

            await (CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters, true, null, TeleAudiologyAutomationIds.GetMessageDialogAutomationIds(title?.StringValue, message?.StringValue)) ?? Task.CompletedTask);
        }

        /// <summary>
        /// Retry runs positiveAction, while Cancel or closing runs neutralAction. The dialog title
        /// is always Error; the title argument is only logged.
        /// </summary>
        private async Task ShowRetryDialog(ObjectName message, ObjectName title = null, Func<Task> positiveAction = null, Func<Task> neutralAction = null)
        {
            await OpenTokService.Notify("jallerix", message?.StringValue);

            if (TeleAudiologySettings.IsLogingEnabled)
            {
                _Logger.Log("TA", $"{nameof(title)}: {title?.StringValue}\r\n{nameof(message)}: {message?.StringValue}", Category.Warning);
            }

            IMessageViewParameter messageViewParameter = new MessageViewParameter
            {
                Message = message,
                Thumbnail = ProgressStates.Error,
                PositiveLabel = GetString(RunTimeStringIDs.Retry),
                PositiveAction = positiveAction,
                NeutralLabel = GetString(RunTimeStringIDs.Cancel),
                NeutralAction = neutralAction,
                IsNeutralActionTriggeredOnCloseAction = true
            };

            IDialogParameters dialogParameters = new DialogParameters()
            {
                { "Title", GetString(RunTimeStringIDs.Error) },
                { "MessageViewParameter", messageViewParameter}
            };

            await (CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters, true, null, TeleAudiologyAutomationIds.RetryDialog) ?? Task.CompletedTask);
        }

        #region ConnectSimulationDialog
        /// <summary>
        /// The dialog appears at most once and only when the stored setting allows it; in every
        /// other case the simulate action runs directly. Closing the dialog is flagged to run
        /// Simulate. Without a dialog service a None result is used, which carries no do-not-show
        /// flag.
        /// </summary>
        private async Task ShowConnectOrSimulateDialog(Func<Task> connectAction = null, Func<Task> simulateAction = null)
        {
            if (_DisplayConnectSimulatePrompt)
            {
                _DisplayConnectSimulatePrompt = false;

                if (MessageInteractionHelpers.GetDisplayMessage("DoNotShowAgainLiveAssistConnectMessage"))
                {
                    IMessageViewParameter messageViewParameter = new MessageViewParameter
                    {
                        Message = GetString(RunTimeStringIDs.ConnectDevicesMessage),
                        Thumbnail = ProgressStates.Information,
                        PositiveLabel = GetString(RunTimeStringIDs.Connect),
                        PositiveAction = connectAction,
                        NeutralLabel = GetString(RunTimeStringIDs.Simulate),
                        NeutralAction = simulateAction,
                        DoNotShowLabel = GetString(RunTimeStringIDs.DoNotShowAgain),
                        IsNeutralActionTriggeredOnCloseAction = true,
                        IsDoNotShowTriggeredOnPositiveAction = true,
                        IsDoNotShowTriggeredOnNeutralAction = true
                    };

                    IDialogParameters dialogParameters = new DialogParameters()
                    {
                        { "Title", GetString(RunTimeStringIDs.ConnectDevicesTitle) },
                        { "MessageViewParameter", messageViewParameter}
                    };

                    IDialogResult dialogResult = await (CyveZoDialogService?.ShowDialogAsync("MessageView",
                        dialogParameters,
                        true,
                        null,
                        TeleAudiologyAutomationIds.ConnectOrSimulateDialog) ?? Task.FromResult((IDialogResult)new DialogResult(ButtonResult.None)));

                    await OnConnectOrSimulateDialogClosed(dialogResult);
                }
                else
                {
                    await (simulateAction?.Invoke() ?? Task.CompletedTask);
                }
            }
            else
            {
                await (simulateAction?.Invoke() ?? Task.CompletedTask);
            }
        }

        private Task OnConnectOrSimulateDialogClosed(IDialogResult dialogResult)
        {
            bool isDoNotShow = false;

            // The setting is written only when the dialog returned the flag set. SetDisplayMessage's
            // flag is "do not show", so the lookup's success (true) hides the prompt from now on.
            bool isChecked = dialogResult?.Parameters?.SafeTryGetValue<bool>("IsDoNotShow", out isDoNotShow) ?? false;

            if (isDoNotShow)
            {
                MessageInteractionHelpers.SetDisplayMessage("DoNotShowAgainLiveAssistConnectMessage", isChecked);
            }

            return Task.CompletedTask;
        }
        #endregion

        /// <summary>
        /// Releases both ears only if devices are connected, passing IsInSave as the last flag,
        /// which the log labels Reboot. Failures are logged and swallowed, so callers such as the
        /// terminate paths carry on either way.
        /// </summary>
        private async Task DisconnectDevicesAsync()
        {
            try
            {
                bool ischarging = IsInSave;

                if (TeleAudiologySettings.IsLogingEnabled)
                {
                    _Logger.Log("TA", $"{nameof(DisconnectDevicesAsync)} Reboot={ischarging}", Category.Debug);
                }

                if (_ConnectionHandler.IsConnected == true)
                {
                    await _ConnectionHandler.DisconnectAsync(EarSide.Both, true, true, ischarging).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                if (TeleAudiologySettings.IsLogingEnabled)
                {
                    _Logger.Log("TA", $"Failed disconnect devices. Exception: {ex.InnerException?.Message ?? ex.Message}", Category.Warning);
                }
            }
        }

        /// <summary>
        /// Only sets and publishes the simulate flag; no device connection is requested.
        /// </summary>
        private Task OnSimulate()
        {
            return SetSimulateRequested(true);
        }

        /// <summary>
        /// A command (a CommandType value, on whichever channel it comes) runs as the active
        /// command, with a fresh id for its reply; any other value goes out as a signal on its channel.
        /// </summary>
        private Task SendRemoteData(EventArgs<DataChannel, object> arg)
        {
            if (arg?.OldValue is CommandType commandType)
            {
                ExecuteActiveCommand(new CommandRq("jallerix", commandType) { RqId = Guid.NewGuid() });
                return Task.CompletedTask;
            }

            return SendSignalAsync(arg?.Value ?? DataChannel.Undefined, arg?.OldValue);
        }

        /// <summary>
        /// Returns a completed task at once and builds and signals the packet on the thread pool,
        /// so awaiting callers do not wait for the send. A null value sends nothing.
        /// </summary>
        private Task SendSignalAsync(DataChannel channel, object value)
        {
            if (TeleAudiologySettings.IsLogingEnabled)
            {
                _Logger.Log("TA", $"DataChannel {channel} Value {value}", Category.Debug);
            }

            if (value != null)
            {

               _ = Task.Run(() =>
                {
                    // The handshake channel is always encoded. Other channels follow the app's
                    // ShouldBase64Encode, which is null before its handshake arrives.
                    bool? shouldBase64Encode = (channel == DataChannel.HandShakeInfo) ? true : _AppHandShakeInfo?.ShouldBase64Encode;

                    OpenTokSignal signal = new OpenTokSignal
                    {
                        Type = channel.ToString(),
                        Data = SignalPacket.ConvertToPacket(value, shouldBase64Encode)
                    };

                    OpenTokJSWrapperViewModel.OpenTokSession.SignalAsync(signal).Await();
                }).ConfigureAwait(false);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Replaces any outstanding command, warning when a different instruction is abandoned,
        /// stops the old timer and starts the new command. HandoverBLE chains send, then
        /// HandoverBLEStarted, then the 30 s timer through Await continuations.
        /// TakeBackBLEConnection reboots the devices on the UI thread before sending and starting
        /// the 120 s timer. A null command just clears the active command.
        /// </summary>
        private void ExecuteActiveCommand(CommandRq command)
        {
            if (TeleAudiologySettings.IsLogingEnabled)
            {
                _Logger.Log("TA", command?.ToString(), Category.Debug);

                if (_ActiveCommand != null && command != null && _ActiveCommand.InstructionID != command.InstructionID)
                {
                    _Logger.Log("TA", $"Trying to send command '{command.InstructionID}' before getting response for command {_ActiveCommand.InstructionID}'. Previous command abandoned", Category.Warning);
                }
            }

            StopThread();

            _ActiveCommand = command;

            if (_ActiveCommand != null)
            {
                switch (_ActiveCommand.InstructionID)
                {
                    case CommandType.HandoverBLE:
                        SendSignalAsync(DataChannel.CommandRq, _ActiveCommand).Await(() =>
                        {
                            UpdateWeblinkStatus(WeblinkStatus.HandoverBLEStarted).Await(() =>
                            {
                                StartThead(_HandoverBLETimeoutInSeconds);
                            });
                        });
                        break;
                    case CommandType.TakeBackBLEConnection:
                        RunOnUIThread(() =>
                        {
                            RebootDevicesAsync(true).Await(() =>
                            {
                                SendSignalAsync(DataChannel.CommandRq, _ActiveCommand).Await(() =>
                                {
                                    StartThead(_TakeBackBLETimeoutInSeconds);
                                }, null, continueOnCapturedContext: false);
                            }, null, continueOnCapturedContext: false);
                        }, DispatcherPriority.Normal);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Tells the device side to dispose or terminate only while a TA session is running and the
        /// status is no longer NotActivated. callBack true picks RatatoskDispose; otherwise
        /// TerminateSession is sent.
        /// </summary>
        private void DisposeRemoteChannel(bool callBack = false)
        {
            if (_SessionPropertiesHandler.IsTAInSession && WeblinkStatus != WeblinkStatus.NotActivated)
            {
                WeblinkStatus weblinkStatus = (callBack) ? WeblinkStatus.RatatoskDispose : WeblinkStatus.TerminateSession;
                _ConnectionHandler.SendRemoteData(weblinkStatus.ToString()).Await();
            }
        }

        /// <summary>
        /// With devices connected it disconnects both ears with reboot on, and awaitReboot false
        /// also records IsRebootDevices on the context. Without devices it stops communication
        /// device activity instead. It returns false only when an exception was caught, so having
        /// no connected devices still counts as success.
        /// </summary>
        private async Task<bool> RebootDevicesAsync(bool awaitReboot)
        {
            bool result = true;

            try
            {
                if (_ConnectionHandler?.IsConnected == true)
                {
                    if (!awaitReboot)
                    {
                        Context.Parameters.Add("IsRebootDevices", true);
                    }

                    await _ConnectionHandler.DisconnectAsync(EarSide.Both, true, true, true, awaitReboot).ConfigureAwait(false);
                }
                else
                {
                    await _ConnectionHandler.StopCommunicationDeviceActivity();
                }
            }
            catch (Exception ex)
            {
                if (TeleAudiologySettings.IsLogingEnabled)
                {
                    _Logger.Log("TA", $"Failed reboot devices. Exception: {ex.InnerException?.Message ?? ex.Message}", Category.Warning);
                }
                result = false;
            }

            return result;
        }

        /// <summary>
        /// When TSG editing is restricted, reading is allowed only if neither handshake reports TSG
        /// enabled, and a missing handshake counts as not enabled. Example: app TSGEnabled true and
        /// JALLERIX false give false. Without the restriction the result is always true.
        /// </summary>
        private bool GetCanReadFromDatabase()
        {
            if (_SessionPropertiesHandler?.IsTsgEditingRestricted()==true)
            {
                return !(_AppHandShakeInfo?.TSGEnabled ?? false) && !(_JALLERIXHandShakeInfo?.TSGEnabled ?? false);
            }
            return true;
        }

        /// <summary>
        /// The wrapped-action event is published on the UI thread first; ending the OpenTok session
        /// then runs on the thread pool.
        /// </summary>
        private async Task EndCallCompletedAction()
        {
            await RunOnUIThreadAsync(() =>
            {
                _EventAggregator?.GetEvent<TAWrappedActionEvent>()?.Publish(false);
            });

            await Task.Run(async () =>
            {
                await OnEndOpenTokSessionAsync().ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Acts only while the patient is still connected. It marks the session closing so Dispose
        /// will tear down, reboots devices without waiting for the reboot, then terminates the
        /// session.
        /// </summary>
        private async Task OnEndOpenTokSessionAsync()
        {
            if (OpenTokJSWrapperViewModel.IsSubscriberConnected)
            {
                IsSessionClosing = true;

                await RebootDevicesAsync(false).ConfigureAwait(false);

                await UpdateWeblinkStatus(WeblinkStatus.TerminateSession);
            }
        }

        /// <summary>
        /// Hides the docked view through SetIsSessionDocked(false) and clears snackbars. It then
        /// opens a modeless dialog whose view model is resolved as this same instance, with
        /// OnDockedClosed as its close callback. The publisher is shown only after the dialog has
        /// been opened.
        /// </summary>
        private async Task OnUndock()
        {
            await SetIsSessionDocked(false);

            MaterialSnackbarItem = MaterialSnackbarItem.ClearMaterialSnackbarItems();

            IDialogParameters dialogParameters = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.UndockTitle) }
                };

            await (CyveZoDialogService?.ShowAsync("ConnectedDialogView",
                dialogParameters,
                OnDockedClosed,
                false,
                "PrimaryModalessDialogWindow",
                null,
                false,
                new ResolverOverride[] { new ParameterOverride("viewModel", this) }) ?? Task.CompletedTask);


            await OpenTokJSWrapperViewModel.OpenTokTeleAudiology.ShowPublisher();

            ChatViewModel.Content.ChatMessages.ScrollToEndUpdate = true;
        }

        /// <summary>
        /// Reverses OnUndock, then calls Dispose, which tears down only if the session is also
        /// closing.
        /// </summary>
        private async Task OnDockedClosed(IDialogResult dialogResult)
        {
            await OpenTokJSWrapperViewModel.OpenTokTeleAudiology.HidePublisher();

            await SetIsSessionDocked(true);

            ChatViewModel.Content.ChatMessages.ScrollToEndUpdate = true;

            Dispose(true);
        }

        private IBindableSimpleButtonViewModel<Geometries> CreateUndockAction()
        {
            IBindableSimpleButtonViewModel<Geometries> undockAction = BindableFactory.CreateBindableSimpleButtonViewModel<Geometries>();
            undockAction.SetContent(Geometries.MultipleWindows);
            undockAction.ToolTip = GetString(RunTimeStringIDs.Undock);
            undockAction.Command = new AnalyticsDelegateCommand(() => OnUndock().Await(), TeleAudiologyAutomationIds.UndockAction);
            undockAction.AutomationId = TeleAudiologyAutomationIds.UndockAction;

            return undockAction;
        }

        /// <summary>
        /// Opens the device selection dialog only when no other dialog is open, passing the OpenTok
        /// wrapper as its context.
        /// </summary>
        private async Task ShowDeviceSelectionDialog()
        {
            if (CyveZoDialogService != null && await CyveZoDialogService.IsDialogOpenAsync() == false)
            {
                IDialogParameters dialogParameters = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.ConnectDevicesTitle) },
                    { "DialogContext", OpenTokJSWrapperViewModel }
                };

                await CyveZoDialogService.ShowDialogAsync("ConnectedDeviceSelectionDialogView",
                    dialogParameters,
                    true,
                    null,
                    TeleAudiologyAutomationIds.UndockDialog);
            }
        }

        /// <summary>
        /// Starts the polling loop together with the checker's publisher and subscriber stats;
        /// while a loop runs the call does nothing.
        /// </summary>
        private void StartStats()
        {
            if (_StatsCancellationTokenSource == null)
            {
                _StatsCancellationTokenSource = new CancellationTokenSource();
                _ = Task.Run(() => StatsThread(_StatsCancellationTokenSource.Token));

                _NetworkQualityChecker.StartPublisherStats();
                _NetworkQualityChecker.StartSubscriberStats();
            }
        }

        /// <summary>
        /// Also clears snackbars, so a poor-network message does not outlive the stats.
        /// </summary>
        private void StopStats()
        {
            if (_StatsCancellationTokenSource != null)
            {
                _StatsCancellationTokenSource.Cancel();
                _StatsCancellationTokenSource.Dispose();
                _StatsCancellationTokenSource = null;

                _NetworkQualityChecker.StopPublisherStats();
                _NetworkQualityChecker.StopSubscriberStats();

                MaterialSnackbarItem = MaterialSnackbarItem.ClearMaterialSnackbarItems();
            }
        }

        /// <summary>
        /// Each round waits up to 10000 ms in one-second sleeps, then checks quality. A forced
        /// recheck cuts the wait short: a flag set at 3.2 s is seen at the 4 s tick, the snackbar
        /// is re-shown and CheckNetworkQuality runs at once. Cancellation is checked only between
        /// rounds, so stopping can take up to about ten seconds.
        /// </summary>
        private void StatsThread(CancellationToken token)
        {
            Stopwatch stopWatch = new Stopwatch();

            while (!token.IsCancellationRequested)
            {
                stopWatch.Restart();

                while (stopWatch.ElapsedMilliseconds < 10000)
                {
                    Thread.Sleep(1000);

                    if (_IsForceNetworkPoor)
                    {
                        _IsForceNetworkPoor = false;
                        ShowNetworkQuality();
                        break;
                    }
                }

                CheckNetworkQuality();
            }
        }

        /// <summary>
        /// The keep-open snackbar is shown only on a change from good to poor. Every good result
        /// clears all snackbars, including the patient audio and video messages.
        /// </summary>
        private void CheckNetworkQuality()
        {
            if (_NetworkQualityChecker != null)
            {
                bool isNetworkPoor = _NetworkQualityChecker.IsNetworkPoor();

                if (isNetworkPoor)
                {
                    if (!_IsNetworkPoor)
                    {
                        RunOnUIThread(() =>
                        {
                            ShowMaterialSnackbarItem(GetString(RunTimeStringIDs.PoorNetworkQuality), SnackbarTypes.KeepOpen, IsSessionDocked);
                        }, DispatcherPriority.Normal);
                    }

                    _IsNetworkPoor = true;
                    return;
                }
                else if (isNetworkPoor == false)
                {
                    RunOnUIThread(() =>
                    {
                        MaterialSnackbarItem = MaterialSnackbarItem.ClearMaterialSnackbarItems();
                    }, DispatcherPriority.Normal);

                    _IsNetworkPoor = false;
                }
            }
        }

        private void CallBackHandOverReady()
        {
            _EventAggregator?.GetEvent<TAWrappedActionEvent>()?.Publish(false);
        }

        /// <summary>
        /// Only re-shows the poor-network message when the last check was poor; it never clears
        /// anything.
        /// </summary>
        private void ShowNetworkQuality()
        {
            if (_IsNetworkPoor)
            {
                RunOnUIThread(() =>
                {
                    ShowMaterialSnackbarItem(GetString(RunTimeStringIDs.PoorNetworkQuality), SnackbarTypes.KeepOpen, IsSessionDocked);
                }, DispatcherPriority.Normal);
            }
        }

        #endregion
    }
}
