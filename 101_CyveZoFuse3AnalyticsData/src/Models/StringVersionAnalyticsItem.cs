using Newtonsoft.Json;
using System;

namespace CyveZo.Fuse3.Analytics.Data.Models
{
    /// <summary>
    /// Represents a string version analytics item.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class StringVersionAnalyticsItem
    {
        /// <summary>
        /// Gets or sets the full product and friendly name and version.
        /// </summary>
        /// <value>The full product and friendly name and version.</value>
        [JsonProperty("fullName")]
        public string FullName { get; set; }

        /// <summary>
        /// Gets or sets the full version.
        /// </summary>
        /// <value>The full version number as a property object</value>
        [JsonProperty("fullVersion")]
        public Version FullVersion { get; set; }
    }
}
