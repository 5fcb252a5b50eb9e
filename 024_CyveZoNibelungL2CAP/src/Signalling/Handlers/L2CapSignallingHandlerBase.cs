/*
 * Common base for signalling handlers. Subclasses implement opcode and command-reject handling,
 * each returning whether it claimed the message, and may override the empty Dispose(bool) hook,
 * which Dispose calls with true.
 */
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.L2CAP.Signalling.Handlers
{
    internal abstract class L2CapSignallingHandlerBase : IL2CapSignallingHandler
    {
        public abstract bool HandleOpcode(L2CapSignallingOpcode opcode, ConnectionHandle connectionHandle, byte remoteIdentifier, int length, byte[] data);
        public abstract bool HandleCommandRejected(L2CapSignallingOpcode opcode, ConnectionHandle connectionHandle, byte remoteIdentifier, int length, byte[] data);

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
