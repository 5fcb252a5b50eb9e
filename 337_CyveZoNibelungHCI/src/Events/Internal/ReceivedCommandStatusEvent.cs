/*
 * Represents a received Command Status event tied to the opcode of the command it reports on. It
 * narrows the base matching rule, so two such events match only when their opcodes are equal, not
 * merely their event codes.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.HCI.Events.Internal
{
    [DebuggerDisplay("EventCode: CommandStatus, CommandOpCode: {CommandOpCode} {PacketInfo}")]
    [ExcludeFromCodeCoverage]
    public class ReceivedCommandStatusEvent : ReceivedEvent
    {
        public CommandOpcode CommandOpCode { get; }

        public ReceivedCommandStatusEvent(CommandOpcode commandOpCode, IncomingPacketInfo packetInfo)
            : base(HciEvent.CommandStatus, packetInfo)
        {
            CommandOpCode = commandOpCode;
        }

        public override bool IsSameEventType(ReceivedEvent otherEvent)
        {
            if (otherEvent == null)
            {
                throw new ArgumentNullException("otherEvent");
            }

            // A plain ReceivedEvent or an LE meta event gives null here, so the match returns
            // false rather than falling back to event-code comparison.
            var asEvent = otherEvent as ReceivedCommandStatusEvent;

            if (asEvent == null)
            {
                return false;
            }

            // Without an operator overload on CommandOpcode, == compares references.
            return CommandOpCode == asEvent.CommandOpCode;
        }

        public override string ToString()
        {
            return $"EventCode: CommandStatus, CommandOpCode: {CommandOpCode}, {PacketInfo}";
        }
    }
}
