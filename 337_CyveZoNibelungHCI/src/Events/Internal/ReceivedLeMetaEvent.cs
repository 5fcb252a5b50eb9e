/*
 * Represents a received LE meta event whose base event code is always LeMetaEvent and which
 * carries its own sub-event code. Matching compares sub-event codes, so two LE meta events with
 * different sub-events never count as the same type, even though their base event codes are equal.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI.Domain;
using CyveZo.Nibelung.Communication.Base.HCI;

namespace CyveZo.Nibelung.HCI.Events.Internal
{
    [DebuggerDisplay("EventCode: HciLeMetaEvent, metaEventCode: {MetaEventCode} {PacketInfo}")]
    [ExcludeFromCodeCoverage]
    public class ReceivedLeMetaEvent : ReceivedEvent
    {
        public HciLeMetaEvent MetaEventCode { get; }

        public ReceivedLeMetaEvent(HciLeMetaEvent metaEventCode, IncomingPacketInfo packetInfo)
            : base(HciEvent.LeMetaEvent, packetInfo)
        {
            MetaEventCode = metaEventCode;
        }

        public override bool IsSameEventType(ReceivedEvent otherEvent)
        {
            if (otherEvent == null)
            {
                throw new ArgumentNullException("otherEvent");
            }

            // Any other ReceivedEvent type, including a command status event, gives null here, so
            // false is returned.
            var asMetaEvent = otherEvent as ReceivedLeMetaEvent;

            if (asMetaEvent == null)
            {
                return false;
            }

            // Packet info plays no part, so two events of the same sub-event match even if they
            // came from different packets.
            return MetaEventCode == asMetaEvent.MetaEventCode;
        }

        public override string ToString()
        {
            return $"EventCode: HciLeMetaEvent, metaEventCode: {MetaEventCode}, {PacketInfo}";
        }
    }
}
