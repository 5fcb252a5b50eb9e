/*
 * Wraps a web API whose paths are built from brand, market and version under "api/jallerix/",
 * calling the static HttpHelper to list updates, check obsolescence, download an update, post
 * update events and read feature flags and their version. Initialize must run before the other
 * calls: it stores the logger and passes the base address, proxy, headers and HttpClient to
 * HttpHelper, and that configuration stays with HttpHelper rather than with this worker. Each
 * query validates the ApiResult and then converts its Data into a typed value. When Success is
 * false, the query logs the error and returns a default: false, an empty string or an empty
 * collection.
 */
using DRANOZA.DevOps.Common.API;
using DRANOZA.DevOps.Common.API.Constants;
using DRANOZA.DevOps.Common.API.Helpers;
using DRANOZA.DevOps.Common.API.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.IO;
using DRANOZA.DevOps.Agents.JALLERIX.Models;

namespace DRANOZA.DevOps.Agents.JALLERIX
{
    // Handles all communications with the DevOps API
    internal class JALLERIXAgentWorker : IDisposable
    {
        /// <summary>
        /// Set by the first Dispose(bool) call so that its body runs only once.
        /// </summary>
        bool disposedValue;
        /// <summary>
        /// Assigned only in Initialize; every log call uses "?." so nothing is logged before
        /// Initialize.
        /// </summary>
        ILogger                     _Logger;

        /// <summary>
        /// Only sets the flag; the worker holds no resource of its own to release here.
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
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        public JALLERIXAgentWorker()
        {
            HttpHelper.ClearLastAgentApiResponse();
        }
        /// <summary>
        /// Initialize calls SetBaseURI again, this time with the proxy and headers.
        /// </summary>
        public JALLERIXAgentWorker(string baseURI) 
        {
            HttpHelper.ClearLastAgentApiResponse();

            HttpHelper.SetBaseURI(baseURI);
        }
        // helper to setup RestAPI helper for exception handling
        internal void Initialize(string baseURI, AgentProxySettings proxyDetails, IDictionary<string, string> headers, HttpClient httpClient, ILogger logger)
        {
            _Logger = logger;

            // NEVER save proxy settings to a config file. API access and proxy settings should always
            // be read from Environment or a secured KeyVault; implement encryption and decryption storage
            // only if absolutely necessary; current impmentation is for references only and not for production.
            
            // the BaseURI, proxyDetails and headers will be cached by apiHttpHelper
            HttpHelper.SetBaseURI(baseURI, proxyDetails, headers);

            // The client is handed over first and then changed below, so later changes apply to
            // this same object.
            HttpHelper.SetHttpClient(httpClient);

            // override the created httpclient baseaddress if not specified
            if (httpClient.BaseAddress == null)
            {
                // A BaseAddress already set by the caller takes precedence over baseURI; new Uri
                // throws UriFormatException for a relative or malformed string.
                httpClient.BaseAddress = new Uri(baseURI);
            }

            // override the supplied headers if any
            if (headers != null && headers.Any())
            {
                // A non-empty headers map replaces every existing default header, including ones
                // it does not name; a null or empty map leaves the client's headers as they were.
                if (httpClient.DefaultRequestHeaders.Any())
                {
                    httpClient.DefaultRequestHeaders.Clear();
                }
                foreach (var header in headers)
                {
                    // Entries with a blank name or value are skipped rather than added empty.
                    if (string.IsNullOrWhiteSpace(header.Key) || string.IsNullOrWhiteSpace(header.Value))
                    {
                        continue;
                    }
                    // Add validates the name, so a content header such as Content-Type throws
                    // InvalidOperationException here.
                    httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                }
            }
        }
        internal async Task<List<UpdateInfo>> GetAllUpdatesAsync(string brand, string market, string version)
        {
            // The plain JALLERIX listing uses data version "0".
            return await GetAllUpdatesByTypeAsync(brand, market, version, UpdateType.Web, "0");
        }
        internal async Task<bool> IsObsoleteAsync(string brand, string market, string version)
        {
            // The segments are inserted unescaped. For example, brand "B", market "M" and version
            // "1.2" give "api/jallerix/B/M/1.2/updates/isobsolete". A segment containing "/" would
            // change the path.
            var ct = $"api/jallerix/{brand}/{market}/{version}/updates/isobsolete";

            // Stays false when the API reports failure.
            bool hasUpdateObsoleted = false;

            // Arguments are the path, null, an empty string, no authentication and a timeout
            // argument of 60.
            var res = await HttpHelper.GetDataAsync<ApiResult>(ct, null, "", HttpHelper.AuthenticationType.None, 60);

            // Validation happens before any member of res is read below.
            HttpHelper.ValidateAndThrow(res ?? null);

            if (res.Success)
            {
                _Logger?.Log("Api success", Category.Debug);
                // A Data value that is not a boolean makes this cast throw instead of returning
                // false.
                hasUpdateObsoleted = (bool)res.Data;
            }
            else
            {
                _Logger?.Log("Api failed: " + res.ErrorMessage, Category.Debug);
            }

            return hasUpdateObsoleted;
        }
        internal async Task<DownloadInfo> GetUpdateDownloadAsync(string brand, string market, string version, string scheduleId, IProgress<float> progress, System.Threading.CancellationToken ct)
        {
            // Same fixed type and data version as GetAllUpdatesAsync, so the path ends in
            // ".../Web/0".
            return await GetUpdateDownloadByTypeAsync(brand, market, version, scheduleId, UpdateType.Web, "0",progress, ct);
        }
        internal async Task<DownloadInfo> GetUpdateDownloadByTypeAsync(string brand, string market, string version, string scheduleId, UpdateType type, string dataVersion, IProgress<float> progress, System.Threading.CancellationToken ct)
        {
            // An enum value is written into the URL by its name. For example, scheduleId "7" with
            // Web and "0" ends in ".../updates/download/7/Web/0".
            DownloadInfo downloadInfo = await HttpHelper.GetDownloadAsync($"api/jallerix/{brand}/{market}/{version}/updates/download/{scheduleId}/{type}/{dataVersion}", progress, ct, _Logger);

            // Only the first matching condition is logged, checked in this order: cancelled,
            // unhandled error, missing file name, file not on disk. The DownloadInfo is returned
            // in every case, so callers must check these fields themselves.
            if (downloadInfo.DownloadCancelled)
            {
                _Logger?.Log("Download was cancelled.", Category.Debug);
            }
            else if (downloadInfo.DownloadUnhandledError?.Any() == true)
            {
                _Logger?.Log("Download Unhandled Exception: " + downloadInfo.DownloadError.ToString() + ": " + downloadInfo.DownloadUnhandledError, Category.Exception);
            }
            else if (string.IsNullOrEmpty(downloadInfo.LocalFileName))
            {
                _Logger?.Log("No download filename.", Category.Info);
            }
            else if (!File.Exists(downloadInfo.LocalFileName))
            {
                _Logger?.Log("filename does not exist: "+ downloadInfo.LocalFileName, Category.Info);
            }

            return downloadInfo;
        }
        internal async Task<bool> FireEventAsync(string brand, string market, string version, UpdateEvent updateEvent)
        {
            string ct = $"api/jallerix/{brand}/{market}/{version}/updates/events";

            bool ok = false;

            // The event is posted as the request body; unlike the GET calls, no timeout argument
            // is passed.
            var res = await HttpHelper.PostDataAsync<UpdateEvent, ApiResult>(ct, updateEvent, "", HttpHelper.AuthenticationType.None);

            HttpHelper.ValidateAndThrow(res ?? null);

            if (res.Success)
            {
                _Logger?.Log("Api success", Category.Trace);
                // The server's boolean answer is returned as is, so a successful call can still
                // return false.
                ok = (bool)res.Data;
            } 
            else
            {
                ok = false;
                // Failures here include the error code and are logged at Exception level, while
                // the queries log failures at Debug or Info.
                _Logger?.Log("Api failed: " + res.ErrorCode + ": " + res.ErrorMessage, Category.Exception);
            }
            return ok;
        }

        internal async Task<Dictionary<string, bool>> GetAllFeatureFlagsAsync(string brand, string market, string version, int timeOut)
        {
            string ct = $"api/jallerix/{brand}/{market}/{version}/featureflags";

            // Define the dictionary to store the features in it
            var featureFlagsCollection = new Dictionary<string, bool>();
            // The timeout comes from the caller instead of the fixed 60 used by the update calls.
            var res = await HttpHelper.GetDataAsync<ApiResult>(ct, null, "", HttpHelper.AuthenticationType.None, timeOut);

            HttpHelper.ValidateAndThrow(res ?? null);

            //IF response is JContainer do the below
            if (res.Success)
            {
                _Logger?.Log("Api success", Category.Debug);
                // Data is expected to be a JSON object mapping names to booleans. It is turned
                // back into text and parsed again, so {"flagA":true,"flagB":false} gives two
                // entries.
                JContainer featureObject = res.Data as JContainer;
                _Logger?.Log("DeserializeObject", Category.Trace);
                // Replaces the empty dictionary created above, which is returned only when the
                // call fails.
                featureFlagsCollection = JsonConvert.DeserializeObject<Dictionary<string, bool>>(featureObject.ToString());
                _Logger?.Log("Converted to featureFlagsCollection", Category.Trace);
            }
            else
            {
                _Logger?.Log("Api failed: " + res.ErrorMessage, Category.Info);
            }
            return featureFlagsCollection;
        }
        internal async Task<string> GetFeatureFlagsVersionAsync(string brand, string productVersion, int timeOut)
        {
            // version represents the current version of the Feature Flags Collection Data on the server

            string version = string.Empty;
            // This path has no market segment and uses productVersion in the version position.
            string ct = $"api/jallerix/{brand}/{productVersion}/fflagsversion";

            var res = await HttpHelper.GetDataAsync<ApiResult>(ct, null, "", HttpHelper.AuthenticationType.None, timeOut);

            HttpHelper.ValidateAndThrow(res ?? null);

            if (res.Success)
            {
                _Logger?.Log("Api success", Category.Debug);
                // The server's version string is returned; on failure the result is string.Empty.
                version =  (string)res.Data;
            }
            else
            {
                _Logger?.Log("Api failed: " + res.ErrorMessage, Category.Info);
            }
            return version;
        }
        internal async Task<List<UpdateInfo>> GetAllUpdatesByTypeAsync(string brand, string market, string version, UpdateType type, string dataVersion)
        {
            // The enum is written by name. For example, Web with data version "0" gives
            // ".../updates/Web/0".
            string ct = $"api/jallerix/{brand}/{market}/{version}/updates/{type}/{dataVersion}";

            var UpdateInfoCollection = new List<UpdateInfo>();
            var res = await HttpHelper.GetDataAsync<ApiResult>(ct, null, "", HttpHelper.AuthenticationType.None, 60);

            HttpHelper.ValidateAndThrow(res ?? null);

            //IF response is JContainer do the below
            if (res.Success)
            {
                _Logger?.Log("Api success", Category.Debug);
                // Data is expected to be a JSON array of update objects; each element becomes one
                // UpdateInfo, in the server's order.
                JArray updateObjects = res.Data as JArray;
                _Logger?.Log("DeserializeObject", Category.Trace);
                UpdateInfoCollection = JsonConvert.DeserializeObject<List<UpdateInfo>>(updateObjects.ToString());
                _Logger?.Log("Converted to UpdateInfoCollection", Category.Trace);
            }
            else
            {
                _Logger?.Log("Api failed: " + res.ErrorMessage, Category.Debug);
            }
            return UpdateInfoCollection;

        }
    }
}
