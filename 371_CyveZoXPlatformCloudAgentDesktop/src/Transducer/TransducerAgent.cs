/*
 * Exposes transducer lookups and saves as static async methods, each of which creates a
 * TransducerAgentDesktop, awaits one HTTP call and disposes the agent through a using block. The
 * desktop agent's constructor rejects a blank HttpHelperMethods.BaseURI with a BadRequest
 * ServiceException and clears the last stored service response. Requests read the shared
 * CloudAgent._Token.AccessTokenChars at call time, use AuthenticationType.HASH, and pass their
 * result through HttpHelperMethods.ValidateAndThrow. Lookups go out as GETs with string-dictionary
 * parameters, while the save POSTs a raw string payload and reduces the ServiceResponse to a
 * success flag.
 */
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudAgentDesktop.Transducer.Models;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.HardwareExtensions;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.CloudAgentDesktop.Transducer
{
    /// <summary>
    /// Callers use only these methods, since TransducerAgentDesktop is internal.
    /// </summary>
    public static class TransducerAgent
    {
        /// <summary>
        /// Fetches the latest transducer details attached to the provided hearing instruments
        /// </summary>
        /// <param name="hiModelRight">Right Hearing Instrument</param>
        /// <param name="hiModelLeft">Left Hearing Instrument</param>
        /// <returns>Latest transducer details of the respective hearing instruments</returns>
        public static async Task<TransducerDataModelCollection> GetLatestTransducerDetailsByHIAsync(HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft)
        {
            // Overwritten by the awaited result; an exception from the constructor or the request
            // propagates instead of a null return.
            TransducerDataModelCollection transducerCollection = null;
            using (TransducerAgentDesktop agent = new TransducerAgentDesktop())
            {
                transducerCollection = await agent.GetLatestTransducerDetailsByHIAsync(hiModelRight, hiModelLeft);
            }
            return transducerCollection;
        }


        /// <summary>
        /// Looks up one transducer by receiver type and serial number.
        /// </summary>
        public static async Task<TransducerDataModel> GetTransducerDetailsAsync(ReceiverType type, string serialNumber)
        {
            TransducerDataModel transducer = null;
            using (TransducerAgentDesktop agent = new TransducerAgentDesktop())
            {
                transducer = await agent.GetTransducerDetailsAsync(type, serialNumber);
            }
            return transducer;
        }


        /// <summary>
        /// The payload string is posted as is; nothing here builds or checks it.
        /// </summary>
        public static async Task<bool> SaveTransducerDetailsAsync(string payload)
        {
            bool success = false;
            using (TransducerAgentDesktop agent = new TransducerAgentDesktop())
            {
                success = await agent.SaveTransducerDetailsAsync(payload);
            }
            return success;
        }
    }


    /// <summary>
    /// Holds only a disposal flag; its constructor performs the BaseURI check that guards every
    /// public method.
    /// </summary>
    internal class TransducerAgentDesktop : IDisposable
    {
        private bool disposedValue = false;
        public TransducerAgentDesktop()
        {
            // A null, empty or whitespace-only BaseURI throws here, before any request is built.
            if (string.IsNullOrWhiteSpace(HttpHelperMethods.BaseURI))
            {
                throw new ServiceException(HttpStatusCode.BadRequest, "CloudAgent.SetBaseURI method should be called by passing Cloud Service URL before performing any operations");
            }
            HttpHelperMethods.ClearLastServiceResponse();
        }

        /// <summary>
        /// Missing sides are sent as empty strings rather than omitted, so the query always holds
        /// four keys; with hiModelRight set and hiModelLeft null, the right pair comes from the
        /// model and leftHIID and leftBTAddress are empty strings.
        /// </summary>
        internal async Task<TransducerDataModelCollection> GetLatestTransducerDetailsByHIAsync(HearingInstrumentDataModel hiModelRight, HearingInstrumentDataModel hiModelLeft)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            string rightHIID = string.Empty;
            string rightBTAddress = string.Empty;
            string leftHIID = string.Empty;
            string leftBTAddress = string.Empty;
            if (hiModelRight != null)
            {
                rightHIID = hiModelRight.HIID;
                rightBTAddress = hiModelRight.BTAddress;
            }
            if (hiModelLeft != null)
            {
                leftHIID = hiModelLeft.HIID;
                leftBTAddress = hiModelLeft.BTAddress;
            }
            keyValues.Add("rightHIID", rightHIID);
            keyValues.Add("rightBTAddress", rightBTAddress);
            keyValues.Add("leftHIID", leftHIID);
            keyValues.Add("leftBTAddress", leftBTAddress);
            var response = await HttpHelperMethods.GetDataAsync<TransducerDataModelCollection>(CloudAgent._Token.AccessTokenChars, AuthenticationType.HASH, TransducerEndPoints.TransducerByHI, keyValues);
            return HttpHelperMethods.ValidateAndThrow(response);
        }


        internal async Task<TransducerDataModel> GetTransducerDetailsAsync(ReceiverType type, string serialNumber)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            // Enum ToString yields the member name, so a defined ReceiverType is sent by name
            // rather than by number.
            keyValues.Add("type", type.ToString());
            keyValues.Add("serialNumber", serialNumber);
            // Uses the same Transducer path as the POST in SaveTransducerDetailsAsync.
            var response = await HttpHelperMethods.GetDataAsync<TransducerDataModel>(CloudAgent._Token.AccessTokenChars, AuthenticationType.HASH, TransducerEndPoints.Transducer, keyValues);
            return HttpHelperMethods.ValidateAndThrow(response);
        }

        internal async Task<bool> SaveTransducerDetailsAsync(string payload)
        {
            // Sends the string payload as the body and expects a ServiceResponse reply.
            var response = await HttpHelperMethods.PostDataAsync<string, ServiceResponse>(CloudAgent._Token.AccessTokenChars, AuthenticationType.HASH, TransducerEndPoints.Transducer, payload);

            // A null response short-circuits to false before IsSuccess is called.
            return HttpHelperMethods.ValidateAndThrow(response != null && response.IsSuccess());
        }

        /// <summary>
        /// Flips disposedValue once; repeated calls do nothing and no resources are released.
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
