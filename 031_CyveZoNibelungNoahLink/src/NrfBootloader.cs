/*
 * Drives the NRF bootloader through an IAirLink. Each command is wrapped in a header of
 * HciCommand, opcode, HciOpCodeExtension and payload length, plus an optional packed payload, and
 * sent as one AirLink command. ReadNrfResponse gathers the reply: it takes the declared length
 * from index 2 of the first buffer, drops that buffer's first 7 bytes, and keeps reading until the
 * rest arrives. QueryDevice, ExitBootloaderMode and ReadFlash interpret the reassembled payload
 * and return null or false when a reply is missing or short.
 */
using System;
using System.IO;
using System.Linq;
using NLog;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.NoahLink
{
    internal class NrfBootloader : INrfBootloader
    {
        private enum OpCode : byte
        {
            QueryDevice = 0x02,
            Read = 0x07,
            Reset = 0x08
        }

        private readonly IAirLink _airLink;

        /// <summary>
        /// Flash reads must start on a multiple of this value and are requested in whole pages, up
        /// to seven pages (224 bytes) per request.
        /// </summary>
        private const int PageSize = 32;

        private const byte HciCommand = 0x01;
        private const byte HciOpCodeExtension = 0xFE;

        public NrfBootloader(IAirLink airLink)
        {
            _airLink = airLink ?? throw new ArgumentNullException(nameof(airLink));
        }

        /// <summary>
        /// Keeps only the first 10 payload bytes; fewer bytes, or no reply, gives null.
        /// </summary>
        public NrfQueryResponse QueryDevice()
        {
            SendNrfCommand(OpCode.QueryDevice);
            var readBuffer = ReadNrfResponse();
            if (readBuffer == null || readBuffer.Length < 10)
                return null;
            return NrfQueryResponse.Parse(readBuffer.Take(10).ToArray());
        }

        /// <summary>
        /// Returns true only when payload byte 6 is zero; a missing reply or one shorter than 7
        /// bytes gives false.
        /// </summary>
        public bool ExitBootloaderMode()
        {
            SendNrfCommand(OpCode.Reset);
            var readBuffer = ReadNrfResponse();
            if (readBuffer == null || readBuffer.Length < 7)
                return false;
            return readBuffer[6] == 0;
        }

        /// <summary>
        /// An address not aligned to 32 returns null before anything is sent. Each request covers
        /// at most 224 bytes and is rounded up to a whole page, then trimmed back; for example,
        /// length 40 requests 64 bytes and keeps 40. Any failed chunk makes the whole read return
        /// null.
        /// </summary>
        public byte[] ReadFlash(UInt16 address, int length)
        {
            if (length > 65536) throw new ArgumentOutOfRangeException(nameof(length));
            if (address % 32 != 0)
                return null;
            var remainingLength = length;
            int offset = address;
            using (var memoryStream = new MemoryStream())
            {
                while (remainingLength > 0)
                {
                    byte actualReadLength = (byte)Math.Min(PageSize * 7, remainingLength);
                    var paddingBytes = actualReadLength % PageSize == 0 ? 0 : PageSize - (actualReadLength % PageSize);
                    var readBuffer = ReadFlashPage((UInt16)offset, (byte)(actualReadLength + paddingBytes));
                    if (readBuffer == null)
                        return null;

                    memoryStream.Append(readBuffer.Take(actualReadLength).ToArray());
                    remainingLength -= actualReadLength;
                    offset += actualReadLength;
                }

                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Sends the address and length packed according to the IB format, then trims the reply to
        /// readLength.
        /// </summary>
        private byte[] ReadFlashPage(UInt16 address, byte readLength)
        {
            if (readLength > PageSize * 7)
                throw new ArgumentException($"The max read size cannot exceed {PageSize * 7} bytes", nameof(readLength));

            SendNrfCommand(OpCode.Read, "IB", address, readLength);
            var readBuffer = ReadNrfResponse();
            if (readBuffer == null)
                return null;

            return readBuffer.Take(readLength).ToArray();
        }

        /// <summary>
        /// The first buffer carries the payload length at index 2 and payload from index 7, so
        /// expectedBytes is what remains after it. For example, a 64-byte buffer declaring 100
        /// holds 57 bytes, leaving 43 for later reads, and only the needed bytes of those reads are
        /// kept. A first buffer under 3 bytes, or an empty follow-up read, gives null.
        /// </summary>
        private byte[] ReadNrfResponse()
        {
            var totalReadBuffer = _airLink.AirLinkReadBuffer();
            if (totalReadBuffer.Length < 3)
                return null;
            var expectedBytes = totalReadBuffer[2] - (totalReadBuffer.Length - 7);
            using (var totalReadStream = new MemoryStream())
            {
                totalReadStream.Append(totalReadBuffer.Skip(7).ToArray());

                while (expectedBytes > 0)
                {
                    totalReadBuffer = _airLink.AirLinkReadBuffer();
                    if (totalReadBuffer.Length == 0)
                        return null;
                    totalReadStream.Append(totalReadBuffer.Take(expectedBytes).ToArray());
                    expectedBytes -= totalReadBuffer.Length;
                }

                return totalReadStream.ToArray();
            }
        }

        private void SendNrfCommand(OpCode opcode)
        {
            var encodedCommand = EncodeHciCommand(opcode);
            _airLink.SendAirLinkCommand(encodedCommand);
        }

        private void SendNrfCommand(OpCode opcode, string format, params object[] args)
        {
            var encodedCommand = EncodeHciCommand(opcode, format, args);
            _airLink.SendAirLinkCommand(encodedCommand);
        }

        /// <summary>
        /// This form sends a payload length of zero and no payload.
        /// </summary>
        private static byte[] EncodeHciCommand(OpCode opcode)
        {
            return new[] { HciCommand, (byte)opcode, HciOpCodeExtension, (byte)0x00 };
        }

        private static byte[] EncodeHciCommand(OpCode opcode, string format, params object[] args)
        {
            var encodedData = StructPack.Pack(format, args);
            // The fourth byte is the packed payload's length cast to a byte, followed by the
            // payload itself.
            return StructPack.Pack("BBBB b", HciCommand, (byte)opcode, HciOpCodeExtension, (byte)encodedData.Length, encodedData);
        }
    }
}
