/*
 * Abstract base recording the connection handle and channel ID of a queued package, both set once
 * in the constructor.
 */
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.L2CAP.Signalling
{
    public abstract class QueuedPackage
    {
        public ConnectionHandle ConnectionHandle { get; }
        
        public ushort ChannelId { get; }
        
        protected QueuedPackage(ConnectionHandle connectionHandle, ushort channelId)
        {
            ConnectionHandle = connectionHandle;
            ChannelId = channelId;
        }
    }
}
