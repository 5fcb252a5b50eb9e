using System.Net;
using CyveZo.Fuse3.Analytics.System.Models;

namespace CyveZo.Fuse3.Analytics.System.Extensions
{
    public static class LocationExtensions
    {
        public static bool IsValidIp(this string? ip) => !string.IsNullOrWhiteSpace(ip) && IPAddress.TryParse(ip, out _);

        /// <summary>
        /// True when the lookup gave neither a place nor coordinates.
        /// </summary>
        public static bool IsEmpty(this LocationAnalyticsItem item) =>
            string.IsNullOrEmpty(item.Country) && string.IsNullOrEmpty(item.Region) && string.IsNullOrEmpty(item.City)
            && item.Latitude == null && item.Longitude == null;

        public static LocationAnalyticsItem ToLocationAnalyticsItem(this IpStackJson json) => new LocationAnalyticsItem
        {
            Country = json.CountryName,
            Region = json.RegionName,
            City = json.City,
            Latitude = json.Latitude,
            Longitude = json.Longitude,
        };

        public static LocationAnalyticsItem ToLocationAnalyticsItem(this IpApiJson json) => new LocationAnalyticsItem
        {
            Country = json.Country,
            Region = json.RegionName,
            City = json.City,
            Latitude = json.Lat,
            Longitude = json.Lon,
        };
    }
}
