using Newtonsoft.Json;
using System;

namespace CyveZo.Fuse3.Analytics.Data.Models
{
    /// <summary>
    /// Represents a detected device information analytics item.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class DetectedDeviceInformationAnalyticsItem
    {
        /// <summary>
        /// Gets or sets the string version.
        /// </summary>
        [JsonProperty("stringVersion")]
        public StringVersionAnalyticsItem StringVersion { get; set; }

        /// <summary>
        /// Gets or sets the private label for the device.
        /// </summary>
        /// <value>The private label.</value>
        [JsonProperty("privateLabel")]
        public int PrivateLabel { get; set; }

        /// <summary>
        /// Gets or sets the network address that is being used.
        /// </summary>
        /// <value>The network address.</value>
        [JsonProperty("networkAddress")]
        public string NetworkAddress { get; set; }

        /// <summary>
        /// Gets or sets the network address that the device can use in case the primary one is not available.
        /// </summary>
        /// <value>The other network address.</value>
        [JsonProperty("otherNetworkAddress")]
        public string OtherNetworkAddress { get; set; }

        /// <summary>
        /// Gets or sets the timestamp for the last modification of the configuration or anything about the device. 
        /// </summary>
        /// <value>The date modified.</value>
        [JsonProperty("dateModified")]
        public DateTimeOffset DateModified { get; set; }

        /// <summary>
        /// Gets or sets the name of the currently active configuration on the device.
        /// </summary>
        /// <value>The current configuration.</value>
        [JsonProperty("currentConfiguration")]
        public string CurrentConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the battery level.
        /// </summary>
        /// <value>The battery level.</value>
        [JsonProperty("batteryLevel")]
        public int BatteryLevel { get; set; }

        /// <summary>
        /// Gets or sets the radio signal strength.
        /// </summary>
        /// <value>The signal strength.</value>
        [JsonProperty("signalStrength")]
        public int SignalStrength { get; set; }

        /// <summary>
        /// Gets or sets the connected side for the device.
        /// </summary>
        /// <value>The connected side.</value>
        [JsonProperty("connectedSide")]
        public string ConnectedSide { get; set; }

        /// <summary>
        /// Gets or sets if this device type still uses the old custom protocol.
        /// </summary>
        /// <value><c>true</c> if this device is legacy; otherwise, <c>false</c>.</value>
        [JsonProperty("isLegacy")]
        public bool IsLegacy { get; set; }

        /// <summary>
        /// Gets or sets the detectable receiver data.
        /// </summary>
        /// <value>The detectable receiver data.</value>
        [JsonProperty("detectableReceiverData")]
        public DetectableReceiverDataAnalyticsItem DetectableReceiverData { get; set; }
    }
}
