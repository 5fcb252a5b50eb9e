/*
 * Drives an embedded Chromium sign-in page for a partner account and reports the outcome to
 * whoever started the sign-in through a TaskCompletionSource<Uri>. The caller passes an
 * authorization address, a redirect address and the task source in one of two ways: as navigation
 * parameters (OnNavigatedTo) or inside a PartnerNavigationProperties dialog context
 * (OnDialogOpened). Each change of AddressUri compares the address with the redirect address. Once
 * they match, the query string decides whether the task gets the address, is cancelled, or faults
 * with an AuthenticationException. Browser load errors, a confirmed network drop and a published
 * failed sign-in all move SigninState, whose setter picks a localized failure message. Initialize
 * must run before the commands and event handlers work, and Dispose detaches what Initialize and
 * the browser setter attached.
 */
using CefSharp;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using Unity;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.RemoteFineTuning.Models;
using CyveZo.Fuse2.SignIn.Navigation;
using CyveZo.Fuse2.SignIn.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.SignIn;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.SignIn.ViewModels
{
    public class SignInPartnerPageViewModel : SignInBaseViewModel, INavigationAware
    {
        #region Fields

        /// <summary>
        /// Keys and values looked for in the redirect query; the loop compares keys with ==, so
        /// their case must match exactly.
        /// </summary>
        private const string AccessDenied = "access_denied";
        private const string CodeString = "code";
        /// <summary>
        /// When the access_denied value, or the error description of an access_denied error, contains
        /// this code, the result is treated as a user cancellation and not as an error.
        /// </summary>
        private const string CancellationCode = "AADB2C90091";
        private const string Error = "error";
        private const string ErrorDescription = "error_description";
        private const string _ManualCloudSignInKey = "MANUAL_Cloud_Sign_In";
        private Uri _AddressUri;
        private bool _IsLoading;
        private bool _IsInSave;
        private Uri _RedirectUri;
        /// <summary>
        /// Supplied by the caller; this class only completes it with a result, a cancellation or an
        /// exception, and drops the reference in OnNavigatedFrom.
        /// </summary>
        private TaskCompletionSource<Uri> _TaskCompletionSource;
        private IWebBrowser _WebBrowser;
        /// <summary>
        /// Changing the state through the SigninState property re-runs SetFailureMessage; writing
        /// this field directly would skip that.
        /// </summary>
        private SignInState _SigninState;
        private readonly LoginResultModel _LoginStatus;
        private string _UserEmailAddress;
        private string _PartnerAccessToken;
        private bool _IsShutdownRequested;
        private bool _IsInMigration;
        private string _ConnectionFailedMessage;
        private ObjectName _FailureMessage;
        private bool _HasSignInError;
        private bool _IsWaiting;
        private ObjectName _WaitMessage;

        #endregion Fields

        #region Constructors

        public SignInPartnerPageViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService dialogService,
            IAuthenticationServices authenticationServices,
            IUnityContainer container,
            ICyveZoLogger logger,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IEventAggregator eventAggregator,
            IRegionManager regionManager,
            IPreferenceService preferenceService)
            : base(stringService, dialogService, authenticationServices, regionManager, sessionHandler, eventAggregator, logger, container, preferenceService)
        {
            _IsInMigration = false;
        }

        #endregion Constructors

        #region Properties

        public Uri AddressUri
        {
            get => _AddressUri;
            set
            {
                // SetProperty returns false when the new address equals the current one, so
                // reporting the same address again does not repeat the completion check.
                if (SetProperty(ref _AddressUri, value))
                {
                    CheckAddressForCompletion();
                }
            }
        }

        public ObjectName FailureMessage
        {
            get => _FailureMessage;
            set => SetProperty(ref _FailureMessage, value);
        }

        public bool IsLoading
        {
            get => _IsLoading;
            set => SetProperty(ref _IsLoading, value);
        }

        public bool HasSignInError
        {
            get => _HasSignInError;
            set => SetProperty(ref _HasSignInError, value);
        }

        public bool IsWaiting
        {
            get => _IsWaiting;
            set => SetProperty(ref _IsWaiting, value);
        }

        /// <summary>
        /// true if sign in is saving user info from a previous session
        /// </summary>
        public bool IsInSave
        {
            get => _IsInSave;
            set => SetProperty(ref _IsInSave, value);
        }

        private SignInState SigninState
        {
            get => _SigninState;
            set
            {
                // Only a real change of state runs SetFailureMessage, which is why
                // OnUserSignedInEvent also calls it directly when the state may already be
                // LoginFailed.
                if (SetProperty(ref _SigninState, value))
                {
                    SetFailureMessage();
                }
            }
        }

        public ObjectName WaitMessage
        {
            get => _WaitMessage;
            set => SetProperty(ref _WaitMessage, value);
        }

        public IWebBrowser WebBrowser
        {
            get => _WebBrowser;
            set
            {
                // Handlers are attached only when a different browser instance is assigned;
                // assigning null changes the value, but InitializeWebBrowser then does nothing.
                if (SetProperty(ref _WebBrowser, value))
                {
                    InitializeWebBrowser();
                }
            }
        }

        public string UserEmailAddress
        {
            get => _UserEmailAddress;
            set => SetProperty(ref _UserEmailAddress, value);
        }

        #region Commands

        public AnalyticsDelegateCommand CancelCommand
        {
            get => _CancelCommand;
            set => SetProperty(ref _CancelCommand, value);
        }

        private AnalyticsDelegateCommand _CancelCommand;

        public AnalyticsDelegateCommand SkipCommand
        {
            get => _SkipCommand;
            private set => SetProperty(ref _SkipCommand, value);
        }
        private AnalyticsDelegateCommand _SkipCommand;

        #endregion Commands

        #endregion Properties

        #region Methods

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Reset on every arrival; because SetFailureMessage has no ReadyToLogin case, an
            // earlier FailureMessage and HasSignInError stay as they were.
            SigninState = SignInState.ReadyToLogin;

            // "Save" in any letter case puts the page in save mode, which keeps errors on this
            // page instead of switching to MigrationResultView.
            IsInSave = string.Equals(navigationContext?.Parameters["Mode"] as string, "Save", StringComparison.OrdinalIgnoreCase);

            if (navigationContext.Parameters?.ContainsKey("AuthorizationUri") ?? false)
            {
                // Setting the property runs CheckAddressForCompletion, but _RedirectUri is only
                // read below, so after OnNavigatedFrom has cleared it the check returns early.
                AddressUri = navigationContext.Parameters.GetValue<Uri>("AuthorizationUri");
            }

            if (navigationContext.Parameters?.ContainsKey("Username") ?? false)
            {
                UserEmailAddress = navigationContext.Parameters.GetValue<string>("Username");
            }

            // These values go straight into the backing fields and bypass the property setters, so
            // no completion check or change notification follows.
            navigationContext.Parameters?.TryGetValue("RedirectUri", out _RedirectUri);
            navigationContext.Parameters?.TryGetValue("TaskCompletionSource", out _TaskCompletionSource);
            navigationContext.Parameters?.TryGetValue("WillExit", out _IsShutdownRequested);
            navigationContext.Parameters?.TryGetValue("IsInMigration", out _IsInMigration);

            Logger.Log("Cloud", $"Redirect Needed {_RedirectUri}", Category.Info);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Clears the fields directly so no completion check or notification runs; a later
            // visit must supply the address, redirect and task source again.
            _AddressUri = null;
            _RedirectUri = null;
            _TaskCompletionSource = null;
            _UserEmailAddress = string.Empty;
            _PartnerAccessToken = string.Empty;
        }

        public override void Initialize()
        {
            // The guard keeps the event subscriptions and the commands from being created twice
            // when Initialize is called again.
            if (!IsInitialized)
            {
                IsLoading = false;

                InitializeStrings();

                // Uses the same key as RunTimeStringIDs.WebConnectFailedMessage; this text is only
                // logged, when a network drop is confirmed.
                _ConnectionFailedMessage = GetString("9037")?.ToString();

                NetworkStatus.AvailabilityChanged += NetworkStatus_AvailabilityChanged;

                SigninState = SignInState.ReadyToLogin;

                // The cancel command wraps the asynchronous close in Await so that it can be bound
                // as a plain action.
                CancelCommand = new AnalyticsDelegateCommand(() => CancelCommandExecute().Await(), SignInAutomationIds.SignInIxdetorAction);
                SkipCommand = new AnalyticsDelegateCommand(SkipCommandExecute, SignInAutomationIds.CancelPartnerAction);
                // This subscription also receives the false published by SkipCommandExecute, so
                // skipping ends in the LoginFailed state.
                EventAggregator?.GetEvent<UserSignedInEvent>().Subscribe(OnUserSignedInEvent);

                IsInitialized = true;
            }
        }

        private void OnUserSignedInEvent(bool isSignedIn)
        {
            // The event may arrive off the UI thread, and the state changes raise notifications
            // bound to the view, so the work is posted to the dispatcher with BeginInvoke.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!isSignedIn)
                    {
                        SigninState = SignInState.LoginFailed;
                        // Called directly because the setter skips SetFailureMessage when the
                        // state was already LoginFailed.
                        SetFailureMessage();
                    }
                }));
            }
            else
            {
                if (!isSignedIn)
                {
                    SigninState = SignInState.LoginFailed;
                    SetFailureMessage();
                }
            }
        }

        public override Task OnDialogOpened(IDialogParameters parameters)
        {
            PartnerNavigationProperties dialogContext = parameters?.GetValue<PartnerNavigationProperties>("DialogContext");
            if (dialogContext != null)
            {
                // As in OnNavigatedTo, the address is set before _RedirectUri, so its completion
                // check runs against the previous redirect value.
                AddressUri = dialogContext.AuthorizationUri;
                _RedirectUri = dialogContext.RedirectUri;

                Logger.Log("Cloud", $"Redirect Needed {_RedirectUri}", Category.Info);

                _TaskCompletionSource = dialogContext.NavigationTaskCompletionSource;
            }
            return base.OnDialogOpened(parameters);
        }

        public override void Dispose()
        {
            //Delete cookies for authenticating throough cef
            Cef.GetGlobalCookieManager()?.DeleteCookies(string.Empty, string.Empty);

            // Detaches the three handlers that InitializeWebBrowser attached.
            if (_WebBrowser != null)
            {
                _WebBrowser.ConsoleMessage -= WebBrowser_ConsoleMessage;
                _WebBrowser.LoadError -= WebBrowser_LoadError;
                _WebBrowser.LoadingStateChanged -= Browser_LoadingStateChanged;
            }

            NetworkStatus.AvailabilityChanged -= NetworkStatus_AvailabilityChanged;

            EventAggregator?.GetEvent<UserSignedInEvent>().Unsubscribe(OnUserSignedInEvent);

            // The fields are reset without their setters, so the view gets no change notifications
            // during disposal.
            _IsLoading = false;
            _IsInMigration = false;
            _IsWaiting = false;

            base.Dispose();
        }

        private Task CancelCommandExecute()
        {
            // With no task source, the null-conditional yields null, which is not false, so
            // nothing is logged; the log appears only when the task had already completed.
            if (_TaskCompletionSource?.TrySetCanceled() == false)
            {
                Logger.Log("Unable to notify UIP system that user has cancelled task", Category.Info);
            }

            return RaiseRequestCloseDialog(new DialogResult(ButtonResult.Cancel), "SignInMainView");
        }

        private void SkipCommandExecute()
        {
            if (_TaskCompletionSource?.TrySetCanceled() == false)
            {
                Logger.Log("Unable to notify UIP system that user has cancelled task", Category.Info);
            }

            // Marks the session as signed out and publishes false, which this class's own
            // OnUserSignedInEvent turns into LoginFailed.
            SessionHandler.IsUserSignedIn = false;
            EventAggregator?.GetEvent<UserSignedInEvent>().Publish(false);
        }

        private void Browser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            IsLoading = e.IsLoading;
        }

        private void NetworkStatus_AvailabilityChanged(object sender, StatusChangedEventArgs e)
        {
            // IsLoading is raised for the length of the handler; only a connection-status change
            // whose adapter reports LinkDown starts an internet check.
            IsLoading = true;

            try
            {
                if (e.NetworkChangeType == NetworkChangeType.ConnectionStatus)
                {
                    if (e.NetworkDeviceChanged?.AdapterStatus == NetworkAdapterStatus.LinkDown)
                    {
                        // The callback acts only on a confirmed loss: it tells migration listeners
                        // NotConnected and moves to WebConnectionFailed, which selects the
                        // connection-failure message.
                        InternetConnectionHelper.CheckInternetConnection().Await(isConnected =>
                        {
                            if (!isConnected)
                            {
                                EventAggregator?.GetEvent<MigrationStateChangedEvent>()?.Publish(MigrationState.NotConnected);
                                Logger.Log(_ConnectionFailedMessage, Category.Exception);

                                SigninState = SignInState.WebConnectionFailed;
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            IsLoading = false;
        }

        private void CheckAddressForCompletion()
        {
            Logger.Log("Cloud", $"Navigating to {_AddressUri}", Category.Info);
            // The callback is detected by prefix: with redirect R, any address whose text begins
            // with R counts, for example R followed by "?code=abc". Both addresses must be known.
            if (_AddressUri == null || _RedirectUri == null || !_AddressUri.ToString().StartsWith(_RedirectUri.ToString()))
            {
                return;
            }
            // Flags are collected over all keys first, so the decision below does not depend on
            // the order of the parameters.
            NameValueCollection queryParams = HttpUtility.ParseQueryString(_AddressUri.Query);
            bool isCodePresent = false;
            bool isAccessDeniedPresent = false;

            if (queryParams?.AllKeys != null && queryParams.AllKeys.Length > 0)
            {
                foreach (var key in queryParams.AllKeys)
                {
                    if (key == CodeString)
                    {
                        isCodePresent = true;
                    }
                    else if (key == AccessDenied || (key == Error && queryParams[key] == AccessDenied))
                    {
                        // A key named access_denied, or an error key whose value is exactly
                        // access_denied, marks a denial.
                        isAccessDeniedPresent = true;
                    }
                    // The authorization code is masked in the log; every other parameter is logged
                    // with its value.
                    var loggedValue = key == CodeString ? "***" : queryParams[key];
                    Logger.Log("Cloud", $"Auth callback query param: {key} = {loggedValue}", Category.Info);
                }
            }
            else
            {
                Logger.Log("Cloud", "Auth callback contained no query parameters", Category.Info);
            }

            // A code wins over any error keys in the same query.
            if (isCodePresent)
            {
                WaitMessage = GetString(RunTimeStringIDs.UserAuthenticated);
                IsWaiting = true;
                Logger.Log("Cloud", "Authentication successful (authorization code present)", Category.Info);

                // Completes the caller's task with the full callback address, from which the
                // caller can read the code.
                _TaskCompletionSource.SetResult(_AddressUri);
            }
            else if (isAccessDeniedPresent && (queryParams[AccessDenied]?.Contains(CancellationCode) == true || queryParams[ErrorDescription]?.Contains(CancellationCode) == true))
            {
                // Example: "?error=access_denied&error_description=AADB2C90091: cancelled" sets
                // the denial flag through the error key, and the description holds
                // CancellationCode, so the task is cancelled rather than faulted.
                Logger.Log("Cloud", "Authentication canceled by user", Category.Info);
                _TaskCompletionSource.SetCanceled();
            }
            else
            {
                // Everything else faults the task, including a denial without CancellationCode and
                // a query with no parameters. Get returns null for an absent key, which prints as
                // empty text.
                var exception = new AuthenticationException($"An error occurred during authentication. Error: {queryParams.Get(Error)}, Description: {queryParams.Get(ErrorDescription)}");
                _TaskCompletionSource.SetException(exception);
                // Moves to BrowserError after faulting the task, which selects the browser
                // navigation message.
                SigninState = SignInState.BrowserError;

                Logger.LogException(exception);

                // In save mode the page stays and shows the error itself; otherwise the dialog
                // region switches to the result view with BrowserError.
                if (!IsInSave)
                {
                    SafeRequestNavigate("SignInDialogRegion", new Uri("MigrationResultView", UriKind.Relative),
                        new NavigationParameters { { "MigrationState", MigrationState.BrowserError } });
                }
            }
        }

        private void SetFailureMessage()
        {
            // Only the three failure states set a message; any other state leaves FailureMessage
            // and HasSignInError unchanged.
            switch (SigninState)
            {
                case SignInState.WebConnectionFailed:
                    FailureMessage = GetString(RunTimeStringIDs.WebConnectFailedMessage);
                    HasSignInError = true;
                    break;

                case SignInState.BrowserError:
                    FailureMessage = GetString(RunTimeStringIDs.BrowserNavigationError);
                    HasSignInError = true;
                    break;

                case SignInState.LoginFailed:
                    FailureMessage = GetString(RunTimeStringIDs.InvalidPartnerLogin);
                    HasSignInError = true;
                    break;
            }

            // HasSignInError is not cleared in this method, so once it is set, every later state
            // change logs the current FailureMessage again.
            if (HasSignInError)
            {
                Logger.Log(FailureMessage.ToString(), Category.Exception);
            }
        }

        private void InitializeWebBrowser()
        {
            if (_WebBrowser != null)
            {
                // IsLoading stays raised until the first LoadingStateChanged reports the browser's
                // actual loading state.
                IsLoading = true;

                _WebBrowser.ConsoleMessage += WebBrowser_ConsoleMessage;
                _WebBrowser.LoadError += WebBrowser_LoadError;
                _WebBrowser.LoadingStateChanged += Browser_LoadingStateChanged;
            }
        }

        private void WebBrowser_LoadError(object sender, LoadErrorEventArgs e)
        {
            // Every load error first becomes WebConnectionFailed; the switch then keeps that state
            // for unreachable-network codes or changes it to BrowserError.
            SigninState = SignInState.WebConnectionFailed;

            var message = $"{nameof(e.ErrorCode)}: {e.ErrorCode}" +
                Environment.NewLine +
                "ErrorText: " +
                e.ErrorText +
                Environment.NewLine;

            Logger.Log("Cloud", message, Category.Exception);

            MigrationState result;
            switch (e.ErrorCode)
            {
                // Only a name-resolution failure and a disconnected internet count as no
                // connection; every other Chromium error code is treated as a browser error.
                case CefErrorCode.NameNotResolved:
                case CefErrorCode.InternetDisconnected:
                    result = MigrationState.NotConnected;
                    SigninState = SignInState.WebConnectionFailed;
                    break;

                default:
                    result = MigrationState.BrowserError;
                    SigninState = SignInState.BrowserError;
                    break;
            }

            // As in CheckAddressForCompletion, save mode keeps the page in place; otherwise the
            // result view shows the mapped state.
            if (!IsInSave)
            {
                SafeRequestNavigate("SignInDialogRegion", new Uri("MigrationResultView", UriKind.Relative),
                    new NavigationParameters { { "MigrationState", result } });
            }
        }

        private void WebBrowser_ConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            // Builds a multi-line record of level, line, source and message and logs it under the
            // UIP source, with a category from ToCategory.
            if (e != null)
            {
                var message = $"{nameof(e.Level)}: {e.Level}" +
                    Environment.NewLine +
                    $"{nameof(e.Line)}: {e.Line}" +
                    Environment.NewLine +
                    "Source: " +
                    e.Source +
                    Environment.NewLine +
                    "Message: " +
                    e.Message +
                    Environment.NewLine;

                Logger.Log("UIP", message, ToCategory(e.Level));
            }
        }

        private void InitializeStrings()
        {
            // Design mode registers name-based placeholders, and run mode registers localized
            // string keys.
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }
        }

        /// <summary>
        /// Browser console severities map one step up or down onto logger categories. Info becomes
        /// Debug, Warning becomes Exception, and Error, Fatal and Disable become Error.
        /// Any other value becomes Info.
        /// </summary>
        private Category ToCategory(LogSeverity logSeverity) =>
            logSeverity switch
            {
                LogSeverity.Info => Category.Debug,
                LogSeverity.Warning => Category.Exception,
                LogSeverity.Error or LogSeverity.Fatal or LogSeverity.Disable => Category.Error,
                _ => Category.Info,
            };

        #endregion Methods

        #region Localization Support

        /// <summary>
        /// Type used in design mode to provide string identifiers
        /// </summary>
        private static class DesignTimeStringIDs
        {
            #region Fields

            /// <summary>
            /// Each entry pairs the member name with an ObjectName built from -1 and that same
            /// name, so the designer shows identifiers instead of localized text.
            /// </summary>
            public static readonly Tuple<string, ObjectName> Cancel = new(nameof(Cancel), new ObjectName(-1, nameof(Cancel)));
            public static readonly Tuple<string, ObjectName> EmailAddress = new(nameof(EmailAddress), new ObjectName(-1, nameof(EmailAddress)));
            public static readonly Tuple<string, ObjectName> LoginInvalidMessage = new(nameof(LoginInvalidMessage), new ObjectName(-1, nameof(LoginInvalidMessage)));
            public static readonly Tuple<string, ObjectName> SaveSignInMessage = new(nameof(SaveSignInMessage), new ObjectName(-1, nameof(SaveSignInMessage)));
            public static readonly Tuple<string, ObjectName> SaveSignInTitle = new(nameof(SaveSignInTitle), new ObjectName(-1, nameof(SaveSignInTitle)));
            public static readonly Tuple<string, ObjectName> SignIn = new(nameof(SignIn), new ObjectName(-1, nameof(SignIn)));
            public static readonly Tuple<string, ObjectName> SigningIn = new(nameof(SigningIn), new ObjectName(-1, nameof(SigningIn)));
            public static readonly Tuple<string, ObjectName> SkipAndSave = new(nameof(SkipAndSave), new ObjectName(-1, nameof(SkipAndSave)));
            public static readonly Tuple<string, ObjectName> StoreSelection = new(nameof(StoreSelection), new ObjectName(-1, nameof(StoreSelection)));
            public static readonly Tuple<string, ObjectName> Title = new(nameof(Title), new ObjectName(-1, nameof(Title)));
            public static readonly Tuple<string, ObjectName> UserAuthenticated = new(nameof(UserAuthenticated), new ObjectName(-1, nameof(UserAuthenticated)));

            #endregion Fields
        }

        /// <summary>
        /// Type used in run mode to provide Globalized string identifiers
        /// </summary>
        private static class RunTimeStringIDs
        {
            #region Fields

            /// <summary>
            /// Keys looked up through GetString at run time; WebConnectFailedMessage,
            /// BrowserNavigationError and InvalidPartnerLogin have no design-time counterpart.
            /// </summary>
            public const string Cancel = "2190";
            public const string EmailAddress = "9298";
            public const string LoginInvalidMessage = "9036";
            public const string SaveSignInMessage = "10066";
            public const string SaveSignInTitle = "10069";
            public const string SignIn = "10390";
            public const string SigningIn = "9721";
            public const string SkipAndSave = "9356";
            public const string StoreSelection = "9691";
            public const string Title = "9031";
            public const string UserAuthenticated = "10717";
            public const string WebConnectFailedMessage = "9037";
            public const string BrowserNavigationError = "10746";
            public const string InvalidPartnerLogin = "10702";

            #endregion Fields
        }

        #endregion Localization Support
    }
}
