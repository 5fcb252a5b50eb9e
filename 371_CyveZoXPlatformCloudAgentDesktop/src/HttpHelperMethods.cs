using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Helpers.Extensions;
using Newtonsoft.Json;

namespace CyveZo.XPlatform.CloudAgentDesktop
{
    /// <summary>
    /// The one HTTP client of the cloud agents: relative paths go to the base URI, bodies and
    /// results are JSON, and a failed call leaves its status and errors in LastServiceResponse.
    /// </summary>
    internal static class HttpHelperMethods
    {
        private static HttpClient _Client;
        private static HttpStatusCode _LastStatusCode = HttpStatusCode.OK;

        internal static string BaseURI { get; private set; }

        /// <summary>
        /// Gives the current access token, refreshed when it has expired; used for Bearer calls.
        /// </summary>
        internal static Func<Task<char[]>> ValidateTokenChar { get; set; }

        internal static ServiceResponse LastServiceResponse { get; private set; }

        internal static void SetBaseURI(string baseURI)
        {
            SetBaseURI(baseURI, null, null);
        }

        internal static void SetBaseURI(string baseURI, ProxySettings proxySettings, IDictionary<string, SecureString> headers)
        {
            BaseURI = baseURI;
            var handler = new HttpClientHandler();
            if (!string.IsNullOrWhiteSpace(proxySettings?.ProxyURI))
            {
                handler.Proxy = new WebProxy(proxySettings.ProxyURI) { Credentials = proxySettings.Credentials };
                handler.UseProxy = true;
            }

            _Client?.Dispose();
            _Client = new HttpClient(handler) { BaseAddress = new Uri(baseURI.TrimEnd('/') + "/") };
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    _Client.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value.ToUnsecureString());
                }
            }
        }

        internal static void ClearLastServiceResponse()
        {
            LastServiceResponse = null;
            _LastStatusCode = HttpStatusCode.OK;
        }

        /// <summary>
        /// Returns the result, or throws the last call's failure when there is none.
        /// </summary>
        internal static T ValidateAndThrow<T>(T result)
        {
            if (result == null)
            {
                throw new ServiceException(_LastStatusCode, LastServiceResponse?.Message ?? _LastStatusCode.ToString(), LastServiceResponse?.Errors);
            }

            return result;
        }

        internal static Task<T> GetDataAsync<T>(char[] token, AuthenticationType authenticationType, string path, IDictionary<string, string> queryParameters = null)
        {
            return SendAsync<T>(HttpMethod.Get, token, authenticationType, path, queryParameters, null);
        }

        internal static Task<TResult> PostDataAsync<TBody, TResult>(char[] token, AuthenticationType authenticationType, string path, TBody body)
        {
            return SendAsync<TResult>(HttpMethod.Post, token, authenticationType, path, null, ToContent(body));
        }

        internal static Task<TResult> PutDataAsync<TBody, TResult>(char[] token, AuthenticationType authenticationType, string path, TBody body)
        {
            return SendAsync<TResult>(HttpMethod.Put, token, authenticationType, path, null, ToContent(body));
        }

        internal static Task<T> DeleteDataAsync<T>(char[] token, AuthenticationType authenticationType, string path, IDictionary<string, string> queryParameters = null)
        {
            return SendAsync<T>(HttpMethod.Delete, token, authenticationType, path, queryParameters, null);
        }

        /// <summary>
        /// Asks the discovery service at <paramref name="discoveryURL"/> for the regional endpoints.
        /// </summary>
        internal static async Task<T> GetRegionalEndpointsAsync<T>(string discoveryURL, string path, string environment, string apiVersion)
        {
            var query = new Dictionary<string, string> { { "environment", environment }, { "api-version", apiVersion } };
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Get, discoveryURL.TrimEnd('/') + "/" + path + ToQuery(query)))
            {
                return await ReadAsync<T>(await client.SendAsync(request));
            }
        }

        internal static void Dispose()
        {
            _Client?.Dispose();
            _Client = null;
        }

        private static async Task<T> SendAsync<T>(HttpMethod method, char[] token, AuthenticationType authenticationType, string path, IDictionary<string, string> queryParameters, HttpContent content)
        {
            if (_Client == null)
            {
                throw new ServiceException(HttpStatusCode.BadRequest, "SetBaseURI method should be called by passing Cloud Service URL before performing any operations");
            }

            using (var request = new HttpRequestMessage(method, path + ToQuery(queryParameters)) { Content = content })
            {
                if (authenticationType == AuthenticationType.Bearer && ValidateTokenChar != null)
                {
                    token = await ValidateTokenChar();
                }

                var scheme = GetScheme(authenticationType);
                if (scheme != null && token != null)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue(scheme, new string(token));
                }

                return await ReadAsync<T>(await _Client.SendAsync(request));
            }
        }

        private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
        {
            using (response)
            {
                _LastStatusCode = response.StatusCode;
                var json = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    LastServiceResponse = TryRead<ServiceResponse>(json) ?? new ServiceResponse { Message = response.ReasonPhrase };
                    return default;
                }

                LastServiceResponse = null;
                return string.IsNullOrWhiteSpace(json) ? default : JsonConvert.DeserializeObject<T>(json);
            }
        }

        private static T TryRead<T>(string json) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static string GetScheme(AuthenticationType authenticationType)
        {
            switch (authenticationType)
            {
                case AuthenticationType.Bearer: return "Bearer";
                case AuthenticationType.HASH: return "Hash";
                case AuthenticationType.Login: return "Basic";
                case AuthenticationType.PartnerToken: return "PartnerToken";
                default: return null;
            }
        }

        private static HttpContent ToContent<TBody>(TBody body)
        {
            var json = body is string text ? text : JsonConvert.SerializeObject(body);
            return new StringContent(json, Encoding.UTF8, "application/json");
        }

        private static string ToQuery(IDictionary<string, string> queryParameters)
        {
            if (queryParameters == null || queryParameters.Count == 0)
            {
                return string.Empty;
            }

            return "?" + string.Join("&", queryParameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
        }
    }
}
