/*
 * Pairs outgoing commands with their responses: GetWaiterForCommand registers a waiter keyed by
 * link, identifier and opcode, and FindSignalCommand hands a received response to the matching
 * waiter and reports whether one matched.
 */
using System;

using CyveZo.Nibelung.Communication.Base.L2CAP.Response;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.L2CAP.Signalling.Handlers
{
    internal interface IL2CapSignallingResponseQueue : IDisposable
    {
        L2CapSignallingWaiter<T> GetWaiterForCommand<T>(ConnectionHandle connectionHandle, byte identifier, L2CapSignallingOpcode opcode) where T : L2CapSignallingResponseBase;

        bool FindSignalCommand(ConnectionHandle connectionHandle, byte identifier, L2CapSignallingOpcode opcode, L2CapSignallingResponseBase response);
    }
}
