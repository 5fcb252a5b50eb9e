/*
 * Manages a patient's legal consent with a cloud service through an authentication service, which
 * also holds the shared cached consent result. DownloadConsent fetches the latest consent, but
 * only when the user is signed in. SubmitConsent reads the cached consent and takes one of two
 * paths: it registers the patient through CreateConsent, or it updates an existing submitted
 * consent. It then marks the cache as submitted. CreateConsent builds a PatientModel from the
 * local patient and the cached consent, and adds optional clinical fields only when optional
 * consent is given. SubmitConsent and UpdatePatientDetails make no cloud call when CachedConsent
 * is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.CloudAgentDesktop.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.RemoteFineTuning
{
    public class PatientConsentServices : IPatientConsentServices
    {
        /// <summary>
        /// Substring matched against optional consent names to find the analytics opt-in checked in
        /// UpdatePatientModelFields.
        /// </summary>
        private const string ANALYTICS_CONSENT = "chk1";
        private readonly IAuthenticationServices _AuthenticationServices;
        private readonly IStringServiceManager _StringService;
        private readonly ICyveZoLogger _Logger;
        private ConsentResultModel _ConsentModel;

        public PatientConsentServices(IAuthenticationServices authenticationServices, IStringServiceManager stringServiceManager, ICyveZoLogger logger)
        {
            _AuthenticationServices = authenticationServices;
            _StringService = stringServiceManager;
            _Logger = logger;
        }

        public async Task<ConsentResultModel> DownloadConsent(string patientCloudId, string rightHiid, string leftHiid,
            uint lastFittedId, string countryCode, string firstName = null, string lastName = null)
        {
            ConsentResultModel resultModel = null;

            // If the user is not signed in, no cloud call is made and the method returns null.
            var res = await _AuthenticationServices.IsUserSignedIn();

            if (res)
            {
                // StoreId is null when the token is null, and it is passed on unchanged.
                var storeId = (await _AuthenticationServices.GetSerializedToken())?.StoreId;
                var patCloudId = patientCloudId;
                _Logger.Log("StoreId from token:" + storeId, Category.Information);

                try
                {
                    _Logger.Log("Calling _AuthenticationServices to download the Latest Patient Consent",
                        Category.Information);
                    resultModel = await _AuthenticationServices.GetPatientConsentedInfoAsync(patCloudId, storeId,
                        rightHiid, leftHiid, lastFittedId, countryCode, firstName, lastName);
                }
                catch (Exception e)
                {
                    _Logger.Log(e.Message, Category.Error);
                }
                finally
                {
                    _Logger.Log("Back from _AuthenticationServices Consent call", Category.Information);    
                }

                // A result with a null Consent is still returned; it is only logged.
                if (resultModel?.Consent == null)
                {
                    _Logger.Log("Failed to get Consent", Category.Warning);
                }
            }
            else
            {
                _Logger.Log("User must be signed in to download consent.", Category.Information);
            }

            return resultModel;
        }

        public async Task<string> SubmitConsent(string patientCloudId, IPatient patient, HearingInstrumentDataModel rightHi, HearingInstrumentDataModel leftHi)
        {
            // The id is kept as given on the update path, even if the update fails. It is replaced
            // only by CreateConsent's result.
            string patientId = patientCloudId;
            var consentModel = _AuthenticationServices?.CachedConsent;
            if (consentModel != null)
            {
                // A blank cloud id or an Unknown cloud status is handled as a new registration,
                // not an update.
                if (String.IsNullOrWhiteSpace(patientId) || consentModel.CloudStatus == ConsentCloudStatus.Unknown)
                {
                    patientId = await CreateConsent(patientCloudId, patient, rightHi, leftHi).ConfigureAwait(false);

                }
                else if (consentModel.CloudStatus == ConsentCloudStatus.Submitted && consentModel.Status != LegalConsentState.Accepted )
                {
                    // Only a submitted consent that is not yet accepted is moved to Accepted. If
                    // the consent is submitted and already accepted, this branch is skipped and
                    // patientId is returned unchanged.
                    var updatePatientConsent =
                        await _AuthenticationServices.UpdatePatientConsent(patientId, consentModel, ConsentStatus.Accepted).ConfigureAwait(false);
                    if (updatePatientConsent)
                    {
                        await _AuthenticationServices.UpdateConsentOptionalFields(patientCloudId, consentModel.Consent.ConsentID,
                                consentModel.Consent.OptionalConsents).ConfigureAwait(false);
                        // This mutates CachedConsent.PatientModel in place. It must run before
                        // UpdatePatientDetails so that the refreshed values are the ones sent.
                        UpdatePatientModelFields(patientCloudId, patient);
                        await _AuthenticationServices.UpdatePatientDetails(consentModel.PatientModel).ConfigureAwait(false);
                    }
                }
            }
            
            // Example: a blank patientCloudId with a null cache skips both branches and ends here
            // with null. A null id from CreateConsent also ends here.
            if (String.IsNullOrEmpty(patientId))
            {
                _Logger.Log("Submitting Consent failed or Timed Out!", Category.Error);
                return null;
            }

            if (consentModel != null)
            {
                // The cache is marked Submitted whenever an id results, whichever branch ran and
                // whether or not UpdatePatientConsent returned true.
                consentModel.CloudStatus = ConsentCloudStatus.Submitted;
                _AuthenticationServices.CachedConsent = consentModel;
            }
            
            return patientId;

        }
        
        
        /// <summary>
        /// Returns false without any call when the id is blank or no cached patient model exists.
        /// Otherwise it edits the cached model in place and returns the cloud result.
        /// </summary>
        public async Task<bool> UpdatePatientDetails(string patientCloudId, string email, string firstname, string lastname)
        {
            bool success = false;
            var consentResultModel = _AuthenticationServices?.CachedConsent;
            if(!string.IsNullOrWhiteSpace(patientCloudId))
            {
                var patientModel = consentResultModel?.PatientModel;
                
                if (patientModel != null)
                {
                    patientModel.Email = email;
                    patientModel.FirstName = firstname;
                    patientModel.LastName = lastname;
                    var apiResult = await _AuthenticationServices.UpdatePatientDetails(patientModel).ConfigureAwait(true);
                    success = apiResult;
                    if (success)
                    {
                        // patientModel is the same object as the cached one, so these assignments
                        // keep the cache pointing at the edited model.
                        consentResultModel.PatientModel = patientModel;
                        _AuthenticationServices.CachedConsent.PatientModel = patientModel;                        
                    }
                }
            }

            return success;
        }

        private async Task<string> CreateConsent(string patientCloudId, IPatient patient, HearingInstrumentDataModel rightHi, HearingInstrumentDataModel leftHi)
        {
            string consentId = null;
            // Reads the same cached consent twice: once for its Consent and once for the result
            // model that receives the new PatientModel.
            var consentModel = _AuthenticationServices?.CachedConsent?.Consent;
            var consentResultModel = _AuthenticationServices?.CachedConsent;
            if (consentModel != null)
            {
                var storeId = (await _AuthenticationServices.GetSerializedToken())?.StoreId;
                var optionalConsent = consentModel.OptionalConsents;
                // A Denied consent clears OptionalConsents on the cached Consent object itself, so
                // they are not sent with the model.
                consentModel.OptionalConsents = consentModel.Status != ConsentStatus.Denied
                    ? optionalConsent
                    : null;

                    _Logger.Log("Calling _AuthenticationServices to register Patient", Category.Information);
                    var patModel = CreateConsentPatientModel(patientCloudId, patient, storeId, leftHi, rightHi);
                    // The model is stored on the cache before submission. Later
                    // UpdatePatientDetails calls edit this same object.
                    consentResultModel.PatientModel = patModel;
                    var id = await _AuthenticationServices.SubmitPatientConsent(patModel).ConfigureAwait(true);
                    consentId = id;

                    _Logger.Log("Back from _AuthenticationServices to register Patient with consentId:" + consentId,
                        Category.Information);

            }

            // Null when no cached Consent exists; otherwise whatever SubmitPatientConsent
            // returned.
            return consentId;
        }

        private PatientModel CreateConsentPatientModel(string patientCloudId, IPatient patient, string storeId, HearingInstrumentDataModel modelLeft, HearingInstrumentDataModel modelRight)
        {
            var cachedConsent = _AuthenticationServices?.CachedConsent;
            // Null is returned when there is no cached Consent or no local patient.
            if (cachedConsent?.Consent == null ||
                patient == null)
            {
                return null;
            }
            // The email is left out for a Denied consent. The instruments are listed left first,
            // then right.
            var patientModel = new PatientModel
            {
                PatientID = patientCloudId,
                FirstName = patient.FirstName,
                LastName = patient.LastName,
                Email = cachedConsent.Consent?.Status == ConsentStatus.Denied ? null : patient.Email, 
                StoreID = storeId,
                LanguageCode = _StringService.Language,
                Consent = cachedConsent.Consent,
                HearingInstruments = new List<HearingInstrumentDataModel>
                {
                    modelLeft,
                    modelRight
                }
            }; 
            
            // Optional clinical fields need both an Accepted main consent and an accepted optional
            // consent.
            if (cachedConsent.Consent.Status == ConsentStatus.Accepted && IsOptionalConsentAccepted())
            { 
                AddOptionalDataFieldsToPatientModel(patientModel, patient);
            }
            
            return patientModel;
        }

        
        private bool IsOptionalConsentAccepted()
        {
            // True only when OptionalConsents contains Boolean.TrueString. Any null along the
            // chain yields false.
            return _AuthenticationServices?.CachedConsent?.Consent?.OptionalConsents?.Contains(Boolean.TrueString) ?? false;
        }
    
        public void AddOptionalDataFieldsToPatientModel(PatientModel patientModel, IPatient patient)
        {
            if (patientModel == null || patient == null)
            {
                return;
            }
            
            // The birth date's ticks are reused with a zero offset, so the wall-clock value is
            // kept as if it were UTC. A conversion exception leaves DateOfBirth unset.
            if (patient.BirthDate != null)
            {
                try
                {
                    patientModel.DateOfBirth = new DateTimeOffset(patient.BirthDate.Value.Ticks, TimeSpan.Zero);
                }
                catch
                {
                    //intentional do nothing
                }
            }

            // Negative maps to UnKnown, 0 to Male, and any positive value to Female. For example,
            // 2 gives Female.
            patientModel.Gender =
                patient.Gender < 0 ? GenderType.UnKnown : patient.Gender == 0 ? GenderType.Male : GenderType.Female;
            patientModel.WRNLeft = patient.WRNLeft;
            patientModel.WRNRight = patient.WRNRight;
            patientModel.SNRLeft = patient.SNRLeft;
            patientModel.SNRRight = patient.SNRRight;
            patientModel.UserExperienceLevel = patient.ExperienceLevel;
        }

    

        private void UpdatePatientModelFields(string patientCloudId, IPatient patient)
        {
            var patientModel = _AuthenticationServices?.CachedConsent?.PatientModel;
            var consentModel = _AuthenticationServices?.CachedConsent?.Consent;
            if(patientModel != null && patient != null)
            {
                patientModel.PatientID = patientCloudId;
                patientModel.Email = patient.Email;
                patientModel.FirstName = patient.FirstName;
                patientModel.LastName = patient.LastName;
                // Takes the first optional consent whose name contains ANALYTICS_CONSENT. A
                // missing entry or a null value adds no optional fields.
                var optIn = consentModel?.OptionalConsentsList?.FirstOrDefault(x => x.OptionalName.Contains(ANALYTICS_CONSENT));
                if (optIn?.OptionalValue ?? false)
                {
                    AddOptionalDataFieldsToPatientModel(patientModel, patient);
                }
            }
        }
    }
}
