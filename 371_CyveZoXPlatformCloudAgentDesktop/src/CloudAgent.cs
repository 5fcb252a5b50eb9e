/*
 * Static front end for a cloud service. Callers first set a base address, an optional proxy and
 * headers through a SetBaseURI overload or SetRegionSpecificURIAsync, then sign in with
 * LoginAsync, LoginWithPartnerTokenAsync or SetToken. Each service call creates a short-lived
 * CloudAgentDesktop, passes it the shared static address, token, proxy and headers through
 * SetBaseAddress, awaits one agent method and disposes the agent. Tokens are replaced only through
 * SetTokenCore, which disposes the one being replaced. Token changes reported by agents come back
 * through a callback and go out through OnTokenChanged. Dispose releases the stored token and
 * header secrets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.HardwareExtensions;
using System.Net;
using CyveZo.XPlatform.Helpers.Extensions;
using CyveZo.XPlatform.CloudAgentDesktop.Models;
using System.Security;

namespace CyveZo.XPlatform.CloudAgentDesktop
{
    /// <summary>
    /// All configuration lives in static fields, so every caller in the process shares one base
    /// address, token, proxy and header set.
    /// </summary>
    public static class CloudAgent
    {
        /// <summary>
        /// Service root handed to every agent. SetBaseAddress refuses to run while it is null or
        /// blank, so a SetBaseURI overload must run before any service call.
        /// SetRegionSpecificURIAsync sets it too, but only when discovery returns a services entry.
        /// </summary>
        private static string _BaseURI;
        /// <summary>
        /// Maps header names to secret values sent through every agent. A dictionary passed by a
        /// caller is stored by reference, so SetDefaultHeaders adds entries to the caller's own
        /// instance, and Dispose later disposes its values and clears it.
        /// </summary>
        private static IDictionary<string, SecureString> _headers;
        /// <summary>
        /// Current token, replaced only through SetTokenCore, which disposes the token it replaces.
        /// A token handed to this class is therefore owned by it from then on.
        /// </summary>
        internal static SecureToken _Token;
        /// <summary>
        /// Set only when a non-blank proxy address is given, and nothing in this class clears it. A
        /// proxy therefore stays in effect across later SetBaseURI calls that pass none.
        /// </summary>
        private static ProxySettings _ProxySettings;

        /// <summary>
        /// Raised only when an agent reports a new token through its callback. LoginAsync,
        /// LoginWithPartnerTokenAsync and SetToken update the stored token without raising it.
        /// </summary>
        public static event TokenChangedDelegate OnTokenChanged;

        /// <summary>
        /// Assigns, rather than adds to, the agent's static TokenChanged callback. This class
        /// becomes its single receiver, and any handler assigned to it earlier is replaced.
        /// </summary>
        static CloudAgent()
        {
            CloudAgentDesktop.TokenChanged = CloudAgentDesktop_OnTokenChanged;
        }

        /// <summary>
        /// Keeps any header dictionary and proxy from earlier calls. Only the address and
        /// subscription key change, and the default headers are added if they are absent.
        /// </summary>
        public static void SetBaseURI(string baseAddress, SecureString subscriptionKey)
        {
            _BaseURI = baseAddress;
            SetDefaultHeaders(subscriptionKey);
        }

        /// <summary>
        /// The given dictionary replaces the stored one entirely, and defaults and the key are then
        /// added to it. A null argument makes SetDefaultHeaders start a new empty map.
        /// </summary>
        public static void SetBaseURI(string baseAddress, IDictionary<string, SecureString> headers, SecureString subscriptionKey)
        {
            _BaseURI = baseAddress;
            _headers = headers;
            SetDefaultHeaders(subscriptionKey);
        }

        /// <summary>
        /// A null or blank proxyURI leaves the earlier proxy setting in place rather than removing
        /// it. The stored headers are kept as they are.
        /// </summary>
        public static void SetBaseURI(string baseAddress, string proxyURI, ICredentials proxyCredentials,SecureString subscriptionKey)
        {
            _BaseURI = baseAddress;

            if (!string.IsNullOrWhiteSpace(proxyURI))
            {
                _ProxySettings = new ProxySettings(proxyURI);
                _ProxySettings.Credentials = proxyCredentials;
            }

            SetDefaultHeaders(subscriptionKey);
        }

        public static void SetBaseURI(string baseAddress, string proxyURI, ICredentials proxyCredentials, IDictionary<string, SecureString> headers, SecureString subscriptionKey)
        {
            // This call sets the address and proxy and fills defaults into the old dictionary. The
            // headers argument then replaces that dictionary, so SetDefaultHeaders must run again
            // to give the new map its version entries and subscription key.
            SetBaseURI(baseAddress, proxyURI, proxyCredentials, subscriptionKey);
            _headers = headers;
            SetDefaultHeaders(subscriptionKey);
        }

        /// <summary>
        /// Discovery does not need a base URI, so this can be the first configuration call. A found
        /// services entry goes through the full SetBaseURI overload. That overload replaces the
        /// stored headers with the headers argument even when it is null, which drops custom
        /// headers set earlier. The proxy is kept when proxyURI is blank.
        /// </summary>
        public static async Task<IXDETOREndpoints> SetRegionSpecificURIAsync(string countryCode, SecureString subscriptionKey, 
            string proxyURI = null, ICredentials proxyCredentials = null, IDictionary<string,
            SecureString> headers = null, string discoveryURL = null, string apiVersion = null, string environment = null)
        {
            IXDETOREndpoints endpoint = await GetLatestRegionalEndpoint(discoveryURL, countryCode, apiVersion, environment);
            // Only the "urn:ixdetor:services" entry becomes the base URI. When it is missing or
            // blank, the current base URI and headers are left unchanged, but the endpoints are
            // still returned to the caller.
            var serviceEndpoint = endpoint?.ServiceEndpoints?.FirstOrDefault(a => a.EndpointName.Equals("urn:ixdetor:services", StringComparison.OrdinalIgnoreCase));
            if (!(string.IsNullOrWhiteSpace(serviceEndpoint?.EndpointUrl)))
                SetBaseURI(serviceEndpoint.EndpointUrl, proxyURI, proxyCredentials, headers, subscriptionKey);
            return endpoint;
        }

        /// <summary>
        /// Returns the filtered discovery result without changing the base URI, headers, proxy or
        /// token.
        /// </summary>
        public static Task<IXDETOREndpoints> GetRegionSpecificURIAsync(string countryCode, string discoveryURL = null, string apiVersion = null, string environment = null)
        {
            return GetLatestRegionalEndpoint(discoveryURL, countryCode, apiVersion, environment);
        }

        /// <summary>
        /// Uses its own agent without calling SetBaseAddress, so none of the stored address, token
        /// or headers is applied to the discovery call. It builds a new result that copies country,
        /// environment and validity from the discovery data. The result keeps at most one endpoint
        /// for each of the three recognised names and drops entries with any other name.
        /// </summary>
        private async static Task<IXDETOREndpoints> GetLatestRegionalEndpoint(string discoveryURL, string countryCode, string apiVersion, string environment)
        {
            IXDETOREndpoints endpoints = null;

            // The agent is disposed once the discovery call and the filtering below have finished,
            // or if either throws.
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                IXDETOREndpoints regionalEndpoints = await agent.GetCountrySpecificEndpointsAsync(discoveryURL, countryCode, environment, apiVersion);
                ServiceEndpoint queriedItem = null;

                // When the discovery call returns nothing or no service endpoints, null is
                // returned rather than an empty IXDETOREndpoints.
                if (regionalEndpoints?.ServiceEndpoints?.Count > 0)
                {
                    // Ordering by DeprecationDate with the default comparer puts entries without a
                    // date first. Index 0 is therefore undated whenever any undated entry of that
                    // name exists.
                    var servicesEndpoints = regionalEndpoints.ServiceEndpoints.Where(a => a.EndpointName.Equals("urn:ixdetor:services", StringComparison.OrdinalIgnoreCase)).OrderBy(b => b.DeprecationDate).ToList();
                    var portalEndpoints = regionalEndpoints.ServiceEndpoints.Where(a => a.EndpointName.Equals("urn:ixdetor:portal", StringComparison.OrdinalIgnoreCase)).OrderBy(b => b.DeprecationDate).ToList();
                    var dataAPIEndpoints = regionalEndpoints.ServiceEndpoints.Where(a => a.EndpointName.Equals("urn:jallerix:dataapi", StringComparison.OrdinalIgnoreCase)).OrderBy(b => b.DeprecationDate).ToList();

                    // ServiceEndpoints starts empty, so a kind missing from discovery is simply
                    // absent. The result can hold zero to three entries.
                    endpoints = new IXDETOREndpoints { CountryCode = regionalEndpoints.CountryCode, Environment = regionalEndpoints.Environment, ValidUntil = regionalEndpoints.ValidUntil, ServiceEndpoints = new List<ServiceEndpoint>() };

                    if (servicesEndpoints.Count > 0)
                    {
                        // An undated entry wins. If every entry carries a deprecation date, the
                        // last one, which has the latest date, is chosen. Example: entries dated
                        // D1 and D2, with D1 earlier, select the D2 entry; one undated entry plus
                        // one dated D1 selects the undated one. Among several undated entries the
                        // first in discovery order is chosen, because OrderBy keeps the original
                        // order for ties.
                        queriedItem = servicesEndpoints[0].DeprecationDate == null ? servicesEndpoints[0] : servicesEndpoints[servicesEndpoints.Count - 1];
                        endpoints.ServiceEndpoints.Add(queriedItem);
                    }

                    if (portalEndpoints.Count > 0)
                    {
                        // Same selection rule as for the services entry, applied to the portal
                        // entries.
                        endpoints.ServiceEndpoints.Add(portalEndpoints[0].DeprecationDate == null ? portalEndpoints[0] : portalEndpoints[portalEndpoints.Count - 1]);
                    }

                    if (dataAPIEndpoints.Count > 0)
                    {
                        // Same selection rule again, for the data API entries.
                        endpoints.ServiceEndpoints.Add(dataAPIEndpoints[0].DeprecationDate == null ? dataAPIEndpoints[0] : dataAPIEndpoints[dataAPIEndpoints.Count - 1]);
                    }

                }
            }

            // Null when discovery returned null, had a null endpoint list, or had an empty one.
            return endpoints;
        }

        /// <summary>
        /// The base address check runs before the login request, so calling this before SetBaseURI
        /// throws ServiceException and sends nothing. The method returns the stored token. If
        /// SetTokenCore judges the new token equal to the current one, that is the earlier
        /// instance, not the one the agent returned. A null from the agent disposes the old token
        /// and returns null.
        /// </summary>
        public async static Task<SecureToken> LoginAsync(string username, SecureString password)
        {
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                SetTokenCore(await agent.LoginAsync(username, password));
            }

            return _Token;
        }

        /// <summary>
        /// Same flow as LoginAsync, with the partner token passed to the agent unchanged.
        /// </summary>
        public async static Task<SecureToken> LoginWithPartnerTokenAsync(SecureString partnerToken)
        {
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                SetTokenCore(await agent.LoginWithPartnerTokenAsync(partnerToken));
            }                

            return _Token;
        }

        /// <summary>
        /// The token is stored before the address check. If no base URI is set, the token is kept
        /// and ServiceException is still thrown. The agent here is disposed at once; it exists only
        /// so SetBaseAddress runs.
        /// </summary>
        public static void SetToken(SecureToken token)
        {
            SetTokenCore(token);

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
            }
        }

        /// <summary>
        /// Pattern shared by the remaining calls: a new agent per call, set up from the current
        /// static state and disposed when the awaited call finishes or throws. Exceptions from the
        /// agent reach the caller unchanged. The null default is returned only if the agent itself
        /// returns null.
        /// </summary>
        public async static Task<List<RemoteServiceRequestDataModel>> GetAllRemoteServiceRequestsAsync()
        {
            List<RemoteServiceRequestDataModel> rsrs = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                rsrs = await agent.GetAllRemoteServiceRequestsAsync();
            }

            return rsrs;
        }

        public async static Task<List<RemoteServiceRequestDataModel>> GetAllRemoteServiceRequestsAsync(DateTimeOffset fromDate, DateTimeOffset toDate)
        {
            List<RemoteServiceRequestDataModel> rsrs = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                // RSRStatus.Undefined is passed as the status filter. The three-argument overload
                // below lets the caller choose the status instead.
                rsrs = await agent.GetAllRemoteServiceRequestsAsync(fromDate, toDate, RSRStatus.Undefined);
            }

            return rsrs;
        }

        public async static Task<List<RemoteServiceRequestDataModel>> GetAllRemoteServiceRequestsAsync(DateTimeOffset fromDate, DateTimeOffset toDate, RSRStatus rsrStatus)
        {
            List<RemoteServiceRequestDataModel> rsrs = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                rsrs = await agent.GetAllRemoteServiceRequestsAsync(fromDate, toDate, rsrStatus);
            }

            return rsrs;
        }

        public async static Task<RemoteServiceRequestDataModel> GetRemoteServiceRequestDetailAsync(string rsrId, RemotePackageDataTypeRSR? rsrType = null)
        {
            RemoteServiceRequestDataModel rsrModel = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                // A null rsrType is passed on as null rather than replaced with a default.
                rsrModel = await agent.GetRemoteServiceRequestDetailAsync(rsrId, rsrType);
            }

            return rsrModel;
        }

        public async static Task<List<RemoteServiceRequestDataModel>> GetAllRemoteServiceRequestsForGivenHIsAsync(string patientID, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft)
        {
            List<RemoteServiceRequestDataModel> rsrs = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                // Uses the same agent method as GetAllRemoteServiceRequestsForPatient, but adds
                // the right and left instrument arguments.
                rsrs = await agent.GetAllRemoteServiceRequestsForPatientAsync(patientID, hiRight, hiLeft);
            }

            return rsrs;
        }

        public async static Task<List<RemoteServiceRequestDataModel>> GetAllRemoteServiceRequestsForPatient(string patientID)
        {
            List<RemoteServiceRequestDataModel> rsrs = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                rsrs = await agent.GetAllRemoteServiceRequestsForPatientAsync(patientID);
            }

            return rsrs;
        }

        public async static Task<bool> UpdateRemoteServiceRequestStatusAsync(RemoteServiceRequestDataModel rsrInfo)
        {
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                // Returning from inside the using block still disposes the agent, and only after
                // the awaited call has completed.
                return await agent.UpdateRemoteServiceRequestStatusAsync(rsrInfo);
            }
        }

        public async static Task<List<ADLDataModel>> GetADLListForGivenDateRangeAsync(HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft, DateTimeOffset from, DateTimeOffset to, string PatientID = null)
        {
            List<ADLDataModel> adls = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                // The from and to bounds are passed on unchanged. PatientID is optional and goes
                // to the agent as null when omitted.
                adls = await agent.GetADLListForGivenDateRangeAsync(hiRight, hiLeft, from, to, PatientID);
            }

            return adls;
        }

        public async static Task<List<ADLDataModel>> GetADLListForCountAsync(HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft, int count, string PatientID = null)
        {
            List<ADLDataModel> adls = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                adls = await agent.GetADLListForCountAsync(hiRight, hiLeft, count, PatientID);
            }

            return adls;
        }

        public async static Task<ADLDataModel> GetADLDetailsAsync(string id)
        {
            ADLDataModel adl = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                adl = await agent.GetADLDetailsAsync(id);
            }

            return adl;
        }

        public async static Task<bool> IsRemoteOptimizationServiceAvailableAsync()
        {
            bool IsAvilable = false;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                IsAvilable = await agent.IsRemoteOptimizationServiceAvailableAsync();
            }

            return IsAvilable;
        }

        public async static Task<bool> CanPerformRemoteOptimizationServiceOnGivenHIAsync(HearingInstrumentDataModel hiData)
        {
            bool CanPerform = false;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                CanPerform = await agent.CanPerformRemoteOptimizationServiceOnGivenHIAsync(hiData);
            }

            return CanPerform;
        }

        public async static Task<bool> UpdateHIRFTIndicator(string HIID, string BTAddress, bool RFTInd, string PatientID)
        {
            bool status = false;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                status = await agent.UpdateHIRFTIndicator(HIID, BTAddress, RFTInd, PatientID);
            }

            return status;
        }

        public async static Task<bool> UpdateHIRFUIndicator(string HIID, string BTAddress, bool RFUInd, string PatientID)
        {
            bool status = false;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                status = await agent.UpdateHIRFUIndicator(HIID, BTAddress, RFUInd, PatientID);
            }

            return status;
        }

        public async static Task<HearingInstrumentDataModelCollection> GetHIDetailsAsync(string rightHIID = null, string rightBTAddress = null, string leftHIID = null, string leftBTAddress = null)
        {
            HearingInstrumentDataModelCollection collection = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);                
                collection = await agent.GetHIDetailsAsync(rightHIID, rightBTAddress, leftHIID, leftBTAddress);
            }

            return collection;
        }

        public async static Task<RemoteFittingSessionKeys> GetRftSessionKeysAsync(string patientID, uint lastFittedId, HearingInstrumentSecurityDataModel rightHISecurityInfo, HearingInstrumentSecurityDataModel leftHiSecurityInfo)
        {
            RemoteFittingSessionKeys key = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                key = await agent.GetRftSessionKeysAsync(patientID, lastFittedId, rightHISecurityInfo, leftHiSecurityInfo);
            }

            return key;
        }

        public async static Task<string> UploadRemoteFineTuningPackageAsync(string packageContent)
        {
            string rftID = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                // Returns the identifier the agent reports for the uploaded package, or null when
                // the agent returns null.
                rftID = await agent.UploadRemoteFineTuningPackageAsync(packageContent);
            }

            return rftID;                     
        }
        public async static Task<DeviceFittingModeModel> GetLastDeviceFittingMode(string patientID, string hearingInstrumentID)
        {
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                return await agent.GetLastDeviceFittingMode(patientID, hearingInstrumentID);
            }
        }

        public async static Task<bool> UpdateRemoteFineTuningStatusAsync(string rftID, RFTStatus status, string patientNotes)
        {
            bool iStatus = false;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                iStatus = await agent.UpdateRemoteFineTuningStatusAsync(rftID, status, patientNotes);
            }

            return iStatus;
        }

        public async static Task<List<RemoteFineTuningDataModel>> GetAllRemoteFineTuningDataForHisAsync(string patientID, HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft)
        {
            List<RemoteFineTuningDataModel> rftData = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                rftData = await agent.GetAllRemoteFineTuningDataForHisAsync(patientID, hiRight, hiLeft);
            }

            return rftData;
        }

        public async static Task<List<RemoteFineTuningDataModel>> GetAllRemoteFineTuningDataForPatient(string patientID)
        {
            List<RemoteFineTuningDataModel> rftData = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                rftData = await agent.GetAllRemoteFineTuningDataForPatientAsync(patientID);
            }

            return rftData;
        }

        public async static Task<StoreCollection> GetStoreListAsync()
        {
            StoreCollection stores = null;
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                stores = await agent.GetStoreListAsync();
            }

            return stores;
        }

        public async static Task<ConsentCollection> GetAllConsentsAsync(string storeID)
        {
            ConsentCollection consentList = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                consentList = await agent.GetAllConsentsAsync(storeID);
            }

            return consentList;
        }

        public async static Task<ConsentModel> GetLatestConsentAsync(string language, string storeID)
        {
            ConsentModel consent = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                consent = await agent.GetLatestConsentAsync(language, storeID);
            }

            return consent;
        }

        public async static Task<PatientModel> GetPatientConsentStatusDetails(string HIID, uint LastFittedID, string StoreID, string HCPUserID)
        {
            // The new PatientModel is replaced by the agent's result. A null from the agent
            // therefore yields null, not an empty model.
            PatientModel patientModel = new PatientModel();

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                patientModel = await agent.GetPatientConsentStatusDetails(HIID, LastFittedID, StoreID, HCPUserID);
            }

            return patientModel;
        }

        public async static Task<PatientModel> GetPatientConsentedInfoAsync(string patientID, string storeID)
        {
            PatientModel patient = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                patient = await agent.GetPatientConsentedInfoAsync(patientID, storeID);
            }

            return patient;
        }

        public async static Task<PatientModel> GetPatientConsentStatusAsync(string patientID, string storeID)
        {
            PatientModel patient = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                patient = await agent.GetPatientConsentStatusAsync(patientID, storeID);
            }

            return patient;
        }

        /// <summary>
        /// Only the PatientID of the model the agent returns reaches the caller. A null model gives
        /// a null identifier.
        /// </summary>
        public async static Task<string> SubmitPatientConsent(PatientModel patient)
        {
            PatientModel patientId = null;
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                patientId = await agent.SubmitPatientConsent(patient);
            }

            return patientId?.PatientID;
        }

        [Obsolete("Please use new overloaded version of this method.")]
        public async static Task<bool> UpdatePatientConsent(string patientID, string consentID, ConsentStatus status)
        {
            bool iStatus = false;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                iStatus = await agent.UpdatePatientConsent(patientID, consentID, status);
            }

            return iStatus;
        }

        public async static Task<bool> UpdatePatientConsent(PatientModel patient)
        {
            bool iStatus = false;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                iStatus = await agent.UpdatePatientConsent(patient);
            }

            return iStatus;
        }

        public async static Task<bool> UpdateOptionalConsentsAsync(string patientID, string consentID, string optionalConsents)
        {
            bool iStatus = false;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                iStatus = await agent.UpdateOptionalConsents(patientID, consentID, optionalConsents);
            }

            return iStatus;
        }

        public async static Task<ConsentModel> GetPreConsentDetails(string rightHIID, string leftHIID, string countryCode, string stateCode = null)
        {
            // As in GetPatientConsentStatusDetails, the new instance is overwritten by the agent's
            // result, so a null result is passed through.
            ConsentModel preConsent = new ConsentModel();

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                preConsent = await agent.GetPreConsentAsync(rightHIID, leftHIID, countryCode, stateCode);
            }

            return preConsent;
        }

        public async static Task<RFUReleaseNotesDataModel> GetRFUReleaseNotesAsync(string languageCode, int firmwareID)
        {
            RFUReleaseNotesDataModel releaseNotes = null;
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                releaseNotes = await agent.GetRFUReleaseNotesAsync(languageCode, firmwareID);
            }

            return releaseNotes;
        }

        public async static Task<List<RemoteFirmwareUpdateDataModel>> GetRFUHIStatusAsync(HearingInstrumentDataModel hiRight, HearingInstrumentDataModel hiLeft)
        {
            // The empty list is overwritten by the agent's result; it is not returned when the
            // agent yields null.
            List<RemoteFirmwareUpdateDataModel> hiStatus = new List<RemoteFirmwareUpdateDataModel>();
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                hiStatus = await agent.GetRFUHIStatusAsync(hiRight, hiLeft);
            }

            return hiStatus;
        }

        public async static Task<List<FirmwareModel>> GetAllReleasedFirmwaresAsync(DateTimeOffset releaseDate)
        {
            // As above, the agent's result replaces the empty list, null included.
            List<FirmwareModel> firmWares = new List<FirmwareModel>();
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                firmWares = await agent.GetAllReleasedFirmwaresAsync(releaseDate);
            }

            return firmWares;
        }

        public async static Task<RemoteFirmwareUpdateDataModel> DownloadRFUAsync(string RFUID)
        {
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                return await agent.DownloadRFUAsync(RFUID);
            }
        }

        public async static Task<List<RemoteFirmwareUpdateDataModel>> GetRFUListAsync(string PatientID, HearingInstrumentDataModel hiRight = null, HearingInstrumentDataModel hiLeft = null)
        {
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                return await agent.GetRFUListAsync(PatientID, hiRight, hiLeft);
            }
        }

        public async static Task<bool> IsRemoteFirmwareUpdateServiceAvailableAsync()
        {
            bool IsAvilable = false;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                IsAvilable = await agent.IsRemoteFirmwareUpdateServiceAvailableAsync();
            }

            return IsAvilable;
        }

        public async static Task<bool> CanPerformRemoteFirmwareUpdateOnGivenHIAsync(HearingInstrumentDataModel hiData)
        {
            bool CanPerform = false;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                CanPerform = await agent.CanPerformRemoteFirmwareUpdateOnGivenHIAsync(hiData);
            }

            return CanPerform;
        }

        public async static Task<FirmwareCollection> GetFirmwareNames(byte brandId, string countryCode)
        {
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                return await agent.GetFirmwareNames(brandId, countryCode);
            }
        }

        public async static Task<FirmwareFile> GetFirmwareFile(string fileName)
        {
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                return await agent.GetFirmwareFile(fileName);
            }
        }

        public async static Task<bool> UpdatePatientDetailsAsync(PatientModel patient)
        {
            bool i = false;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                i = await agent.UpdatePatientDetailsAsync(patient);
            }

            return i;
        }

        public async static Task<CallanoPairingInfoModel> GetCallanoPairingInformation(HearingInstrumentDataModel hiModelData)
        {
            CallanoPairingInfoModel pairingInfo = null;
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                pairingInfo = await agent.GetCallanoPairingInformation(hiModelData);
            }

            return pairingInfo;
        }

        public async static Task<List<JALLERIXApplicationProduct>> GetAllFittingSoftwareProductsAsync()
        {
            List<JALLERIXApplicationProduct> products = null;
            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                products = await agent.GetAllFittingSoftwareProductsAsync();
            }

            return products;
        }

        public async static Task<bool> UpdateFittingRatingVisibilityAsync(string RftID, VisibilityStatus status)
        {
            bool b = false;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                b = await agent.UpdateFittingRatingVisibilityAsync(RftID, status);
            }

            return b;
        }

        public async static Task<RemoteFineTuningRatingsModel> GetFittingRatingAsync(string rftId)
        {
            RemoteFineTuningRatingsModel rating = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                rating = await agent.GetFittingRatingAsync(rftId);
            }

            return rating;
        }

        public async static Task<TeleKey> GetTelekeyInfoAsync(string storeID, HearingInstrumentDataModel hiModel, string patientID = null)
        {

            TeleKey key = null;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                key = await agent.GetTelekeyInfoAsync(storeID, hiModel, patientID);
            }

            return key;
        }

        public async static Task<bool> DeleteTestRemoteFinetuningData(string rightHIID, string leftHIID)
        {
            bool isSuccess = false;

            using (CloudAgentDesktop agent = new CloudAgentDesktop())
            {
                SetBaseAddress(agent);
                isSuccess = await agent.DeleteTestRemoteFinetuningData(rightHIID, leftHIID);
            }

            return isSuccess;
        }

        /// <summary>
        /// Throws before touching the agent when no base URI is set. Callers run this inside their
        /// using block, so the agent is still disposed on that path. Token, proxy and headers are
        /// read at call time, so a login or SetBaseURI made between two service calls applies to
        /// the later call. A null agent is skipped without error.
        /// </summary>
        private static void SetBaseAddress(CloudAgentDesktop agent)
        {
            if (string.IsNullOrWhiteSpace(_BaseURI))
            {
                throw new ServiceException(HttpStatusCode.BadRequest, "SetBaseURI method should be called by passing Cloud Service URL before performing any operations", null, null);
            }

            agent?.SetBaseURI(_BaseURI, _Token, _ProxySettings, _headers);            
        }

        /// <summary>
        /// Stores the token first and then notifies subscribers, so a handler that reads _Token
        /// sees the new value.
        /// </summary>
        private static void CloudAgentDesktop_OnTokenChanged(SecureToken token)
        {
            SetTokenCore(token);
            OnTokenChanged?.Invoke(token);
        }

        /// <summary>
        /// Disposes the stored token and every header value, including the caller's subscription
        /// key and any values in a dictionary the caller passed in, then empties that dictionary.
        /// The base URI and proxy remain, so service calls still pass the address check but carry
        /// no token and no headers. Any SetBaseURI overload refills the default headers and key.
        /// HttpHelperMethods.Dispose is called last.
        /// </summary>
        public static void Dispose()
        {
            SetTokenCore(null);
            if (_headers != null)
            {
                foreach (var kvp in _headers)
                {
                    kvp.Value?.Dispose();
                }

                _headers.Clear();
            }
            
            HttpHelperMethods.Dispose();
        }

        /// <summary>
        /// Disposal happens only when the new token is judged different. Passing the current
        /// instance again keeps it alive, and passing null disposes the current token and clears
        /// the field. When an equal but distinct token is passed, the stored one is kept, and the
        /// passed one is neither stored nor disposed.
        /// </summary>
        private static void SetTokenCore(SecureToken token)
        {
            /* Because of Id in token there is a chance that equals will fail or does not compare all required properties. */
            if (_Token?.Equals(token) != true)
            {
                _Token?.Dispose();

                _Token = token;
            }
        }

        /// <summary>
        /// The version entries are added only when missing, so values already in a caller's
        /// dictionary win. The subscription key is always written, and a null key is stored as a
        /// null value, which Dispose skips. Key lookup uses exact, case-sensitive string
        /// comparison.
        /// </summary>
        private static void SetDefaultHeaders(SecureString subscriptionKey)
        {
            if (_headers == null)
            {
                _headers = new Dictionary<string, SecureString>(); 
            }

            if (!_headers.Keys.Any(a => a == "Client_Version"))
            {
                // A new SecureString is created for the value. Dispose later disposes it along
                // with the other header values.
                _headers.Add("Client_Version", "JALLERIX_3.2".ToSecureString());
            }

            if (!_headers.Keys.Any(a => a == "X-GN-API-Version"))
            {
                _headers.Add("X-GN-API-Version", "2020-02-01".ToSecureString());
            }

            // The indexer replaces any earlier key value; the SecureString it replaces is not
            // disposed by this step.
            _headers["X-GN-Subscription-Key"] = subscriptionKey;
        }
    }
}
