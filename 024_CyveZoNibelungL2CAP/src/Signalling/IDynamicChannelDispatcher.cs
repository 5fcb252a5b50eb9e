/*
 * Contract for routing dynamic-channel traffic per link: channel IDs are registered, then
 * activated or cancelled, and incoming flow-control credits and data fragments are dispatched by
 * channel ID, with OnPacketDispatch as the event through which dispatched packets are reported.
 */
using System;

using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.L2CAP.Signalling
{
    public interface IDynamicChannelDispatcher
    {
        event EventHandler<DynamicDispatchedPacketEventArgs> OnPacketDispatch;

        void RegisterNewChannel(ConnectionHandle connectionHandle, ushort channelId);
        void ActivateChannel(ConnectionHandle connectionHandle, ushort channelId);
        void CancelNewChannel(ConnectionHandle connectionHandle, ushort channelId);
        void DispatchFlowControlCredits(ConnectionHandle connectionHandle, ushort channelId, byte remoteIdentifier, ushort deltaCredits);
        void DispatchChannelData(ConnectionHandle connectionHandle, ushort channelId, long dataPacketSequenceNo, int startIndex, byte[] data, int longestFragment);

        bool IsReservedChannel(ConnectionHandle connectionHandle, ushort channelId);
    }
}
