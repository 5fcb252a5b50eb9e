using System;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// A message sent to one instrument, identified by its serial number; both dates are optional.
    /// </summary>
    public class HIMessage
    {
        /// <summary>
        /// Gets or sets the hearing instrument serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the message.
        /// </summary>
        /// <value>The identifier of the message.</value>
        public string MessageID { get; set; }

        /// <summary>
        /// Gets or sets the type of the message.
        /// </summary>
        /// <value>The type of the message.</value>
        public MessageType MessageType { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        public string Content { get; set; }

        /// <summary>
        /// Gets or sets the notified date.
        /// </summary>
        /// <value>The notified date.</value>
        public DateTimeOffset? NotifiedDate { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public MessageStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the status date.
        /// </summary>
        /// <value>The status date.</value>
        public DateTimeOffset? StatusDate { get; set; }
    }
}
