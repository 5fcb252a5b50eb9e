/*
 * Event data for data arriving on a dynamic channel, or for a receive failure. The data
 * constructor copies the array and marks Success. The error constructor leaves Data null and
 * refuses Success as a status, so IsSuccess is true exactly when Data is set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    public class DynamicChannelDataReceivedEventArgs : EventArgs
    {
        public DynamicChannelReceivedStatus Status { get; }
        public byte[] Data { get; }
        public ushort ChannelId { get; }

        public bool IsSuccess => Status == DynamicChannelReceivedStatus.Success;

        public DynamicChannelDataReceivedEventArgs(byte[] data, ushort channelId)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            // ToArray makes a new array, so later writes to the caller's buffer do not reach the
            // event.
            Data = data.ToArray();
            ChannelId = channelId;
            Status = DynamicChannelReceivedStatus.Success;
        }

        public DynamicChannelDataReceivedEventArgs(ushort channelId, DynamicChannelReceivedStatus errorCode)
        {
            if (errorCode == DynamicChannelReceivedStatus.Success) throw new ArgumentException("Cannot be Success");
            ChannelId = channelId;
            Status = errorCode;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return IsSuccess ? $"Channel: {ChannelId}, Data: {Data.ToHexString(false)}" : $"Channel: {ChannelId}, Error Code: {Status}";
        }
    }
}
