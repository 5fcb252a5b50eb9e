/*
 * Declares one L2CAP channel subscription: its channel id, direction, SDU and PDU size limits, a
 * callback for received data, and send and unsubscribe operations.
 */
using System;

using System.Threading.Tasks;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.L2CAP {
    public interface IL2CapChannel : IDisposable
    {
        ushort ChannelId { get; }

        bool IncomingChannel { get; }

        ushort MaxSduSize { get; }
        ushort MaxPduSize { get; }

        L2CapDataReceivedCallback OnDataReceivedCallback { get; set; }

        void Unsubscribe();

        /// <summary>
        /// Defaults: no acknowledgement event, ownsEvent false and customPduSize -1.
        /// </summary>
        void Send(ConnectionHandle connectionHandle, byte[] data, IL2CapEvent signalSendAckIl2CapEvent = null, bool ownsEvent = false, int customPduSize = -1);
        Task SendAsync(ConnectionHandle connectionHandle, byte[] data, IL2CapEvent signalSendAckIl2CapEvent = null, bool ownsEvent = false, int customPduSize = -1);

        /// <summary>
        /// Gets a buffer plus a start index into it and a sequence number, so the data need not
        /// begin at index 0.
        /// </summary>
        void DataReceived(byte[] data, int longestFragment, ConnectionHandle connectionHandle, long dataPacketSequenceNo, int startIndex);
    }
}
