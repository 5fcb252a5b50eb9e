/*
 * Runs an account migration web flow in an embedded Chromium browser and turns the result into
 * sign-in navigation. OnNavigatedTo stores the incoming token, and assigning WebBrowser then sets
 * up cookies, handlers and the start address; that setup is skipped if no token has arrived yet.
 * Each new AddressUri is checked for result markers in its path and query. The shared
 * _MigrationState, which load errors, address checks, network loss and the follow-up login all
 * write, publishes MigrationStateChangedEvent on each change and tells Cancel whether to close the
 * dialog or show the result view. A successful migration starts an interactive login for the
 * migrated account.
 */
using CefSharp;
using CefSharp.Wpf;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.SignIn.Support;
using Cyvezo.Fuse2.SignIn.Support;
using CyveZo.Fuse2.SignIn.Web;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Encryption.Extensions;
using CyveZo.XPlatform.Logging.Interfaces;
using Microsoft.Identity.Client;
using CyveZo.XPlatform.CloudCommonData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using Unity;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.SignIn.ViewModels
{
    public class MigrationPageViewModel : SignInBaseViewModel, INavigationAware
    {
        #region Settings

        /// <summary>
        /// Query key whose value decides the outcome; only an exact "success" counts as a
        /// successful migration.
        /// </summary>
        private const string Migration = "migration";
        /// <summary>
        /// Used with the constants below as substrings of the lower-cased path and query, so any
        /// address containing them matches, wherever they appear.
        /// </summary>
        private const string Migrate = "migrate";
        private const string UipPage = "uip";
        private const string MigrationSuccess = "success";
        private const string MigrationConfirmed = "confirm";
        /// <summary>
        /// Also checked as a query key on its own when the "migration" key is absent.
        /// </summary>
        private const string MigrationFailed = "error";
        private const string MigratedEmail = "email";

        /// <summary>
        /// The portal URL, this query and the language are joined as plain strings, so a null
        /// language leaves "ui_locales=" with no value.
        /// </summary>
        private const string MigrateQuery = "migrate?ui_locales=";

        /// <summary>
        /// Client application passed to AcquireTokenInteractiveAsync for the sign-in after a
        /// successful migration.
        /// </summary>
        private readonly IPublicClientApplication _PartnerApp;
        /// <summary>
        /// Filled from the "Token" navigation parameter and read by InitializeWebBrowser, so it
        /// must be set before WebBrowser is assigned.
        /// </summary>
        private SecureToken _Token;
        private readonly string _Language;
        private MigrationState _MigrationState;
        /// <summary>
        /// True while the address contains both "migrate" and "uip"; it keeps the loading indicator
        /// off during that page.
        /// </summary>
        private bool _IsInUipMigrationPage;

        #endregion

        #region Properties

        private bool _IsBrowserLoading;
        public bool IsBrowserLoading
        {
            get => _IsBrowserLoading;
            set => SetProperty(ref _IsBrowserLoading, value);
        }

        private ChromiumWebBrowser _WebBrowser;
        public ChromiumWebBrowser WebBrowser
        {
            get => _WebBrowser;
            set
            {
                // SetProperty returns true only for a new value, so each browser instance is
                // initialized once and reassigning the same instance does nothing.
                if (SetProperty(ref _WebBrowser, value))
                    InitializeWebBrowser().Await();
            }
        }

        private Uri _AddressUri;
        public Uri AddressUri
        {
            get => _AddressUri;
            set
            {
                // Every address change re-runs the completion check, including the start address
                // that InitializeWebBrowser sets.
                if (SetProperty(ref _AddressUri, value))
                    CheckAddressForCompletion().Await();
            }
        }

        private bool _IsMigrationResultDisplayed;
        public bool IsMigrationResultDisplayed
        {
            get => _IsMigrationResultDisplayed;
            set => SetProperty(ref _IsMigrationResultDisplayed, value);
        }

        private SignInMainPageViewModel _RegionContext;
        public SignInMainPageViewModel RegionContext
        {
            get => _RegionContext;
            set
            {
                SetProperty(ref _RegionContext, value);
                // Runs even when the value is unchanged, so DialogContext always matches the
                // latest assignment.
                DialogContext = value;
            }
        }

        #region Commands

        private ICommand _CancelCommand;

        public ICommand CancelCommand
        {
            get => _CancelCommand;
            set => SetProperty(ref _CancelCommand, value);
        }

        #endregion

        #endregion

        #region Constructors

        public MigrationPageViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService dialogService, 
            IAuthenticationServices authenticationServices,
            IRegionManager regionManager,
            IFittingAPISessionPropertiesHandler sessionProperties,
            ICyveZoLogger logger,
            IUnityContainer container,
            IEventAggregator eventAggregator,
            IPreferenceService preferenceService,
            IPublicClientApplication clientApplication)
            : base(stringService, dialogService, authenticationServices, regionManager, sessionProperties, eventAggregator, logger, container, preferenceService)
        {
            _Language = stringService?.Language;
            _IsInUipMigrationPage = false;
            _PartnerApp = clientApplication;
        }

        #endregion

        #region Methods

        public override void Initialize()
        {
            // Guards against a second call, which would subscribe to
            // NetworkStatus.AvailabilityChanged twice.
            if (IsInitialized)
                return;

            base.Initialize();

            AddStrings(typeof(RunTimeStringIDs));

            CancelCommand = new DelegateCommand(() => { CancelCommandExecute().Await(); });
            IsBrowserLoading = true;
            IsMigrationResultDisplayed = false;

            IsInitialized = true;

            _MigrationState = MigrationState.Undefined;
            // The field stays Undefined while Started is published; Cancel treats both values as
            // an undecided migration.
            EventAggregator?.GetEvent<MigrationStateChangedEvent>()?.Publish(MigrationState.Started);

            NetworkStatus.AvailabilityChanged += NetworkStatus_AvailabilityChanged;

            IsBrowserLoading = false;
        }

        public override void Dispose()
        {
            // Handlers and browser resources are released only when Initialize ran, which matches
            // where the network subscription was added.
            if (IsInitialized)
            {
                base.Dispose();

                NetworkStatus.AvailabilityChanged -= NetworkStatus_AvailabilityChanged;

                if (WebBrowser != null)
                {
                    WebBrowser.LoadingStateChanged -= WebBrowser_LoadingStateChanged;
                    WebBrowser.LoadError -= WebBrowser_LoadError;
                    // The settings are disposed before the browser, and only if they are not
                    // already disposed.
                    if (WebBrowser.BrowserSettings != null && !WebBrowser.BrowserSettings.IsDisposed)
                        WebBrowser.BrowserSettings.Dispose();

                    WebBrowser.Dispose();
                }
            }
        }
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            navigationContext
                ?.Parameters
                ?.TryGetValue("Token", out _Token);
        }
        
        /// <summary>
        /// Always true, so Prism reuses this instance for every navigation to this view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private async Task CancelCommandExecute()
        {
            // With no outcome yet, Cancel publishes Cancelled and closes the main dialog with
            // Ignore. Any recorded outcome, such as NotConnected after a network drop, is shown in
            // the result view instead.
            if (_MigrationState == MigrationState.Undefined || _MigrationState == MigrationState.Started)
            {
                EventAggregator?.GetEvent<MigrationStateChangedEvent>()?.Publish(MigrationState.Cancelled);

                // close migration main view
                await RaiseRequestCloseDialog(new DialogResult(ButtonResult.Ignore), "SignInMainView");
            }
            else
            {
                SafeRequestNavigate("SignInDialogRegion", new Uri("MigrationResultView", UriKind.Relative), new NavigationParameters
                {
                    { "MigrationState", _MigrationState }
                });
            }
        }

        #region WebBrowser

        private void WebBrowser_LoadError(object sender, LoadErrorEventArgs e)
        {
            Logger.Log($"WebBrowser_LoadError {e.ErrorCode}:{e.ErrorText}", Category.Debug);

            // Name-resolution and disconnected errors become NotConnected, and every other load
            // error becomes BrowserError. The result view receives this mapped value.
            switch (e.ErrorCode)
            {
                case CefErrorCode.NameNotResolved:
                case CefErrorCode.InternetDisconnected:
                    // case loss of network or some problem with Internet connection
                    _MigrationState = MigrationState.NotConnected;
                    break;
                default:
                    // all other cefsharp browser loading problems
                    _MigrationState = MigrationState.BrowserError;
                    break;
            }

            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"WebBrowser_LoadError {e.ErrorCode} Information:");

            if (sender != null)
            {
                sb.AppendLine($"sender: {sender.ToString()}");
            }

            sb.AppendLine($"Failed Url: {e.FailedUrl}");
            // A missing browser is logged as disposed and not loading.
            sb.AppendLine($"Browser.IsDisposed: {e.Browser?.IsDisposed ?? true}");
            sb.AppendLine($"Browser.IsLoading: {e.Browser?.IsLoading ?? false}");

            Logger.Log(sb.ToString(), Category.Exception);

            EventAggregator?.GetEvent<MigrationStateChangedEvent>()?.Publish(MigrationState.BrowserError);

            SafeRequestNavigate("SignInDialogRegion", new Uri("MigrationResultView", UriKind.Relative),
                new NavigationParameters
                {
                    { "MigrationState", _MigrationState }
                });
        }

        private void WebBrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // Inside the uip migration page the indicator stays off whatever the browser reports.
            IsBrowserLoading = !_IsInUipMigrationPage && e.IsLoading;
        }

        private async Task CheckAddressForCompletion()
        {
            if (_AddressUri is null)
                return;

            // Lower-casing makes the path checks case-insensitive, while the query key comparisons
            // below still use exact equality.
            var pathWithQuery = _AddressUri?.PathAndQuery?.ToLower();
            
            _IsInUipMigrationPage = pathWithQuery?.Contains(Migrate) == true && pathWithQuery.Contains(UipPage);
            // For example, a path containing "/migrate/confirm" or "/migrate/error" marks the
            // result as displayed.
            IsMigrationResultDisplayed = pathWithQuery?.Contains(Migrate) == true && 
                (pathWithQuery.Contains(MigrationConfirmed) || pathWithQuery.Contains(MigrationFailed));

            var queryParameters = HttpUtility.ParseQueryString(_AddressUri.Query);
            if (queryParameters.AllKeys.Any(x => x == Migration))
            {
                // Any other value, including an empty one, is treated as BrowserError.
                _MigrationState = queryParameters[Migration] == MigrationSuccess ? MigrationState.Successful : MigrationState.BrowserError;
                EventAggregator?.GetEvent<MigrationStateChangedEvent>()?.Publish(_MigrationState);
                Logger.Log($"UIP Migration result {_MigrationState}", Category.Information);

                // With migration=success, the first "email" value is URL-decoded and used for the
                // new login, and an empty string is used if there is none. The login runs through
                // Task.Run, and its awaits use ConfigureAwait(false).
                if (_MigrationState == MigrationState.Successful)
                {
                    // after migration go login with new cloud account
                    var migratedEmail = queryParameters.GetValues(MigratedEmail)
                        ?.Select(e => HttpUtility.UrlDecode(e))
                        ?.FirstOrDefault() 
                        ?? string.Empty;

                    // "IsInSave" flag is set to false in here
                    await Task.Run(async () => await NavigateToUipLoginAsync(migratedEmail));
                }
                else
                {
                    // A failed result closes the main dialog with OK instead of showing the result
                    // view.
                    await RaiseRequestCloseDialog(new DialogResult(ButtonResult.OK), "SignInMainView");
                }
            }
            else
            {
                // An address without a "migration" key but with an "error" key ends the flow in
                // the result view as BrowserError.
                if (queryParameters.AllKeys.Any(x => x == MigrationFailed))
                {
                    // the migration ended is a user error for example not being able to authenticate

                    _MigrationState = MigrationState.BrowserError;
                    EventAggregator?.GetEvent<MigrationStateChangedEvent>()?.Publish(_MigrationState);
                    SafeRequestNavigate("SignInDialogRegion", new Uri("MigrationResultView", UriKind.Relative),
                        new NavigationParameters
                        {
                            { "MigrationState", _MigrationState }
                        });
                }
            }
        }

        private async Task InitializeWebBrowser()
        {
            if (_Token is null || WebBrowser is null)
                return;

            // Empty URL and cookie name make CefSharp delete all cookies, so no earlier web
            // session carries into the migration page.
            Cef.GetGlobalCookieManager()
                ?.DeleteCookies(string.Empty, string.Empty);

            WebBrowser.LoadingStateChanged += WebBrowser_LoadingStateChanged;
            WebBrowser.LoadError += WebBrowser_LoadError;

            var brand = SessionHandler.Brand;
            var token = string.Empty;

            if (_Token != null)
            {
                token = "Bearer " + _Token.AccessToken.ToUnsecureString();
            }

            var cloudUri = CloudServices?.IXDETORPortalURL;
            var navigationUri = cloudUri + MigrateQuery + _Language;

            // The bearer header, the profile obtained from GetUipProfile, the brand and the portal
            // URL are given to the request handler before the first address is set.
            WebBrowser.RequestHandler = new CustomRequestHandler(
                token,
                (await GetUipProfile()).ToUnsecureString(), 
                brand, cloudUri);

            // Assigning AddressUri runs CheckAddressForCompletion on the start address.
            AddressUri = new Uri(navigationUri);
        }

        #endregion

        private void NetworkStatus_AvailabilityChanged(object sender, StatusChangedEventArgs e)
        {
            IsBrowserLoading = true;

            try
            {
                // Only connection-status changes that report the adapter link as down lead to an
                // explicit internet check.
                if (e.NetworkChangeType == NetworkChangeType.ConnectionStatus)
                {
                    if (e.NetworkDeviceChanged?.AdapterStatus == NetworkAdapterStatus.LinkDown)
                    {
                        // a network problem only changes the adapter status
                        InternetConnectionHelper.CheckInternetConnection()
                            .Await(isConnected =>
                            {
                                // explicitly check if connection is missing
                                if (!isConnected)
                                {
                                    Logger.Log("Internet connection check failed", Category.Debug);
                                    // After NotConnected is stored, the following Cancel no longer
                                    // sees an undecided state, so it navigates to the result view
                                    // instead of closing the dialog.
                                    _MigrationState = MigrationState.NotConnected;
                                    EventAggregator?.GetEvent<MigrationStateChangedEvent>()
                                          ?.Publish(MigrationState.NotConnected);

                                    CancelCommand.Execute(null);
                                }
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown in this handler are logged and not rethrown.
                Logger.LogException(ex);
            }

            IsBrowserLoading = false;
        }

        private async Task NavigateToUipLoginAsync(string migratedEmail)
        {
            // Resetting to Undefined means a Cancel during this login closes the dialog instead of
            // showing a result.
            _MigrationState = MigrationState.Undefined;
            EventAggregator?.GetEvent<MigrationStateChangedEvent>()?.Publish(_MigrationState);

            Dictionary<string, string> extraParameters = new Dictionary<string, string>();
            extraParameters.Add("b", SessionHandler.Brand);
            extraParameters.Add("ui_locales", StringService.GetCurrentCultureID());

            // The email from the migration page takes priority, then the token's email, then an
            // empty string.
            var userName = string.IsNullOrEmpty(migratedEmail) ? _Token?.Email ?? string.Empty : migratedEmail;
            // The embedded browser hosts the interactive login in SignInPartnerPage within
            // SignInDialogRegion and is flagged as part of a migration.
            var chromiumBrowser = new EmbeddedChromiumBrowser(RegionManager, "SignInDialogRegion", "SignInPartnerPage", userName)
            {
                IsInSave = false,
                IsShutdownRequested = false,
                IsInMigration = true
            };

            var config = AuthenticationService;
            var app = _PartnerApp;
            var loginname = userName;
            var password = await GetCloudScope();
            // The cloud scope from GetCloudScope is passed as the third argument together with the
            // brand and locale extra parameters.
            var authenticatedUser = await config.AcquireTokenInteractiveAsync(app, loginname, password.ToUnsecureString(), chromiumBrowser, extraParameters).ConfigureAwait(false);

            var authorizationHeaderToken = string.Empty;
            if (authenticatedUser != null)
            {
                // The access token is preferred, and the ID token is used when no access token was
                // returned.
                authorizationHeaderToken = authenticatedUser.AccessToken ?? authenticatedUser.IdToken;

                var ixdetorNavigationParameters = new NavigationParameters()
            {
                { "Username", userName},
                { "IsAuthenticated",  true},
                { "Token", authorizationHeaderToken }
            };

                // The user name, the authenticated flag and the header token are handed to
                // SignInIXDETORView to finish sign-in.
                SafeRequestNavigate("SignInDialogRegion", new Uri("SignInIXDETORView", UriKind.Relative), ixdetorNavigationParameters);
            }
            else
            {
                // A null authentication result closes the main dialog with Ignore.
                await RaiseRequestCloseDialog(new DialogResult(ButtonResult.Ignore), "SignInMainView");
            }
        }

        #endregion

        /// <summary>
        /// String-service IDs registered through AddStrings during Initialize.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string Cancel = "2190";
        }
    }
}
