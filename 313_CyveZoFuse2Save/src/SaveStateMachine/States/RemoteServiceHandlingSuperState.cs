/*
 * Runs the cloud-related checks that come before the actual save. On activation it may show the
 * remote services view in the main save region, adds a default Mode parameter if none exists, and
 * then performs the current active transition. Its six numbered transitions lead to a cloud status
 * check, sign-in, consent submission, a cloud data mismatch state, a package warning and finally
 * SaveHandlingSuperState. The async conditions query the authentication service and session
 * handler each time they are evaluated. ShouldSubmitConsent also adds or removes the shared
 * UserConsented parameter as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.RemoteFineTuning.Models;
using CyveZo.Fuse2.Save.Common;
using CyveZo.Fuse2.Save.ViewModels;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Anonymization;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Save.SaveStateMachine.States
{
  public class RemoteServiceHandlingSuperState : FuseState<ISaveContext>
  {
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

    private readonly IAuthenticationServices _AuthenticationService;

    private readonly IRegionManager _RegionManager;
    private readonly IConfigMan _ConfigMan;

    /// <summary>
    /// Set after the first navigation so that later activations of this instance do not show the
    /// remote services view again; nothing in this class resets it.
    /// </summary>
    private bool _IsRemoteViewNavigated;

    public RemoteServiceHandlingSuperState(
      ISaveContext context,
      ICyveZoLogger logger,
      IFittingAPISessionPropertiesHandler sesionHandler,
      IAuthenticationServices authenticationService,
      IRegionManager regionManager,
      IConfigMan configMan)
      : base(context, logger)
    {
      _SessionHandler = sesionHandler;
      _AuthenticationService = authenticationService;
      _RegionManager = regionManager;
      _ConfigMan = configMan;
    }

    /// <summary>
    /// Transitions 1 and 6 are unconditional, 2 to 4 await the authentication service, and 5 asks
    /// the session handler synchronously.
    /// </summary>
    protected override SortedSet<Transition> BuildTransitions()
    {
      SortedSet<Transition> transitions = new SortedSet<Transition>
      {
        new Transition(1)
        {
          Condition = Transition.Always,
          State = typeof (CloudStatusCheckState),
          TrailLog = "Check cloud status"
        },
        new Transition(2)
        {
          AsyncCondition = new Func<Task<bool>>(ShouldSignInUser),
          State = typeof (SignInState),
          TrailLog = "Sign in required"
        },
        new Transition(3)
        {
          AsyncCondition = new Func<Task<bool>>(ShouldSubmitConsent),
          State = typeof (SubmitConsentState),
          TrailLog = "Submit patient consent data"
        },
        new Transition(4)
        {
          AsyncCondition = new Func<Task<bool>>(IsCloudDataMismatch),
          State = typeof (CloudDataMismatchedState),
          TrailLog = "Cloud data mismatch"
        },
        new Transition(5)
        {
          Condition = new Func<bool>(ShouldShowPackageWarning),
          State = typeof (PackageWarningState),
          TrailLog = "Show package warning"
        },
        new Transition(6)
        {
          Condition = Transition.Always,
          State = typeof (SaveHandlingSuperState),
          TrailLog = "Continue Save"
        }
      };
      return transitions;
    }

    /// <summary>
    /// Base activation runs first, then the optional view navigation, then the Mode default, so the
    /// transition performed last already sees Mode in the parameters.
    /// </summary>
    protected override async Task HandleStateActivation()
    {
      await base.HandleStateActivation().ConfigureAwait(false);
      if (this.ShouldNavigateToRemoveServiceView())
      {
        _RegionManager.NavigateTo("RemoteServicesMainView")
          .In(SaveRegionNames.SaveMainRegion, null);
        _IsRemoteViewNavigated = true;
      }
      // An existing Mode value set by a caller is kept; only a missing one defaults to the Save
      // constant.
      if (!this.Context.Parameters.Has(SaveParameter.Mode))
        this.Context.Parameters.Add(SaveParameter.Mode, (object) SaveParameter.Save);
      await base.PerformCurrentActiveTransition().ConfigureAwait(false);
    }

    /// <summary>
    /// True only when this instance has not navigated yet, the first transition (the cloud status
    /// check) is not active, and no CloudUnavailable parameter is present.
    /// </summary>
    private bool ShouldNavigateToRemoveServiceView()
    {
      return !this._IsRemoteViewNavigated 
        && !this.Transitions.First<Transition>().IsActive 
        && !this.Context.Parameters.Has(SaveParameter.CloudUnavailable);
    }

    private async Task<bool> ShouldSignInUser()
    {
      bool userSignedIn = await this._AuthenticationService.IsUserSignedIn();
      return !userSignedIn;
    }

    /// <summary>
    /// Returns true only when the user is signed in, the lookup yields an accepted or renewed
    /// fitting-software consent, and the relevant cloud status is Submitted; when the user is
    /// signed out it returns false and leaves the parameters untouched.
    /// </summary>
    private async Task<bool> ShouldSubmitConsent()
    {
      bool isCloudStatusAvailable = false;
      bool shouldSubmitConsent = false;
      bool userSignedIn = await this._AuthenticationService.IsUserSignedIn();
      if (userSignedIn)
      {
        IFittingAPISessionPropertiesHandler propertiesHandler = this._SessionHandler;
        // Instrument IDs come from each side's session token, and a side whose token gives no data
        // model passes null.
        HearingInstrumentDataModel hearingInstrumentData = propertiesHandler.GetSessionAuthenticationToken(EarSide.Left).ToHearingInstrumentDataModel();
        string leftHearingIID = hearingInstrumentData != null ? hearingInstrumentData.HIID : (string) null;
        HearingInstrumentDataModel instrumentDataModel1 = propertiesHandler.GetSessionAuthenticationToken(EarSide.Right).ToHearingInstrumentDataModel();
        string rightHearingIID = instrumentDataModel1 != null ? instrumentDataModel1.HIID : (string) null;
        string deviceCountryCode;
        // The country code is the text of the IXDETORCountryCode parameter's value when that entry
        // is a Parameter with a non-null value; otherwise the Market application preference is
        // used.
        if (this.Context.Parameters[SaveParameter.IXDETORCountryCode] is Parameter ixdetorCountryCodeParam)
        {
          object obj = ixdetorCountryCodeParam.Value;
          deviceCountryCode = obj != null ? obj.ToString() : (string) null;
        }
        else
          deviceCountryCode = (string) null;
        string countryCode = deviceCountryCode ?? this._ConfigMan.GetApplicationPreference("Market");
        string cloudPatientId = propertiesHandler.Patient.PatientCloudId;
        SerializableToken serializableToken = await this._AuthenticationService.GetSerializedToken();
        string storeId = serializableToken != null ? serializableToken.StoreId : (string) null;
        IPatientExtendedInfo extendedInfo = propertiesHandler.Patient.ExtendedInfo;
        // Without extended patient info, the applied fitting id is passed as 0.
        uint appliedFittingId = extendedInfo != null ? extendedInfo.LastFittedId : 0U;
        ConsentResultModel consentResult = await this._AuthenticationService.GetPatientConsentedInfoAsync(cloudPatientId, storeId, leftHearingIID, rightHearingIID, appliedFittingId, countryCode, "", "");

        shouldSubmitConsent = ConsentAccepted(consentResult);
        // A patient without a cloud id is judged by the result just fetched, while a patient with
        // one is judged by the service's cached consent instead.
        if (string.IsNullOrEmpty(cloudPatientId))
        {
          isCloudStatusAvailable = consentResult != null && consentResult.CloudStatus == ConsentCloudStatus.Submitted;
        }
        else
        {
          ConsentResultModel cachedConsent = this._AuthenticationService.CachedConsent;
          isCloudStatusAvailable = cachedConsent != null && cachedConsent.CloudStatus == ConsentCloudStatus.Submitted;
        }
        // Keeps UserConsented in step with the consent: it is removed when consent is not accepted
        // and added as true when it is, and an entry already in the matching state is left alone.
        if (!shouldSubmitConsent && this.Context.Parameters.Has(SaveParameter.UserConsented))
          this.Context.Parameters.Remove(SaveParameter.UserConsented);
        else if (shouldSubmitConsent && !this.Context.Parameters.Has(SaveParameter.UserConsented))
          this.Context.Parameters.Add(SaveParameter.UserConsented, (object) true);
      }
      // Example: an accepted consent whose cloud status is not Submitted gives false, yet
      // UserConsented remains set to true.
      return shouldSubmitConsent && isCloudStatusAvailable;
    }

    /// <summary>
    /// Starts from the cached consent and fetches a fresh one only when the patient has no cloud id
    /// and the host timestamp converts to a nonzero value; otherwise it returns the cached value,
    /// which may be null.
    /// </summary>
    private async Task<ConsentResultModel> GetUserConsent()
    {
      ConsentResultModel cachedConsent = this._AuthenticationService.CachedConsent;
      IFittingAPISessionPropertiesHandler propertiesHandler = this._SessionHandler;
      if (string.IsNullOrEmpty(propertiesHandler.Patient.PatientCloudId))
      {
        HearingInstrumentDataModel hearingInstrumentData = propertiesHandler.GetSessionAuthenticationToken(EarSide.Left).ToHearingInstrumentDataModel();
        string leftHearingIID = hearingInstrumentData != null ? hearingInstrumentData.HIID : (string) null;
        HearingInstrumentDataModel instrumentDataModel1 = propertiesHandler.GetSessionAuthenticationToken(EarSide.Right).ToHearingInstrumentDataModel();
        string rightHearingIID = instrumentDataModel1 != null ? instrumentDataModel1.HIID : (string) null;
        string deviceCountryCode;
        if (this.Context.Parameters[SaveParameter.IXDETORCountryCode] is Parameter ixdetorCountryCodeParam)
        {
          object obj = ixdetorCountryCodeParam.Value;
          deviceCountryCode = obj != null ? obj.ToString() : (string) null;
        }
        else
          deviceCountryCode = (string) null;
        string countryCode = deviceCountryCode ?? this._ConfigMan.GetApplicationPreference("Market");
        DateTimeOffset? hostTimestamp = propertiesHandler.GetHostTimestamp();
        // A missing timestamp, or one whose ToUInt32 value is 0, skips the lookup and keeps the
        // cached consent.
        if (hostTimestamp.HasValue && hostTimestamp.Value.ToUInt32() != 0U)
        {
          IPatientExtendedInfo extendedInfo = propertiesHandler.Patient.ExtendedInfo;
          uint appliedFittingId = extendedInfo != null ? extendedInfo.LastFittedId : 0U;
          IAuthenticationServices authenticationService = this._AuthenticationService;
          // Inside this branch the cloud id is null or empty, and that is the value passed on.
          string cloudPatientId = propertiesHandler.Patient.PatientCloudId;
          SerializableToken serializableToken = await this._AuthenticationService.GetSerializedToken();
          string storeId = serializableToken != null ? serializableToken.StoreId : (string) null;
          string unifiedPatientHashId = "";
          string deviceProfileId = "";
          ConsentResultModel resultModel = await authenticationService.GetPatientConsentedInfoAsync(cloudPatientId, storeId, leftHearingIID, rightHearingIID, appliedFittingId, countryCode, unifiedPatientHashId, deviceProfileId);
          cachedConsent = resultModel;
        }
      }

      return cachedConsent;
    }

    /// <summary>
    /// Only a fitting-software (legal) consent whose status is Accepted or Renewed counts; a null result or
    /// any other consent type is false.
    /// </summary>
    private bool ConsentAccepted(ConsentResultModel? consentResult)
    {
      if (consentResult != null)
      {
        ConsentModel? consent = consentResult.Consent;
        bool isLegalConsent = consent != null && consent.ConsentType == ConsentTypes.FittingSoftware;
        if (isLegalConsent)
        {
          return consentResult.Status == LegalConsentState.Accepted
            || consentResult.Status == LegalConsentState.Renewed;
        }
      }
      return false;
    }

    /// <summary>
    /// Cloud data is checked for a mismatch only when the user is signed in; a signed-out user
    /// always gives false.
    /// </summary>
    private async Task<bool> IsCloudDataMismatch()
    {
      bool userSignedIn = await this._AuthenticationService.IsUserSignedIn();
      return userSignedIn && this._SessionHandler.IsCloudDataMismatched();
    }

    private bool ShouldShowPackageWarning() => this._SessionHandler.CurrentSessionHasRFTRestriction();
  }
}
