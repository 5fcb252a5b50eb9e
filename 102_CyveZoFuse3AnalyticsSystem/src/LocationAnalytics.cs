/*
 * Resolves an IP address to a location record by querying one of two lookup services, chosen by an
 * enum value, and converting the reply into a LocationAnalyticsItem. The string overload parses
 * the text and passes the parsed address to the async overload. That overload picks the service,
 * accepts a reply only when it reports success, and retries once with the IPv4 form of an
 * IPv4-mapped IPv6 address. Requests go through a generic helper that fetches the reply text and
 * deserializes it with Newtonsoft.Json, and that helper returns the type's default on any
 * exception.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Threading.Tasks;
using CyveZo.Fuse3.Analytics.System.Common;
using CyveZo.Fuse3.Analytics.System.Extensions;
using CyveZo.Fuse3.Analytics.System.Models;
using CyveZo.XPlatform.Encryption.Extensions;

namespace CyveZo.Fuse3.Analytics.System
{
    public partial class LocationAnalytics
    {
        public LocationAnalytics()
        {
        }

        #region User methods

        /// <summary>
        /// Text that IPAddress.TryParse rejects, such as "abc" or an empty string, yields an
        /// already completed task holding null, so the caller never gets a parse exception.
        /// </summary>
        public Task<LocationAnalyticsItem?> GetLocationAnalyticsItemByIpAsync(IpLookupType ipLookupType, string ip, SecureString accessKey)
        {
            if (!IPAddress.TryParse(ip, out IPAddress? ipAddress))
            {
                return Task.FromResult<LocationAnalyticsItem?>(null);
            }

            return GetLocationAnalyticsItemByIpAsync(ipLookupType, ipAddress, accessKey);
        }

        /// <summary>
        /// The result stays null when ip is null, when the lookup type matches neither case, or
        /// when the reply is missing or reports failure.
        /// </summary>
        public async Task<LocationAnalyticsItem?> GetLocationAnalyticsItemByIpAsync(IpLookupType ipLookupType, IPAddress? ip, SecureString accessKey)
        {
            LocationAnalyticsItem? locationAnalyticsItem = null;

            if (ip != null)
            {
                switch (ipLookupType)
                {
                    case IpLookupType.IpStack:
                        IpStackJson? ipStackJson =
                            await this.GetIpStackJsonByIpAsync(ip.ToString(), accessKey);

                        // An IpStack reply counts only when it is non-null and carries no Error
                        // object.
                        if (ipStackJson != null && ipStackJson.Error == null)
                        {
                            locationAnalyticsItem = ipStackJson.ToLocationAnalyticsItem();
                        }

                        break;

                    case IpLookupType.IpApi:
                        IpApiJson? ipApiJson =
                            await this.GetIpApiJsonByIpAsync(ip.ToString(), accessKey);

                        // An IpApi reply counts only when its Status, upper-cased, contains
                        // "SUCCESS", so "success" also passes. The null-conditional chain turns a
                        // null reply or null Status into a false comparison instead of an
                        // exception.
                        if (ipApiJson?.Status?.ToUpper()?.Contains("SUCCESS") == true)
                        {
                            locationAnalyticsItem = ipApiJson.ToLocationAnalyticsItem();
                        }

                        break;
                }

                // An IPv4-mapped IPv6 address that found nothing is retried once as its IPv4
                // mapping; the mapped address is IPv4, so the recursion stops there.
                if (locationAnalyticsItem == null && ip.IsIPv4MappedToIPv6)
                {
                    locationAnalyticsItem = await this.GetLocationAnalyticsItemByIpAsync(ipLookupType, ip.MapToIPv4(), accessKey);
                }
            }

            return locationAnalyticsItem;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Each call builds its own HttpClient. A failed request, a non-success status or
        /// unparseable JSON is caught, and value is then left as default(T).
        /// </summary>
        private async Task<T?> GetJsonByIpAsync<T>(Uri url)
        {
            T? value = default;

            HttpClient? httpClient = null;

            try
            {
                using (httpClient = new HttpClient())
                {
                    string responseString = await httpClient.GetStringAsync(url);
                    value = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(responseString);
                }
            }
            catch
            {
                // We don't care
            }

            httpClient?.Dispose();

            return value;
        }

        #endregion

        #region Http GET Request Methods

        // https://ipstack.com/
        private Task<IpStackJson?> GetIpStackJsonByIpAsync(string ip, SecureString accessKey) => this.GetJsonByIpAsync<IpStackJson>(new Uri($"https://api.ipstack.com/{ip}?access_key={accessKey.ToUnsecureString()}"));

        #endregion
    }
}
