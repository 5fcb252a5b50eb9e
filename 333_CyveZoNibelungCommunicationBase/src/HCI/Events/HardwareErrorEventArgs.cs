using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Events
{
    /// <summary>
    /// Event Args for a Hardware Error Event
    /// </summary>
    /// <seealso cref="CyveZo.Nibelung.Communication.Base.HCI.Events.HciEventArgs" />
    [ExcludeFromCodeCoverage]
    public class HardwareErrorEventArgs : HciEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareErrorEventArgs" /> class.
        /// </summary>
        /// <param name="hardwareErrorCode"></param>
        /// <param name="packetInfo"></param>
        public HardwareErrorEventArgs(byte hardwareErrorCode, IncomingPacketInfo packetInfo) : base(packetInfo)
        {
            // The code is kept as the raw byte the controller sent; no mapping to a named error is
            // done here.
            HardwareErrorCode = hardwareErrorCode;
        }

        /// <summary>
        /// Gets the Hardware Error Code
        /// </summary>
        public byte HardwareErrorCode
        {
            get;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // PacketInfoString falls back to a placeholder, so this formats without error when no
            // packet info was supplied.
            return string.Format("{0} HardwareErrorCode: {1}", PacketInfoString, HardwareErrorCode);
        }
    }
}
