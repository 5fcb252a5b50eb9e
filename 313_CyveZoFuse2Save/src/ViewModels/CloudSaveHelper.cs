/*
 * Gathers patient, dispenser, fitting and per-ear instrument data from the fitting session and
 * uploads it to the cloud as one remote fine-tuning package; separately, it fetches pairing data
 * for a single ear. SaveToCloud first resolves the patient's cloud id, falling back to the cached
 * consent and writing that id back into the session. It then pushes optional patient details only
 * when the analytics consent is accepted, and finally uploads the package. SaveSide decides the
 * last-fitted id and the pairing lookup, while fitting data is collected for both ears and
 * instrument data for each ear that has a session token. Upload and pairing-service failures are
 * logged and give null or no change instead of propagating.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.RemoteFineTuning.Models;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudAgentDesktop.Models;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.OpenTok.Signals;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using GenderType = CyveZo.XPlatform.CloudCommonData.Models.GenderType;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Save.ViewModels
{
    internal sealed class CloudSaveHelper : ICloudSaveHelper
    {
        /// <summary>
        /// Matched as a substring of each optional consent name, so any name containing it counts
        /// as the analytics consent.
        /// </summary>
        private const string AnalyticsConsent = "chk1";

        #region Private Members
        private ICloudServices _CloudServices;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private IAuthenticationServices _AuthenticationService;
        private ICyveZoLogger _Logger;
        private IConfigMan _ConfigMan;

        #endregion

        #region Public Members

        /// <summary>
        /// Must be set before SaveToCloud or SetCallanoPairingInfo; it decides which ear the
        /// patient and pairing data come from.
        /// </summary>
        public EarSide SaveSide { get; set; }

        #endregion

        #region Constructor
        public CloudSaveHelper(ICloudServices cloudServices, IFittingAPISessionPropertiesHandler sessionHandler, IAuthenticationServices authenticationService, ICyveZoLogger logger, IConfigMan configMan)
        {
            _CloudServices = cloudServices;
            _SessionHandler = sessionHandler;
            _AuthenticationService = authenticationService;
            _Logger = logger;
            _ConfigMan = configMan;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Save to cloud associated with the logic of uploading or downloading of data to/from Cloud.
        /// </summary>
        /// <returns>cloud id of the updated or inserted fitting session.</returns>
        public async Task<string> SaveToCloud()
        {
            string result = null;
            // The session's cloud id wins, and the cached consent's patient id is only a fallback.
            // Copying the fallback into the session lets UpdateOptionalPatientCloudInfo and
            // GetPatientInfoModel read the same id afterwards.
            var cloudPatientID = _SessionHandler?.Patient?.PatientCloudId;
            
            if (string.IsNullOrEmpty(cloudPatientID))
            {
                cloudPatientID = _AuthenticationService.CachedConsent?.PatientModel?.PatientID;
                if (!string.IsNullOrEmpty(cloudPatientID) && _SessionHandler?.Patient != null)
                {
                    _SessionHandler.Patient.PatientCloudId = cloudPatientID;
                }
            }
            
            // A whitespace-only id passes the empty check above but stops here, so nothing is
            // uploaded and null is returned. Null is also returned when the upload itself fails.
            if (!string.IsNullOrWhiteSpace(cloudPatientID))
            {
                //update patient cloud info
                var consentModel = _AuthenticationService.CachedConsent;
                // Patient details are updated before the upload. An exception from
                // UpdatePatientDetails propagates, and then the package is not uploaded.
                await UpdateOptionalPatientCloudInfo(consentModel).ConfigureAwait(false);

                result = await UploadRFTPackage().ConfigureAwait(false);
            }
            return result;
        }
        
        public async Task SetCallanoPairingInfo()
        {
            CallanoPairingInfoModel callanoPairingInfo = null;
            // Only a single-ear save side gets pairing data; a binaural or empty side leaves both
            // products unchanged.
            if (SaveSide.IsMonaural())
            {
                var hearingInstrument = _SessionHandler.GetHearingInstrumentDataModel(SaveSide);
                // Both the Bluetooth address and the HIID must be present before the service is
                // asked.
                if (hearingInstrument != null && !string.IsNullOrEmpty(hearingInstrument.BTAddress) && !string.IsNullOrEmpty(hearingInstrument.HIID))
                {
                    try
                    {
                        // A failed lookup is logged and leaves callanoPairingInfo null, so the
                        // active product keeps its previous pairing values.
                        callanoPairingInfo = await _CloudServices?.RemoteFineTuningServices?.GetCallanoPairingInformation(hearingInstrument);
                    }
                    catch (Exception ex)
                    {
                        CyveZoLogger.Instance.LogXPlatformException(ex);
                    }
                    var activeProduct = SaveSide == EarSide.Right ? _SessionHandler?.RightActiveProduct : _SessionHandler?.LeftActiveProduct;
                    if (callanoPairingInfo != null && activeProduct != null)
                    {
                        // The other device's id goes into CallanoPairingInfo, and the instrument's
                        // own id goes into CallanoModifiedOwnId.
                        activeProduct.CallanoPairingInfo = callanoPairingInfo.LeaOtherID;
                        activeProduct.CallanoModifiedOwnId = callanoPairingInfo.LeaOwnID;
                    }
                }
            }           
        }

        private async Task UpdateOptionalPatientCloudInfo(ConsentResultModel consentModel)
        {
            // Declined or missing consent skips the patient update entirely, so no optional
            // details are sent.
            if (IsOptionalConsentAccepted(consentModel))
            {
                PatientModel patientModel = consentModel.PatientModel;
                if (patientModel != null && _SessionHandler?.Patient != null)
                {
                    // The consent's patient model is overwritten with session values, including
                    // the cloud id that SaveToCloud may just have filled in.
                    patientModel.PatientID = _SessionHandler.Patient.PatientCloudId;
                    if (_SessionHandler.Patient.BirthDate != null)
                    {
                        try
                        {
                            // The ticks are reused with a zero offset, so the birth date is
                            // labelled UTC without any time-zone conversion. If construction
                            // throws, DateOfBirth keeps its previous value.
                            patientModel.DateOfBirth = new DateTimeOffset(_SessionHandler.Patient.BirthDate.Value.Ticks, TimeSpan.Zero);
                        }
                        catch { }
                    }
                    // Negative gender codes map to UnKnown, 0 maps to Male, and any positive value
                    // maps to Female; for example, 1 and 2 both become Female.
                    patientModel.Gender = _SessionHandler.Patient.Gender < 0 ? GenderType.UnKnown : _SessionHandler.Patient.Gender == 0 ? GenderType.Male : GenderType.Female;
                    patientModel.UserExperienceLevel = _SessionHandler.Patient.ExperienceLevel;
                    patientModel.SNRLeft = _SessionHandler.Patient.SNRLeft;
                    patientModel.SNRRight = _SessionHandler.Patient.SNRRight;
                    patientModel.WRNLeft = _SessionHandler.Patient.WRNLeft;
                    patientModel.WRNRight = _SessionHandler.Patient.WRNRight;
                    await _AuthenticationService.UpdatePatientDetails(patientModel).ConfigureAwait(false);
                }
            }
        }

        private bool IsOptionalConsentAccepted(ConsentResultModel consentModel)
        {
            bool isAcccepted = false;

            // The first optional consent whose name contains the analytics key decides the result
            // through its OptionalValue. A null consent model or list falls through to the else
            // branch.
            var analyticsConsent = consentModel?.Consent?.OptionalConsentsList?.FirstOrDefault(x => x.OptionalName.Contains(AnalyticsConsent));
            if (analyticsConsent != null)
            {
                isAcccepted = analyticsConsent.OptionalValue;
            }
            else
            {
                // Without a named entry, acceptance falls back to OptionalConsents containing
                // bool.TrueString ("True"); a null chain gives false.
                isAcccepted = consentModel?.Consent?.OptionalConsents?.Contains(bool.TrueString) ?? false;
            }
            return isAcccepted;
        }

        private async Task<string> UploadRFTPackage()
        {
            string sessionId = null;

            try
            {
                // Properties are built in order, so the dispenser token, right instrument and left
                // instrument are awaited one after another. RSRID is filled only in remote mode.
                var rftPackageModel = new RftPackageModel
                {
                    RSRID = _SessionHandler.Mode == FittingMode.Remote ? _SessionHandler?.Patient?.RemoteServiceRequest?.Id : null,
                    PatientInfoModel = GetPatientInfoModel(),
                    DispenserInfoModel = await GetDispenserInfoModel(),
                    FittingModel = GetRFTFittingModel(),
                    RightInstrumentModel = await GetInstrumentModel(EarSide.Right),
                    LeftInstrumentModel = await GetInstrumentModel(EarSide.Left),
                    JALLERIXBrandLabel = _SessionHandler.Brand,
                    JALLERIXVersion = _SessionHandler.JALLERIXVersion,
                    IsTAInSession = _SessionHandler.IsTAInSession
                };
                // Any exception from building or uploading the package is logged below and leaves
                // sessionId null.
                sessionId = await _CloudServices.RemoteFineTuningServices.UploadRemoteFineTuningPackageAsync(rftPackageModel, true).ConfigureAwait(false);

            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogXPlatformException(ex);
            }

            return sessionId;
        }

        #region Create RftPackageModel Components
        private PatientInfoModel GetPatientInfoModel()
        {
            PatientInfoModel patientInfoModel = null;
            // Right takes priority, so a save side covering both ears reports the right ear's last
            // fitted id. A side with neither ear asks for EarSide.None.
            EarSide lastFittedSide = EarSide.None;
            if (SaveSide.ContainsSide(EarSide.Right))
            {
                lastFittedSide = EarSide.Right;
            }
            else if (SaveSide.ContainsSide(EarSide.Left))
            {
                lastFittedSide = EarSide.Left;
            }

            // With no session patient, the patient info model is null; a missing numeric patient
            // id becomes 0.
            if (_SessionHandler.Patient != null)
            {
                patientInfoModel = new PatientInfoModel()
                {
                    CloudPatientID = _SessionHandler.Patient?.PatientCloudId,
                    LastFittedID = _SessionHandler.GetLastFittedId(lastFittedSide),
                    PatientId = (int)(_SessionHandler.Patient?.PatientId ?? 0),
                    PatientGuid = _SessionHandler.Patient?.Guid.ToString(),
                    IsNoahPatient = _SessionHandler.Patient?.PatientType == PatientType.Noah,
                    LeftAudiogram = _SessionHandler.LeftAudiogram,
                    RightAudiogram = _SessionHandler.RightAudiogram,
                };
            }
            return patientInfoModel;
        }

        private async Task<DispenserInfoModel> GetDispenserInfoModel()
        {
            // DispenserMessage is always sent as null, and the store id is null when no serialized
            // token is returned.
            DispenserInfoModel dispenserInfoModel = new DispenserInfoModel()
            {
                SessionNotes = _SessionHandler.Notes,
                DispenserMessage = null,
                DispenserStoreID = (await _CloudServices.AuthenticationServices.GetSerializedToken())?.StoreId
            };
            return dispenserInfoModel;
        }

        private FittingModel GetRFTFittingModel()
        {
            // Both ears' fitting blocks and data are collected, whatever SaveSide is.
            FittingModel fittingModel = new FittingModel()
            {
                LeftFittingBlock = _SessionHandler.GetFittingBlock(EarSide.Left),
                RightFittingBlock = _SessionHandler.GetFittingBlock(EarSide.Right),
                LeftFittingData = _SessionHandler.GetFittingData(EarSide.Left),
                RightFittingData = _SessionHandler.GetFittingData(EarSide.Right)
            };
            return fittingModel;
        }

        private async Task<RemoteFineTuningHIModel> GetInstrumentModel(EarSide side)
        {
            RemoteFineTuningHIModel remoteFineTuningHIModel = null;
            var fittingSessionToken = _SessionHandler.GetSessionAuthenticationToken(side);
            // An ear without a session authentication token gets no instrument model, so the
            // package carries null for that side.
            if (fittingSessionToken != null)
            {
                // IsFirstFit is true only in New mode. The RFT and RFU flags come from
                // session-wide checks, not from the ear.
                remoteFineTuningHIModel = new RemoteFineTuningHIModel(fittingSessionToken)
                {
                    SerialNumber = _SessionHandler.GetSerialNumber(side),
                    DeviceName = (_SessionHandler.GetActiveProduct(side) as ActiveProduct).ID,
                    IsRFTEnabled = _SessionHandler.IsRftServiceAllowed(),
                    IsRFUEnabled = _SessionHandler.IsRfuServiceAllowed(),
                    IsFirstFit = _SessionHandler.Mode == FittingMode.New,
                    NetworkAddress = _SessionHandler.GetNetworkAddress(side),
                    OtherNetwworkAddress = _SessionHandler.GetOtherNetworkAddress(side),
                    PowerLevel = _SessionHandler.GetCurrentDeviceConfiguration(side),  
                    FirmwareVersion = await _SessionHandler.GetCrypticFirmwareVersion(side),
                    CDIVersion = _SessionHandler.GetCurrentCDIDisplayVersion(side),
                    FDIVersion = _SessionHandler.GetProductVersion(side),
                    FirmwareUpdateData = _SessionHandler.GetFirmwareUpdateData(side)
                };
                // Receiver serial number and type are filled only when detectable receivers are
                // supported; otherwise they stay at their defaults.
                if (_SessionHandler.IsDetectableReceiverSupported)
                {
                    remoteFineTuningHIModel.ReceiverSerialNumber = _SessionHandler.GetReceiverSerialNumber(side);
                    remoteFineTuningHIModel.ReceiverType = _SessionHandler.GetReceiverType(side);
                }
                // Normal is the default for CROS-capable products; only a CROS fitting with a
                // known transmitter side changes it to Transmitter on that ear and Receiver on the
                // other.
                if (_SessionHandler.GetActiveProduct(side)?.ProductStore?.IsCrosBiCrosSupported == true)
                {
                    remoteFineTuningHIModel.DeviceFittingMode = DeviceFittingMode.Normal;
                    if (_SessionHandler.FittingType == FittingTypes.CROS)
                    {
                        var txSide = _SessionHandler.GetCrosTxSide();
                        if (txSide != EarSide.None)
                        {
                            // For example, with the transmitter on the left, the left model
                            // becomes Transmitter and the right model becomes Receiver.
                            remoteFineTuningHIModel.DeviceFittingMode = side == txSide ? DeviceFittingMode.Transmitter : DeviceFittingMode.Receiver;
                        }
                    }
                }
                else
                {
                    // Products without CROS/BiCROS support are always reported as Normal.
                    remoteFineTuningHIModel.DeviceFittingMode = DeviceFittingMode.Normal;
                }
            }
            return remoteFineTuningHIModel;
        }
        #endregion

        #endregion
    }
}
