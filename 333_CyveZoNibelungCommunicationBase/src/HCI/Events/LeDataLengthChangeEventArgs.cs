using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Events
{
    /// <summary>
    /// Event Args for a LE Data Length Change Event
    /// </summary>
    /// <seealso cref="CyveZo.Nibelung.Communication.Base.HCI.Events.HciEventArgs" />
    [ExcludeFromCodeCoverage]
    public class LeDataLengthChangeEventArgs:HciEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LeDataLengthChangeEventArgs" /> class.
        /// </summary>
        /// <param name="connectionHandle">The connection handle.</param>
        /// <param name="maxTxOctets">The maximum transmit octets.</param>
        /// <param name="maxTxTime">The maximum transmit time.</param>
        /// <param name="maxRxOctets">The maximum Rx octets.</param>
        /// <param name="maxRxTime">The maximum RX time.</param>
        /// <param name="packetInfo">The packet information.</param>
        public LeDataLengthChangeEventArgs(ConnectionHandle connectionHandle, 
                                           int maxTxOctets, 
                                           int maxTxTime, 
                                           int maxRxOctets, 
                                           int maxRxTime, 
                                           IncomingPacketInfo packetInfo) : base(packetInfo)
        {
            // Values are stored as given, with no check against the ranges documented on the
            // properties, so controller values outside them pass through unchanged.
            ConnectionHandle = connectionHandle;
            MaxTxOctets = maxTxOctets;
            // The documented time range 0x0148 to 0x4290 is 328 to 17040 microseconds; the octet
            // range 0x001B to 0x00FB is 27 to 251 bytes.
            MaxTxTime = maxTxTime;
            MaxRxOctets = maxRxOctets;
            MaxRxTime = maxRxTime;
        }

        /// <summary>
        /// Gets the connection handle.
        /// </summary>
        /// <value>
        /// The connection handle.
        /// </value>
        public ConnectionHandle ConnectionHandle { get; }

        /// <summary>
        /// Maximum Transmit Octets. Range: 0x001B to 0x00FB
        /// </summary>
        public int MaxTxOctets { get; }

        /// <summary>
        /// Maximum Transmit Time in microseconds. Range: 0x0148 to 0x4290
        /// </summary>
        public int MaxTxTime { get; }

        /// <summary>
        /// Maximum Receive Octets. Range: 0x001B to 0x00FB
        /// </summary>
        public int MaxRxOctets { get; }

        /// <summary>
        /// Maximum Receive Time in microseconds. Range: 0x0148 to 0x4290
        /// </summary>
        public int MaxRxTime { get; }

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // This text omits PacketInfoString, unlike the other event args.
            return string.Format("ConnectionHandle: {0}, MaxTxOctets: {1}, MaxTxTime: {2}, MaxRxOctets: {3}, MaxRxTime: {4}",
                                 ConnectionHandle, MaxTxOctets, MaxTxTime, MaxRxOctets, MaxRxTime);
        }
    }
}
