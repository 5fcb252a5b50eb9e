using Newtonsoft.Json;

namespace CyveZo.Fuse3.Analytics.Data.Models
{
    /// <summary>
    /// Represents a detectable receiver information analytics item.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class DetectableReceiverDataAnalyticsItem
    {
        /// <summary>
        /// Gets or sets the receiver information that was first detected.
        /// </summary>
        /// <value>The initial receiver data.</value>
        [JsonProperty("initialReceiverData")]
        public ReceiverDataAnalyticsItem InitialReceiverData { get; set; }

        /// <summary>
        /// Gets or sets the current receiver information.
        /// </summary>
        /// <value>The current receiver data.</value>
        [JsonProperty("currentReceiverData")]
        public ReceiverDataAnalyticsItem CurrentReceiverData { get; set; }
    }
}
