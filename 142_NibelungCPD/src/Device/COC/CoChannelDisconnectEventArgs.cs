/*
 * Carries the affected channel and whether the local side ended it to OnDisconnected subscribers.
 * The public constructor takes the flag directly, while the internal one derives it from the lower
 * layer's disconnect args.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Communication.Base.L2CAP;

namespace Nibelung.CPD.Device.COC
{
    /// <summary>
    /// Class CoChannelDisconnectEventArgs
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CoChannelDisconnectEventArgs : EventArgs
    {
        public ICoChannel Channel { get; }

        /// <summary>
        /// Returns true if local host terminated the channel ( received a disconnect response )
        /// </summary>
        public bool TerminatedByLocalHost { get; }

        public CoChannelDisconnectEventArgs(ICoChannel channel, bool terminatedByLocalHost)
        {
            Channel = channel ?? throw new ArgumentNullException(nameof(channel));
            TerminatedByLocalHost = terminatedByLocalHost;
        }

        internal CoChannelDisconnectEventArgs(ICoChannel channel, ConnectionOrientedChannelDisconnectEventArgs nibelungDisconnectEventArgs)
        {
            // These args are checked before the channel, so when both are null the exception names
            // nibelungDisconnectEventArgs.
            if( nibelungDisconnectEventArgs==null ) throw new ArgumentNullException(nameof(nibelungDisconnectEventArgs));

            Channel = channel ?? throw new ArgumentNullException(nameof(channel));
            // A slave-terminated disconnect gives TerminatedByLocalHost false, and any other
            // disconnect gives true.
            TerminatedByLocalHost = !nibelungDisconnectEventArgs.TerminatedBySlave;
        }

        /// <summary>
        /// ToString override
        /// </summary>
        /// <returns>String rep of args</returns>
        public override string ToString()
        {
            return
                $"Slave PSM: {Channel.SlavePsm}, {nameof(TerminatedByLocalHost)}: {TerminatedByLocalHost}";
        }
    }
}
