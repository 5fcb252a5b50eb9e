/*
 * Starts a save by choosing between DFS calibration, remote service handling and a plain save. On
 * activation it shows MainSaveView unless calibration is needed, then performs the current active
 * transition, whose conditions query the session, calibration and cloud handlers. The
 * remote-services check also downloads patient consent and either writes CanSaveToCloud and a
 * country code into Context.Parameters or removes them, so later view states receive them through
 * SaveViewState's navigation parameters. IsDFSCalibrationRequired runs both during activation and
 * as the condition of transition 1.
 */
namespace CyveZo.Fuse2.Save.SaveStateMachine.States
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using global::Prism.Regions;
  using CyveZo.Fuse2.ContextClient;
  using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
  using CyveZo.Fuse2.RemoteFineTuning;
  using CyveZo.Fuse2.StateMachineCore;
  using CyveZo.Fuse2.UICommon;
  using CyveZo.Fuse3.Configuration.Interfaces;
  using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
  using CyveZo.Fuse3.Logging.Interfaces;
  using CyveZo.XPlatform.Common;

  public class InitiateSaveSuperState : FuseState<ISaveContext>
  {
    private IRegionManager _RegionManager;
    private IFittingAPISessionPropertiesHandler _SessionHandler;
    private IFittingAPIDfsCalibrationHandler _CalibrationHandler;
    private ICloudServices _CloudServices;
    private IConfigMan _ConfigMan;

    #region constructor

    public InitiateSaveSuperState(
      ISaveContext context,
      ICyveZoLogger logger,
      IRegionManager regionManager,
      IFittingAPISessionPropertiesHandler sessionHandler,
      IFittingAPIDfsCalibrationHandler calibrationHandler,
      ICloudServices cloudServices,
      IConfigMan configMan)
      : base(context, logger)
    {
      this._RegionManager = regionManager;
      this._SessionHandler = sessionHandler;
      this._CalibrationHandler = calibrationHandler;
      this._CloudServices = cloudServices;
      this._ConfigMan = configMan;
    }

    #endregion

    /// <summary>
    /// Transition 3 has an always-true condition, so SaveHandlingSuperState is the outcome when
    /// neither async check holds.
    /// </summary>
    protected override SortedSet<Transition> BuildTransitions() =>
      new SortedSet<Transition>
      {
        new(1)
        {
          AsyncCondition = this.IsDFSCalibrationRequired,
          State = typeof(DFSCalibrationState),
          TrailLog = "Calibrate DFS",
        },
        new(2)
        {
          AsyncCondition = this.IsRemoteServicesAllowed,
          State = typeof(RemoteServiceHandlingSuperState),
          TrailLog = "Check remote services",
        },
        new(3)
        {
          Condition = Transition.Always,
          State = typeof(SaveHandlingSuperState),
          TrailLog = "Check remote services",
        },
      };
    protected override async Task HandleStateActivation()
    {
      await base.HandleStateActivation();
      // When calibration is required, MainSaveView is not shown here.
      var dfsCalibReqFlag = await this.IsDFSCalibrationRequired();

      if (!dfsCalibReqFlag)
      {
        // The region depends on IsTAInSession: MainSystemContent when it is set, ShellContent
        // otherwise.
        if (this._SessionHandler.IsTAInSession)
        {
          this._RegionManager.NavigateTo("MainSaveView").In("MainSystemContent");
        }
        else
        {
          this._RegionManager.NavigateTo("MainSaveView").In("ShellContent");
        }
      }

      // Runs after the navigation, so the chosen next state starts with MainSaveView already
      // requested.
      await this.PerformCurrentActiveTransition();
    }

    /// <summary>
    /// Retrieves patient consent information from the cloud.
    /// </summary>
    private async Task RetrievePatientConsent()
    {
      // With no cloud services, the patient's consent data stays as it was.
      if (this._CloudServices != null)
      {
        var leftHIID = this._SessionHandler.GetHearingInstrumentDataModel(EarSide.Left)?.HIID;
        var rightHIID = this._SessionHandler.GetHearingInstrumentDataModel(EarSide.Right)?.HIID;
        // A null LastFittedId or ExtendedInfo becomes 0; otherwise the value is cast to uint, e.g.
        // 42 becomes 42u.
        var lastFittedToId = this._SessionHandler.Patient.ExtendedInfo?.LastFittedId == null ? 0 : (uint)this._SessionHandler.Patient.ExtendedInfo.LastFittedId;
        // Takes the country code from the country-specific endpoints and falls back to the Market
        // application preference.
        var country = this._CloudServices.CountrySpecificEndpoints?.CountryCode ?? this._ConfigMan.GetApplicationPreference("Market");

        var consentModel = this._CloudServices.PatientConsentServices == null ? null : await this._CloudServices.PatientConsentServices.DownloadConsent(this._SessionHandler.Patient.PatientCloudId, leftHIID, rightHIID, lastFittedToId, country,
         this._SessionHandler.Patient.FirstName, this._SessionHandler.Patient.LastName);

        if (consentModel != null)
        {
          // Only fills the cloud id when the patient has none, so an existing id is kept.
          if (string.IsNullOrEmpty(this._SessionHandler.Patient.PatientCloudId))
          {
            this._SessionHandler.Patient.PatientCloudId = consentModel.PatientModel?.PatientID;
          }

          this._SessionHandler.Patient.ConsentStatus = consentModel.Status;
        }
      }
    }

    private async Task<bool> IsRemoteServicesAllowed()
    {
      // Consent is downloaded on every evaluation of this condition, so ConsentStatus is refreshed
      // before the cloud-save check.
      await this.RetrievePatientConsent();
      bool remoteServicesAllowed = (this.CloudSaveAllowedPerSaveOptions() && this._SessionHandler.CanSaveFittingToCloud());

      if (remoteServicesAllowed)
      {
        string country = this._CloudServices?.CountrySpecificEndpoints?.CountryCode ?? this._ConfigMan.GetApplicationPreference("Market");
        // These entries end up in the navigation parameters of later SaveViewState views.
        this.Context.Parameters.Add("CanSaveToCloud", true);
        this.Context.Parameters.Add("IXDETORCountryCode", country);
      }
      else
      {
        // Clears entries that an earlier true result may have left behind.
        this.Context.Parameters.Remove("CanSaveToCloud");
        if (this.Context.Parameters.Has("IXDETORCountryCode"))
        {
          this.Context.Parameters.Remove("IXDETORCountryCode");
        }
      }

      return remoteServicesAllowed;
    }

    private bool CloudSaveAllowedPerSaveOptions()
    {
      bool saveToCloudIsAllowed;
      var saveOptions = this.Context.Parameters["SaveOptions"].GetValueAs<SaveOptions>();

      // With an ear side connected, the instrument-cloud flag decides; otherwise the client-cloud
      // flag decides. For example, options holding only SaveClientCloud with the left side
      // connected give false.
      if (this._SessionHandler.GetConnectedSide() != EarSide.None)
      {
        saveToCloudIsAllowed = saveOptions.HasFlag(SaveOptions.SaveInstrumentCloud);
      }
      else
      {
        saveToCloudIsAllowed = saveOptions.HasFlag(SaveOptions.SaveClientCloud);
      }

      return saveToCloudIsAllowed;
    }

    private async Task<bool> IsDFSCalibrationRequired()
    {
      // Because of short-circuiting, DoesHIHaveDFS is only queried when calibration is recommended
      // and a side is connected; calibration is required only when the connected instrument lacks
      // DFS.
      bool dfsCalibRec = this._CalibrationHandler.IsDFSCalibrationRecommended && this._SessionHandler.GetConnectedSide() != EarSide.None;
      var dfsCalibRequired = dfsCalibRec && !await this._CalibrationHandler.DoesHIHaveDFS(this._SessionHandler.GetConnectedSide());

      return dfsCalibRequired;
    }
  }
}
