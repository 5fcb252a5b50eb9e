/*
 * Carries one received L2CAP payload with its connection handle, channel id, packet sequence
 * number and longest fragment length. Only Data is checked, and null is rejected. The array is
 * kept by reference, not copied, so later writes by the caller show through.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    [ExcludeFromCodeCoverage]
    public class L2CapDataReceivedArgs
    {
        public ConnectionHandle ConnectionHandle { get; }
        public ushort ChannelId { get; }
        public long DataPacketSequenceNo { get; }
        public byte[] Data { get; }
        public int LongestFragment { get; }

        public L2CapDataReceivedArgs(ConnectionHandle connectionHandle, ushort channelId, long dataPacketSequenceNo, byte[] data, int longestFragment)
        {
            ConnectionHandle = connectionHandle;
            ChannelId = channelId;
            DataPacketSequenceNo = dataPacketSequenceNo;
            Data = data ?? throw new ArgumentNullException(nameof(data));
            LongestFragment = longestFragment;
        }

        public override string ToString()
        {
            return $"{nameof(ConnectionHandle)}: {ConnectionHandle}, {nameof(ChannelId)}: {ChannelId}, {nameof(DataPacketSequenceNo)}: {DataPacketSequenceNo}, {nameof(Data)}: {Data}";
        }
    }
}
