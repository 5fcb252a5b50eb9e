/*
 * Drives the cloud sign-in button. Once cloud services are registered it builds the sign-in,
 * sign-out and metrics commands. It runs a silent sign-in after startup and when the network link
 * returns, and it reacts to event-aggregator messages for partner-token login, store selection,
 * lost connections, saves, menu state and teleaudiology changes. Interactive sign-in opens
 * SignInMainView in a context chosen by the "cloudAdLoginJallerix" preference. Silent sign-in
 * needs a stored token, a usable cloud status and a telekey status for the token's store before
 * SessionHandler.IsUserSignedIn is set. Results go into the session handler, out as
 * UserSignedInEvent or UserSignedOutEvent, and to the FSNotify tray process through a registered
 * thread message or by starting it. Initialize must run first, because its continuation makes the
 * subscriptions that Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DRANOZA.Fitting.Preferences;
using Microsoft.Identity.Client;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.RemoteFineTuning.Models;
using CyveZo.Fuse2.SignIn.Events;
using CyveZo.Fuse2.SignIn.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Encryption.Extensions;
using CyveZo.XPlatform.Helpers;
using CMD = Prism.Commands;
using CD3LOGGING = CyveZo.Fuse3.Logging;
using CDTEL = CyveZo.Fuse3.Shared.Common.TeleaudiologyStatus;
using COMCL = CyveZo.XPlatform.CloudCommonData.ConsentTypes;
using COMDOM = CyveZo.Fuse3.Domain.Interfaces;
using COMPC = CyveZo.XPlatform.CloudCommonData.Models;
using COMTCL = CyveZo.XPlatform.CloudCommonData.TelekeyStatus;
using COMUI = CyveZo.Fuse2.UICommon;
using OCC = CyveZo.XPlatform.CloudCommonData;
using OXPCOM = CyveZo.XPlatform.Common;
using OXPLOG = CyveZo.XPlatform.Logging.Interfaces;
using REAG = CyveZo.XPlatform.CloudAgentDesktop.Rendezvous;
using RFEX = CyveZo.Fuse2.RemoteFineTuning;
using RFIN = CyveZo.Fuse2.RemoteFineTuning.Models;
using RSFRM = CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using RSOD = CyveZo.Fuse3.Presentation;
using RSOD3BITE = CyveZo.Fuse3.Automation;
using Resolver = Unity.Resolution;
using SHCM = CyveZo.Fuse3.Shared.Common;
using UICCL = CyveZo.Fuse2.Controls.Support;
using UICSTR = CyveZo.Fuse3.Dialogs.WPF;

namespace CyveZo.Fuse2.SignIn.ViewModels
{
    /// <summary>
    /// Derives from SignInBaseViewModel, which supplies the inherited SessionHandler,
    /// AuthenticationService, CloudServices, Logger, Name and dialog helpers used throughout; this
    /// class adds the commands and the sign-in workflow on top.
    /// </summary>
    public sealed class SignInButtonViewModel : SignInBaseViewModel
    {
        /// <summary>
        /// Display text used when IsInDesignMode is true; each entry pairs a key with an ObjectName
        /// that carries the text itself.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, OXPCOM.ObjectName> SignIn = new Tuple<string, OXPCOM.ObjectName>("SignIn", new OXPCOM.ObjectName(-1, "SignIn"));
            public static readonly Tuple<string, OXPCOM.ObjectName> SignOut = new Tuple<string, OXPCOM.ObjectName>("SignOut", new OXPCOM.ObjectName(-1, "SignOut"));
            public static readonly Tuple<string, OXPCOM.ObjectName> GNMetrics = new Tuple<string, OXPCOM.ObjectName>("GNMetrics", new OXPCOM.ObjectName(-1, "Contoso Metrics"));
        }

        /// <summary>
        /// Keys resolved through GetString or StringService.GetString at run time; Initialize
        /// registers this class with AddStrings outside design mode.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string AccountLockedMessage = "9693";
            public const string AccountNotActiveMessage = "9998";
            public const string AccountPrivacyNotSignedMessage = "9999";
            public const string CloudMajorFirmwareVersionNotSupportedTitle = "10567";
            public const string GNMetrics = "10070";
            public const string LoginToIXDETORInvalidMessage = "10702";
            public const string SignIn = "9031";
            public const string SignOut = "9039";
            public const string StoreSelection = "9691";
            public const string WebConnectFailedMessage = "9037";
            public const string Please_Wait = "9957";
            public const string BtnDisabledToolTip = "10973";
        }

        #region Private Constants
        /// <summary>
        /// Default size for the progress dialog and the sign-in error message dialog.
        /// </summary>
        private const double DIALOG_PARAMETER_WIDTH = 600d;
        private const double DIALOG_PARAMETER_HEIGHT = 600d;

        private const double DIALOG_PARAMETER_WIDTH_CLOUDMAJORFIRMWAREVERSIONNOTSUPPORTEDVIEW = 600d;
        private const double DIALOG_PARAMETER_HEIGHT_CLOUDMAJORFIRMWAREVERSIONNOTSUPPORTEDVIEW = 600d;

        /// <summary>
        /// Size shared by both SignInMainView contexts; the store dialog below uses the same 500 by
        /// 450.
        /// </summary>
        private const double DIALOG_PARAMETER_WIDTH_SIGNINDIRECTIONVIEW = 500d;
        private const double DIALOG_PARAMETER_HEIGHT_SIGNINDIRECTIONVIEW = 450d;
        private const double DIALOG_PARAMETER_WIDTH_STOREVIEW = 500d;
        private const double DIALOG_PARAMETER_HEIGHT_STOREVIEW = 450d;
        #endregion

        #region Private Fields
        private readonly IConfigMan _ConfigMan;
        private readonly IEventAggregator _EventAggregator;
        private readonly IMenuService _MenuService;
        private readonly IFittingAPISimulationHandler _SimulationHandler;
        /// <summary>
        /// Copied from CloudServices.IXDETORPortalURL once cloud services are registered; an empty
        /// or whitespace value makes the metrics command do nothing.
        /// </summary>
        private string _GNMetricsURL;
        /// <summary>
        /// Last known live-assist state. Null means unknown, and SaveLiveAssistToggleValue then
        /// sends nothing; sign-out and a launched remote service request reset it to null, and a
        /// successful sign-in sets it from TeleaudiologyStatus.
        /// </summary>
        private bool? _LiveAssistToggleValue;
        private readonly Microsoft.Identity.Client.IPublicClientApplication _PartnerApp;
        /// <summary>
        /// Set from MigrationStateChangedEvent and read by CancelSignIn to decide whether closing a
        /// sign-in dialog discards the token.
        /// </summary>
        private MigrationState _MigrationState;
        /// <summary>
        /// Both flags come from the latest partner-token event and steer DisplayOrChooseStores to
        /// the save-mode view and the WillExit navigation parameter.
        /// </summary>
        private bool _IsInSave;
        private bool _IsShutdownRequested;
        private ICommand _SignInCommand;
        private ICommand _SignOutCommand;
        private ICommand _GNMetricsCommand;
        private bool _IsSigningIn;
        /// <summary>
        /// Starts true, so sign-out is allowed until a teleaudiology session reports that it is
        /// connected.
        /// </summary>
        private bool _CanSignOut = true;
        private bool _IsCloudServiceEnabled;
        private bool _IsEnabled = true;
        private bool _IsMenuDisabled = false;
        #endregion

        #region Windows Message
        /// <summary>
        /// Cached id of the message registered under the name "FSNotify", shared by all instances;
        /// zero means not yet obtained, so a zero result is requested again on the next read.
        /// </summary>
        private static uint _WM_FSNOTIFY;

        private static uint WM_FSNOTIFY
        {
            get
            {
                if (_WM_FSNOTIFY == 0)
                {
                    _WM_FSNOTIFY = (uint)COMUI.WinAPI.RegisterWindowMessage("FSNotify");
                }
                return _WM_FSNOTIFY;
            }
        }

        private string _FSNotify;

        /// <summary>
        /// Path of FSNotify.exe, worked out once per instance: null means not yet computed, and an
        /// empty string means the install folder was missing, which UpdateFSNotifyApp treats as no
        /// tray app.
        /// </summary>
        private string FSNotify
        {
            get
            {
                if (_FSNotify == null)
                {
                    string ProgramDataAppData = string.Empty;

                    // The base is the Program Files folder, whatever the variable name says; only
                    // the folder's existence is checked here, and the exe itself is checked later
                    // with File.Exists.
                    ProgramDataAppData = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

                    ProgramDataAppData = Path.Combine(ProgramDataAppData, @"Contoso Hearing", @"JALLERIX Notify");

                    Logger.Log("FSNotify directory: " + ProgramDataAppData, OXPLOG.Category.Operational);

                    if (Directory.Exists(ProgramDataAppData))
                    {
                        _FSNotify = Path.Combine(ProgramDataAppData, @"FSNotify.exe");
                    }
                    else
                    {
                        _FSNotify = string.Empty;
                        Logger.Log("FSNotify directory '" + ProgramDataAppData + "' doesn't exist", OXPLOG.Category.Operational);
                    }
                    Logger.Log("FSNotify.exe: " + _FSNotify, OXPLOG.Category.Operational);
                }
                return _FSNotify;
            }
        }

        #endregion

        #region Public Properties
        public ICommand SignInCommand
        {
            get => _SignInCommand;
            private set => SetProperty(ref _SignInCommand, value);
        }

        public ICommand SignOutCommand
        {
            get => _SignOutCommand;
            private set => SetProperty(ref _SignOutCommand, value);
        }

        public ICommand GNMetricsCommand
        {
            get => _GNMetricsCommand;
            private set => SetProperty(ref _GNMetricsCommand, value);
        }

        public bool IsSigningIn
        {
            get { return _IsSigningIn; }
            // Publishes SigningInSilentlyEvent only when the value really changes. The payload is
            // a boxed bool, never null, so OnSigningInSilently does not start another silent
            // sign-in in response.
            set { if (SetProperty(ref _IsSigningIn, value)) { _EventAggregator?.GetEvent<COMUI.SigningInSilentlyEvent>().Publish(_IsSigningIn); } }
        }

        private bool CanSignOut
        {
            get => _CanSignOut;
            // The private setter still raises change notification, which SignOutCommand observes
            // to refresh its enabled state.
            set => SetProperty(ref _CanSignOut, value);
        }

        public bool IsCloudServiceEnabled
        {
            get { return _IsCloudServiceEnabled; }
            set { SetProperty(ref _IsCloudServiceEnabled, value); }
        }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { SetProperty(ref _IsEnabled, value); }
        }

        /// <summary>
        /// Mirrors the menu service state (see MenuService_StateChanged) and is observed by
        /// SignInCommand.
        /// </summary>
        public bool IsMenuDisabled
        {
            get => _IsMenuDisabled;
            set => SetProperty(ref _IsMenuDisabled, value);
        }
        #endregion

        #region Constructor

        public SignInButtonViewModel(
            ICyveZoDialogService cyvezoDialogService,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IStringServiceManager stringService,
            ICyveZoLogger logger,
            Unity.IUnityContainer container,
            IPreferenceService preferenceService,
            CyveZo.Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPISessionPropertiesHandler sessionProperties,
            IConfigMan configMan,
            Microsoft.Identity.Client.IPublicClientApplication clientApplication,
            RFEX.IAuthenticationServices authenticationServices,
            IMenuService menuService,
            IFittingAPISimulationHandler simulationHandler) :
            base(stringService,
                cyvezoDialogService,
                authenticationServices,
                regionManager,
                sessionProperties,
                eventAggregator,
                logger,
                container,
                preferenceService)

        {
            // Only the dependencies this class uses directly are kept; the rest are handed to the
            // base constructor.
            _ConfigMan = configMan;
            _PartnerApp = clientApplication;
            _EventAggregator = eventAggregator;
            _MenuService = menuService;
            _SimulationHandler = simulationHandler;
        }
        #endregion

        #region Public Methods
        public override void Initialize()
        {
            // IsInitialized blocks a second call. It is set before the background continuation
            // below has run, so the commands stay null until RegisterCloudServices finishes.
            if (!IsInitialized)
            {
                base.Initialize();

                // Computed synchronously, ahead of the continuation, because SubcribeToEvents and
                // CanSignIn read the field; a null session handler and a null config manager give
                // false.
                IsCloudServiceEnabled = SessionHandler?.IsRftServiceEnabled() == true || (_ConfigMan?.IsLiveAssistEnabled() ?? false);

                var registerTask = SHCM.JALLERIXBackgroundService.GetTask("RegisterCloudServices");
                // No continuation options are passed, so this runs whether RegisterCloudServices
                // completed, faulted or was cancelled.
                registerTask.ContinueWith((t) =>
                {
                    _GNMetricsURL = CloudServices.IXDETORPortalURL;
                    _MigrationState = MigrationState.Undefined;
                    SubcribeToEvents();
                    // Command creation and string registration are marshalled to the UI thread, so
                    // the PropertyChanged raised by the command setters reaches bound controls
                    // there.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Re-evaluated whenever IsSigningIn or IsMenuDisabled changes, so the
                        // button is disabled for the whole of a silent or interactive sign-in.
                        SignInCommand =
                        new DelegateCommand(
                            () => SignIn().Await(),
                            CanSignIn)
                            .ObservesProperty(() => IsSigningIn)
                            .ObservesProperty(() => IsMenuDisabled);

                        // A user-initiated sign-out passes canReuse false to
                        // AuthenticationService.SignOut, unlike the link-down path, which passes
                        // true.
                        SignOutCommand =
                        new DelegateCommand(
                            () => SignOut(
                                canReuse: false).Await(),
                            () => CanSignOut)
                            .ObservesProperty(() => CanSignOut);

                        GNMetricsCommand =
                            new DelegateCommand(LoadGNMetricsURL);

                        if (IsInDesignMode)
                        {
                            AddStrings(typeof(DesignTimeStringIDs));
                        }
                        else
                        {
                            AddStrings(typeof(RunTimeStringIDs));
                        }
                    });
                });
                IsInitialized = true;
            }
        }

        public override Task InitializeAsync()
        {
            // Queues a silent sign-in for the PostStartup phase. Passing true lets
            // UpdateFSNotifyApp start the tray app for web updates even when nobody signs in. The
            // returned task is already complete before the sign-in runs.
            JALLERIXBackgroundService.RegisterAction(
                () => Task.Run(() => TrySignInSilently(true)),
                "TrySignInSilently",
                SHCM.Phase.PostStartup);
            return Task.CompletedTask;
        }

        #endregion

        #region Event Handlers Subscribe / Unsubscribe

        private void SubcribeToEvents()
        {
            // Nothing is subscribed while the cloud service is off, so none of the handlers below
            // run in that case; UnsubcribeFromEvents checks the same flag.
            if (_IsCloudServiceEnabled)
            {
                if (EventAggregator != null)
                {
                    EventAggregator.GetEvent<COMUI.InternetConnectionLostEvent>().Subscribe(OnInternetConnectionLost);
                    // The false argument is Prism's keepSubscriberReferenceAlive, so the event
                    // keeps only a weak reference to this handler.
                    EventAggregator.GetEvent<StoreSelectedWithTokenEvent>().Subscribe(OnStoreSelectedWithToken, false);
                    EventAggregator.GetEvent<COMUI.SigningInSilentlyEvent>().Subscribe(OnSigningInSilently);
                    EventAggregator.GetEvent<COMUI.AuthenticationRequiredEvent>().Subscribe(OnAuthenticationRequired);
                    EventAggregator.GetEvent<COMUI.ShuttingDownEvent>().Subscribe(OnShutDownRequested);
                    EventAggregator.GetEvent<COMUI.TeleaudiologySessionEvent>().Subscribe(OnTeleaudiologySession);
                    EventAggregator.GetEvent<COMUI.TeleaudiologyStatusChangedEvent>().Subscribe(OnTeleaudiologyStatusChanged);
                    EventAggregator.GetEvent<COMUI.RemoteServiceRequestLaunched>().Subscribe(OnRemoteServiceRequestLaunched);
                    EventAggregator.GetEvent<COMUI.SaveCompletedEvent>().Subscribe(OnSaveCompleted);
                    EventAggregator.GetEvent<COMUI.MigrationStateChangedEvent>().Subscribe(OnMigrationStateChangedEvent);
                    EventAggregator.GetEvent<COMUI.SigninWithPartnerTokenEvent>().Subscribe(OnSignInWithPartnerTokenEvent);
                    EventAggregator.GetEvent<COMUI.NavigationAndControlsAccessChangedEvent>().Subscribe(OnNavigationAndControlsAccessChanged);
                }
                NetworkStatus.AvailabilityChanged += NetworkStatus_AvailabilityChanged;
                if (_MenuService != null)
                {
                    _MenuService.StateChanged += MenuService_StateChanged;
                }
            }
        }

        private async void OnSignInWithPartnerTokenEvent(object paramObj)
        {
            // Ignored while a sign-in is running. Example: Mode "SAVE" with WillExit "false" gives
            // save mode true and also shutdown requested true, because WillExit is tested only for
            // being non-empty; a missing Mode gives false.
            if (paramObj is Dictionary<string, string> paramDic && !IsSigningIn)
            {
                _IsInSave = paramDic.ContainsKey("Mode") ? string.Equals(paramDic["Mode"], "Save", StringComparison.OrdinalIgnoreCase) : false;
                paramDic.TryGetValue("WillExit", out var willExitParam);
                _IsShutdownRequested = !string.IsNullOrEmpty(willExitParam);

                // Read with the indexer, so a dictionary without a "Token" entry throws
                // KeyNotFoundException before the try block is reached.
                var tokenString = paramDic["Token"];
                SecureString token = null;
                try
                {
                    token = tokenString.ToSecureString();
                    // ConfigureAwait(true) resumes on the captured context, so the token event and
                    // the store handling continue on the thread that raised this event.
                    var loginResult = await CloudServices.AuthenticationServices.LoginWithPartnerTokenAsync(token).ConfigureAwait(true);
                    token?.Dispose();
                    // Any status other than Accepted, including Unauthorized and Unreachable, is reported
                    // as a failed sign-in with no error dialog.
                    if (loginResult.Status == ResultStatus.Accepted)
                    {
                        // TokenSetEvent goes out before the stores are handled, so listeners have
                        // the token even when reading the store list fails afterwards.
                        _EventAggregator?.GetEvent<TokenSetEvent>().Publish(loginResult.Token);
                        await DisplayOrChooseStores(loginResult).ConfigureAwait(true);
                    }
                    else
                    {
                        _EventAggregator?.GetEvent<COMUI.UserSignedInEvent>().Publish(false);
                    }
                }
                catch (InternetConnectionException ex)
                {
                    // Only InternetConnectionException is caught and logged here, and in that case
                    // no sign-in result event is published.
                    Logger.LogException(ex);
                }
                finally
                {
                    token?.Dispose();
                }
            }
        }

        /// <summary>
        /// Routes a successful partner-token login onward. More than one store opens a store picker
        /// inside the sign-in dialog; one store or none is settled here, and the sign-in dialog is
        /// closed.
        /// </summary>
        private async Task DisplayOrChooseStores(LoginResultModel loginResult)
        {
            OCC.StoreCollection storesCollection = null;
            try
            {
                // ConfigureAwait(false) lets the rest of this method continue off the captured
                // context.
                var stores = await AuthenticationService.GetStoreListAsync().ConfigureAwait(false);
                storesCollection = stores;
            }
            catch (Exception Ex)
            {
                // When the store list cannot be read the method returns after logging, with
                // neither navigation nor StoreSelectedWithTokenEvent.
                Logger.Log("Error occurred retrieving store list. Error: " + Ex.Message, OXPLOG.Category.Error);
                return;
            }
            var innerStoresList = storesCollection?.Stores;
            // Example: with 3 stores the view navigates to StoreView in SignInDialogRegion, or to
            // SignInStoreFullView in SignInSaveRegion in save mode, and the token and WillExit
            // travel as navigation parameters.
            if (innerStoresList?.Count > 1)
            {
                var navParameters = new NavigationParameters();
                navParameters.Add("Token", loginResult.Token);
                navParameters.Add("WillExit", _IsShutdownRequested);

                string region = "SignInDialogRegion";
                string uri = "StoreView";

                if (_IsInSave)
                {
                    navParameters.Add("Mode", "Save");
                    region = "SignInSaveRegion";
                    uri = "SignInStoreFullView";
                }

                SafeRequestNavigate(region, new Uri(uri, UriKind.Relative), navParameters);

                if (CyveZoDialogService != null)
                {
                    // After navigation the dialog title switches to the store-selection text.
                    await CyveZoDialogService.UpdateDialogTitleAsync(GetString(RunTimeStringIDs.StoreSelection));
                }
            }
            else
            {
                // With exactly one store the payload names it. With zero stores or a null list the
                // payload stays null, and OnStoreSelectedWithToken logs that as an error without
                // signing in.
                SignInPayload signInPayload = null;
                if (innerStoresList?.Count == 1)
                {
                    var storeID = innerStoresList[0].StoreID;
                    signInPayload = new SignInPayload
                    {
                        Token = loginResult.Token,
                        StoreID = storeID,
                        TelekeyStatus = innerStoresList[0].TelekeyStatus
                    };
                }

                _EventAggregator?.GetEvent<StoreSelectedWithTokenEvent>().Publish(signInPayload);
                // SignInMainView is closed with an OK result in both the one-store and no-store
                // cases.
                await RaiseRequestCloseDialog(new DialogResult(ButtonResult.OK), "SignInMainView");
            }
        }

        private void UnsubcribeFromEvents()
        {
            if (_IsCloudServiceEnabled)
            {
                if (EventAggregator != null)
                {
                    EventAggregator.GetEvent<COMUI.InternetConnectionLostEvent>().Unsubscribe(OnInternetConnectionLost);
                    EventAggregator.GetEvent<StoreSelectedWithTokenEvent>().Unsubscribe(OnStoreSelectedWithToken);
                    EventAggregator.GetEvent<COMUI.SigningInSilentlyEvent>().Unsubscribe(OnSigningInSilently);
                    EventAggregator.GetEvent<COMUI.AuthenticationRequiredEvent>().Unsubscribe(OnAuthenticationRequired);
                    EventAggregator.GetEvent<COMUI.ShuttingDownEvent>().Unsubscribe(OnShutDownRequested);
                    EventAggregator.GetEvent<COMUI.TeleaudiologySessionEvent>().Unsubscribe(OnTeleaudiologySession);
                    EventAggregator.GetEvent<COMUI.TeleaudiologyStatusChangedEvent>().Unsubscribe(OnTeleaudiologyStatusChanged);
                    EventAggregator.GetEvent<COMUI.RemoteServiceRequestLaunched>().Unsubscribe(OnRemoteServiceRequestLaunched);
                    EventAggregator.GetEvent<COMUI.SaveCompletedEvent>().Unsubscribe(OnSaveCompleted);
                    EventAggregator.GetEvent<COMUI.MigrationStateChangedEvent>().Unsubscribe(OnMigrationStateChangedEvent);
                    EventAggregator.GetEvent<COMUI.SigninWithPartnerTokenEvent>().Unsubscribe(OnSignInWithPartnerTokenEvent);
                    EventAggregator.GetEvent<COMUI.NavigationAndControlsAccessChangedEvent>().Unsubscribe(OnNavigationAndControlsAccessChanged);
                }
                NetworkStatus.AvailabilityChanged -= NetworkStatus_AvailabilityChanged;
                if (_MenuService != null)
                {
                    _MenuService.StateChanged -= MenuService_StateChanged;
                }
            }
        }

        /// <summary>
        /// Acts only on ConnectionStatus changes, and even then it runs its own connectivity check
        /// before doing anything, so a link change by itself is not enough.
        /// </summary>
        private void NetworkStatus_AvailabilityChanged(object sender, StatusChangedEventArgs e)
        {
            try
            {
                Logger.Log($"Internet availability changed - NetworkChangeType:{e.NetworkChangeType}", OXPLOG.Category.Operational);
                if (e.NetworkChangeType == NetworkChangeType.ConnectionStatus)
                {
                    InternetConnectionHelper.CheckInternetConnection().Await(
                        isConnected =>
                        {
                            switch (e.NetworkDeviceChanged?.AdapterStatus)
                            {
                                // Link down with no connection signs out with canReuse true. Link
                                // up with a connection tries a silent sign-in unless one is
                                // already running or the user is signed in. Any other adapter
                                // status, or a null device, does nothing.
                                case NetworkAdapterStatus.LinkDown:
                                    if (!isConnected)
                                    {
                                        SignOut(
                                            canReuse: true).Await();
                                    }
                                    break;
                                    
                                case NetworkAdapterStatus.LinkUp:
                                    if (isConnected
                                        && !IsSigningIn
                                        && !SessionHandler.IsUserSignedIn)
                                    {
                                        TrySignInSilently().Await();
                                    }
                                    break;
                            }
                        });
                }
            }
            catch (Exception Ex)
            {
                Logger.LogException(Ex);
            }
        }

        private void OnMigrationStateChangedEvent(object stateObject)
        {
            // Example: "successful" parses to Successful because case is ignored, and a null
            // object gives Undefined; a name that is not a MigrationState member makes Enum.Parse
            // throw ArgumentException.
            _MigrationState = (MigrationState)Enum.Parse(
                typeof(MigrationState),
                stateObject?.ToString() ?? MigrationState.Undefined.ToString(),
                ignoreCase: true);
        }

        /// <summary>
        /// Re-checks the firmware only when a cloud session has a signed-in user; otherwise it does
        /// nothing.
        /// </summary>
        private async Task OnConnectionLost(OXPCOM.EarSide e)
        {
            if (IsCloudSession()
                && SessionHandler.IsUserSignedIn)
            {
                await VerifyCloudFirmwareMismatch().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// As an async void event handler it catches every exception and logs it rather than
        /// letting it escape.
        /// </summary>
        private async void OnSaveCompleted(EventArgs args)
        {
            try
            {
                // Uses the authentication service's own sign-in check, not
                // SessionHandler.IsUserSignedIn; a null service counts as signed out.
                if (IsCloudSession()
                    && await (AuthenticationService?.IsUserSignedIn() ?? Task.FromResult(false)))
                {
                    var leftHearingInstrumentInformation = SessionHandler.GetHearingInstrumentDataModel(OXPCOM.EarSide.Left);
                    var rightHearingInstrumentInformation = SessionHandler.GetHearingInstrumentDataModel(OXPCOM.EarSide.Right);


                    // Queries the rendezvous agent with each ear's HIID and BTAddress; an ear
                    // without instrument data contributes nulls.
                    var response = await REAG.RendezvousAgent.GetLiveAssistanceStatusAsync(leftHearingInstrumentInformation?.HIID,
                                                                                     leftHearingInstrumentInformation?.BTAddress,
                                                                                     rightHearingInstrumentInformation?.HIID,
                                                                                     rightHearingInstrumentInformation?.BTAddress).ConfigureAwait(true);

                    //Persist only when the stored live assistant value differs from the local one
                    var liveAssistToggleValue = this._LiveAssistToggleValue ?? false;
                    if (response?.HIs?.Any() == true &&
                        ((response.HIs.Count > 0 && response.HIs[0].IsLAEnabled != liveAssistToggleValue) ||
                         (response.HIs.Count > 1 && response.HIs[1]?.IsLAEnabled != liveAssistToggleValue)))
                    {
                        // alwaysSave true makes SaveLiveAssistToggleValue send the status even
                        // when its own comparison with the cached toggle finds no change.
                        await SaveLiveAssistToggleValue(true).ConfigureAwait(false);
                    }
                }
            }
            catch (ServiceException serviceException)
            {
                LogServiceException("Exception when calling RendezvousAgent.GetLiveAssistanceStatusAsync", serviceException);
            }
            catch (Exception ex)
            {
                CD3LOGGING.CyveZoLogger.Instance.LogException(ex);
            }
        }

        private void OnRemoteServiceRequestLaunched(SHCM.RemoteServiceRequestModel obj)
        {
            // Clearing the toggle first means a successful silent sign-in that follows sets it
            // fresh from the telekey status in CheckCloudStatusAsync.
            _LiveAssistToggleValue = null;
            TrySignInSilently().Await();
        }

        private void OnTeleaudiologyStatusChanged(CDTEL obj)
        {
            // The live-assist state is persisted only when the status settles on
            // SiteActiveAndAssistSelected or Off, not on intermediate statuses.
            if (SessionHandler.TeleaudiologyStatus == CDTEL.SiteActiveAndAssistSelected || SessionHandler.TeleaudiologyStatus == CDTEL.Off)
            {
                // Uses the default alwaysSave false, so the rendezvous agent is called only when
                // the status differs from the cached toggle.
                SaveLiveAssistToggleValue().Await();
            }
        }

        private void OnTeleaudiologySession(COMUI.ITeleAudiologyViewModel arg)
        {
            // Example: no session view model, or a session that is not connected, allows sign-out;
            // a connected session disables SignOutCommand until it ends.
            CanSignOut = arg == null || !arg.IsSessionConnected;
        }

        private async void OnSigningInSilently(object param)
        {
            // Only a null payload starts a silent sign-in; the bool values published by
            // IsSigningIn are never null.
            if (param == null)
            {
                await TrySignInSilently().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Try to login in silently in order to check if fitter is registered in the cloud
        /// </summary>
        private async Task TrySignInSilently(bool launchForWebUpdates = false)
        {
            // Awaited outside the try, so a failure of the endpoint initialisation task goes to
            // the caller and IsSigningIn is left untouched.
            await SHCM.JALLERIXBackgroundService.GetTask("InitializeCloudEndpoints");
            try
            {
                // Polls every 250 ms, with no time limit, until the simulation handler reports
                // ActiveProductsInitialized as non-null.
                await Task.Run(async () =>
                {
                    do
                    {
                        //wait until ActiveProducts are initialized
                        await Task.Delay(250);
                    }
                    while (_SimulationHandler.ActiveProductsInitialized == null);
                });
                // With the cloud service off, only the tray app is told the user is signed out;
                // session state and events are left alone.
                if (_IsCloudServiceEnabled)
                {
                    // Setting this raises SigningInSilentlyEvent and disables SignInCommand; the
                    // finally block clears it again.
                    IsSigningIn = true;

                    bool isSignedIn = false;

                    // Without internet the attempt counts as failed at once, and the
                    // authentication service is not called.
                    var internetAvailable = await InternetConnectionHelper.HasInternetConnection();

                    if (internetAvailable)
                    {
                        isSignedIn = UsePartnerLogin()
                                ? await LogInSilentlyWithPartner()
                                : await LoginSilentlyWithGN();
                    }

                    if (!isSignedIn)
                    {
                        // A failed silent sign-in always drops teleaudiology to RequiresLogin, so
                        // live assistance cannot stay offered without a cloud user.
                        SessionHandler.TeleaudiologyStatus = CDTEL.RequiresLogin;
                    }

                    // The tray app is told before SessionHandler.IsUserSignedIn is set, and
                    // consent is fetched afterwards whether or not sign-in worked.
                    UpdateFSNotifyApp(isSignedIn, launchForWebUpdates);

                    SessionHandler.IsUserSignedIn = isSignedIn;
                    await RetrievePatientConsent();

                    if (isSignedIn)
                    {
                        // The firmware checks may open dialogs, and ConfigureAwait(true) keeps the
                        // continuation on the captured context for them.
                        await SetCloudHIFirmwareVersionsAndVerifyFirmwareMismatch().ConfigureAwait(true);
                    }
                    else
                    {
                        // Clears the displayed user name on failure; InitializeSignedInUserInfo
                        // has already set it on success.
                        Name = null;
                    }

                    _EventAggregator?.GetEvent<COMUI.UserSignedInEvent>().Publish(isSignedIn);
                }
                else
                {
                    UpdateFSNotifyApp(false, launchForWebUpdates);
                }
            }
            catch (Exception ex)
            {
                CD3LOGGING.CyveZoLogger.Instance.LogException(ex);
            }
            finally
            {
                IsSigningIn = false;
            }
        }

        /// <summary>
        /// Downloads the consent for the current patient and both ears' instruments; nothing
        /// happens when CloudServices is null.
        /// </summary>
        private async Task RetrievePatientConsent()
        { 
            if (CloudServices != null)
            {
                var leftHearingInstrument = SessionHandler.GetHearingInstrumentDataModel(OXPCOM.EarSide.Left)?.HIID;
                var rightHearingInstrument = SessionHandler.GetHearingInstrumentDataModel(OXPCOM.EarSide.Right)?.HIID;
                // A missing LastFittedId becomes 0 before the cast to uint.
                var lastFittedId = (uint)(SessionHandler.Patient.ExtendedInfo?.LastFittedId ?? 0);
                // The country code comes from the cloud endpoint configuration first and falls
                // back to the "Market" application preference.
                var countryCode = CloudServices.CountrySpecificEndpoints?.CountryCode ?? _ConfigMan.GetApplicationPreference("Market");

                var result = await (CloudServices.PatientConsentServices?.DownloadConsent(
                    SessionHandler.Patient.PatientCloudId,
                    leftHearingInstrument,
                    rightHearingInstrument,
                    lastFittedId,
                    countryCode,
                    SessionHandler.Patient.FirstName,
                    SessionHandler.Patient.LastName));
                // The patient is updated only for a FittingSoftware consent that was downloaded successfully.
                if (result?.Consent?.ConsentType == COMCL.FittingSoftware &&
                    result.CloudStatus == SHCM.ConsentCloudStatus.Downloaded)
                {
                    // An existing patient cloud ID is kept; only an empty one is filled from the
                    // downloaded consent.
                    if (string.IsNullOrEmpty(SessionHandler.Patient.PatientCloudId))
                    {
                        SessionHandler.Patient.PatientCloudId = result.PatientModel?.PatientID;
                    }
                    SessionHandler.Patient.ConsentStatus = result.Status;
                }
            }
        }

        /// <summary>
        /// Partner (MSAL) silent sign-in. It goes ahead only when the authentication service
        /// already reports a signed-in user, obtains and submits a partner token when no stored
        /// token exists, and then lets CheckCloudStatusAsync decide the result.
        /// </summary>
        private async Task<bool> LogInSilentlyWithPartner()
        {
            bool isSignedIn = false;
            var signedIn = await (AuthenticationService?.IsUserSignedIn() ?? Task.FromResult(false));
            if (signedIn)
            {
                var serializedToken = await (AuthenticationService?.GetSerializedToken() ?? Task.FromResult<SerializableToken>(null));
                var storedToken = serializedToken?.StoredToken?.ToString();
                if (storedToken == null)
                {
                    var token = await GetPartnerTokenAsync();
                    // The token is converted to a SecureString for the partner login, and the
                    // login result is not inspected here; CheckCloudStatusAsync decides instead.
                    await AuthenticationService.LoginWithPartnerTokenAsync(token.ToSecureString()).ConfigureAwait(false);
                }
                isSignedIn = await CheckCloudStatusAsync().ConfigureAwait(false);
            }
            return isSignedIn;
        }

        /// <summary>
        /// Returns the stored token when one exists. Otherwise it asks MSAL for the accounts under
        /// the profile from GetUipProfile, takes the first, and silently acquires a token for the
        /// cloud scope, preferring the access token over the ID token.
        /// </summary>
        private async Task<string> GetPartnerTokenAsync()
        {
            var serializedToken = await (AuthenticationService?.GetSerializedToken() ?? Task.FromResult<SerializableToken>(null));
            var token = serializedToken?.StoredToken?.ToString();

            try
            {
                if (token == null)
                {
                        AuthenticationResult authenticationResult = null;

                        var accounts = await _PartnerApp.GetAccountsAsync((await GetUipProfile()).ToUnsecureString()).ConfigureAwait(false);
                        var currentAccount = accounts.FirstOrDefault();
                        // With no cached account the token stays null and no interactive prompt is
                        // shown.
                        if (currentAccount != null)
                        {
                            //request new token
                            authenticationResult = await _PartnerApp.AcquireTokenSilent(new List<string>() { (await GetCloudScope()).ToUnsecureString() }, currentAccount).ExecuteAsync().ConfigureAwait(false);

                            token = authenticationResult.AccessToken ?? authenticationResult.IdToken;
                        }
                }
            }
            catch (MsalException ex)
            {
                // MSAL failures, such as a silent acquisition that needs user interaction, are
                // logged with their error code and the method returns null; other exceptions are
                // logged the same way.
                Logger.Log(string.Format("MSAL Exception encountered during silent login. Code: {0} Error: {1}", (object)ex.ErrorCode, (object)ex.Message), OXPLOG.Category.Operational);
                CD3LOGGING.CyveZoLogger.Instance.LogException((Exception)ex);
            }
            catch (Exception ex)
            {
                CD3LOGGING.CyveZoLogger.Instance.LogException(ex);
            }
            return token;
        }

        /// <summary>
        /// Decides whether a silent sign-in counts: the cloud status must allow it, a stored token
        /// must supply the user's name, and the token's store must still be found with a telekey
        /// status.
        /// </summary>
        private async Task<bool> CheckCloudStatusAsync()
        {
            bool isSignedIn = false;
            try
            {
                var currentRftStatus = CloudStatus.Unknown;
                var currentFitterPrivacyPolicyStatus = CloudStatus.Unknown;
                try
                {
                    currentRftStatus = await AuthenticationService.CheckCloudStatus().ConfigureAwait(true);
                    currentFitterPrivacyPolicyStatus = await AuthenticationService.CheckRfuCloudStatus().ConfigureAwait(true);
                }
                catch (InternetConnectionException)
                {
                    // Treat a lost internet connection as unauthorized.
                    currentRftStatus = currentFitterPrivacyPolicyStatus = CloudStatus.AuthenticationRequired;
                }

                // Any status other than Up or AuthenticationRequired on both checks leaves the user
                // signed out. For example, Unknown and Unknown gives false, while Unknown and
                // Up continues.
                if (currentRftStatus == CloudStatus.Up ||
                    currentFitterPrivacyPolicyStatus == CloudStatus.Up ||
                    currentRftStatus == CloudStatus.AuthenticationRequired ||
                    currentFitterPrivacyPolicyStatus == CloudStatus.AuthenticationRequired)
                {
                    isSignedIn = await InitializeSignedInUserInfo();
                    if (isSignedIn)
                    {
                        // Update session with telekey status.
                        var token = await AuthenticationService.GetSerializedToken();
                        // Example: if the token's store is missing from the list, or reading the
                        // list fails, UpdateTelekeyStatus returns null, the service signs out with
                        // canReuse false and the result becomes false.
                        var telekeyStatus = await UpdateTelekeyStatus(token.StoreId).ConfigureAwait(true);

                        if (telekeyStatus != null)
                        {
                            // The session is marked signed in and its teleaudiology status updated
                            // before the toggle is read from it, so the toggle matches the new
                            // status.
                            SessionHandler.IsUserSignedIn = isSignedIn;
                            await SessionHandler.UpdateTeleaudiologyStatus(telekeyStatus.Value).ConfigureAwait(true);
                            _LiveAssistToggleValue = SessionHandler.TeleaudiologyStatus == CDTEL.SiteActiveAndAssistSelected;
                        }
                        else
                        {
                            await AuthenticationService.SignOut(false);
                            isSignedIn = false;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                CD3LOGGING.CyveZoLogger.Instance.LogException(Ex);
            }
            return isSignedIn;
        }
        /// <summary>
        /// Own-credentials silent sign-in. It asks the service to sign in silently only when the
        /// service reports a signed-in user, then applies the same cloud status checks as the
        /// partner path.
        /// </summary>
        private async Task<bool> LoginSilentlyWithGN()
        {
            bool isSignedIn = false;
            var signedIn = await (AuthenticationService?.IsUserSignedIn() ?? Task.FromResult(false));
            if (signedIn)
            {
                await AuthenticationService.SignInSilently();
                isSignedIn = await CheckCloudStatusAsync().ConfigureAwait(false);
            }
            return isSignedIn;
        }

        /// <summary>
        /// Logs the status code, then one line for each error key and its description.
        /// </summary>
        private void LogServiceException(string header, ServiceException serviceException)
        {
            Logger.Log(header + ". ErrorCode: " + serviceException.StatusCode.ToString(), OXPLOG.Category.Operational); ;
            if (serviceException.Errors?.Any() == true)
            {
                foreach (var e in serviceException.Errors)
                {
                    Logger.Log("Error Code " + e.Key + ". Description = " + e.Value, OXPLOG.Category.Operational);
                }
            }
        }

        /// <summary>
        /// Looks up the store with exactly this ID and returns its telekey status; null means the
        /// store was not found or the lookup failed.
        /// </summary>
        private async Task<COMTCL?> UpdateTelekeyStatus(string storeID)
        {
            COMTCL? teleKeyStatus = null;
            try
            {
                var storeCollection = await AuthenticationService.GetStoreListAsync().ConfigureAwait(true);
                var store = storeCollection?.Stores?.FirstOrDefault(s => s.StoreID == storeID);
                if (store != null)
                {
                    teleKeyStatus = store.TelekeyStatus;
                }
            }
            catch (ServiceException sex)
            {
                // ServiceException is logged with its error list; any other exception is swallowed
                // and also yields null.
                LogServiceException("Exception when calling UpdateTelekeyStatus when signing in silently", sex);
            }
            catch
            {

            }
            return teleKeyStatus;
        }

        /// <summary>
        /// Sends the live-assist state to the rendezvous agent for each last-fitted instrument and
        /// returns whether the agent accepted it. It needs a signed-in session and a known toggle;
        /// otherwise it returns false.
        /// </summary>
        private async Task<bool> SaveLiveAssistToggleValue(bool alwaysSave = false)
        {
            bool ret = false;
            if (SessionHandler.IsUserSignedIn && _LiveAssistToggleValue != null)
            {
                var isLive = (SessionHandler.TeleaudiologyStatus == CDTEL.SiteActiveAndAssistSelected);
                // Example: toggle false with status SiteActiveAndAssistSelected gives isLive true,
                // which differs, so the save goes ahead with IsLAEnabled true; toggle true with
                // the same status sends nothing unless alwaysSave is set.
                bool saveAllowed = alwaysSave || isLive != _LiveAssistToggleValue;
                if (saveAllowed)
                {
                    // The toggle takes the new value before the request is built and sent.
                    _LiveAssistToggleValue = isLive;
                    var displayHearingInstrumentInformationLists = SessionHandler.GetLastFittedHearingInstrumentDataModels();
                    if (displayHearingInstrumentInformationLists?.Any() == true)
                    {
                        var hiDisplayInformationCollection = new REAG.Models.HIDataModelCollection
                        {
                            HIs = new List<REAG.Models.HIDataModel>()
                        };
                        // Null entries are skipped, and each instrument gets the same IsLAEnabled
                        // value from the session status.
                        displayHearingInstrumentInformationLists.ForEach(hi =>
                        {
                            if (hi != null)
                            {
                                hiDisplayInformationCollection.HIs.Add(new REAG.Models.HIDataModel
                                {
                                    BTAddress = hi.BTAddress,
                                    HIID = hi.HIID,
                                    IsLAEnabled = SessionHandler.TeleaudiologyStatus == CDTEL.SiteActiveAndAssistSelected,
                                    SerialNumber = hi.SerialNumber
                                });
                            }
                        });
                        try
                        {
                            ret = await REAG.RendezvousAgent.SaveLiveAssistanceStatusAsync(hiDisplayInformationCollection).ConfigureAwait(false);
                        }
                        catch (ServiceException sex)
                        {
                            // Only ServiceException is caught and logged here, and the result
                            // stays false.
                            LogServiceException("Exception when calling RendezvousAgent.SaveLiveAssistanceStatusAsync", sex);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads the stored token. When it is present, Name is set from its first and last names
        /// and the method returns true; otherwise Name is cleared and it returns false.
        /// </summary>
        private async Task<bool> InitializeSignedInUserInfo()
        {
            var token = await (AuthenticationService?.GetSerializedToken() ?? Task.FromResult<SerializableToken>(null));
            if (token?.StoredToken != null)
            {
                Name = FormatName(token.StoredToken.FirstName, token.StoredToken.LastName);
                Logger.Log("Token read successfully", OXPLOG.Category.Debug);
                return true;
            }
            else
            {
                Name = null;
                return false;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Completes sign-in once a store is chosen. The store ID and token are saved, then the
        /// session is marked signed in, its teleaudiology status set, the toggle refreshed and the
        /// firmware checked, and finally UserSignedInEvent is published and the tray app told.
        /// </summary>
        private void OnStoreSelectedWithToken(SignInPayload payload)
        {
            if (payload != null)
            {
                SaveStoreIdAndToken(payload).Await(() =>
                {
                    SessionHandler.IsUserSignedIn = true;
                    // The steps nest inside the success callbacks passed to Await, and the error
                    // callbacks only log the exception.
                    SessionHandler.UpdateTeleaudiologyStatus(payload.TelekeyStatus).Await(
                        () =>
                        {
                            _LiveAssistToggleValue = SessionHandler.TeleaudiologyStatus == CDTEL.SiteActiveAndAssistSelected;
                            SetCloudHIFirmwareVersionsAndVerifyFirmwareMismatch().Await(
                                () =>
                                {
                                    _EventAggregator?.GetEvent<COMUI.UserSignedInEvent>().Publish(true);
                                    Logger.Log("Token saved and signed in successfully", OXPLOG.Category.Debug);

                                    UpdateFSNotifyApp(true);
                                }, ex => Logger.LogException(ex), true);
                        }, ex => Logger.LogException(ex), true);
                    // Consent retrieval is called from the same callback, right after the
                    // teleaudiology chain is begun.
                    RetrievePatientConsent().Await();
                });
            }
            else
            {
                Logger.Log("Token is null or Selected StoreId empty", OXPLOG.Category.Error);
            }
        }

        /// <summary>
        /// Only an explicit termination tells the tray app the user is signed out; other shutdown
        /// requests leave it alone.
        /// </summary>
        private void OnShutDownRequested(COMUI.ShutDownRequest request)
        {
            if (request == COMUI.ShutDownRequest.ExplicitTermination)
            {
                //hide system tray icon.
                UpdateFSNotifyApp(false);
            }
        }

        /// <summary>
        /// Signs out only a signed-in user. The stored token's CanReuse flag supplies canReuse, and
        /// a missing token gives false.
        /// </summary>
        private void OnInternetConnectionLost(object param)
        {
            if (SessionHandler.IsUserSignedIn)
            {
                (AuthenticationService?.GetSerializedToken() ?? Task.FromResult<SerializableToken>(null)).Await(c => SignOut(c?.CanReuse ?? false).Await());
            }
        }

        private void OnAuthenticationRequired(bool servicesDown)
        {
            // Skipped while a teleaudiology session is active, so a demand for authentication does
            // not end a running session.
            if (SessionHandler.IsUserSignedIn && !SessionHandler.IsTAInSession)
            {
                (AuthenticationService?.GetSerializedToken() ?? Task.FromResult<SerializableToken>(null)).Await(c => SignOut(c?.CanReuse ?? false).Await());
            }
        }

        private void OnNavigationAndControlsAccessChanged(bool access)
        {
            IsEnabled = access;
        }

        private void MenuService_StateChanged(object sender, EventArgs<bool, string> e)
        {
            // Example: e.Value true enables the menu; false, null or a null e disables it, which
            // also disables SignInCommand.
            IsMenuDisabled = e?.Value != true;
        }

        /// <summary>
        /// IsSigningIn and Name are cleared first in every case. Session state, the toggle, the
        /// tray app and UserSignedOutEvent change only when the service confirms the sign-out, and
        /// a null service counts as not signed out.
        /// </summary>
        private async Task SignOut(bool canReuse = false)
        {
            IsSigningIn = false;
            Name = null;

            try
            {
                var signedOut = await (AuthenticationService?.SignOut(canReuse) ?? Task.FromResult(false));
                if (signedOut)
                {
                    SessionHandler.TeleaudiologyStatus = CDTEL.RequiresLogin;
                    SessionHandler.IsUserSignedIn = false;
                    _LiveAssistToggleValue = null;
                    UpdateFSNotifyApp(false);
                    // The event carries canReuse: true from the link-down path, false from the
                    // sign-out command.
                    _EventAggregator.GetEvent<COMUI.UserSignedOutEvent>().Publish(canReuse);
                }
            }
            catch (Exception Ex)
            {
                CD3LOGGING.CyveZoLogger.Instance.LogException(Ex);
            }
            Logger.Log("Signed out successfully", OXPLOG.Category.Debug);
        }
        #endregion

        #region Sign In
        /// <summary>
        /// The preference read by UsePartnerLogin picks the direction dialog for partner login or
        /// the own-credentials dialog.
        /// </summary>
        private async Task SignIn()
        {
            if (UsePartnerLogin())
            {
                await BeginLoginProcess();
            }
            else
            {
                await LogInWithGN();
            }
        }

        /// <summary>
        /// Firmware versions are stored first. The mismatch check runs only when the major version
        /// is supported; otherwise the not-supported dialog has been shown instead.
        /// </summary>
        private async Task SetCloudHIFirmwareVersionsAndVerifyFirmwareMismatch()
        {
            await SetCloudHIFirmwareVersionsAsync().ConfigureAwait(true);
            if (await VerifyCloudMajorFirmwareVersionSupport())
            {
                await VerifyCloudFirmwareMismatch().ConfigureAwait(true);
            }
        }
        private async Task VerifyCloudFirmwareMismatch()
        {
            if (HasCloudFWMismatch())
            {
                // When a dialog is already open, the session is updated directly rather than
                // stacking a progress dialog on top of it.
                if (await (CyveZoDialogService?.IsDialogOpenAsync() ?? Task.FromResult(false)))
                {
                    await SessionHandler.UpdateSessionToCurrentMajorFWVersion();
                }
                else
                {
                    // Otherwise a modal progress dialog showing the wait text runs the update as
                    // its action.
                    var successParameters = new ProgressViewParameter
                    {
                        Text = GetString(RunTimeStringIDs.Please_Wait),
                        Action = async () =>
                        {
                            await SessionHandler.UpdateSessionToCurrentMajorFWVersion();
                        }
                    };

                    var parameters = new DialogParameters
                    {
                        { "ProgressViewParameter", successParameters },
                        { "Width", DIALOG_PARAMETER_WIDTH },
                        { "Height", DIALOG_PARAMETER_HEIGHT }
                    };

                    await (CyveZoDialogService?.ShowDialogAsync(
                        "ProgressView",
                        parameters,
                        true,
                        "SecondaryHiddenTitleModalDialogWindow"));
                }

                // After a mismatch, MajorFirmwareVersionChangedEvent is raised on the UI thread
                // whichever branch did the update.
                await RunOnUIThread(() =>
                {
                    EventAggregator.GetEvent<COMUI.MajorFirmwareVersionChangedEvent>().Publish();
                });
            }
        }

        private bool HasCloudFWMismatch()
        {
            return SessionHandler.HasCloudFWVersionMismatch();
        }

        /// <summary>
        /// Returns true when the version is supported. Otherwise it clears IsSigningIn, shows the
        /// not-supported dialog and returns false.
        /// </summary>
        private async Task<bool> VerifyCloudMajorFirmwareVersionSupport()
        {
            bool ret = true;
            if (!IsCloudMajorFirmwareVersionSupported())
            {
                IsSigningIn = false;
                var parameters = new DialogParameters
                {
                    { "Title", StringService.GetString(RunTimeStringIDs.CloudMajorFirmwareVersionNotSupportedTitle) },
                    { "Width", DIALOG_PARAMETER_WIDTH_CLOUDMAJORFIRMWAREVERSIONNOTSUPPORTEDVIEW },
                    { "Height", DIALOG_PARAMETER_HEIGHT_CLOUDMAJORFIRMWAREVERSIONNOTSUPPORTEDVIEW }
                };
                await (CyveZoDialogService?.ShowDialogAsync("CloudMajorFirmwareVersionNotSupportedView", parameters) ?? Task.CompletedTask);
                ret = false;
            }
            return ret;
        }

        private bool IsCloudMajorFirmwareVersionSupported()
        {
            return SessionHandler.IsCloudMajorFirmwareVersionSupported();
        }

        /// <summary>
        /// Runs the action at once when already on the UI thread; otherwise it queues the action at
        /// the given priority (Send by default) and awaits the dispatcher operation. A null action
        /// does nothing.
        /// </summary>
        private async Task RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Send)
        {
            if (action != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    action.Invoke();
                }
                else
                {
                    await Application.Current.Dispatcher.BeginInvoke(action, priority);
                }
            }
        }

        /// <summary>
        /// Shows SignInMainView in its own-credentials context and passes the result to
        /// CancelSignIn when the dialog call returns; a null dialog service yields a None result.
        /// </summary>
        private async Task LogInWithGN(string username = null)
        {
            //This is a basic sign in dialog where by the user uses his own credentials to sign in
            var parameters = new DialogParameters
            {
                { "Title", StringService.GetString(RunTimeStringIDs.SignIn) },
                { "DialogContext", "SignInIXDETORView"},
                { "Width", DIALOG_PARAMETER_WIDTH_SIGNINDIRECTIONVIEW },
                { "Height", DIALOG_PARAMETER_HEIGHT_SIGNINDIRECTIONVIEW }
            };

            var result = await (CyveZoDialogService?.ShowDialogAsync("SignInMainView",
                parameters) ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));

            await CancelSignIn(result);
        }

        /// <summary>
        /// Opens the same dialog as LogInWithGN, but in the SignInDirectionView context used for
        /// partner login.
        /// </summary>
        private async Task BeginLoginProcess()
        {
            //This is used by the dialog that shows the user where the sign in process will redirect them
            var parameters = new DialogParameters
            {
                { "Title", StringService.GetString(RunTimeStringIDs.SignIn) },
                { "DialogContext", "SignInDirectionView"},
                { "Width", DIALOG_PARAMETER_WIDTH_SIGNINDIRECTIONVIEW },
                { "Height", DIALOG_PARAMETER_HEIGHT_SIGNINDIRECTIONVIEW }
            };

            var result = await (CyveZoDialogService?.ShowDialogAsync("SignInMainView",
                parameters) ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));

            await CancelSignIn(result);
        }

        /// <summary>
        /// Accepted shows the store dialog and then publishes TokenSetEvent. Unauthorized and
        /// Unreachable show an error dialog. Any other status, or a null result, does nothing.
        /// </summary>
        private async Task SelectStoreAsync(RFIN.LoginResultModel loginResult)
        {
            if (loginResult != null)
            {
                switch (loginResult.Status)
                {
                    case ResultStatus.Accepted:
                        await DisplayStoreDialog(loginResult.Token).ConfigureAwait(false);
                        _EventAggregator?.GetEvent<TokenSetEvent>().Publish(loginResult.Token);
                        break;

                    case ResultStatus.Unauthorized:
                    case ResultStatus.Unreachable:
                        await DisplayErrorDialog(loginResult);
                        break;
                }
            }
        }

        /// <summary>
        /// Opens StoreView with the token, then polls every 25 ms for up to 10000 ms until the
        /// dialog reports open; a timeout or any other failure is only logged.
        /// </summary>
        private async Task DisplayStoreDialog(OCC.SecureToken loginToken)
        {
            var parameters = new DialogParameters
            {
                { "Title", StringService.GetString(RunTimeStringIDs.StoreSelection) },
                { "Token", loginToken },
                { "Width", DIALOG_PARAMETER_WIDTH_STOREVIEW },
                { "Height", DIALOG_PARAMETER_HEIGHT_STOREVIEW }
            };

            await (CyveZoDialogService?.ShowDialogAsync("StoreView", parameters) ?? Task.CompletedTask);

            try
            {
                await WaitUntilOpen("StoreView", 25, 10000).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                Logger.Log("Timed out waiting for Stores dialog to open.", OXPLOG.Category.Operational);
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, OXPLOG.Category.Operational);
            }
        }

        /// <summary>
        /// Builds an error MessageView whose text comes from GetFailureMessage and whose positive
        /// button label is string "2197".
        /// </summary>
        private Task DisplayErrorDialog(RFIN.LoginResultModel loginResult)
        {
            OXPCOM.ObjectName messageToDisplay = GetFailureMessage(loginResult);

            var detailedMessageParameters = new MessageViewParameter
            {
                Message = messageToDisplay,
                Thumbnail = ProgressStates.Error,
                PositiveLabel = GetString("2197")
            };

            var parameters = new DialogParameters
            {
                { "Title", GetString(RunTimeStringIDs.SignIn) },
                { "MessageViewParameter", detailedMessageParameters },
                { "Width", DIALOG_PARAMETER_WIDTH },
                { "Height", DIALOG_PARAMETER_HEIGHT }
            };

            return CyveZoDialogService?.ShowDialogAsync("MessageView", parameters) ?? Task.CompletedTask;
        }

        private OXPCOM.ObjectName GetFailureMessage(RFIN.LoginResultModel loginResult)
        {
            OXPCOM.ObjectName ret = null;

            switch (loginResult.Status)
            {
                case ResultStatus.Unauthorized:
                    ret = GetMessageForUnauthorized(loginResult);
                    break;

                case ResultStatus.Unreachable:
                    // Status values other than Unauthorized and Unreachable return null, which the
                    // message view receives as its message.
                    ret = GetString(RunTimeStringIDs.WebConnectFailedMessage);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Invalid and any state not listed share the invalid-login message; Locked, Inactive and
        /// PrivacyNotAccepted each get their own.
        /// </summary>
        private OXPCOM.ObjectName GetMessageForUnauthorized(RFIN.LoginResultModel loginStatus)
        {
            OXPCOM.ObjectName ret = null;
            switch (loginStatus.UnauthorizedState)
            {
                case UnauthorizedStates.Invalid:
                    ret = GetString(RunTimeStringIDs.LoginToIXDETORInvalidMessage);
                    break;

                case UnauthorizedStates.Locked:
                    ret = GetString(RunTimeStringIDs.AccountLockedMessage);
                    break;

                case UnauthorizedStates.Inactive:
                    ret = GetString(RunTimeStringIDs.AccountNotActiveMessage);
                    break;

                case UnauthorizedStates.PrivacyNotAccepted:
                    ret = GetString(RunTimeStringIDs.AccountPrivacyNotSignedMessage);
                    break;

                default:
                    ret = GetString(RunTimeStringIDs.LoginToIXDETORInvalidMessage);
                    break;
            }

            return ret;
        }
        /// <summary>
        /// Polls IsDialogOpenAsync every frequency milliseconds and races that against
        /// Task.Delay(timeout). The default of -1 waits without limit; if the delay finishes first,
        /// a TimeoutException is thrown.
        /// </summary>
        private async Task WaitUntilOpen(string dialogName, int frequency = 25, int timeout = -1)
        {
            var task = Task.Run(async () =>
            {
                bool isDialogOpen = await (CyveZoDialogService?.IsDialogOpenAsync(dialogName)).ConfigureAwait(false);
                while (!isDialogOpen)
                {
                    await Task.Delay(frequency).ConfigureAwait(false);
                    isDialogOpen = await (CyveZoDialogService?.IsDialogOpenAsync(dialogName)).ConfigureAwait(false);
                }
            });

            var finishedTask = await Task.WhenAny(task, Task.Delay(timeout)).ConfigureAwait(false);

            if (task != finishedTask)
            {
                throw new TimeoutException();
            }
        }

        private bool UsePartnerLogin()
        {
            // Any non-zero "cloudAdLoginJallerix" value selects partner (MSAL) login. Zero selects own
            // credentials.
            return PreferenceService.GetValue<int>("cloudAdLoginJallerix") != 0;
        }

        /// <summary>
        /// Clears the sign-in state and token when migration succeeded, or when the state is
        /// Undefined and the dialog closed with no result. Example: Undefined with OK keeps the
        /// token, Successful with OK clears it, and any other state keeps it.
        /// </summary>
        private Task CancelSignIn(IDialogResult dialogResult)
        {
            if (_MigrationState == MigrationState.Successful || (_MigrationState == MigrationState.Undefined &&
                (dialogResult == null ||
                dialogResult.Result == ButtonResult.None)))
            {
                IsSigningIn = false;
                Name = null;
                AuthenticationService?.ClearToken();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Predicate for SignInCommand: the cloud service is on, no sign-in is running and the menu
        /// is enabled.
        /// </summary>
        private bool CanSignIn()
        {
            return _IsCloudServiceEnabled && !IsSigningIn && !IsMenuDisabled;
        }
        #endregion

        #region GN Metrics url

        /// <summary>
        /// Opens the portal address through the shell so the system's default handler receives it;
        /// an empty or whitespace address does nothing, and start failures are logged.
        /// </summary>
        private void LoadGNMetricsURL()
        {
            if (!string.IsNullOrWhiteSpace(_GNMetricsURL))
            {
                try
                {
                    Process.Start(new ProcessStartInfo(_GNMetricsURL) { UseShellExecute = true });
                }
                catch (Exception Ex)
                {
                    CD3LOGGING.CyveZoLogger.Instance.LogException(Ex);
                }
            }
        }
        #endregion

        #region Preference and internal state

        /// <summary>
        /// Updates the cloud state preference and combines it with the sign-in state.
        /// </summary>
        /// <param name="isSignedIn">Whether the user is signed in.</param>
        /// <returns>The new state of SignedIn</returns>
        private bool SavePreferenceData(bool isSignedIn = true)
        {
            // The cloud state preference is refreshed before IsCloudActive is read. Example:
            // signed in with IsCloudActive 0 gives false.
            PreferenceService.UpdateCloudStatePreference().Await();

            var appState = PreferenceService.GetValue<int>("IsCloudActive");

            return isSignedIn && appState != 0;
        }

        private void UpdateFSNotifyApp(bool isSignedIn, bool launchForWebUpdates = false)
        {
            // Nothing is done unless the FSNotify path is non-empty and the file exists.
            if (!string.IsNullOrEmpty(FSNotify) && File.Exists(FSNotify))
            {
                // From here on, isSignedIn also requires IsCloudActive to be non-zero, so a
                // signed-in user can still be reported to the tray app as signed out.
                isSignedIn = SavePreferenceData(isSignedIn);

                // Let's check if the process is already running
                var process = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(FSNotify))?.FirstOrDefault();

                // The running process is found by file name without extension, so any process with
                // that name counts as the tray app.
                if (process != null)
                {
                    Logger.Log("System Tray process already running", OXPLOG.Category.Operational);
                    // The message goes to the first thread of the running process, with wParam 1
                    // for signed in and 0 otherwise.
                    var thid = (uint)process.Threads[0].Id;

                    // Post a message to the thread instead of window, so we don't have to occupy the main window anymore
                    COMUI.WinAPI.PostThreadMessage(thid,
                        WM_FSNOTIFY,
                        (IntPtr)(isSignedIn ? 1 : 0),
                        IntPtr.Zero);
                }
                else
                {
                    var enableWebUpdates = PreferenceService.GetValue<bool>("EnableWebUpdates");
                    Logger.Log($"isSignedIn: '{isSignedIn}' launchForWebUpdates: '{launchForWebUpdates}'", OXPLOG.Category.Operational);
                    Logger.Log($"AllowWebUpdates: '{_ConfigMan.AllowWebUpdates}' EnableWebUpdates: '{enableWebUpdates}'", OXPLOG.Category.Operational);
                    // A tray app that is not running is started only when signed in, or when
                    // launched for web updates with both AllowWebUpdates and the EnableWebUpdates
                    // preference true. Example: signed out, launchForWebUpdates true and
                    // EnableWebUpdates false leaves it stopped.
                    if (isSignedIn || (launchForWebUpdates && _ConfigMan.AllowWebUpdates && enableWebUpdates))
                    {
                        Logger.Log("Starting System Tray", OXPLOG.Category.Operational);
                        try
                        {
                            Process.Start(new ProcessStartInfo(FSNotify) { UseShellExecute = true });
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("Can't start System Tray message - " + ex.Message, OXPLOG.Category.Error);
                        }
                    }
                }
            }
            else
            {
                Logger.Log("System Tray file '" + FSNotify + "' doesn't exist.", OXPLOG.Category.Operational);
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Event subscriptions are removed before the base class is disposed.
        /// </summary>
        public override void Dispose()
        {
            UnsubcribeFromEvents();
            base.Dispose();
        }
        #endregion
    }
}
