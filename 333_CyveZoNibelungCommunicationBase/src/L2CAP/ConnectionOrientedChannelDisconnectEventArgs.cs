/*
 * Event data for a connection-oriented channel disconnect. It holds a single TerminatedBySlave
 * flag that the constructor fixes and nothing can change afterwards; ToString gives it as a
 * name-value pair.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    public class ConnectionOrientedChannelDisconnectEventArgs : EventArgs
    {
        public bool TerminatedBySlave { get; }

        public ConnectionOrientedChannelDisconnectEventArgs(bool terminatedBySlave)
        {
            TerminatedBySlave = terminatedBySlave;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"{nameof(TerminatedBySlave)}: {TerminatedBySlave}";
        }
    }
}
