/*
 * Decides whether a save may go to the cloud and reports that decision to the state machine
 * context. InitializeAsync sets up the footers, then asks the authentication service for the cloud
 * status. If the cloud is up, it also checks whether the signed-in patient has accepted
 * fitting-software consent. It then raises one action on _Context with a flag parameter. The Skip
 * footer action can raise its own action first and suppress the later one through _IsCloudSkipped.
 * _Context comes only from OnNavigatedTo, so navigation must happen before either path raises an
 * action.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Threading.Tasks;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Automation.Save;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Common;
using Prism.Regions;

namespace CyveZo.Fuse2.Save.ViewModels
{
    public class CloudStatusCheckViewModel : FullScreenViewModel, ICloudStatusCheckViewModel
    {
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IStatemachinePresentationFactory _PresentationFactory;
        private readonly IAuthenticationServices _AuthenticationService;
        private readonly IConfigMan _ConfigMan;
        private readonly ICloudServices _CloudServices;
        /// <summary>
        /// Read from the "Context" navigation parameter in OnNavigatedTo and null until then; both
        /// the end of InitializeAsync and OnSkip call RaiseActionPerformed on it.
        /// </summary>
        private IFuseContext _Context;

        /// <summary>
        /// Set by OnSkip and read only after the status and consent awaits, so pressing Skip while
        /// those are pending stops InitializeAsync from raising a second action.
        /// </summary>
        private bool _IsCloudSkipped = false;

        public CloudStatusCheckViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IFullScreenLayout screenLayout,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IStatemachinePresentationFactory presentationFactory,
            IAuthenticationServices authenticationServices,
            IConfigMan configMan,
            ICloudServices cloudServices)  
            : base(stringService,cyvezoDialogService, screenLayout)
        {
            _SessionHandler = sessionHandler;
            _PresentationFactory = presentationFactory;
            _AuthenticationService = authenticationServices;
            _ConfigMan = configMan;
            _CloudServices = cloudServices;
        }
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            AddStrings(typeof(RuntimeStrings));
            ScreenLayout.InitializePrimaryFooter(GetPrimaryFooterItems(), -1);
            ScreenLayout.InitializeSecondaryFooter(GetSecondaryFooterItems(), -1);

            CloudStatus cloudStatus;
            try
            {
                // Only InternetConnectionException is turned into CloudStatus.Down below; any
                // other exception from the status check propagates out of InitializeAsync and no
                // action is raised.
                cloudStatus = await _AuthenticationService.CheckCloudStatus().ConfigureAwait(true);
            }
            catch (InternetConnectionException)
            {
                cloudStatus = CloudStatus.Down;
            }

            // Starts empty: an up cloud with no accepted consent raises the action with an empty
            // collection, carrying neither flag.
            ParameterCollection parameters = new ParameterCollection();

            // An up cloud (consent still needed or not) goes through the consent lookup; only the lookup result decides
            // whether UserConsented is sent.
            if (cloudStatus == CloudStatus.Up)
            {
              
                // Example: cloud Up, user signed in, consent type FittingSoftware with status
                // Accepted gives true, so the action carries UserConsented = true.
                bool consentAccepted = await ConsentAccepted().ConfigureAwait(true);

                if (consentAccepted)
                {
                    parameters.Add("UserConsented", true);
                }
            }
            else
            {
                // Every status other than Up lands here, including the Down produced by the caught
                // connection exception.
                parameters.Add("CloudUnavailable", true);
            }

            if (!_IsCloudSkipped)
            {
                await _Context.RaiseActionPerformed(parameters);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // If navigationContext is null or the parameter is not an IFuseContext, _Context ends
            // up null.
            _Context = navigationContext?.Parameters["Context"] as IFuseContext;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism reuses this instance for every navigation to its view instead
            // of creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext) { }

        private IEnumerable<IBindableUIElementViewModel> GetPrimaryFooterItems()
        {
            return new List<IBindableUIElementViewModel>()
            {
                _PresentationFactory.CreateFooterItem(new AnalyticsDelegateCommand(() => OnSkip(), CloudSaveCheckAutomationIds.SkipAction), GetString(RuntimeStrings.SkipAndSave), automationId: CloudSaveCheckAutomationIds.SkipAction)
            };
        }

        private IEnumerable<IBindableUIElementViewModel> GetSecondaryFooterItems()
        {
            return new List<IBindableUIElementViewModel>()
            {
                _PresentationFactory.CreateInformationFooterItem(GetString(RuntimeStrings.SkipWarning), ProgressStates.Warning)
            };
        }

        private Task OnSkip()
        {
            // Set before raising, so an InitializeAsync still awaiting the cloud checks sees it
            // and skips its own action.
            _IsCloudSkipped = true;

            // Unlike the Down path of InitializeAsync, which sends only CloudUnavailable, skipping
            // also sends CanSaveToCloud = false.
            ParameterCollection parameters = new ParameterCollection()
            {
                {"CloudUnavailable", true},
                {"CanSaveToCloud",   false}
            };

            return _Context.RaiseActionPerformed(parameters);
        }

        /// <summary>
        /// Returns true if consent has been accepted on cloud.
        /// </summary>
        private async Task<bool> ConsentAccepted()
        {
            // Stays false when the user is not signed in, when the lookup returns null, or when
            // the result has no Consent.
            bool acceptedUser = false;

            bool loggedIn = await _AuthenticationService.IsUserSignedIn();

            if (loggedIn)
            {
                ConsentResultModel consentResult = await GetUserConsent().ConfigureAwait(false);

                if (consentResult?.Consent != null)
                {
                    if (consentResult.Consent.ConsentType == ConsentTypes.FittingSoftware)
                    {
                        // Unknown counts as accepted here. FittingSoftware with Unknown gives
                        // true, while any other consent type gives false even when its status is
                        // Accepted.
                        acceptedUser = consentResult.Status == LegalConsentState.Accepted || consentResult.Status == LegalConsentState.Unknown;
                    }
                    else
                    {
                        acceptedUser = false;
                    }
                }
            }

            return acceptedUser;
        }

        private async Task<ConsentResultModel> GetUserConsent()
        {
            // Either side may lack a token or a data model; its HIID is then null and is still
            // passed to the lookup as null.
            string rightHiid = _SessionHandler.GetSessionAuthenticationToken(EarSide.Right)?.ToHearingInstrumentDataModel()?.HIID;
            string leftHiid = _SessionHandler.GetSessionAuthenticationToken(EarSide.Left)?.ToHearingInstrumentDataModel()?.HIID;

            // A missing ExtendedInfo or LastFittedId becomes 0 before the uint cast.
            uint lastFittedId = (uint)(_SessionHandler.Patient.ExtendedInfo?.LastFittedId ?? 0);

            // Uses the country code of the country-specific endpoints; when those or their code
            // are null, it falls back to the "Market" application preference.
            string countryCode = _CloudServices.CountrySpecificEndpoints?.CountryCode ?? _ConfigMan.GetApplicationPreference("Market");

            // The serialized token is awaited inline; if it is null, the store id argument is
            // null.
            ConsentResultModel result = await _AuthenticationService.GetPatientConsentedInfoAsync(
                _SessionHandler.Patient.PatientCloudId,
                (await _AuthenticationService.GetSerializedToken())?.StoreId,
                rightHiid,
                leftHiid,
                lastFittedId,
                countryCode);

            return result;
        }

        /// <summary>
        /// Keys passed to GetString for the footer texts.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string SkipAndSave = "9356";
            public const string WaitingMessage = "9815";
            public const string SkipWarning = "9816";
        }   
    }
}
