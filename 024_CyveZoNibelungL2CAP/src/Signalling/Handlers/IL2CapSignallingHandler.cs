/*
 * Disposable contract for a handler that is given each incoming signalling opcode or command
 * rejection, with its link, remote identifier, length and raw bytes, and returns a bool.
 */
using System;

using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.L2CAP.Signalling.Handlers
{
    public interface IL2CapSignallingHandler : IDisposable
    {
        bool HandleOpcode(L2CapSignallingOpcode opcode, ConnectionHandle connectionHandle, byte remoteIdentifier, int length, byte[] data);
        bool HandleCommandRejected(L2CapSignallingOpcode opcode, ConnectionHandle connectionHandle, byte remoteIdentifier, int length, byte[] data);
    }
}
