using System;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.LoadBalancer
{
    /// <summary>
    /// One L2CAP packet queued for a connection, handed out as HCI ACL data packets of at most
    /// maxDataPacketLength payload bytes each: the first flagged as a first packet, the rest as
    /// continuing fragments. The event, if any, is set once the last chunk has been taken.
    /// </summary>
    public sealed class DataToSend : IDisposable
    {
        private readonly int _maxDataPacketLength;
        private readonly byte[] _data;
        private readonly IL2CapEvent _signalSendAckEvent;
        private readonly bool _ownsEvent;
        private int _index;

        public DataToSend(int maxDataPacketLength, ConnectionHandle connectionHandle, byte[] data, IL2CapEvent signalSendAckEvent, bool ownsEvent)
        {
            if (maxDataPacketLength < 1) throw new ArgumentOutOfRangeException(nameof(maxDataPacketLength));

            _maxDataPacketLength = maxDataPacketLength;
            ConnectionHandle = connectionHandle;
            _data = data ?? throw new ArgumentNullException(nameof(data));
            _signalSendAckEvent = signalSendAckEvent;
            _ownsEvent = ownsEvent;
        }

        public ConnectionHandle ConnectionHandle { get; }

        public int Length => _data.Length;

        public bool AnyDataToSend => _index < _data.Length;

        /// <summary>
        /// The next ACL packet: handle and boundary flags, payload length, payload.
        /// </summary>
        public byte[] GetNextChunk()
        {
            if (!AnyDataToSend)
            {
                return null;
            }

            var flags = _index == 0 ? AclPacketBoundaryFlags.FirstPacket : AclPacketBoundaryFlags.ContinuingFragment;
            var length = Math.Min(_maxDataPacketLength, _data.Length - _index);
            var handleAndFlags = (ushort)((ConnectionHandle.Value & 0x0FFF) | ((int)flags << 12));

            var chunk = new byte[4 + length];
            chunk[0] = (byte)handleAndFlags;
            chunk[1] = (byte)(handleAndFlags >> 8);
            chunk[2] = (byte)length;
            chunk[3] = (byte)(length >> 8);
            Array.Copy(_data, _index, chunk, 4, length);
            _index += length;

            return chunk;
        }

        public void SignalDataSend()
        {
            _signalSendAckEvent?.Set();
        }

        public void Dispose()
        {
            if (_ownsEvent)
            {
                _signalSendAckEvent?.Dispose();
            }
        }

        public override string ToString() => $"DataToSend(Connection Handle: {ConnectionHandle}, Length: {Length}, Sent: {_index})";
    }
}
