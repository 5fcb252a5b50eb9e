/*
 * Delivers one receive result from a connection-oriented channel: the channel, a status, and the
 * data bytes when the status is success. The public constructor builds a success event from a byte
 * array. The internal constructor converts the library's dynamic-channel event, mapping its status
 * to CoCReceiveStatus and taking the data only on success. IsSuccess is derived from Status, and
 * ToString shows either the error status or the data in hex.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core;

namespace Nibelung.CPD.Device.COC
{
    public class CoCDataReceivedEventArgs : EventArgs
    {
        public ICoChannel Channel { get; }
        public CoCReceiveStatus Status { get; }
        public byte[] Data { get; }
        public bool IsSuccess { get { return Status == CoCReceiveStatus.Success; } }

        public CoCDataReceivedEventArgs(ICoChannel channel, byte[] data)
        {
            Channel = channel ?? throw new ArgumentNullException("channel");
            Data = data ?? throw new ArgumentNullException("data");
            Status = CoCReceiveStatus.Success;
        }

        internal CoCDataReceivedEventArgs(ICoChannel channel, DynamicChannelDataReceivedEventArgs nibelungEvent)
        {
            if (nibelungEvent == null)
                throw new ArgumentNullException(nameof(nibelungEvent));

            Channel = channel ?? throw new ArgumentNullException("channel");
            Status = MapStatusCode(nibelungEvent.Status);
            // On a failure status Data stays null, so readers must check IsSuccess before using
            // it.
            if (IsSuccess)
            {
                Data = nibelungEvent.Data.ToArray();
            }
        }

        /// <summary>
        /// Only three statuses map. Any other value throws ArgumentOutOfRangeException, which
        /// surfaces from the internal constructor.
        /// </summary>
        private static CoCReceiveStatus MapStatusCode(DynamicChannelReceivedStatus nibelungStatus)
        {
            switch (nibelungStatus)
            {
                case DynamicChannelReceivedStatus.Success:
                    return CoCReceiveStatus.Success;
                case DynamicChannelReceivedStatus.DataTooBig:
                    return CoCReceiveStatus.DataTooBig;
                case DynamicChannelReceivedStatus.OutOfReceiverCredits:
                    return CoCReceiveStatus.OutOfReceiverCredits;
                default:
                    throw new ArgumentOutOfRangeException(nameof(nibelungStatus), nibelungStatus, null);
            }
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            if (!IsSuccess)
            {
                return string.Format("Error Code: {0} (Slave PSM: {1})", Status, Channel.SlavePsm);
            }
            return string.Format("Data: {0} (Slave PSM: {1})", Data.ToHexString(false), Channel.SlavePsm);
        }
    }
}
