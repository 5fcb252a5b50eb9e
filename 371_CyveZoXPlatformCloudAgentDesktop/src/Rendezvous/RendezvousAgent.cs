/*
 * Exposes rendezvous-service calls as static async methods that each create a short-lived
 * RendezvousAgentDesktop, await one HTTP request through HttpHelperMethods, and return the
 * validated result. The desktop agent's constructor checks that HttpHelperMethods.BaseURI holds a
 * non-blank value and clears the last stored service response, so that check and clear run once
 * per public call. Every request reads the shared CloudAgent._Token.AccessTokenChars and uses
 * AuthenticationType.HASH, so the token must be in place before any method runs. GET calls pass
 * parameters as a string dictionary, POST calls send a model as the body, and boolean results come
 * from ServiceResponse.IsSuccess.
 */
using CyveZo.XPlatform.CloudAgentDesktop.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData.ModelData;
using CyveZo.XPlatform.Helpers;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.CloudAgentDesktop.Rendezvous
{
    /// <summary>
    /// Each method scopes one agent in a using block, so its Dispose runs whether the awaited call
    /// returns or throws.
    /// </summary>
    public static class RendezvousAgent
    {
        /// <summary>
        /// Gets the tele key settings of an account
        /// </summary>
        /// <param name="dataSourceID"></param>
        /// <param name="ParentAccountNumber"></param>
        /// <param name="storeID"></param>
        /// <returns>Tele key settings of the account</returns>
        public static async Task<AccountTeleKeySettings> GetAccountTeleKeySettingsAsync(int dataSourceID, string ParentAccountNumber, string storeID = null)
        {
            // The null start value is always overwritten by the awaited result; if the constructor
            // or the request throws, the exception propagates instead of null being returned.
            AccountTeleKeySettings settings = null;
            using (RendezvousAgentDesktop agent = new RendezvousAgentDesktop())
            {
                settings = await agent.GetAccountTeleKeySettingsAsync(dataSourceID, ParentAccountNumber, storeID);
            }
            return settings;
        }


        /// <summary>
        /// Requests a TA session
        /// </summary>
        /// <param name="sessionRequest"></param>
        /// <returns>Details of the created session</returns>
        public static async Task<TeleAudiologySessionResponse> GetTeleAudiologySessionAsync(TeleAudiologySessionRequest sessionRequest)
        {
            // Same create, await, dispose pattern; a failed BaseURI check surfaces here as a
            // ServiceException before any request is sent.
            TeleAudiologySessionResponse sessionResponse = null;
            using (RendezvousAgentDesktop agent = new RendezvousAgentDesktop())
            {
                sessionResponse = await agent.GetTeleAudiologySessionAsync(sessionRequest);
            }
            return sessionResponse;
        }


        /// <summary>
        /// Reports a TA connection error
        /// </summary>
        /// <param name="sessionError"></param>
        /// <returns>bool indicating success of operation</returns>
        public static async Task<bool> NotifyTeleAudiologyConnectionErrorsAsync(TeleAudiologyConnectionError sessionError)
        {
            // false is only a start value; the returned flag comes from the agent's IsSuccess
            // check.
            bool success = false;
            using (RendezvousAgentDesktop agent = new RendezvousAgentDesktop())
            {
                success = await agent.NotifyTeleAudiologyConnectionErrorsAsync(sessionError);
            }
            return success;
        }


        /// <summary>
        /// Gets the LA status of attached hearing instruments
        /// </summary>
        /// <param name="rightHIID"></param>
        /// <param name="rightBTAddress"></param>
        /// <param name="leftHIID"></param>
        /// <param name="leftBTAddress"></param>
        /// <returns>LA status of the hearing instruments</returns>
        public static async Task<HIDataModelCollection> GetLiveAssistanceStatusAsync(string rightHIID, string rightBTAddress, string leftHIID, string leftBTAddress)
        {
            // Passes all four identifiers straight through; the agent adds each one as a key, null
            // or not.
            HIDataModelCollection hiCollection = null;
            using (RendezvousAgentDesktop agent = new RendezvousAgentDesktop())
            {
                hiCollection = await agent.GetLiveAssistanceStatusAsync(rightHIID, rightBTAddress, leftHIID, leftBTAddress);
            }
            return hiCollection;
        }


        /// <summary>
        /// Saves the LA status of attached hearing instruments
        /// </summary>
        /// <param name="hiCollection"></param>
        /// <returns>bool indicating success of operation</returns>
        public static async Task<bool> SaveLiveAssistanceStatusAsync(HIDataModelCollection hiCollection)
        {
            // Posts the whole collection; the caller learns the outcome only through the returned
            // flag or an exception.
            bool success = false;
            using (RendezvousAgentDesktop agent = new RendezvousAgentDesktop())
            {
                success = await agent.SaveLiveAssistanceStatusAsync(hiCollection);
            }
            return success;
        }


        /// <summary>
        /// Gets status of the current TA session
        /// </summary>
        /// <param name="sessionID"></param>
        /// <returns>Status of the session</returns>
        public static async Task<CyveZo.XPlatform.CloudCommonData.ModelData.TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID, string storeID, HIDataModel rightHI, HIDataModel leftHI)
        {
            // Either HI model may be null; the agent then leaves that side's keys out of the
            // request.
            CyveZo.XPlatform.CloudCommonData.ModelData.TeleAudiologySessionStatus sessionStatus = null;
            using (RendezvousAgentDesktop agent = new RendezvousAgentDesktop())
            {
                sessionStatus = await agent.GetLiveAssistanceSessionStatusAsync(sessionID, storeID, rightHI, leftHI);
            }
            return sessionStatus;
        }
    }

    /// <summary>
    /// Holds no state besides the disposal flag; it runs the BaseURI check in its constructor and
    /// groups the HTTP calls used by the static wrappers.
    /// </summary>
    class RendezvousAgentDesktop : IDisposable
    {
        private const string _DateFormat = "yyyy-MM-ddTHH:mm:ssZ";
        public RendezvousAgentDesktop()
        {
            // IsNullOrWhiteSpace rejects null, empty and blank values alike, so a BaseURI of three
            // spaces throws the same BadRequest ServiceException as null.
            if (string.IsNullOrWhiteSpace(HttpHelperMethods.BaseURI))
            {
                throw new ServiceException(HttpStatusCode.BadRequest, "CloudAgent.SetBaseURI method should be called by passing Cloud Service URL before performing any operations");
            }
            // Runs only after the check passes, so a failed construction leaves the previously
            // stored response in place.
            HttpHelperMethods.ClearLastServiceResponse();
        }

        internal async Task<TeleAudiologySessionResponse> GetTeleAudiologySessionAsync(TeleAudiologySessionRequest sessionRequest)
        {
            // POSTs the request model to the session path and reads the reply as
            // TeleAudiologySessionResponse; the token is read at call time from the shared
            // CloudAgent._Token.
            var response = await HttpHelperMethods.PostDataAsync<TeleAudiologySessionRequest, TeleAudiologySessionResponse>(CloudAgent._Token.AccessTokenChars, AuthenticationType.HASH, RDVEndPoints.TeleAudiologySession, sessionRequest);
            // Whatever ValidateAndThrow returns for the response, including for a null one, is
            // what the caller receives.
            return HttpHelperMethods.ValidateAndThrow(response != null ? response : null);
        }

        internal async Task<bool> NotifyTeleAudiologyConnectionErrorsAsync(TeleAudiologyConnectionError sessionError)
        {
            var response = await HttpHelperMethods.PostDataAsync<TeleAudiologyConnectionError, ServiceResponse>(CloudAgent._Token.AccessTokenChars, AuthenticationType.HASH, RDVEndPoints.TeleAudiologySessionError, sessionError);

            // The && short-circuits, so a null response becomes false without IsSuccess being
            // called; that flag then goes through ValidateAndThrow.
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }

        internal async Task<AccountTeleKeySettings> GetAccountTeleKeySettingsAsync(int dataSourceID,string parentAccountNumber, string storeID = null)
        {
            // dataSourceID is sent as its decimal string, so 42 becomes "42"; StoreID is added
            // even when null, which leaves handling of a null value to GetDataAsync.
            Dictionary<string, string> keyValues = new()
            {
                { "DataSourceID", dataSourceID.ToString() },
                { "ParentAccountNumber", parentAccountNumber },
                { "StoreID", storeID }
            };
            // Uses the rendezvous telekey path, not RestEndPoints.Telekey.
            var response = await HttpHelperMethods.GetDataAsync<AccountTeleKeySettings>(CloudAgent._Token.AccessTokenChars, AuthenticationType.HASH, RDVEndPoints.Telekey, keyValues);
            return HttpHelperMethods.ValidateAndThrow(response);
        }

        internal async Task<HIDataModelCollection> GetLiveAssistanceStatusAsync(string rightHIID, string rightBTAddress, string leftHIID, string leftBTAddress)
        {
            // All four keys are always added, even with null values, unlike
            // GetLiveAssistanceSessionStatusAsync, which omits a side whose model is null.
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            keyValues.Add("rightHIID", rightHIID);
            keyValues.Add("rightBTAddress", rightBTAddress);
            keyValues.Add("leftHIID", leftHIID);
            keyValues.Add("leftBTAddress", leftBTAddress);
            // The same LiveAssistanceStatus path serves this GET and the POST in
            // SaveLiveAssistanceStatusAsync.
            var response = await HttpHelperMethods.GetDataAsync<HIDataModelCollection>(CloudAgent._Token.AccessTokenChars, AuthenticationType.HASH, RDVEndPoints.LiveAssistanceStatus, keyValues);
            return HttpHelperMethods.ValidateAndThrow(response);
        }

        internal async Task<bool> SaveLiveAssistanceStatusAsync(HIDataModelCollection hiCollection)
        {
            var response = await HttpHelperMethods.PostDataAsync<HIDataModelCollection, ServiceResponse>(CloudAgent._Token.AccessTokenChars, AuthenticationType.HASH, RDVEndPoints.LiveAssistanceStatus, hiCollection);
            // As in the error notification, a null response yields false rather than being
            // dereferenced.
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }

        internal async Task<CyveZo.XPlatform.CloudCommonData.ModelData.TeleAudiologySessionStatus> GetLiveAssistanceSessionStatusAsync(string sessionID, string storeID, HIDataModel rightHI, HIDataModel leftHI)
        {
            // Keys here are capitalized, as in RightHIID, unlike the lower camel case keys of
            // GetLiveAssistanceStatusAsync.
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            keyValues.Add("SessionID", sessionID);
            keyValues.Add("StoreID", storeID);
            // Each side's pair is added together or not at all; with rightHI null and leftHI set,
            // the query holds four keys: SessionID, StoreID, LeftHIID and LeftBTAddress.
            if (rightHI != null)
            {
                keyValues.Add("RightHIID", rightHI.HIID);
                keyValues.Add("RightBTAddress", rightHI.BTAddress);
            }
            if (leftHI != null)
            {
                keyValues.Add("LeftHIID", leftHI.HIID);
                keyValues.Add("LeftBTAddress", leftHI.BTAddress);
            }
            // A GET on the same path that GetTeleAudiologySessionAsync POSTs to; the reply type
            // comes from CloudCommonData.ModelData rather than the local models.
            var response = await HttpHelperMethods.GetDataAsync<CyveZo.XPlatform.CloudCommonData.ModelData.TeleAudiologySessionStatus>(CloudAgent._Token.AccessTokenChars, AuthenticationType.HASH, RDVEndPoints.TeleAudiologySession, keyValues);
            return HttpHelperMethods.ValidateAndThrow(response);
        }

        /// <summary>
        /// Set by Dispose(bool), which is also the only code that reads it.
        /// </summary>
        private bool disposedValue = false;
        /// <summary>
        /// Flips disposedValue only the first time, so a repeated Dispose does nothing further; the
        /// class holds no resources to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
