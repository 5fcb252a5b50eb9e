/*
 * Abstract base for HCI event arguments that adds a settable Handled flag on top of the packet
 * info passed to HciEventArgs.
 */
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.HCI.Events
{
    [ExcludeFromCodeCoverage]
    public abstract class HandledBaseEventArgs : CyveZo.Nibelung.Communication.Base.HCI.Events.HciEventArgs
    {
        public bool Handled { get; set; }

        protected HandledBaseEventArgs(IncomingPacketInfo packetInfo)
            : base(packetInfo)
        {
        }
    }
}
