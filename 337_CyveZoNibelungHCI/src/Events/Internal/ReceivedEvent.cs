using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.HCI.Events.Internal
{
    /// <summary>
    /// To register to wait on events other than command status and meta events.
    /// </summary>
    [DebuggerDisplay("EventCode: {EventCode}, {PacketInfo}")]
    [ExcludeFromCodeCoverage]
    public class ReceivedEvent
    {
        public HciEvent EventCode { get; }
        /// <summary>
        /// May be null; PacketInfoString handles that case.
        /// </summary>
        public IncomingPacketInfo PacketInfo { get; }

        /// <summary>
        /// Gets the packet information string.
        /// </summary>
        public string PacketInfoString => PacketInfo != null ? PacketInfo.ToString() : "<no packet info>";

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="eventCode"></param>
        /// <param name="packetInfo"></param>
        public ReceivedEvent(HciEvent eventCode, IncomingPacketInfo packetInfo)
        {
            EventCode = eventCode;
            PacketInfo = packetInfo;
        }

        /// <summary>
        /// Called to check if two events are the same.
        /// </summary>
        /// <param name="otherEvent"></param>
        /// <returns></returns>
        public virtual bool IsSameEventType(ReceivedEvent otherEvent)
        {
            if (otherEvent == null)
            {
                throw new ArgumentNullException("otherEvent");
            }

            // The base match compares only the event code; subclasses narrow it further.
            return EventCode == otherEvent.EventCode;
        }

        public override string ToString()
        {
            // PacketInfo is formatted twice, once directly and once through the null-safe string.
            return $"EventCode: {EventCode}, {PacketInfo}  ({PacketInfoString})";
        }
    }
}
