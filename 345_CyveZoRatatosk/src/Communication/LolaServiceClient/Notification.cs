/*
 * Represents one received LOLA notification and reads its fields. Parse splits the first byte into
 * the packet type (top two bits) and the operation code (low six bits), reads the status code from
 * the second byte, and keeps the whole raw array, header included, as Data. ParseStartPacket and
 * GetPayloadForContinuationPacket then extract payloads, each accepting only its own packet type.
 * IsError, IsProtocolRetry and StatusMessage interpret the status code.
 */
using CyveZo.Ratatosk.FittingDongleDriver.LolaService;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class Notification
    {
        /// <summary>
        /// Holds the bytes after the 4-byte start header together with the 16-bit length read from
        /// that header.
        /// </summary>
        public struct StartPacketContent
        {
            public StartPacketContent(byte[] payload, int actualReceiveLength)
            {
                Payload = payload;
                ActualReceiveLength = actualReceiveLength;
            }

            public byte[] Payload;
            public int ActualReceiveLength;
        }

        private readonly ILogger _logger;

        private const int NotificationHeaderSize = 2;

        private string _statusMessage;

        /// <summary>
        /// Both arguments must be non-null; the data is copied into a new array through ToArray.
        /// </summary>
        internal Notification(PacketType packetType, LolaOperation operation, LoLaStatusCode statusCode, IEnumerable<byte> data, ILogger logger)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            _logger = logger ?? throw new ArgumentNullException("logger");
            PacketType = packetType;
            Operation = operation;
            StatusCode = statusCode;
            Data = data.ToArray();
        }

        public static Notification Parse(ILogger logger, byte[] data)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // At least the two header bytes (type/operation and status) are required; shorter
            // input throws ArgumentException with the bytes in hex.
            if (data.Length < NotificationHeaderSize)
            {
                throw new ArgumentException("Invalid LOLA packet received: " + data.ToHexString(), "data");
            }

            // Example: a first byte of 0x41 gives 0x41 & 0xC0 = 0x40 (Start) and 0x41 & 0x3F =
            // 0x01 as the operation code.
            var notificationType = (byte)(data[0] & (0xff - 0x3f));
            var opCode = (LolaOperation)(byte)(data[0] & (0xff - 0xc0));
            var statusCode = (LoLaStatusCode)data[1];
            return new Notification((PacketType)notificationType, opCode, statusCode, data, logger);
        }

        internal LolaOperation Operation { get; }

        public PacketType PacketType { get; }

        public LoLaStatusCode StatusCode { get; }

        public byte[] Data { get; }

        public bool IsError
        {
            get
            {
                return StatusCode.IsError();
            }
        }

        /// <summary>
        /// The message is mapped on first access and cached, so later reads do not map again.
        /// </summary>
        public virtual string StatusMessage => _statusMessage ?? (_statusMessage = LolaStatusCodeMapper.MapErrorCodeToStringEx(StatusCode));

        public bool IsProtocolRetry
        {
            get
            {
                return StatusCode.IsProtocolRetry();
            }
        }

        /// <summary>
        /// Counts every byte after the 2-byte header: a 6-byte packet gives 4. For start packets
        /// this count includes the two length bytes.
        /// </summary>
        public int PayloadLength
        {
            get
            {
                return Data.Length - NotificationHeaderSize;
            }
        }

        public StartPacketContent ParseStartPacket()
        {
            if (PacketType != PacketType.Start)
            {
                throw new LolaException("Start packet expected");
            }

            // A start packet has a 4-byte header: the 2-byte notification header followed by a
            // 2-byte receive length.
            const int StartPacketHeaderSize = NotificationHeaderSize + 2;
            if (Data.Length < StartPacketHeaderSize)
            {
                throw new LolaException(string.Format("Invalid read-response packet length: {0}", Data.Length));
            }

            // BitConverter reads in the machine's byte order; on a little-endian machine the bytes
            // 0x10 0x00 at offsets 2 and 3 give 16.
            var actualReceiveLength = BitConverter.ToUInt16(Data, NotificationHeaderSize);
            var payload = Data.Skip(StartPacketHeaderSize).ToArray();
            if (_logger.IsTraceEnabled)
            {
                _logger.Trace(string.Format("Start Packet received ({0}): {1}", payload.Length, payload.ToHexString()));
            }

            return new StartPacketContent(payload, actualReceiveLength);
        }

        public byte[] GetPayloadForContinuationPacket()
        {
            if (PacketType != PacketType.Continuation)
            {
                throw new LolaException("Continuation packet expected");
            }

            // The payload is everything after the 2-byte header. An empty payload only logs a
            // warning and is still returned as an empty array.
            var payload = Data.Skip(NotificationHeaderSize).ToArray();
            if (payload.Length == 0)
            {
                _logger.Warn("Continuation Packet with zero-length payload received");
            }
            else
            {
                if (_logger.IsTraceEnabled)
                {
                    _logger.Trace(string.Format("Continuation Packet received ({0}): {1}", payload.Length, payload.ToHexString()));
                }
            }

            return payload;
        }

        /// <summary>
        /// Status codes not defined in the enum are written as a hex number.
        /// </summary>
        private static string StatusCodeAsString(LoLaStatusCode statusCode)
        {
            if (!Enum.IsDefined(typeof(LoLaStatusCode), statusCode))
            {
                return string.Format("0x{0:X}", statusCode);
            }

            return string.Format("{0} (0x{1})", statusCode, statusCode);
        }

        /// <summary>
        /// Error notifications leave out the payload length.
        /// </summary>
        public override string ToString()
        {
            var statusCodeAsString = StatusCodeAsString(StatusCode);
            if (IsError)
            {
                return string.Format("Error - StatusCode: {0}, PacketType: {1}", statusCodeAsString, PacketType);
            }

            return string.Format("StatusCode: {0}, PacketType: {1}, Payload length: {2}", statusCodeAsString, PacketType, PayloadLength);
        }
    }
}
