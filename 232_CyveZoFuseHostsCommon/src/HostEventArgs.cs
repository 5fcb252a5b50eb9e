using System;

namespace CyveZo.Fuse.Hosts.Common
{
    /// <summary>
    /// Host event args.
    /// </summary>
    public class HostEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:CyveZo.Fuse.Hosts.Common.HostEventArgs"/> class.
        /// </summary>
        /// <param name="messageData">Message data.</param>
        public HostEventArgs(string messageData)
        {
            // No check is made, so null or empty text reaches handlers unchanged; the private
            // setter fixes Message after construction.
            Message = messageData;
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; private set; }
    }
}
