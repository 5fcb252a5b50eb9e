using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.SignIn.Web;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using Unity;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.SignIn.ViewModels
{
    /// <summary>
    /// This class represents the sign in view
    /// </summary>
    public class SignInMainViewModel : SignInBaseViewModel
    {
        private readonly IPublicClientApplication _PartnerApp;
        private string _NavigationView;
        private string _UserEmailAddress;
        
        /// <summary>
        /// Initializes a new instance of the <seealso cref="SignInMainViewModel"/> class.
        /// </summary>
        /// <param name="stringService">The string service</param>
        /// <param name="dialogService">Reference to the dialogservice</param>
        /// <param name="authenticationServices">Reference to authentication services</param>
        /// <param name="regionManager">Reference to the region manager</param>
        /// <param name="sessionProperties">Reference to the session handle</param>
        /// <param name="logger"> Reference to the logger </param>
        /// <param name="container"> Reference to the container </param>
        /// <param name="eventAggregator"> Reference to eventAggregator</param>
        public SignInMainViewModel(IStringServiceManager stringService, ICyveZoDialogService dialogService, IAuthenticationServices authenticationServices, IRegionManager regionManager, IFittingAPISessionPropertiesHandler sessionProperties, ICyveZoLogger logger, IUnityContainer container, IEventAggregator eventAggregator, IPreferenceService preferenceService, IPublicClientApplication clientApplication) : 
            base(stringService, dialogService, authenticationServices, regionManager, sessionProperties, eventAggregator, logger, container, preferenceService)
        {
            _PartnerApp = clientApplication;
        }

        /// <inheritdoc/>
        public override async Task OnDialogOpened(IDialogParameters parameters)
        {
            await base.OnDialogOpened(parameters);

            // The view name and email stay null when the parameters are absent, and the comparison
            // below then fails.
            parameters?.TryGetValue("DialogContext", out _NavigationView);
            parameters?.TryGetValue("UserEmailAddress", out _UserEmailAddress);

            // Only the partner page signs in through an embedded Chromium browser with an
            // interactive token request. Any other context just navigates the dialog region to the
            // named view.
            if (_NavigationView == "SignInPartnerPage")
            {
                var browser = new EmbeddedChromiumBrowser(RegionManager, "SignInDialogRegion", _NavigationView, _UserEmailAddress);
                browser.IsInSave = false;

                // The brand and the current UI culture go to the partner sign-in page as extra
                // query parameters.
                var extraParameters = new Dictionary<string, string>
                {
                    {"b", SessionHandler.Brand},
                    {UiLocales, StringService.GetCurrentCultureID()}
                };

                var result = await AuthenticationService.AcquireTokenInteractiveAsync(_PartnerApp, _UserEmailAddress, "openid", browser, extraParameters);

                // A null result leads to no event, so the partner sign-in screen stays where it
                // is.
                if (result != null)
                {
                    // The access token is preferred. The ID token is used only when no access
                    // token was issued.
                    var token = result.AccessToken ?? result.IdToken;
                    // The email claim is read from that same token and published alongside it for
                    // the partner-token sign-in.
                    var userEmailAddress = GetTokenInformation(token, Email);

                    Dictionary<string, string> tokenPayload = new Dictionary<string, string>
                    {
                        { "Token", token },
                        { "UserEmailAddress", userEmailAddress }
                    };

                    EventAggregator.GetEvent<SigninWithPartnerTokenEvent>().Publish(tokenPayload);
                }
            }
            else
            {
                //This call will open the desired page
                RegionManager.RequestNavigate("SignInDialogRegion", _NavigationView);
            }
        }

        /// <summary>
        /// Gets token information.
        /// </summary>
        /// <param name="idToken">The ID token containing the information.</param>
        /// <param name="claimType">The type of claim we want to extract.</param>
        /// <returns>A string containing the requested claim value.</returns>
        private string GetTokenInformation(string idToken, string claimType)
        {
            // An empty or null token gives an empty string rather than a parse exception.
            if (string.IsNullOrEmpty(idToken))
            {
                return string.Empty;
            }

            // The JwtSecurityToken constructor only decodes the token. No signature or lifetime
            // validation happens here.
            var token = new JwtSecurityToken(idToken);
            // This returns the first claim of the requested type, or null when the token has none.
            var emailAlias = token.Claims?.FirstOrDefault(x => x.Type == claimType)?.Value;

            return emailAlias;
        }
    }
}
