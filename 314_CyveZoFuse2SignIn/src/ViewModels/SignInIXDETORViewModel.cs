using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.RemoteFineTuning.Models;
using CyveZo.Fuse2.SignIn.Events;
using CyveZo.Fuse2.SignIn.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.SignIn;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Encryption.Extensions;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Unity;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using System.Linq;
 using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.Fuse2.SignIn.ViewModels
{
    /// <summary>
    /// This class represent the sign in login form.
    /// </summary>
    public class SignInIXDETORViewModel : SignInBaseViewModel, INavigationAware
    {
        #region RunTime String IDs

        internal static class RunTimeStringIDs
        {
            #region Sign In/Save Sign In Messages
            /// <summary>
            /// Accounnt is locked
            /// </summary>
            public const string AccountLockedMessage = "9693";
            /// <summary>
            /// Account is not active
            /// </summary>
            public const string AccountNotActiveMessage = "9998";
            /// <summary>
            /// Account privacy not signed
            /// </summary>
            public const string AccountPrivacyNotSignedMessage = "9999";
            /// <summary>
            ///  Email Address
            /// </summary>
            public const string EmailAddress = "9298";
            /// <summary>
            /// Forgot password
            /// </summary>
            public const string ForgotPassword = "9035";
            /// <summary>
            /// Forgot username
            /// </summary>
            public const string ForgotUserName = "9034";
            /// <summary>
            /// Connection to cloud failed
            /// </summary>
            public const string GNConnectFailedMessage = "9038";
            /// <summary>
            /// Login error
            /// </summary>
            public const string LoginInvalidMessage = "9036";
            /// <summary>
            /// Password
            /// </summary>
            public const string Password = "9033";
            /// <summary>
            /// Save sign in message
            /// </summary>
            public const string SaveSignInMessage = "10066";
            /// <summary>
            /// Save sign in title
            /// </summary>
            public const string SaveSignInTitle = "10069";
            /// <summary>
            /// Signing In.
            /// </summary>
            public const string SignIn = "10390";
            /// <summary>
            /// Signing In.
            /// </summary>
            public const string SigningIn = "9721";
            /// <summary>
            /// Sign In
            /// </summary>
            public const string SignInOnlineServices = "9031";
            /// <summary>
            /// Skip And Save
            /// </summary>
            public const string SkipAndSave = "9356";
            /// <summary>
            /// Store Selection
            /// </summary>
            public const string StoreSelection = "9691";
            /// <summary>
            /// Username
            /// </summary>
            public const string UserName = "9032";
            /// <summary>
            /// Connection to web failed
            /// </summary>
            public const string WebConnectFailedMessage = "9037";
            /// <summary>
            /// Cancel Button Message
            /// </summary>
            public const string Cancel = "7726";
            /// <summary>
            /// Continue Button Message
            /// </summary>
            public const string Continue = "4135";
            /// <summary>
            /// Username or Email Address
            /// </summary>
            public const string UsernameOrEmail = "10697";
            /// <summary>
            /// User Authenticated Message
            /// </summary>
            public const string UserAuthenticated = "10717";
            #endregion // Sign In/Save Sign In Messages
        }
        
        #endregion // RunTime String IDs

        #region Private fields
        /// <summary>
        /// Flag to indicate whether a request for the application shutdown has been made
        /// </summary>
        private bool _IsShutdownRequested;

        /// <summary>
        /// Stores the status of the login attempt
        /// </summary>
        private LoginResultModel _LoginStatus;

        /// <summary>
        /// Authentication token
        /// </summary>
        private string _Token;

        /// <summary>
        /// Field for IsDisposed
        /// </summary>
        private bool _IsDisposed;

        /// <summary>
        /// Field for ClearPassword
        /// </summary>
        private bool _ClearPassword;

        /// <summary>
        /// Field for WebServiceFailure
        /// </summary>
        private ObjectName _FailureMessage;

        /// <summary>
        /// Field for the forgot password link
        /// </summary>
        private string _ForgotPasswordLink;

        /// <summary>
        /// Field for the forgot username link
        /// </summary>
        private string _ForgotUsernameLink;

        /// <summary>
        /// Field for IsInSave
        /// </summary>
        private bool _IsInSave;

        /// <summary>
        /// Field for IsLoginFailed
        /// </summary>
        private bool _IsLoginFailed;

        /// <summary>
        /// Field for IsSigningIn
        /// </summary>
        private bool _IsSigningIn;

        /// <summary>
        /// Field for IsWaitingForExit
        /// </summary>
        private bool _IsWaitingForExit;

        /// <summary>
        /// Field for LoginByToken
        /// </summary>
        private bool _LoginByToken;

        /// <summary>
        /// Field for SecurePassword
        /// </summary>
        private SecureString _SecurePassword;

        /// <summary>
        /// Field for SigninState
        /// </summary>
        private SignInState _SigninState;

        /// <summary>
        /// Field for UserEmailAddress.
        /// </summary>
        private string _UserEmailAddress;

        /// <summary>
        /// Field for UserName
        /// </summary>
        private string _UserName;

        /// <summary>
        /// Field for launch page command
        /// </summary>
        private ICommand _LaunchPageCommand;

        /// <summary>
        /// Field for sign in command
        /// </summary>
        private ICommand _SignInCommand;

        /// <summary>
        /// Field for skip command
        /// </summary>
        private ICommand _SkipCommand;

        #endregion  //Private fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SignInIXDETORViewModel"/> class.
        /// </summary>
        /// <param name="cyvezoDialogService">The CyveZo dialog service.</param>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="stringService">The string service.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="container">The container.</param>
        /// <param name="sessionProperties">The session properties.</param>
        /// 
        public SignInIXDETORViewModel(ICyveZoDialogService cyvezoDialogService, IRegionManager regionManager, IEventAggregator eventAggregator, IStringServiceManager stringService, ICyveZoLogger logger, IUnityContainer container, IPreferenceService preferenceService, IFittingAPISessionPropertiesHandler sessionProperties, IAuthenticationServices authenticationServices)
            : base(stringService, cyvezoDialogService, authenticationServices, regionManager, sessionProperties, eventAggregator, logger, container, preferenceService)
        {
            
        }
        #endregion //Constructors

        #region Public Properties
        /// <summary>
        /// Clears the cached password.
        /// </summary>
        /// <value>
        /// <c>true</c> if the password should be cleared; otherwise, <c>false</c>.
        /// </value>
        public bool ClearPassword
        {
            get { return _ClearPassword; }
            set { SetProperty(ref _ClearPassword, value); }
        }

        /// <summary>
        /// Gets the current <seealso cref="ObjectName"/> as a failure message.
        /// </summary>
        /// <value>
        /// The failure message <seealso cref="ObjectName"/>.
        /// </value>
        public ObjectName FailureMessage
        {
            get { return _FailureMessage; }
            set { SetProperty(ref _FailureMessage, value); }
        }

        /// <summary>
        /// Gets the dynamic link that can be clicked for forgot password requests
        /// </summary>
        /// <value>
        /// The forgot password link as a string
        /// </value>
        public string ForgotPasswordLink
        {
            get
            {
                return _ForgotPasswordLink;
            }

            private set
            {
                SetProperty(ref _ForgotPasswordLink, value);
            }
        }

        /// <summary>
        /// Gets the dynamic link that can be clicked for forgot username requests
        /// </summary>
        /// <value>
        /// The forgot username link as a string
        /// </value>
        public string ForgotUsernameLink
        {
            get
            {
                return _ForgotUsernameLink;
            }

            private set
            {
                SetProperty(ref _ForgotUsernameLink, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in save mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is in save mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsInSave
        {
            get
            {
                return _IsInSave;
            }

            set
            {
                SetProperty(ref _IsInSave, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in user name or password fields have failed during
        /// a login request.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is in login failed mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoginFailed
        {
            get
            {
                return _IsLoginFailed;
            }

            set
            {
                SetProperty(ref _IsLoginFailed, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is sigining in.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is sigining in; otherwise, <c>false</c>.
        /// </value>
        public bool IsSigningIn
        {
            get
            {
                return _IsSigningIn;
            }

            set
            {
                SetProperty(ref _IsSigningIn, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is waiting for exit.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is waiting for exit; otherwise, <c>false</c>.
        /// </value>
        public bool IsWaitingForExit
        {
            get
            {
                return _IsWaitingForExit;
            }
            set
            {
                SetProperty(ref _IsWaitingForExit, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has partner login token.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has partner login token; otherwise, <c>false</c>.
        /// </value>
        public bool LoginByToken
        {
            get { return _LoginByToken; }
            set { SetProperty(ref _LoginByToken, value); }
        }

        /// <summary>
        /// Gets or sets the secure password for the form.
        /// </summary>
        /// <value>
        /// The secure password as a <seealso cref="SecureString"/>.
        /// </value>
        internal SecureString SecurePassword
        {
            get
            {
                return _SecurePassword;
            }
            set
            {
                SetProperty(ref _SecurePassword, value);
            }
        }

        /// <summary>
        /// Gets or sets the current <seealso cref="SignInState"/> of the form.
        /// </summary>
        /// <value>
        /// The signIn state.
        /// </value>
        private SignInState SigninState
        {
            get
            {
                return _SigninState;
            }

            set
            {
                // FailureMessage is rebuilt only when the state actually changes. Assigning the
                // current state again leaves the old message and logs nothing.
                if (SetProperty(ref _SigninState, value))
                {
                    FailureMessage = GetFailureMessage();
                }
            }
        }

        /// <summary>
        /// Gets or sets the user email address.
        /// </summary>
        /// <value>
        /// The user email address.
        /// </value>
        public string UserEmailAddress
        {
            get
            {
                return _UserEmailAddress;
            }
            set
            {
                SetProperty(ref _UserEmailAddress, value);
            }
        }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        /// <value>
        /// The user name.
        /// </value>
        public string UserName
        {
            get
            {
                return _UserName;
            }

            set
            {
                SetProperty(ref _UserName, value);
            }
        }

        /// <summary>
        /// Gets the launch page command.
        /// </summary>
        public ICommand LaunchPageCommand
        {
            get { return _LaunchPageCommand; }
            private set { SetProperty(ref _LaunchPageCommand, value); }
        }

        /// <summary>
        /// Gets the sign in command.
        /// </summary>
        /// <value>
        /// The sign in command.
        /// </value>
        public ICommand SignInCommand
        {
            get { return _SignInCommand; }

            private set { SetProperty(ref _SignInCommand, value); }
        }

        /// <summary>
        /// Gets the skip command.
        /// </summary>
        /// <value>
        /// The skip command.
        /// </value>
        public ICommand SkipCommand
        {
            get { return _SkipCommand; }
            private set { SetProperty(ref _SkipCommand, value); }
        }

        #endregion //Public Properties

        #region Public Methods

        /// <summary>
        /// Initializes this instance of the view model.
        /// </summary>
        public override void Initialize()
        {
            IsWaitingForExit = false;
            
            base.Initialize();
            // Passing false means the event aggregator keeps only a weak reference to this
            // subscriber.
            EventAggregator?.GetEvent<InternetDisconnectedEvent>().Subscribe(OnInternetDisconnected, false);

            // ObservesProperty re-evaluates CanSignIn whenever UserName or SecurePassword changes,
            // which enables or disables the button.
            SignInCommand = new AnalyticsDelegateCommand(async () => await TryToSignIn(), CanSignIn, SignInAutomationIds.SignInIxdetorAction)
                .ObservesProperty(() => UserName)
                .ObservesProperty(() => SecurePassword);

            LaunchPageCommand = new AnalyticsDelegateCommand<string>(TryToLaunchPage, SignInAutomationIds.LaunchPageIxdetorAction);

            SkipCommand = new AnalyticsDelegateCommand(SkipCommandExecute, SignInAutomationIds.SkipIxdetorAction);

            // Setting ReadyToLogin yields no failure message, so no string lookup happens here
            // before InitializeStrings runs.
            SigninState = SignInState.ReadyToLogin;
           
            InitializeStrings();
            InitializeConfiguration();

            IsInitialized = true;
        }

       
        /// <summary>
        /// Called when [navigated to].
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Save mode holds only when the "Mode" parameter is the string "Save", ignoring case.
            // A missing or non-string value gives false.
            IsInSave = string.Equals(navigationContext?.Parameters["Mode"] as string, "Save", StringComparison.InvariantCultureIgnoreCase);

            if (navigationContext != null && navigationContext.Parameters != null)
            {
                // A missing "WillExit" entry leaves the default false, so the normal
                // store-selected event path is used.
                navigationContext.Parameters.TryGetValue("WillExit", out _IsShutdownRequested);
            }

            UserName = navigationContext?.Parameters["UserName"]?.ToString();
            navigationContext.Parameters?.TryGetValue("UserEmailAddress", out _UserEmailAddress);
            navigationContext.Parameters?.TryGetValue("Token", out _Token);

            // A non-empty partner token starts sign-in at once on a worker thread. This path does
            // not go through SignInCommand, so CanSignIn is not checked and no user name or
            // password is needed.
            LoginByToken = !string.IsNullOrEmpty(_Token);
            if (LoginByToken)
            {
                // Launch login asynchronously.
                _ = Task.Run(async () => await TryToSignIn());
            }
        }

        /// <summary>
        /// Determines whether this instance is navigation target.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        /// <returns>
        ///   <c>true</c> if this instance is navigation target; otherwise, <c>false</c>.
        /// </returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Called when [navigated from].
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Executes common destruction code to clean up resources.
        /// </summary>
        public override void Dispose()
        {
            // Clear the password for security reasons
            ClearPassword = true;
            // ClearPassword is raised first so the view can empty its password box before the
            // SecureString is disposed.
            SecurePassword?.Dispose();

            base.Dispose();
            // Once this is set, CanSignIn always returns false.
            _IsDisposed = true;
        }

        #endregion //Public Methods

        #region Private Methods

        /// <summary>
        /// Initialize Configuration.
        /// </summary>
        private void InitializeConfiguration()
        {
            ForgotUsernameLink = CloudServices?.ForgotUserNameUrl;
            // A null CloudServices leaves both links null.
            ForgotPasswordLink = CloudServices?.ForgotPasswordUrl;
        }

        /// <summary>
        /// Safely requests navigation on the dispatcher thread by checking access first.
        /// </summary>
        /// <param name="signInRegion">SignInRegion.</param>
        /// <param name="navigationPage">Navigation page string (target page).</param>
        /// <param name="parameters">NavigationParameter like UserName, Token, Mode.</param>
        private void SafeRequestNavigate(string signInRegion, string navigationPage, NavigationParameters parameters)
        {
            // RequestNavigate touches UI regions, so a call from a worker thread is queued on the
            // dispatcher. A call already on the UI thread runs at once.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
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

        /// <summary>
        /// Callback for logging navigation failures.
        /// </summary>
        /// <param name="nr">Navigation result.</param>
        private void OnNavigation(NavigationResult nr)
        {
            // Only navigations that did not succeed and carry an error are logged. Cancelled
            // navigations without an error are ignored.
            if (nr?.Result != true && nr?.Error != null)
            {
                Logger.LogException(nr.Error);
            }
        }

        /// <summary>
        /// Initializes the strings.
        /// </summary>
        private void InitializeStrings()
        {
            AddStrings(typeof(RunTimeStringIDs));
        }

        /// <summary>
        /// Gets the failure <see cref="ObjectName"/>.
        /// </summary>
        /// <returns>The <see cref="ObjectName"/>.</returns>
        private ObjectName GetFailureMessage()
        {
            ObjectName failureObjectName = null;
            switch (SigninState)
            {
                case SignInState.LoginFailed:
                    failureObjectName = GetMessageForUnauthorized(_LoginStatus);
                    break;
                case SignInState.WebConnectionFailed:
                    failureObjectName = GetString(RunTimeStringIDs.WebConnectFailedMessage);
                    break;
                case SignInState.GNConnectionFailed:
                    failureObjectName = GetString(RunTimeStringIDs.GNConnectFailedMessage);
                    break;
            }

            // Ready-to-login and any unlisted state produce no message, so nothing is logged for
            // them.
            if (failureObjectName != null)
            {
                Logger.Log(failureObjectName.ToString(), Category.Warn);
            }

            return failureObjectName;
        }

        /// <summary>
        /// Gets the message for unauthorized login attempts.
        /// </summary>
        /// <param name="loginStatus">The login status model.</param>
        /// <returns>The <see cref="ObjectName"/> of the string.</returns>
        private ObjectName GetMessageForUnauthorized(LoginResultModel loginStatus)
        {
            ObjectName s = null;
            // Any unauthorized state not listed below falls back to the generic invalid-login
            // message.
            switch (loginStatus.UnauthorizedState)
            {
                case UnauthorizedStates.Invalid:
                    s = GetString(RunTimeStringIDs.LoginInvalidMessage);
                    break;
                case UnauthorizedStates.Locked:
                    s = GetString(RunTimeStringIDs.AccountLockedMessage);
                    break;
                case UnauthorizedStates.Inactive:
                    s = GetString(RunTimeStringIDs.AccountNotActiveMessage);
                    break;
                case UnauthorizedStates.PrivacyNotAccepted:
                    s = GetString(RunTimeStringIDs.AccountPrivacyNotSignedMessage);
                    break;
                default:
                    s = GetString(RunTimeStringIDs.LoginInvalidMessage);
                    break;
            }
            return s;
        }

        #endregion //Private Methods

        #region Command Handlers
        /// <summary>
        /// Skip commands executes the authentication view to display and saves login details.
        /// </summary>
        private void SkipCommandExecute()
        {
            // Skipping publishes a signed-out event rather than closing anything here.
            SessionHandler.IsUserSignedIn = false;
            EventAggregator?.GetEvent<UserSignedInEvent>().Publish(false);
        }

        /// <summary>
        /// Launches the url provided.
        /// </summary>
        /// <param name="targetPage">The target page as a string.</param>
        private void TryToLaunchPage(string targetPage)
        {
            try
            {
               // UseShellExecute must be true for a URL to open in the default browser on .NET
               // Core and later. Failures are only logged, and the user sees nothing.
               System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(targetPage) { UseShellExecute = true });
            }
            catch(Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);  
            }
        }

        /// <summary>
        /// Determines whether this form instance can sigin in.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can sigin in; otherwise, <c>false</c>.
        /// </returns>
        private bool CanSignIn()
        {
            // Sign-in needs a non-empty user name, a password of at least one character, no
            // attempt already running, and an instance that is not disposed.
            return !_IsDisposed && !string.IsNullOrEmpty(UserName) && (SecurePassword?.Length ?? 0) > 0 && !IsSigningIn;
        }

        /// <summary>
        /// Tries to sign in.
        /// </summary>
        /// <returns>A <seealso cref="Task"/> object.</returns>
        private async Task TryToSignIn()
        {
            ClearPassword = false;
            IsSigningIn = true;
            FailureMessage = null;
            IsLoginFailed = false;
            // Resetting to ReadyToLogin first makes any later failure state a real change, so the
            // failure message is rebuilt and logged even when this attempt fails the same way as
            // the last.
            SigninState = SignInState.ReadyToLogin;

            SecureString token = null;
            _LoginStatus = null;
            try
            {
                if (await InternetConnectionHelper.CheckInternetConnection())
                {
                    // The token string is converted in both branches but only sent on the partner
                    // path. The copy is disposed in the finally block whichever way the call ends.
                    token = _Token.ToSecureString();
                    // ConfigureAwait(true) resumes on the captured context, so the bound
                    // properties set afterwards change on the UI thread when the command started
                    // there.
                    _LoginStatus = LoginByToken
                        ? await CloudServices.AuthenticationServices.LoginWithPartnerTokenAsync(token).ConfigureAwait(true)
                        : await CloudServices.AuthenticationServices.LoginByUsernameAndPassword(UserName, SecurePassword).ConfigureAwait(true);
                }
            }
            catch (InternetConnectionException)
            {
                SigninState = SignInState.WebConnectionFailed;
                ProceedIfConnectionFailed();
            }
            finally
            {
                token?.Dispose();
            }

            try
            {
                // This stays null when the connectivity check returned false or threw before any
                // login call, and then no outcome is handled.
                if (_LoginStatus != null)
                {
                    switch (_LoginStatus.Status)
                    {
                        case ResultStatus.Accepted:
                            EventAggregator?.GetEvent<TokenSetEvent>().Publish(_LoginStatus.Token);

                            await DisplayOrChooseStores().ConfigureAwait(true);
                            break;
                        case ResultStatus.Unauthorized:
                            SigninState = SignInState.LoginFailed;
                            ProceedIfConnectionFailed();
                            break;
                        case ResultStatus.Unreachable:
                            // A failure that raised an exception is split by rechecking
                            // connectivity. If the internet is still up, the failure is put on the
                            // cloud service; otherwise it is put on the local web connection.
                            SigninState = await InternetConnectionHelper.CheckInternetConnection() ? SignInState.GNConnectionFailed : SignInState.WebConnectionFailed;
                            ProceedIfConnectionFailed();
                            break;
                    }
                }
            }
            catch (InternetConnectionException)
            {
                SigninState = SignInState.WebConnectionFailed;
                ProceedIfConnectionFailed();
            }
            IsSigningIn = false;
        }

        #endregion  // Command Handlers

        #region Private Methods

        /// <summary>
        /// Determines whether the internet connection is working or any connectivity issue arises.
        /// </summary>
        /// <param name="disconnected"> This parameter refers to the internet connectivity status which means 
        /// whether internet is connected or disconnected. </param>
        private void OnInternetDisconnected(bool disconnected)
        {
            if (disconnected)
            {
                SigninState = SignInState.WebConnectionFailed;
                ProceedIfConnectionFailed();
            }
        }

        /// <summary>
        /// Resets the access states in case of a connection failure or account issue
        /// </summary>
        private void ProceedIfConnectionFailed()
        {
            // A failed attempt wipes the entered user name and password, so the user must type
            // them again. The CanSignIn requirements then keep the command disabled until both are
            // filled in.
            ClearPassword = true;
            UserName = null;
            IsLoginFailed = true;
        }

        /// <summary>
        /// Retrieve a list of stores.
        /// </summary>
        /// <returns>A <seealso cref="Task"/> object.</returns>
        private async Task DisplayOrChooseStores()
        {
            StoreCollection stores = null;

            try
            {
                // ConfigureAwait(false) lets the rest of this method run off the UI thread. That
                // is why navigation below goes through SafeRequestNavigate, which marshals to the
                // dispatcher.
                stores = await AuthenticationService.GetStoreListAsync().ConfigureAwait(false);
            }
            catch (InternetConnectionException)
            {
                //Internet failure, throw this back to the caller for user to be notified.
                throw;
            }
            catch (Exception e)
            {
                Logger.Log("Error occurred retrieving store list. Error: " + e.Message, Category.Warn);
                // With no store list there is nothing to select, so processing stops here. The
                // caller still clears IsSigningIn afterwards.
                return; //exit processing, token will expire eventually, we don't have a store, no reason to keep going
            }

            List<StoreModel> models = stores?.Stores;

            // Two or more stores need a choice from the user. Zero or one store (or no list at
            // all) is recorded without asking.
            if (models?.Count > 1)
            {
                if (IsInSave)
                {
                    ShowStoreView();
                }
                else
                {
                    // WillExit is passed on so the store view can choose between publishing the
                    // selection and saving the session.
                    NavigationParameters parameters = new NavigationParameters { { "Token", _LoginStatus.Token }, { "WillExit", _IsShutdownRequested } };

                    // We use this navigation because here we use moda dialog and the context is very important
                    // we cannot use it like in other controls just RegionManager.RequestNavigate("SignInDialogRegion", "StoreView", parameters);
                    SafeRequestNavigate("SignInDialogRegion", "StoreView", parameters);
                    await (CyveZoDialogService?.UpdateDialogTitleAsync(GetString(RunTimeStringIDs.StoreSelection)) ?? Task.CompletedTask);
                }
            }
            else
            {
                IsWaitingForExit = true;
                // Exactly one store gives a payload with its ID and telekey status. Zero stores,
                // or a null list, gives a null payload, and that is logged as "No stores are
                // available".
                SignInPayload payload = models?.Count != 1 ? null : new SignInPayload
                {
                    Token = _LoginStatus.Token,
                    StoreID = models[0].StoreID,
                    TelekeyStatus = models[0].TelekeyStatus,
                };

                await PublishStoreSelectedEventAsync(payload).ConfigureAwait(true);
                
                // Any non-zero value of the "cloudAdLoginJallerix" preference turns on the migration
                // prompt. For example, 1 shows the prompt and 0 closes the dialog.
                bool enableCloudMigration = PreferenceService.GetValue<int>("cloudAdLoginJallerix") != 0;
                // Partner-token sign-ins never reach the migration prompt. They close the dialog
                // directly.
                if (!LoginByToken & enableCloudMigration)
                {
                    SafeRequestNavigate("SignInDialogRegion", "MigrationPromptView", new NavigationParameters { { "Token", _LoginStatus.Token } });
                    await CyveZoDialogService?.UpdateDialogTitleAsync(GetString(RunTimeStringIDs.SignInOnlineServices));
                }
                else
                {
                    await RaiseRequestCloseDialog(new DialogResult(ButtonResult.OK), "SignInMainView");
                }
            }
        }

        /// <summary>
        /// Shows the store view.
        /// </summary>
        private void ShowStoreView()
        {
            NavigationParameters parameters = new NavigationParameters
            {
                { "Token", _LoginStatus.Token }, { "Mode", "Save" }, { "WillExit", _IsShutdownRequested }
            };
            SafeRequestNavigate("SignInSaveRegion", "SignInStoreFullView", parameters);
        }

        /// <summary>
        /// Publish store selected event.
        /// </summary>
        /// <param name="payload">The selected model identity.</param>
        /// <returns>A task object.</returns>
        private async Task PublishStoreSelectedEventAsync(SignInPayload payload = null)
        {
            // This is set before publishing so the view shows its exit state while the work below
            // runs.
            IsWaitingForExit = true;

            if (payload == null)
            {
                Logger.Log("No stores are available", Category.Warn);
            }

            // Normally another component receives the selection through the event. When shutdown
            // was requested, the session is marked signed in and saved here instead.
            if (!_IsShutdownRequested)
            {
                EventAggregator?.GetEvent<StoreSelectedWithTokenEvent>().Publish(payload);
            }
            else
            {
                SessionHandler.IsUserSignedIn = true;
                await SaveStoreIdAndToken(payload);
                // The telekey status comes from the payload, so it is updated only when a payload
                // exists.
                if (payload != null)
                {
                    await SessionHandler.UpdateTeleaudiologyStatus(payload.TelekeyStatus).ConfigureAwait(true);
                }
                await SetCloudHIFirmwareVersionsAsync().ConfigureAwait(true);

                Save();
                Logger.Log("User signed in successfully");
            }
        }

        /// <summary>
        /// Saves the logged in state.
        /// </summary>
        private void Save()
        {
            EventAggregator?.GetEvent<UserSignedInEvent>().Publish(true);
        }

        #endregion //Private Methods
    }
}
