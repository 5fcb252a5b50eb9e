using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DRANOZA.DataPlatform.Models;
using DRANOZA.DataPlatform.Models.Requests;
using Newtonsoft.Json;

namespace DRANOZA.DataPlatform.DataCaptureService.ApiClient
{
    /// <summary>
    /// The data capture service's client: posts the anonymised patient, audiograms and remote
    /// fitting settings as JSON to the service's address, with the API version and the run's
    /// correlation id as headers.
    /// </summary>
    public class Client
    {
        private readonly string _BaseUrl;
        private readonly HttpClient _HttpClient;

        public Client(string baseUrl, HttpClient httpClient)
        {
            _BaseUrl = baseUrl.TrimEnd('/');
            _HttpClient = httpClient;
        }

        public Task RftPatientAudiogramsAsync(string versionHeader, string correlationId, PatientAudiogramRequest body, CancellationToken cancellationToken = default)
        {
            return PostAsync("rft/patient-audiograms", versionHeader, correlationId, body, cancellationToken);
        }

        public Task RftSettingsAsync(string versionHeader, string correlationId, RftSetting body, CancellationToken cancellationToken = default)
        {
            return PostAsync("rft/settings", versionHeader, correlationId, body, cancellationToken);
        }

        /// <summary>
        /// A 400 answer throws ApiException&lt;BadRequestErrorType&gt; with the service's error; any
        /// other failure throws ApiException.
        /// </summary>
        private async Task PostAsync(string path, string versionHeader, string correlationId, object body, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, $"{_BaseUrl}/{path}")
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            request.Headers.Add("x-api-version", versionHeader);
            request.Headers.Add("x-correlation-id", correlationId);
            using var response = await _HttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                if ((int)response.StatusCode == 400)
                {
                    throw new ApiException<BadRequestErrorType>("Bad request", 400, text, JsonConvert.DeserializeObject<BadRequestErrorType>(text));
                }
                throw new ApiException($"The service answered {(int)response.StatusCode}", (int)response.StatusCode, text);
            }
        }
    }

    /// <summary>
    /// The service's answer to a request it refuses.
    /// </summary>
    public class BadRequestErrorType
    {
        public string Code { get; set; }
        public string ErrorType { get; set; }
        public string ErrorMessage { get; set; }
        public string Param { get; set; }
    }

    public class ApiException : Exception
    {
        public int StatusCode { get; }
        public string Response { get; }

        public ApiException(string message, int statusCode, string response) : base(message)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }

    public class ApiException<TResult> : ApiException
    {
        public TResult Result { get; }

        public ApiException(string message, int statusCode, string response, TResult result) : base(message, statusCode, response)
        {
            Result = result;
        }
    }
}
