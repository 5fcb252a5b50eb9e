/*
 * Signalling handler contract that raises an event for incoming disconnection requests and sends
 * one for a CID pair, with an optional timeout.
 */
using System;

using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.L2CAP.Signalling.Handlers
{
    public interface IDisconnectionRequestHandler : IL2CapSignallingHandler
    {
        event EventHandler OnDisconnectRequest;

        bool SendDisconnectionRequest(ConnectionHandle connectionHandle, ushort sourceCid, ushort destinationCid, TimeSpan? timeout);
    }
}
