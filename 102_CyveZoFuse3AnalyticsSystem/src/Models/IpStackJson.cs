using Newtonsoft.Json;

namespace CyveZo.Fuse3.Analytics.System.Models
{
    /// <summary>
    /// The reply of the ipstack location service; Error is set instead of the location when the
    /// service refuses the request.
    /// </summary>
    public class IpStackJson
    {
        [JsonProperty("country_name")]
        public string? CountryName { get; set; }

        [JsonProperty("region_name")]
        public string? RegionName { get; set; }

        [JsonProperty("city")]
        public string? City { get; set; }

        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [JsonProperty("longitude")]
        public double? Longitude { get; set; }

        [JsonProperty("error")]
        public object? Error { get; set; }
    }
}
