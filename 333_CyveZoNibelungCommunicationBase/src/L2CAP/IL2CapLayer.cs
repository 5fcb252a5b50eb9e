/*
 * Extends the receiver with channel management: reserving, checking and releasing channel ids,
 * subscribing channels, and sending data on a channel of a connection. An optional delegate can
 * transform received data per channel.
 */
using System.Threading.Tasks;
using CyveZo.Nibelung.Communication.Base.HCI;

namespace CyveZo.Nibelung.Communication.Base.L2CAP {
    public interface IL2CapLayer : IL2CapReceiver
    {
        PreProcessReceivedDataDelegate PreProcessReceivedData { get; set; }

        bool IsChannelActive(ushort channelId);

        ushort ReserveNextAvailableChannel();

        void RemoveReservedChannel(ushort channelId);

        bool IsFixedChannel(ushort channelId);

        IL2CapChannel SubscribeToChannel(ushort channelId);

        /// <summary>
        /// This overload also binds the subscription to a connection and sets its SDU and PDU size
        /// limits.
        /// </summary>
        IL2CapChannel SubscribeToChannel(CyveZo.Nibelung.Core.Domain.ConnectionHandle connectionHandle, ushort channelId, ushort maxSduSize, ushort maxPduSize );

        IL2CapChannel GetChannelSubscriber(ushort channelId);

        void RemoveSubscription(ushort channelId, IL2CapChannel channel);

        void SendData(CyveZo.Nibelung.Core.Domain.ConnectionHandle connectionHandle, ushort channelId, byte[] data, IL2CapEvent signalSendAckIl2CapEvent = null, bool ownsEvent = false, int customPduSize = -1);

        Task SendDataAsync(CyveZo.Nibelung.Core.Domain.ConnectionHandle connectionHandle, ushort channelId, byte[] data, IL2CapEvent signalSendAckIl2CapEvent = null, bool ownsEvent = false, int customPduSize = -1);
    }
}
