using DRANOZA.DevOps.Agents.JALLERIX.Models;
using DRANOZA.DevOps.Common.API.Constants;
using DRANOZA.DevOps.Common.API.Models;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DRANOZA.DevOps.Agents.JALLERIX
{
    /// <summary>
    /// The program's entry to the DevOps API: sets up a worker with the base address and subscription key
    /// and hands each call on to it.
    /// </summary>
    public class JALLERIXAgent : IDisposable
    {
        public const string SubscriptionKeyHeader = "X-GN-Subscription-Key";

        private readonly JALLERIXAgentWorker _Worker = new JALLERIXAgentWorker();
        private HttpClient _HttpClient;

        public void Initialize(string baseURI, string apiKey, ILogger logger)
        {
            _HttpClient?.Dispose();
            _HttpClient = new HttpClient();
            var headers = new Dictionary<string, string> { { SubscriptionKeyHeader, apiKey } };
            _Worker.Initialize(baseURI, null, headers, _HttpClient, logger);
        }

        public Task<List<UpdateInfo>> GetAllUpdatesAsync(string brand, string market, string version) =>
            _Worker.GetAllUpdatesAsync(brand, market, version);

        public Task<List<UpdateInfo>> GetAllUpdatesByTypeAsync(string brand, string market, string version, UpdateType type, string dataVersion) =>
            _Worker.GetAllUpdatesByTypeAsync(brand, market, version, type, dataVersion);

        public Task<bool> IsObsoleteAsync(string brand, string market, string version) =>
            _Worker.IsObsoleteAsync(brand, market, version);

        public Task<DownloadInfo> GetUpdateDownloadAsync(string brand, string market, string version, string scheduleId, IProgress<float> progress, CancellationToken ct) =>
            _Worker.GetUpdateDownloadAsync(brand, market, version, scheduleId, progress, ct);

        public Task<DownloadInfo> GetUpdateDownloadByTypeAsync(string brand, string market, string version, string scheduleId, UpdateType type, string dataVersion, IProgress<float> progress, CancellationToken ct) =>
            _Worker.GetUpdateDownloadByTypeAsync(brand, market, version, scheduleId, type, dataVersion, progress, ct);

        public Task<bool> PostEventAsync(string brand, string market, string version, UpdateEvent updateEvent) =>
            _Worker.FireEventAsync(brand, market, version, updateEvent);

        public void Dispose()
        {
            _Worker.Dispose();
            _HttpClient?.Dispose();
        }
    }
}
