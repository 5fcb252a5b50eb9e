using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Checks for connection to the internet
    /// Use when making an endpoint implementation (Audiologist) requires internet to succeed
    /// Tasks/Methods should only check the internet once per cycle
    /// As such, the Connection check is CACHED.
    /// A method should have at least one of the Atttibutes :
    ///     <see cref="InvalidateCacheAttribute" /> or
    ///     <see cref="RequiresInternetAttribute" />
    /// </summary>
    public static class InternetConnectionHelper
    {
        // The setting InternetCheckUri (the program's runtimeconfig, AppContext) points the check at one address of
        // its own, by IP: it is then the DNS name, the IP, the host and the NCSI address that the check asks.
        private static Uri? CheckUri => AppContext.GetData("InternetCheckUri") is string uri ? new Uri(uri) : null;
        private static Uri NcsiServerUri => CheckUri ?? new Uri("http://www.msftncsi.com/ncsi.txt");
        private static IPAddress? NCSI_SERVER_IP_ADDRESS => IPAddress.Parse(CheckUri?.Host ?? "131.107.255.255");
        private static Uri[] HOSTS => CheckUri != null ? new[] { CheckUri } : new[]
        {
            new Uri("https://www.bing.com"),
            new Uri("https://www.Taobao.com"),
            new Uri("https://www.google.com"),
        };

        private const string NCSI_SERVER_URL = "http://www.msftncsi.com/ncsi.txt";
        private const string NCSI_VALUE = "Microsoft NCSI";
        private static string NCSI_DNS_URL => CheckUri?.Host ?? "dns.msftncsi.com";
        private static bool _HasInternetConnection;
        private const int MAX_SEMAPHORE_WAIT_TIMEOUT = 5000;
        private static SemaphoreSlim _SemaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Clients may only <see cref="RequiresInternetAttribute" />
        /// </summary>
        /// <returns>is connected </returns>
        public static async Task<bool> HasInternetConnection()
        {
            // Only a false cache leads to a recheck. Once it is true, later calls return true
            // without touching the network until CheckInternetConnection runs. While offline,
            // every call repeats the DNS lookup.
            if (false == _HasInternetConnection)
            {
                // Check if the DNS can resolve the NCSI URL and returns the correct IP
                var isDnsAvailable = IsDnsNcsiResolved();
                // If the IP is Resolved , check on other hosts availability
                if (isDnsAvailable)
                {
                    // Because of the short-circuit ||, the NCSI text fetch runs only when none of
                    // the HOSTS answered.
                    _HasInternetConnection = await Ping() || await PingNcsi();
                }
            }
            return _HasInternetConnection;
        }

        /// <summary>
        /// Clients may only <see cref="InvalidateCacheAttribute" />,
        /// This method invalidates the CACHE
        /// </summary>
        /// <returns>is connected </returns>
        public static async Task<bool> CheckInternetConnection()
        {
            // Check if the DNS can resolve the NCSI URL and returns the correct IP
            var isDnsAvailable = IsDnsNcsiResolved();
            // If the IP is Resolved , check on other hosts availability
            if (isDnsAvailable)
            {
                _HasInternetConnection = await Ping() || await PingNcsi();
            }
            else
            {
                // Unlike HasInternetConnection, a failed DNS check here clears the cached flag, so
                // later HasInternetConnection calls probe again.
                _HasInternetConnection = false;
            }
            return _HasInternetConnection;
        }

        /// <summary>
        /// True only when the DNS name resolves to a list that contains NCSI_SERVER_IP_ADDRESS. Any
        /// DNS exception is swallowed and gives false.
        /// </summary>
        private static bool IsDnsNcsiResolved()
        {
            var isNCSIResolved = false;
            try
            {
                var resolvedIpAddresses = Dns.GetHostAddresses(NCSI_DNS_URL)?.ToList();
                isNCSIResolved = resolvedIpAddresses?.FirstOrDefault(i => i.Equals(NCSI_SERVER_IP_ADDRESS)) != null;
            }
            catch
            {
            }
            return isNCSIResolved;
        }

        private static async Task<bool> PingNcsi()
        {
            var result = false;
            var entered = false;
            try
            {
                // The semaphore serialises the HTTP probes across concurrent callers. The wait is
                // capped at MAX_SEMAPHORE_WAIT_TIMEOUT, 5000 ms; after a timeout the probe runs
                // without the slot and releases nothing.
                entered = await _SemaphoreSlim.WaitAsync(MAX_SEMAPHORE_WAIT_TIMEOUT);

                using HttpClient client = new();
                client.Timeout = TimeSpan.FromSeconds(10);
                // Only an exact match of the body with NCSI_VALUE counts. A 10 s timeout or any
                // HTTP error ends as false.
                result = await client.GetStringAsync(NcsiServerUri) == NCSI_VALUE;
            }
            catch
            {
            }
            finally
            {
                if (entered)
                {
                    _SemaphoreSlim.Release();
                }
            }
            return result;
        }

        /// <summary>
        /// Hosts are tried in order, stopping at the first success status. Each host has its own 10
        /// s timeout, so a fully offline pass can take about 30 s.
        /// </summary>
        private static async Task<bool> Ping()
        {
            var result = false;
            foreach (var host in HOSTS)
            {
                var entered = await _SemaphoreSlim.WaitAsync(MAX_SEMAPHORE_WAIT_TIMEOUT);
                try
                {
                    using HttpClient client = new();
                    client.Timeout = TimeSpan.FromSeconds(10);
                    using var stream = await client.GetStreamAsync(host);
                    result = true;
                    break;
                }
                catch
                {
                }
                finally
                {
                    // Released once per host that took the slot, including on break, so the next
                    // host or PingNcsi can take it.
                    if (entered)
                    {
                        _SemaphoreSlim.Release();
                    }
                }
            }
            return result;
        }
    }
}
