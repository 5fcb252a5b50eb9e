using System.Collections.Generic;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Asks for messages of one type for the listed instruments of a device.
    /// </summary>
    public class HIMessageModel
    {
        /// <summary>
        /// Gets or sets the device identifier.
        /// </summary>
        /// <value>The device identifier.</value>
        public string DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the type of the message.
        /// </summary>
        /// <value>The type of the message.</value>
        public MessageType MessageType { get; set; }

        /// <summary>
        /// Gets or sets the hearing instruments.
        /// </summary>
        /// <value>The hearing instruments.</value>
        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
    }
}
