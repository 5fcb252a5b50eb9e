/*
 * Runs a request and reply command layer over an IDevice. Each command goes out as a byte frame,
 * and the reply is collected by one or more reads. In most replies the first byte echoes the
 * opcode, the second is an ACK or NACK status, the third is a payload length, and the payload
 * starts at index 3. The read helpers turn timeouts and null reads into an empty buffer, so an
 * empty reply means no data everywhere in this class. Version queries, flash reads, the serial
 * number, LEDs and reboots each send a command, adjust the device read timeout where needed, check
 * the reply with ExpectResponse or the ACK/NACK wait loop, and then decode fixed offsets.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using NLog;
using Nibelung.CPD;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Device;

namespace CyveZo.Nibelung.NoahLink
{
    [SuppressMessage("ReSharper", "UnusedMemberInSuper.Global")]
    internal class AirLinkProtocol : IAirLinkProtocol
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returned instead of null on a null read or a device timeout, so callers can test Length
        /// == 0 without a null check.
        /// </summary>
        private static readonly byte[] EmptyBuffer = new byte[0];

        /// <summary>
        /// Read timeout for the pre-reboot flush when the short timeout is requested; otherwise the
        /// flush uses 200 ms.
        /// </summary>
        private static readonly TimeSpan RebootFlushTimeout = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Set after the flush, while waiting for the reboot command's ACK or NACK.
        /// </summary>
        private static readonly TimeSpan RebootTimeout = TimeSpan.FromMilliseconds(2500);

        /// <summary>
        /// Read timeout used while waiting for the PIC firmware reply and the AirLink 2+ NRF
        /// version reply.
        /// </summary>
        private static readonly TimeSpan FirmwareVersionReadTimeout = TimeSpan.FromMilliseconds(3000);

        private readonly IDevice _device;

        /// <summary>
        /// Status values found at index 1 of a reply; any other value there counts as an
        /// unrecognized status.
        /// </summary>
        private const byte Ack = 0x01;
        private const byte Nack = 0x00;

        /// <summary>
        /// The reply header is opcode, status and payload length, so data starts at this index; the
        /// version and hardware reads also use it as the header size.
        /// </summary>
        private const int ReadFlashResponseHeaderLength = 3;

        /// <summary>
        /// Decodes the command-configuration reply: the flash address the serial number is read
        /// from sits at bytes 3 and 4, and BitConverter reads it in the host's byte order.
        /// </summary>
        private class CommandConfigurationData
        {
            public UInt16 Address { get; }

            public CommandConfigurationData(byte[] data)
            {
                Address = BitConverter.ToUInt16(data, 3);
            }
        }

        public IDevice Device { get { return _device; } }

        public AirLinkProtocol(IDevice device)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));
        }

        /// <summary>
        /// Defaults to the AirLink 2+ path.
        /// </summary>
        public virtual Version GetNrfVersion()
        {
            return GetNrfVersion(false);
        }

        /// <summary>
        /// Returns null when the version cannot be read; the AirLink 2+ path can also throw
        /// AirLinkException on a malformed length byte.
        /// </summary>
        public virtual Version GetNrfVersion(bool airLink1)
        {
            Logger.Debug("GetNrfVersion()");
            var result = GetNrfVersionInner(airLink1);
            var resultText = result == null ? "<unknown>" : result.ToString();
            Logger.Debug("GetNrfVersion() result: " + resultText);
            return result;
        }

        /// <summary>
        /// Throws AirLinkException when no reply arrives or the reply is a NACK.
        /// </summary>
        public virtual PicVersionInfo GetPicFirmwareInfo()
        {
            Logger.Debug("GetPicFirmwareInfo()");
            var result = GetPicFirmwareInfoInner();
            var resultText = result == null ? "<unknown>" : result.ToString();
            Logger.Debug("GetPicFirmwareInfo() result: " + resultText);
            return result;
        }

        public virtual int GetHardwareVersion()
        {
            Logger.Debug("GetHardwareVersion()");
            var result = GetHardwareVersionInner();
            Logger.Debug($"GetHardwareVersion() result: {result}");
            return result;
        }

        /// <summary>
        /// Throws AirLinkException if the reply is missing, too short, not an ACK, or holds
        /// non-digit characters.
        /// </summary>
        public string GetPicSerialNumber()
        {
            Logger.Debug("GetPicSerialNumber()");
            var result = GetPicSerialNumberInner();
            var resultText = result ?? "<unknown>";
            Logger.Debug("GetPicSerialNumber() result: " + resultText);
            return result;
        }

        /// <summary>
        /// Both safe reboots go through InternalSafeReboot and differ only in the opcode.
        /// </summary>
        public virtual void SafeReboot(bool withShortTimeout)
        {
            InternalSafeReboot(AirLinkOpcodes.NrfReboot, withShortTimeout);
        }

        public virtual void SafeSoftReboot(bool withShortTimeout)
        {
            InternalSafeReboot(AirLinkOpcodes.SoftReset, withShortTimeout);
        }

        /// <summary>
        /// Sends the reboot without flushing or waiting for a reply, and sets WasRebooted
        /// regardless; SafeReboot sets the flag only after an ACK or NACK arrives.
        /// </summary>
        public virtual void DirectReboot()
        {
            Logger.Debug("DirectReboot()");
            SendAirLinkCommand(AirLinkOpcodes.NrfReboot);
            _device.WasRebooted = true;
        }

        public virtual void SendAirLinkCommand(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // The hex dump and the legacy mapping are built only when debug logging is on.
            if (Logger.IsDebugEnabled)
            {
                var debugData = GetSendCommandText(data);
                Logger.Debug("#HCICOM# #SEND# HCI Send AirLink Command{0}:\r\n{1}", debugData, data.ToHexString());
                Logger.Debug("#SPECIAL# SEND LEGACY {0}", DataLogMapper.SendLegacy(data));
            }
            _device.Write(data);
        }

        /// <summary>
        /// Performs a single read; an empty array means timeout or no data, and the result is never
        /// null.
        /// </summary>
        public virtual byte[] AirLinkReadBuffer()
        {
            Logger.Debug("AirLinkReadBuffer()");
            return AirLinkReadBufferInternal(false);
        }

        /// <summary>
        /// Reads until a buffer comes back empty and keeps only the last non-empty one, so earlier
        /// buffers are dropped. Returns null when the first read is already empty, and only the
        /// final buffer gets the decoded log line.
        /// </summary>
        public virtual byte[] AirLinkFlushReadBuffer()
        {
            Logger.Debug("AirLinkFlushReadBuffer()");
            byte[] data = null;
            for (;;)
            {
                var readBuffer = AirLinkReadBufferInternal(true);
                if (readBuffer.Length == 0)
                    break;
                data = readBuffer;
            }

            LogReceivedData(data);
            return data;
        }

        /// <summary>
        /// Discards incoming buffers until a read returns empty, meaning no data or a timeout.
        /// </summary>
        public virtual void AirLinkFlushBuffer()
        {
            Logger.Debug("AirLinkFlushBuffer()");
            while (AirLinkReadBufferInternal(true).Length != 0)
            {
            }
        }

        /// <summary>
        /// Splits the read into chunks of at most 55 bytes, the ReadFlashPage limit, and moves the
        /// address forward by each chunk. For example, length 120 gives requests of 55, 55 and 10
        /// bytes at address, address+55 and address+110. A length of zero or less returns an empty
        /// array.
        /// </summary>
        public byte[] ReadFlash(UInt16 address, int length)
        {
            if (length > 65536) throw new ArgumentOutOfRangeException(nameof(length));

            var remainingLength = length;
            int offset = address;
            using (var memoryStream = new MemoryStream())
            {
                while (remainingLength > 0)
                {
                    byte page = (byte)Math.Min(55, remainingLength);
                    byte[] readBuffer = ReadFlashPage((UInt16)offset, page);
                    memoryStream.Append(readBuffer);
                    remainingLength -= page;
                    offset += page;
                }

                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Each non-null side gets its own command followed by one read that consumes the reply; a
        /// null side sends nothing.
        /// </summary>
        public void SetLeds(LedPattern? left, LedPattern? right)
        {
            if (left != null)
            {
                SendAirLinkCommand(AirLinkLedHelpers.EncodeLedCommand(
                    left.Value,
                    AirLinkLedHelpers.LedSide.Left));
                AirLinkReadBuffer();
            }

            if (right != null)
            {
                SendAirLinkCommand(AirLinkLedHelpers.EncodeLedCommand(
                    right.Value,
                    AirLinkLedHelpers.LedSide.Right));
                AirLinkReadBuffer();
            }
        }

        /// <summary>
        /// Skips replies shorter than two bytes or whose first byte is not the opcode, which
        /// consumes replies to other commands. Returns true for ACK and false for NACK. Returns
        /// null when a read comes back empty or the status byte is neither value. buffer holds the
        /// last read, which is empty after a timeout.
        /// </summary>
        internal bool? AirLinkReadWaitForSpecificAckOrNack(AirLinkOpcodes opcode, out byte[] buffer)
        {
            Logger.Debug("AirLinkReadWaitForSpecificAckOrNack({0})", opcode);

            do
            {
                buffer = AirLinkReadBufferInternal(true);
                if (buffer.Length == 0)
                    return null;
            } while (buffer.Length <= 1 || buffer[0] != (byte)opcode);

            switch (buffer[1])
            {
                case Ack: return true;
                case Nack: return false;
                default: return null;
            }
        }

        private PicVersionInfo GetPicFirmwareInfoInner()
        {
            SendAirLinkCommand(AirLinkOpcodes.GetPicFirmwareVersion);

            // FirmwareVersionReadTimeout applies to the wait inside this using block.
            using (new TemporaryReadTimeout(_device, FirmwareVersionReadTimeout))
            {
                var success = AirLinkReadWaitForSpecificAckOrNack(AirLinkOpcodes.GetPicFirmwareVersion, out var readBuffer);
                if (success == null)
                    throw new AirLinkException("Ack expected, no data");

                if (success == false)
                    throw new AirLinkException("Ack expected");

                var firmware = DecodeFirmwareName(readBuffer);

                // Major and minor come from bytes 3 and 4. DecodeFirmwareName decodes the name
                // from index 5 onward and rejects unknown length bytes.
                return new PicVersionInfo(new Version(readBuffer[3], readBuffer[4]), firmware);
            }
        }

        private Version GetNrfVersionInner(bool airLink1)
        {
            if (airLink1)
            {
                Logger.Debug("GetNrfVersion() === AirLink 1 ===");
                // Don't do a flush on this, because if this failed and a second command was sent, that second command
                // would then be blocked.
                SendAirLinkCommand(AirLinkOpcodes.NrfGetVersion);
                // This is a single read with no opcode filtering, so any other pending reply makes
                // the method return null.
                var readBuffer = AirLinkReadBufferInternal(true);
                // An AirLink 1 reply is accepted only with at least 5 bytes, the expected reply
                // code at index 0 and a value of at least 2 at index 1. Major and minor are then
                // read from indexes 2 and 3, not 3 and 4 as on AirLink 2+.
                if (readBuffer.Length < 5)
                    return null;
                if (readBuffer[0] != 0xC3) // (The reply to the above command)
                    return null;
                if (readBuffer[1] < 2)
                    return null;
                return new Version(readBuffer[2], readBuffer[3]);
            }

            // AirLink2

            Logger.Debug("GetNrfVersion() === AirLink 2+ ===");
            SendAirLinkCommand(AirLinkOpcodes.NrfGetVersion);
            using (new TemporaryReadTimeout(_device, FirmwareVersionReadTimeout))
            {
                var success = AirLinkReadWaitForSpecificAckOrNack(AirLinkOpcodes.NrfGetVersion, out var readBuffer);
                if (success == null)
                {
                    Logger.Debug("GetNrfVersion: NrfVersion timeout or unrecognized status");
                    return null;
                }

                Logger.Debug(
                    success.Value
                        ? "GetNrfVersion: NrfVersion got ACK"
                        : "GetNrfVersion: NrfVersion got NACK (indicating AirLink1)");

                // A NACK is not an error on this path; the caller gets null, which is how an
                // AirLink 1 device shows up here.
                if (success == false)
                    return null;

                var length = readBuffer[2];
                // The declared length must cover the two version bytes and fit inside the received
                // buffer; for example, a 64-byte buffer allows at most 61.
                if (length > readBuffer.Length - ReadFlashResponseHeaderLength || length < 2)
                    throw new AirLinkException("Bad version data");

                return new Version(readBuffer[3], readBuffer[4]);
            }
        }

        private int GetHardwareVersionInner()
        {
            SendAirLinkCommand(AirLinkOpcodes.GetHardwareVersion);

            // Uses the device's current read timeout, unlike the version reads.
            var readBuffer = AirLinkReadBufferInternal(false);
            ExpectResponse(AirLinkOpcodes.GetHardwareVersion, readBuffer, ReadFlashResponseHeaderLength, "GetHardwareVersion");

            if (readBuffer[1] != Ack)
            {
                throw new AirLinkException("Ack expected (got: {0})", readBuffer.Take(ReadFlashResponseHeaderLength).ToArray().DebugBufferToString());
            }

            var length = readBuffer[2];
            // At least one payload byte is required, and only the first one, at index 3, is
            // returned.
            if (length > readBuffer.Length - ReadFlashResponseHeaderLength || length < 1)
                throw new AirLinkException("Bad version data");

            return readBuffer[ReadFlashResponseHeaderLength];
        }

        private string GetPicSerialNumberInner()
        {
            var commandConfigurationData = GetCommandConfiguration();
            // Reads 11 payload bytes at the configured address. ExpectResponse requires 14 bytes
            // with ACK, so skipping 4 and taking 10 always yields exactly 10 bytes, indexes 4 to
            // 13 of the reply.
            var serialNumberBuffer = ReadFlashSmallDirect(commandConfigurationData.Address, 11)
                .Skip(4)
                .Take(10)
                .ToArray();

            var asAscii = System.Text.Encoding.ASCII.GetString(serialNumberBuffer);

            // All ten characters must be decimal digits; anything else throws with the raw bytes
            // in hex.
            if (!asAscii.All(char.IsDigit))
            {
                throw new AirLinkException(
                    "The serial number contains illegal characters ({0})",
                    serialNumberBuffer.ToHexString()
                );
            }

            return asAscii;
        }

        /// <summary>
        /// CallerMemberName fills caller with the calling method's name, so log and exception text
        /// show SafeReboot or SafeSoftReboot.
        /// </summary>
        private void InternalSafeReboot(AirLinkOpcodes rebootMethod, bool withShortTimeout, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            Logger.Debug("{0}(withShortTimeout: {1}) (method: {2})", caller, withShortTimeout, rebootMethod);
            // The flush runs under a 100 ms read timeout when withShortTimeout is set and 200 ms
            // otherwise.
            using (new TemporaryReadTimeout(_device, withShortTimeout ? RebootFlushTimeout : TimeSpan.FromMilliseconds(200)))
            {
                // A soft reset is sent once before the flush as well; the flush then discards
                // whatever that first send produced before the second send whose reply is awaited.
                if (rebootMethod == AirLinkOpcodes.SoftReset)
                {
                    Logger.Debug("Soft-reset prior to flushing buffer.");
                    SendAirLinkCommand("pre-flush", rebootMethod);
                }

                AirLinkFlushBuffer();

                // Raised to 2500 ms, still inside the using block, before the send whose reply is
                // awaited.
                _device.SetReadTimeout(RebootTimeout);

                SendAirLinkCommand("post-flush", rebootMethod);

                var readback = AirLinkReadWaitForSpecificAckOrNack(rebootMethod, out var _);

                // Only a missing or unrecognized reply throws; a NACK is logged and the method
                // still completes.
                if (readback == null)
                {
                    throw new AirLinkTimeoutException("{0}: {1} unrecognized status", caller, rebootMethod);
                }
                Logger.Debug("{0}: {1} reboot got {2}", caller, rebootMethod, readback == true ? "ACK" : "NACK");
            }

            // Reached only after an ACK or NACK, since the null case throws above.
            _device.WasRebooted = true;
        }

        private byte[] ReadFlashSmallDirect(UInt16 address, byte payloadLength)
        {
            Logger.Debug("ReadFlashSmallDirect()");
            // Packs the opcode, a byte of 5, the 16-bit address and payloadLength according to the
            // BBHB format.
            var encoded = StructPack.Pack("BBHB", AirLinkOpcodes.CommandFlashRead, (byte)(1+4), address, payloadLength);
            SendAirLinkCommand(encoded.ToArray());

            var result = AirLinkReadBuffer();
            // payloadLength + 3 covers the 3-byte header, and because that exceeds 2 the status
            // byte must also be ACK. The whole reply, header included, is returned.
            ExpectResponse(AirLinkOpcodes.CommandFlashRead, result, payloadLength + 3, "ReadFlash");
            return result;
        }

        private CommandConfigurationData GetCommandConfiguration()
        {
            Logger.Debug("GetCommandConfiguration()");
            SendAirLinkCommand(AirLinkOpcodes.CommandConfigurationGetInfo);

            var readBuffer = AirLinkReadBufferInternal(false);
            // Requires 9 bytes with ACK, which covers the address bytes at 3 and 4 that
            // CommandConfigurationData reads.
            ExpectResponse(AirLinkOpcodes.CommandConfigurationGetInfo, readBuffer, 9, "GetCommandConfiguration");

            return new CommandConfigurationData(readBuffer);
        }

        private byte[] ReadFlashPage(UInt16 address, byte readLength)
        {
            if (readLength > 55)
                throw new ArgumentException($"The max read size cannot exceed {55} bytes", nameof(readLength));

            // BitConverter gives host byte order, so reversing gives big-endian order on a
            // little-endian host. ReadFlashSmallDirect instead packs its address with the H
            // format.
            var addressString = BitConverter.GetBytes(address).Reverse().ToArray();
            var encoded = StructPack.Pack("BBbB", AirLinkOpcodes.CommandFlashRead, (byte)(1+2), addressString, readLength);
            SendAirLinkCommand(encoded.ToArray());

            var readBuffer = AirLinkReadBuffer();
            // A minimum length of 1 checks only the opcode byte, not ACK. The result skips the
            // 3-byte header and is cut to readLength, so it is shorter when the reply is short.
            ExpectResponse(AirLinkOpcodes.CommandFlashRead, readBuffer, 1, "Readflash");
            return readBuffer.Skip(3).Take(readLength).ToArray();
        }

        /// <summary>
        /// flushOnly suppresses only the decoded legacy log line; the hex dump is still written
        /// when debug logging is on. A timeout exception and a null read both become EmptyBuffer.
        /// </summary>
        private byte[] AirLinkReadBufferInternal(bool flushOnly)
        {
            try
            {
                var ret = _device.Read(64);
                if (ret == null)
                    return EmptyBuffer;

                if (ret.Length == 0)
                    return ret;

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("#HCICOM# #RECEIVE# Data received:\r\n   {0}", ret.ToHexString());

                    if (!flushOnly)
                        LogReceivedData(ret);
                }

                return ret;
            }
            catch (DeviceTimeoutException)
            {
                Logger.Debug("AirLinkReadBuffer() device timeout");
                return EmptyBuffer;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void LogReceivedData(byte[] data)
        {
            if (Logger.IsDebugEnabled)
            {
                if (data != null && data.Length > 0)
                    Logger.Debug("#SPECIAL# RECEIVE LEGACY {0}", DataLogMapper.ReceiveLegacy(data));
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string GetSendCommandText(byte[] data)
        {
            // A one-byte command gets no translation. The map lookup receives the first byte, the
            // whole buffer and offset 2, and a null result leaves the log suffix empty.
            if (data.Length > 1)
            {
                var commandText = AirLinkOpcodeMap.GetOpcodeTextSend(data[0], data, 2);
                if (commandText != null) // Only attempt to log translation
                {
                    return " (" + commandText + ")";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Index 2 holds the payload length and selects the layout; the name always starts at index
        /// 5, after the major and minor bytes.
        /// </summary>
        internal static string DecodeFirmwareName(byte[] readBuffer)
        {
            if (readBuffer == null) throw new ArgumentNullException(nameof(readBuffer));

            var dataLength = readBuffer[2];
            string firmware;

            // For length 10, up to 10 bytes are read, stopping at a zero byte or the end of the
            // buffer; for example, bytes 'A', 'B', 0 at indexes 5 to 7 give "AB".
            if (dataLength == 0x0A)
            {
                var maxLen = 10;
                var offset = 5;
                var hashLength = 0;
                while (offset < readBuffer.Length && hashLength < maxLen && readBuffer[offset] != 0)
                {
                    hashLength += 1;
                    offset += 1;
                }

                firmware = System.Text.Encoding.Default.GetString(readBuffer, 5, hashLength);
            }
            else if (dataLength == 0x11)
            {
                // Custom string
                const int firmwareOffset = 5;
                // For length 17, a fixed 15 bytes are taken from index 5, and any zero bytes stay
                // in the string.
                firmware = System.Text.Encoding.Default.GetString(readBuffer, firmwareOffset, 15);
            }
            else
            {
                // Any other length is rejected, with the raw reply in hex.
                throw new AirLinkException(
                    "Invalid length from GetFirmwareVersion ({0}) [{1}]",
                    dataLength,
                    readBuffer.ToHexString());
            }

            return firmware;
        }

        /// <summary>
        /// Builds a zero-filled 64-byte frame with the opcodes at the start, so a single opcode
        /// becomes one byte followed by 63 zeros.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SendAirLinkCommand(params AirLinkOpcodes[] opcodes)
        {
            Logger.Debug("SendAirLinkCommand({0})", string.Join(", ", opcodes.Select(o => o.ToString())));
            var data = new byte[64];
            for (int i = 0; i < opcodes.Length; i += 1)
                data[i] = (byte)opcodes[i];
            SendAirLinkCommand(data);
        }

        /// <summary>
        /// Sends the same frame as the overload above; optionalText only labels the log line.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SendAirLinkCommand(string optionalText, params AirLinkOpcodes[] opcodes)
        {
            var opcodesText = string.Join(", ", opcodes.Select(o => o.ToString()));
            Logger.Debug("SendAirLinkCommand('" + optionalText + "' - " + opcodesText + ")");
            var data = new byte[64];
            for (int i = 0; i < opcodes.Length; i += 1)
                data[i] = (byte)opcodes[i];
            SendAirLinkCommand(data);
        }

        /// <summary>
        /// Checks run in order. A null or empty reply throws AirLinkTimeoutException. A reply
        /// shorter than expectedMinLength, with the wrong first byte, or with a status other than
        /// ACK when expectedMinLength exceeds 2, throws AirLinkException. A minimum of 1 or 2
        /// therefore checks only length and opcode.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ExpectResponse(
            AirLinkOpcodes expectedResponseOpcode,
            byte[] readBuffer,
            int expectedMinLength,
            string commandName)
        {
            if (readBuffer == null || readBuffer.Length == 0)
            {
                throw new AirLinkTimeoutException("Device read timeout without any data ({0})", commandName);
            }

            if (readBuffer.Length < expectedMinLength)
            {
                var dataStr = string.Join(", ",
                    readBuffer.Select(a => a.ToString("X2")));
                throw new AirLinkException(
                    "{0} response expected but got: [{1}]",
                    commandName,
                    dataStr);
            }

            if (readBuffer[0] != (byte)expectedResponseOpcode)
            {
                var dataStr = string.Join(", ",
                    readBuffer.Select(a => a.ToString("X2")));
                throw new AirLinkException(
                    "{0} response expected (0x{1:X}) but got: [{2}]",
                    commandName,
                    (byte)expectedResponseOpcode,
                    dataStr);
            }

            if (expectedMinLength > 2 && readBuffer[1] != Ack)
            {
                var dataStr = string.Join(", ",
                    readBuffer.Select(a => a.ToString("X2")));
                throw new AirLinkException(
                    "{0} ACK response expected but got: [{1}]",
                    commandName,
                    dataStr);
            }
        }
    }
}
