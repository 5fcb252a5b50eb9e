using DRANOZA.DevOps.Agents.JALLERIX.Models;
using DRANOZA.DevOps.Common.API.Constants;
using DRANOZA.DevOps.Common.API.Helpers;
using CyveZo.XPlatform.Logging.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DRANOZA.DevOps.Agents.JALLERIX
{
    /// <summary>
    /// Sends the agent's requests to the DevOps API and keeps the last response for error reports.
    /// </summary>
    internal static class HttpHelper
    {
        internal enum AuthenticationType
        {
            None,
            Bearer,
        }

        private static string _BaseURI;
        private static AgentProxySettings _ProxySettings;
        private static IDictionary<string, string> _Headers;
        private static HttpClient _HttpClient;
        private static string _LastAgentApiResponse;

        internal static void ClearLastAgentApiResponse()
        {
            _LastAgentApiResponse = null;
        }

        internal static void SetBaseURI(string baseURI, AgentProxySettings proxyDetails = null, IDictionary<string, string> headers = null)
        {
            _BaseURI = baseURI;
            _ProxySettings = proxyDetails;
            _Headers = headers;
        }

        internal static void SetHttpClient(HttpClient httpClient)
        {
            _HttpClient = httpClient;
        }

        private static HttpClient Client
        {
            get
            {
                if (_HttpClient == null)
                {
                    var handler = new HttpClientHandler();
                    if (!string.IsNullOrEmpty(_ProxySettings?.Address))
                    {
                        handler.Proxy = new WebProxy(_ProxySettings.Address)
                        {
                            Credentials = string.IsNullOrEmpty(_ProxySettings.UserName) ? null : new NetworkCredential(_ProxySettings.UserName, _ProxySettings.Password)
                        };
                        handler.UseProxy = true;
                    }
                    _HttpClient = new HttpClient(handler) { BaseAddress = new Uri(_BaseURI) };
                    foreach (var header in _Headers ?? new Dictionary<string, string>())
                    {
                        _HttpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                    }
                }
                return _HttpClient;
            }
        }

        private static HttpRequestMessage CreateRequest(HttpMethod method, string path, string token, AuthenticationType authentication)
        {
            var request = new HttpRequestMessage(method, path);
            if (authentication == AuthenticationType.Bearer)
            {
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }
            return request;
        }

        internal static async Task<T> GetDataAsync<T>(string path, IDictionary<string, string> query, string token, AuthenticationType authentication, int timeOutSeconds)
        {
            if (query != null && query.Any())
            {
                path += "?" + string.Join("&", query.Select(q => Uri.EscapeDataString(q.Key) + "=" + Uri.EscapeDataString(q.Value)));
            }
            using var request = CreateRequest(HttpMethod.Get, path, token, authentication);
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeOutSeconds));
            return await SendAsync<T>(request, cts.Token);
        }

        internal static async Task<TOut> PostDataAsync<TIn, TOut>(string path, TIn data, string token, AuthenticationType authentication)
        {
            using var request = CreateRequest(HttpMethod.Post, path, token, authentication);
            request.Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            return await SendAsync<TOut>(request, CancellationToken.None);
        }

        private static async Task<T> SendAsync<T>(HttpRequestMessage request, CancellationToken ct)
        {
            using var response = await Client.SendAsync(request, ct);
            var body = await response.Content.ReadAsStringAsync(ct);
            _LastAgentApiResponse = $"{(int)response.StatusCode} {response.ReasonPhrase}: {body}";
            if (!response.IsSuccessStatusCode && string.IsNullOrWhiteSpace(body))
            {
                return default;
            }
            return JsonConvert.DeserializeObject<T>(body);
        }

        /// <summary>
        /// Throws when the API gave no result, naming the last response it sent.
        /// </summary>
        internal static void ValidateAndThrow(ApiResult result)
        {
            if (result == null)
            {
                throw new AgentApiException("No result from the DevOps API: " + (_LastAgentApiResponse ?? "no response"));
            }
        }

        /// <summary>
        /// Streams the file at the path into a temporary file, reporting progress from 0 to 1.
        /// </summary>
        internal static async Task<DownloadInfo> GetDownloadAsync(string path, IProgress<float> progress, CancellationToken ct, ILogger logger)
        {
            var downloadInfo = new DownloadInfo();
            string localFile = null;
            try
            {
                using var response = await Client.GetAsync(path, HttpCompletionOption.ResponseHeadersRead, ct);
                _LastAgentApiResponse = $"{(int)response.StatusCode} {response.ReasonPhrase}";
                downloadInfo.EventId = response.Headers.TryGetValues(SharedConsts.EventIdHeaderString, out var ids) ? ids.FirstOrDefault() : null;
                if (!response.IsSuccessStatusCode)
                {
                    downloadInfo.DownloadError = (int)response.StatusCode;
                    downloadInfo.DownloadUnhandledError = _LastAgentApiResponse;
                    return downloadInfo;
                }

                downloadInfo.ContentLength = response.Content.Headers.ContentLength ?? 0;
                localFile = Path.GetTempFileName();
                using (var source = await response.Content.ReadAsStreamAsync(ct))
                using (var target = File.Create(localFile))
                {
                    var buffer = new byte[81920];
                    long total = 0;
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
                    {
                        await target.WriteAsync(buffer, 0, read, ct);
                        total += read;
                        if (downloadInfo.ContentLength > 0)
                        {
                            progress?.Report((float)total / downloadInfo.ContentLength);
                        }
                    }
                }
                downloadInfo.LocalFileName = localFile;
            }
            catch (OperationCanceledException)
            {
                downloadInfo.DownloadCancelled = true;
            }
            catch (Exception ex)
            {
                logger?.LogException(ex);
                downloadInfo.DownloadUnhandledError = ex.Message;
            }

            if (downloadInfo.LocalFileName == null && localFile != null && File.Exists(localFile))
            {
                File.Delete(localFile);
            }
            return downloadInfo;
        }
    }
}
