using Newtonsoft.Json;

namespace CyveZo.Fuse3.Analytics.Data.Models
{
    /// <summary>
    /// Represents a connection device information analytics item.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class ConnectedDeviceInformationAnalyticsItem
    {
        /// <summary>
        /// Gets or sets the right side detected device.
        /// </summary>
        /// <value>The right device.</value>
        [JsonProperty("rightDevice")]
        public DetectedDeviceInformationAnalyticsItem RightDevice { get; set; }

        /// <summary>
        /// Gets or sets the left side detected device.
        /// </summary>
        /// <value>The left device.</value>
        [JsonProperty("leftDevice")]
        public DetectedDeviceInformationAnalyticsItem LeftDevice { get; set; }
     }
}
