using Newtonsoft.Json;

namespace CyveZo.Fuse3.Analytics.Data.Models
{
    /// <summary>
    /// Represents an Id analytics item.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class IdAnalyticsItem
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Returns a <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.
        /// </summary>
        /// <returns>A <see cref="T:System.String" /> that represents the current <see cref="T:System.Object" />.</returns>
        public override string ToString()
        {
            // This never returns null, so derived items without their own ToString print an empty
            // string for a missing Id.
            return Id ?? string.Empty;
        }
    }
}
