/*
 * Declares a map from ushort channel IDs to IL2CapChannel subscribers, with a reserved-ID set from
 * which the next free ID can be taken and later released.
 */
using CyveZo.Nibelung.Communication.Base.L2CAP;

namespace CyveZo.Nibelung.L2CAP
{
    public interface IChannelReceiverMap
    {
        bool SubscribeToChannel(ushort channelId, IL2CapChannel channel);
        bool RemoveSubscription(ushort channelId, IL2CapChannel expectedChannel);
        IL2CapChannel GetSubscriber(ushort channelId);
        bool IsChannelActive(ushort channelId);
        bool IsReservedChannel(ushort channelId);
        ushort ReserveNextAvailableChannel();
        bool RemoveReservedChannel(ushort channelId);
    }
}
