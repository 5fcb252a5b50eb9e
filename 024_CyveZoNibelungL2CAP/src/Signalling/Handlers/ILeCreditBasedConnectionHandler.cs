/*
 * Signalling handler contract for LE credit-based channels: it raises events for incoming
 * connection requests and flow-control credits, sends a connection request and returns the peer's
 * response within a timeout, and sends credit grants with no return value.
 */
using System;

using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.Base.L2CAP.Response;

namespace CyveZo.Nibelung.L2CAP.Signalling.Handlers
{
    internal interface ILeCreditBasedConnectionHandler : IL2CapSignallingHandler
    {
        event EventHandler<DynamicDispatchedPacketEventArgs> OnLeFlowControlCredit;
        event EventHandler<LeCreditBasedConnectionRequestEventArgs> OnLeCreditBasedConnectionRequest;

        LeCreditBasedConnectionResponse SendLeCreditBasedConnectionRequest(ConnectionHandle connectionHandle, ushort lePsm, ushort sourceCid, ushort maxSduSize, ushort maxPduSize, ushort initialCredits, TimeSpan connectTimeout);
        void SendLeFlowControlCredit(ConnectionHandle connectionHandle, ushort sourceCid, ushort credits);
    }
}
