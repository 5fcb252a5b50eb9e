using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Events
{
    /// <summary>
    /// Base class for all HCI Event Argument types
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    [DebuggerDisplay("{PacketInfo}")]
    [ExcludeFromCodeCoverage]
    public abstract class HciEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HciEventArgs"/> class.
        /// </summary>
        /// <param name="packetInfo">The packet information.</param>
        protected HciEventArgs(IncomingPacketInfo packetInfo)
        {
            // Null is accepted for events that have no source packet; PacketInfoString covers that
            // case for display.
            PacketInfo = packetInfo;
        }

        /// <summary>
        /// Gets information about the packet that contained the event, if available.
        /// </summary>
        public IncomingPacketInfo PacketInfo { get; }

        /// <summary>
        /// Gets a string representation of the <see cref="PacketInfo"/>.
        /// </summary>
        public string PacketInfoString => (PacketInfo == null) ? "<no packet info>" : PacketInfo.ToString();

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // A null PacketInfo formats as an empty string in the first slot, while the second
            // slot shows the placeholder.
            return string.Format("{0} PacketInfoString: {1}", PacketInfo, PacketInfoString);
        }
    }
}
