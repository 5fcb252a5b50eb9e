using Newtonsoft.Json;

namespace CyveZo.Fuse3.Analytics.System.Models
{
    /// <summary>
    /// The reply of the ip-api location service; Status is "success" or "fail".
    /// </summary>
    public class IpApiJson
    {
        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("country")]
        public string? Country { get; set; }

        [JsonProperty("regionName")]
        public string? RegionName { get; set; }

        [JsonProperty("city")]
        public string? City { get; set; }

        [JsonProperty("lat")]
        public double? Lat { get; set; }

        [JsonProperty("lon")]
        public double? Lon { get; set; }
    }
}
