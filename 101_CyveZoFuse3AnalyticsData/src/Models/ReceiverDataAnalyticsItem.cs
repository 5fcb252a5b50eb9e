using Newtonsoft.Json;

namespace CyveZo.Fuse3.Analytics.Data.Models
{
    /// <summary>
    /// Represents a receiver information analytics item.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class ReceiverDataAnalyticsItem
    {
        /// <summary>
        /// Gets or sets the serial number of the custom receiver.
        /// </summary>
        /// <value>The serial number.</value>
        [JsonProperty("serialNumber")]
        public ulong SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the side of the custom receiver.
        /// </summary>
        /// <value>The side.</value>
        [JsonProperty("side")]
        public string Side { get; set; }

        /// <summary>
        /// Gets or sets the level at which the speaker is capable of operating.
        /// </summary>
        /// <value>The power level.</value>
        [JsonProperty("powerLevel")]
        public string PowerLevel { get; set; }

        /// <summary>
        /// Gets or sets the length of the power cord and speaker tube (combined).
        /// </summary>
        /// <value>The length of the tube.</value>
        [JsonProperty("tubeLength")]
        public string TubeLength { get; set; }

        /// <summary>
        /// Gets or sets the type of receiver.
        /// </summary>
        /// <value>The type of the receiver.</value>
        [JsonProperty("receiverType")]
        public string ReceiverType { get; set; }
    }
}
