using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Reports status changes to messages for a device and its instruments.
    /// </summary>
    public class HIMessageStatusUpdateModel
    {
        /// <summary>
        /// Gets or sets the device identifier.
        /// </summary>
        /// <value>The device identifier.</value>
        public string DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the hearing instruments.
        /// </summary>
        /// <value>The hearing instruments.</value>
        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }

        /// <summary>
        /// Gets or sets the messages.
        /// </summary>
        /// <value>The messages.</value>
        public List<HIMessage> Messages { get; set; }
    }
}
