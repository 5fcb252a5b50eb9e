/*
 * Runs the first sign-in step, where the user types a name or email and picks Continue, Cancel or
 * Skip. Continue checks the internet connection and then takes one of two paths. A valid email
 * address starts interactive partner token acquisition in an embedded browser and publishes the
 * result as an event. Anything else navigates to another sign-in view and carries the navigation
 * parameters along. OnNavigatedTo records the Mode and incoming parameters that Continue later
 * reads, and the commands stay null until Initialize has run.
 */
using CefSharp;
using DRANOZA.Fitting.Preferences;
using Microsoft.Identity.Client;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.SignIn.Web;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.SignIn;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.Encryption.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Unity;

namespace CyveZo.Fuse2.SignIn.ViewModels
{
    public class SignInDirectionViewModel : SignInBaseViewModel, INavigationAware
    {
        #region Constants

        private const string _ManualCloudSignInKey = "MANUAL_Cloud_Sign_In";

        #endregion

        #region fields

        /// <summary>
        /// MSAL client application used only for the interactive partner sign-in in
        /// ContinueCommandExecute.
        /// </summary>
        private readonly IPublicClientApplication _PartnerApp;
        /// <summary>
        /// True when the navigation that opened this view carried Mode "Save". It selects the
        /// "Save" region and page names and adds Mode to the token event.
        /// </summary>
        private bool _IsInSave;
        /// <summary>
        /// Parameters from the last navigation to this view. Continue rebuilds them so that they
        /// end with the current UserName.
        /// </summary>
        private NavigationParameters _NavigationParameters;
        private ObjectName _FailureMessage;
        private bool _IsWaiting;
        private string _UsernameOrEmail;
        private ICommand _ContinueCommand;
        private AnalyticsDelegateCommand _CancelCommand;
        private ICommand _SkipCommand;

        #endregion

        #region Construction
        public SignInDirectionViewModel(
            ICyveZoDialogService cyvezoDialogService,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IStringServiceManager stringService,
            ICyveZoLogger logger,
            IUnityContainer container,
            IPreferenceService preferenceService,
            IFittingAPISessionPropertiesHandler sessionProperties,
            IAuthenticationServices authenticationServices,
            IPublicClientApplication clientApplication)
            : base(stringService, cyvezoDialogService, authenticationServices, regionManager, sessionProperties, eventAggregator, logger, container, preferenceService)

        {
            _PartnerApp = clientApplication;
        }


        #endregion

        #region properties

        public ObjectName FailureMessage
        {
            get => _FailureMessage;
            set => SetProperty(ref _FailureMessage, value);
        }

        public bool IsWaiting
        {
            get => _IsWaiting;
            set => SetProperty(ref _IsWaiting, value);
        }

        public string UsernameOrEmail
        {
            get => _UsernameOrEmail;
            set => SetProperty(ref _UsernameOrEmail, value);
        }

        public ICommand ContinueCommand
        {
            get => _ContinueCommand;
            private set => SetProperty(ref _ContinueCommand, value);
        }

        /// <summary>
        /// Whitespace-only input counts as non-empty, so Continue is enabled for it; an empty or
        /// null name disables the command.
        /// </summary>
        private bool ContinueCommandCanExecute()
        {
            return !string.IsNullOrEmpty(_UsernameOrEmail);
        }

        /// <summary>
        /// Sets IsWaiting for the whole attempt and clears it in finally, so a busy indicator bound
        /// to it covers every outcome, including exceptions.
        /// </summary>
        private async Task ContinueCommandExecute()
        {
            try
            {
                IsWaiting = true;

                // Runs the connectivity check on a thread-pool thread so the UI stays responsive
                // while IsWaiting is shown.
                var isInternetAvailable = await Task.Run(InternetConnectionHelper.CheckInternetConnection);

                if (isInternetAvailable)
                {
                    // In Save mode both paths target "SignInSaveRegion"; otherwise they target
                    // "SignInDialogRegion".
                    var signInRegion = _IsInSave ? "SignInSaveRegion" : "SignInDialogRegion";

                    if (_NavigationParameters == null)
                    {
                        _NavigationParameters = new NavigationParameters();
                    }
                    // Adds the entered name to whatever parameters arrived with the navigation, so
                    // "Mode" and "WillExit" travel on with it. NavigationParameters.Add appends
                    // rather than replaces, so the parameters are copied without any earlier
                    // "UserName" entry before the current name is added.
                    var parameters = new NavigationParameters();
                    foreach (var entry in _NavigationParameters.Where(p => !string.Equals(p.Key, "UserName", StringComparison.Ordinal)))
                    {
                        parameters.Add(entry.Key, entry.Value);
                    }
                    parameters.Add("UserName", _UsernameOrEmail);
                    _NavigationParameters = parameters;

                    if (new EmailAddressAttribute().IsValid(_UsernameOrEmail))
                    {
                        bool isShutdownRequested = false;
                        // When WillExit is absent, TryGetValue leaves the flag false, so the
                        // browser and the event payload treat it as no shutdown.
                        _NavigationParameters?.TryGetValue("WillExit", out isShutdownRequested);
                        var navigationPageToDisplay = _IsInSave ? "SignInPartnerFullView" : "SignInPartnerPage";
                        var browserControl = new EmbeddedChromiumBrowser(RegionManager, signInRegion, navigationPageToDisplay, _UsernameOrEmail)
                        {
                            IsInSave = _IsInSave,
                            IsShutdownRequested = isShutdownRequested
                        };

                        // Sends the brand and the current UI culture ID as extra query parameters
                        // on the sign-in request.
                        var extraQueryParameters = new Dictionary<string, string>()
                        {
                            {"b", SessionHandler.Brand},
                            {UiLocales, StringService.GetCurrentCultureID() }
                        };

                        // The scope is converted from its secure form only at the point where it
                        // is handed to the token call.
                        var scope = await GetCloudScope();

                        // Because of ConfigureAwait(false), the code after this await, including
                        // the event publish and the finally block, may run on a thread-pool thread
                        // rather than the UI thread.
                        var authResult = await AuthenticationService.AcquireTokenInteractiveAsync(
                                     _PartnerApp,
                                     _UsernameOrEmail,
                                     scope.ToUnsecureString(),
                                     browserControl,
                                     extraQueryParameters)
                                 .ConfigureAwait(false);

                        // A null result publishes nothing, and the view simply stops waiting.
                        if (authResult != null)
                        {
                            // Prefers the access token and falls back to the ID token. The email
                            // is read from that token's claims and is null if the claim is
                            // missing.
                            var token = authResult.AccessToken ?? authResult.IdToken;
                            var email = GetTokenInformation(token, Email);

                            var tokenInformation = new Dictionary<string, string>()
                        {
                            { "Token", token},
                            { "UserEmailAddress", email}
                        };

                            // Mode and WillExit are copied into the payload so subscribers know
                            // the context. WillExit is added only when true, as the string "True".
                            if (_IsInSave)
                            {
                                tokenInformation.Add("Mode", "Save");
                            }
                            if (isShutdownRequested)
                            {
                                tokenInformation.Add("WillExit", isShutdownRequested.ToString());
                            }

                            EventAggregator.GetEvent<SigninWithPartnerTokenEvent>().Publish(tokenInformation);
                        }
                    }
                    else
                    {
                        var navigationPage = _IsInSave ? "SignInIXDETORFullView" : "SignInIXDETORView";
                        // Goes through SafeRequestNavigate so region navigation always happens on
                        // the UI thread.
                        SafeRequestNavigate(signInRegion, navigationPage, _NavigationParameters);
                    }
                }
                else
                {
                    // When offline, the user gets the connection-failed text and nothing is
                    // navigated or published.
                    FailureMessage = GetString(RunTimeStringIDs.WebConnectFailedMessage);
                    Logger.Log(FailureMessage.ToString(), Category.Debug);
                }

            }
            catch (Exception e)
            {
                // Every exception is logged and swallowed here, so the command never faults into
                // the UI. That includes a malformed token rejected by GetTokenInformation.
                Logger.LogException(e);
            }
            finally
            {
                IsWaiting = false;
            }
        }

        public AnalyticsDelegateCommand CancelCommand
        {
            get => _CancelCommand;
            set => SetProperty(ref _CancelCommand, value);
        }

        private Task CancelCommandExecute()
        {
            // Closes the hosting dialog with an Abort result; the view name is passed through to
            // the base class.
            return RaiseRequestCloseDialog(new DialogResult(ButtonResult.Abort), "SignInMainView");
        }

        public ICommand SkipCommand
        {
            get => _SkipCommand;
            private set => SetProperty(ref _SkipCommand, value);
        }

        private void SkipCommandExecute()
        {
            // Skipping marks the session as not signed in and announces that with false on the
            // signed-in event.
            SessionHandler.IsUserSignedIn = false;
            EventAggregator?.GetEvent<UserSignedInEvent>().Publish(false);
        }
        #endregion
        #region methods
        public override void Initialize()
        {
            base.Initialize();

            InitializeStrings();

            // ObservesProperty re-queries ContinueCommandCanExecute each time UsernameOrEmail
            // raises a change, so the button tracks typing.
            ContinueCommand = new AnalyticsDelegateCommand(async () => await ContinueCommandExecute(), ContinueCommandCanExecute, Fuse3.Automation.SignIn.SignInAutomationIds.ContinueDirectionAction).ObservesProperty(() => UsernameOrEmail);
            CancelCommand = new AnalyticsDelegateCommand(async () => await CancelCommandExecute(), Fuse3.Automation.SignIn.SignInAutomationIds.CancelDirectionAction);
            SkipCommand = new AnalyticsDelegateCommand(SkipCommandExecute, Fuse3.Automation.SignIn.SignInAutomationIds.SkipDirectionAction);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The Mode comparison ignores case. A null context or a missing Mode gives false,
            // which means non-Save mode.
            _IsInSave = string.Equals(navigationContext?.Parameters["Mode"] as string, "Save", StringComparison.OrdinalIgnoreCase);
            _NavigationParameters = navigationContext?.Parameters;
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance for every navigation to the view, so
        /// OnNavigatedTo refreshes its state each time.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        { }

        /// <summary>
        /// Off the UI thread, BeginInvoke queues the navigation and returns at once, so the caller
        /// does not wait for navigation to finish.
        /// </summary>
        private void SafeRequestNavigate(string signInRegion, string navigationPage, NavigationParameters parameters)
        {
            // Checks the current thread is the UI thread or not
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                // Marshals the navigation onto the UI thread by using the Dispatcher
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    RegionManager.RequestNavigate(signInRegion, navigationPage, OnNavigation, parameters);
                }));
            }
            else
            {
                RegionManager.RequestNavigate(signInRegion, navigationPage, OnNavigation, parameters);
            }
        }

        private void OnNavigation(NavigationResult nr)
        {
            // Only an explicit failure is logged; a null result or a success is ignored.
            if (nr?.Result == false)
            {
                Logger?.LogException(nr.Error);
            }
        }

        /// <summary>
        /// Parses the JWT payload and returns the first claim of the requested type. An empty token
        /// gives an empty string, and an absent claim gives null.
        /// </summary>
        private string GetTokenInformation(string idToken, string claimType)
        {
            if (string.IsNullOrEmpty(idToken)) return string.Empty;

            var jwtToken = new JwtSecurityToken(idToken);
            return jwtToken.Claims.FirstOrDefault(x => x.Type == claimType)?.Value;
        }

        private void InitializeStrings()
        {
            // Registers the IDs declared in RunTimeStringIDs with the base class so that GetString
            // can resolve them.
            AddStrings(typeof(RunTimeStringIDs));
        }

        #endregion

        #region RunTimeStringIDs

        /// <summary>
        /// Numeric keys into the string service that the base class resolves to localized text;
        /// WebConnectFailedMessage is used directly in Continue.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string Cancel = "7726";
            public const string Continue = "4135";
            public const string SaveSignInMessage = "10066";
            public const string SaveSignInTitle = "10069";
            public const string SkipAndSave = "9356";
            public const string UsernameOrEmail = "10697";
            public const string WebConnectFailedMessage = "9037";
            public const string BrowserNavigationError = "10746";
            public const string UsernameOrEmailUsage = "10811";
        }

        #endregion
    }
}
