/*
 * Wraps a BLE host controller's HCI layer with vendor commands for a PIC and an nRF chip. These
 * cover reading a serial number, exchanging import credentials, transferring and writing a
 * certificate, and erasing, reading and writing nRF flash. The constructor registers every opcode
 * with the controller, with reply parse delegates for some, before any command can be sent. Each
 * public HCI method packs an opcode-prefixed buffer with StructPack, sends it and turns the reply
 * into a GenericResponse or HciStatusResponse. Large transfers are split into several commands and
 * stop at the first failed reply. Firmware-version and reboot requests go through the IHciLayerEx
 * cast instead.
 */
namespace CyveZo.Nibelung.Updater
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Text;
    using NLog;
    using CyveZo.Nibelung.Communication;
    using CyveZo.Nibelung.Core;
    using CyveZo.Nibelung.HCI;
    using CyveZo.Nibelung.Communication.Base.HCI;
    using CyveZo.Nibelung.Communication.Base.HCI.Response;
    using CyveZo.Nibelung.Core.Domain;
    using CyveZo.Nibelung.HCI.Domain;
    using CyveZo.Nibelung.HCI.Manager;
    using CyveZo.Nibelung.HCI.Exceptions;

    /// <summary>
    /// Builds the vendor HCI command packets for the PIC and nRF groups. Each call blocks
    /// on the controller's reply before it returns.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AirlinkHciUpdaterCommands : IAirlinkHciUpdaterCommands
    {
        private static readonly CommandOpcode GetPicSerialNumberOpcode = new ExternalCommandOpcode(OpcodeGroupField.ProprietaryPic, 0x0a, "hciGetPicSerialNumber");
        private static readonly CommandOpcode GetImportCredentialsOpcode = new ExternalCommandOpcode(OpcodeGroupField.ProprietaryPic, 0x22, "hciGetImportCredentials");
        private static readonly CommandOpcode PutImportCredentialsOpcode = new ExternalCommandOpcode(OpcodeGroupField.ProprietaryPic, 0x23, "hciPutImportCredentials");

        /// <summary>
        /// nRF-group opcodes. Every opcode in both groups is registered with the controller in
        /// RegisterExtendedHciCommands.
        /// </summary>
        private static readonly CommandOpcode NrfQueryOpcode = new ExternalCommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x02, "hciNrfQueryOpCode");
        private static readonly CommandOpcode NrfReadDeviceIdOpcode = new ExternalCommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0B, "hciNrfReadDeviceIdOpcode");
        private static readonly CommandOpcode NrfEraseOpcode = new ExternalCommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x04, "hciNrfEraseOpcode");
        private static readonly CommandOpcode NrfWriteOpcode = new ExternalCommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x05, "hciNrfWriteOpcode");
        private static readonly CommandOpcode NrfReadOpcode = new ExternalCommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x07, "hciNrfReadOpcode");
        private static readonly CommandOpcode NrfResetOpcode = new ExternalCommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x08, "hciNrfResetOpcode");
        private static readonly CommandOpcode NrfErasePagesOpcode = new ExternalCommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x09, "hciNrfErasePagesOpcode");
        private static readonly CommandOpcode NrfWriteCertificateOpcode = new ExternalCommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0A, "hciNrfWriteCertificateOpcode");
        private static readonly CommandOpcode NrfTransferCertificateOpcode = new ExternalCommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0C, "hciNrfTransferCertificateOpcode");

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The flash alignment unit: Read and Write reject any start address that is not a multiple
        /// of this value. Their chunk sizes use the literal 32 as well, so changing this constant
        /// alone changes only the alignment check.
        /// </summary>
        private const int PageSize = 32;
        private readonly IBleHostController _controller;

        /// <summary>
        /// Registration happens here, so commands can be sent as soon as construction returns. A
        /// null controller throws before anything is registered.
        /// </summary>
        public AirlinkHciUpdaterCommands(IBleHostController controller)
        {
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));

            RegisterExtendedHciCommands(_controller);
        }

        /// <summary>
        /// Error codes read from the first byte of a short GetImportCredentials reply. A single
        /// byte cannot hold the values from 0xFF42 up; InvalidResponse is what an empty reply is
        /// mapped to.
        /// </summary>
        private enum AirlinkCertificateErrorCodes
        {
            Ok = 0x00,
            AuthNotStarted = 0x01,
            AuthTimeout = 0x02,
            AuthBlocked = 0x03,
            CertificateTypeNotSupported = 0x04,
            TypeIndexNotSupported = 0x05,
            InputLengthNotAccpeted = 0x06,
            FailedSignatureVerification = 0x07,
            TokenNeeded = 0x0A,
            TokenNotAccepted = 0x0C,
            SharedIndexNotSupported = 0x14,
            AuthInterrupted = 0x16,
            HiNotReadyYet = 0x18,
            HiNotFinishedYet = 0x19,
            ResourceBusy = 0xFF42,
            InvalidCapabilities = 0xFF43,
            InvalidChallenge = 0xFF44,
            AuthMismatch = 0xFF45,
            AuthFailedToGetKeys = 0xFF46,
            AuthFailedToGetCertificate = 0xFF47,
            AuthFailedToGetCredentials = 0xFF48,
            NoMatchingCertificate = 0xFF49,
            InvalidResponse = 0xFF50,
        }

        /// <summary>
        /// Sends only the opcode and a zero byte. For long replies the registered parser has
        /// already removed a leading zero byte, so the remaining bytes are decoded as ASCII text. A
        /// failed reply keeps its status and packet info.
        /// </summary>
        public GenericResponse<string> GetPicSerialNumber()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "exthci GetPicSerialNumber()");

            byte[] cmd = StructPack.Pack("HB", GetPicSerialNumberOpcode.Value, 0x00);

            var result = _controller.Hci.SendHciCommand<GenericResponse<byte[]>>(GetPicSerialNumberOpcode, cmd).Result;
            if (!result.IsSuccess)
            {
                return GenericResponse<string>.CreateFailureResponse(GetPicSerialNumberOpcode, result.Status, result.PacketInfo);
            }

            return GenericResponse<string>.CreateSuccessResponse(GetPicSerialNumberOpcode, Encoding.ASCII.GetString(result.Data), result.PacketInfo);
        }

        /// <summary>
        /// Sends the certificate in pieces of at most 250 bytes, each tagged with its 16-bit byte
        /// offset. For example, 600 bytes go out as 250 at offset 0, 250 at offset 250 and 100 at
        /// offset 500. The first failed reply is returned as is. An empty array sends nothing and
        /// yields success with null packet info.
        /// </summary>
        public HciStatusResponse TransferCertificate(byte[] certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            ApiLoggingHelpers.LogApiCall(Logger, "exthci TransferCertificate([..])");

            int remaining = certificate.Length;
            ushort offset = 0;
            IncomingPacketInfo lastPacketInfo = null;
            while (remaining > 0)
            {
                int currChunk = Math.Min(250, remaining);
                int chunkStart = certificate.Length - remaining;
                IEnumerable<byte> chunk = certificate.Skip(chunkStart).Take(currChunk);
                byte[] cmd = StructPack.Pack("HB Hb", NrfTransferCertificateOpcode.Value, 0x00, offset, chunk);

                var result = _controller.Hci.SendHciCommand<HciStatusResponse>(NrfTransferCertificateOpcode, cmd).Result;
                if (!result.IsSuccess) { return result; }

                remaining -= currChunk;
                offset += (ushort)currChunk;
                lastPacketInfo = result.PacketInfo;
            }

            // The success response carries the packet info of the last piece only.
            return HciStatusResponse.CreateSuccessResponse(NrfTransferCertificateOpcode, lastPacketInfo);
        }

        public HciStatusResponse WriteCertificate()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "exthci WriteCertificate()");

            byte[] cmd = StructPack.Pack("HB", NrfWriteCertificateOpcode.Value, 0x00);
            return _controller.Hci.SendHciCommand<HciStatusResponse>(NrfWriteCertificateOpcode, cmd).Result;
        }

        /// <summary>
        /// Rejects negative values, then packs address and length as two 32-bit fields after the
        /// opcode and zero byte. No alignment is checked here, unlike in Read and Write.
        /// </summary>
        public HciStatusResponse ErasePages(int address, int length)
        {
            if (address < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(address));
            }

            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }

            ApiLoggingHelpers.LogApiCall(Logger, "exthci ErasePages(address: {0}, length: {1})", address, length);

            byte[] cmd = StructPack.Pack("HB II", NrfErasePagesOpcode.Value, 0x00, address, length);

            return _controller.Hci.SendHciCommand<HciStatusResponse>(NrfErasePagesOpcode, cmd).Result;
        }

        public GenericResponse<byte[]> Read(int address, int length)
        {
            if (address < 0) { throw new ArgumentOutOfRangeException(nameof(address)); }
            if (length < 0) { throw new ArgumentOutOfRangeException(nameof(length)); }

            ApiLoggingHelpers.LogApiCall(Logger, "exthci Read(address: {0}, length: {1})", address, length);

            // A failure with status 0xFF and no packet info. It is returned for a misaligned
            // address, a failed chunk, or a reply too short to hold the requested bytes.
            var errorResult = GenericResponse<byte[]>.CreateFailureResponse(NrfReadOpcode, 0xFF, null);
            var response = errorResult;

            if (address % PageSize != 0)
            {
                return response;
            }

            int remaining = length;
            int chunkStart = address;
            IncomingPacketInfo lastPacketInfo = null;
            using (var result = new MemoryStream())
            {
                while (remaining > 0)
                {
                    // Each command reads at most 224 bytes (seven 32-byte units). The requested
                    // count is rounded up to a multiple of 32. For length 250, the first command
                    // asks for 224 bytes and the second for 26 + 6 = 32, of which only 26 are
                    // kept. The rounded count still fits the single length byte.
                    int chunkRead = Math.Min(32 * 7, remaining);
                    int extraBytes = chunkRead % 32 == 0 ? 0 : 32 - (chunkRead % 32);
                    byte[] cmd = StructPack.Pack("HB IB", NrfReadOpcode.Value, 0x00, chunkStart, chunkRead + extraBytes);
                    response = _controller.Hci.SendHciCommand<GenericResponse<byte[]>>(NrfReadOpcode, cmd).Result;
                    if (!response.IsSuccess)
                    {
                        // error
                        return errorResult;
                    }

                    // The reply must hold one leading byte plus the bytes wanted. That leading
                    // byte is dropped, and any padding beyond chunkRead is discarded.
                    if (response.Data.Length < (chunkRead + 1))
                    {
                        return errorResult;
                    }

                    result.Append(response.Data.Skip(1).Take(chunkRead)
                        .ToArray());

                    remaining -= chunkRead;
                    chunkStart += chunkRead;
                    lastPacketInfo = response.PacketInfo;
                }

                // This is reached only after the loop. With length 0 the loop never runs and
                // response is still errorResult, so a zero-length read returns the 0xFF failure.
                if (!response.IsSuccess)
                {
                    return response;
                }

                // The success response carries the packet info of the last chunk.
                return GenericResponse<byte[]>.CreateSuccessResponse(NrfReadOpcode, result.ToArray(), lastPacketInfo);
            }
        }

        /// <summary>
        /// Writes in chunks of at most 224 bytes to an address that must be a multiple of 32. With
        /// empty data the loop never runs, and the initial 0xFF failure is returned.
        /// </summary>
        public HciStatusResponse Write(int address, IReadOnlyCollection<byte> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            ApiLoggingHelpers.LogApiCall(Logger, "exthci Write(address: {0}, data: [..])", address);

            var result = HciStatusResponse.CreateFailureResponse(NrfWriteOpcode, 0xFF);

            if (address % PageSize != 0)
            {
                return result;
            }

            int remaining = data.Count;
            int dstAddress = address;
            while (remaining > 0)
            {
                int currChunk = Math.Min(32 * 7, remaining);
                int chunkStart = data.Count - remaining;
                List<byte> chunk = data.Skip(chunkStart).Take(currChunk).ToList();
                // A short final chunk is padded with 0xFF up to the next multiple of 32, so 100
                // bytes become 100 + 28 = 128. The address advances by the unpadded count, which
                // differs from the padded size only on that last chunk.
                if ((chunk.Count % 32) != 0)
                {
                    chunk.AddRange(Enumerable.Repeat((byte)0xff, 32 - currChunk % 32));
                }

                byte[] cmd = StructPack.Pack("HB Ib", NrfWriteOpcode.Value, 0x00, dstAddress, chunk);

                var writeOperation = _controller.Hci.SendHciCommand<HciStatusResponse>(NrfWriteOpcode, cmd);
                result = writeOperation.Result;
                // Stops at the first failed reply and returns it; otherwise the last chunk's reply
                // is the result.
                if (!result.IsSuccess) { break; }

                remaining -= currChunk;
                dstAddress += currChunk;
            }

            return result;
        }

        public GenericResponse<byte[]> GetImportCredentials(byte[] picSerialNumber, byte blockNumber)
        {
            if (picSerialNumber == null)
            {
                throw new ArgumentNullException(nameof(picSerialNumber));
            }

            // The serial number is formatted only when API logging is on, so the buffer-to-string
            // work is skipped otherwise.
            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                ApiLoggingHelpers.LogApiCall(Logger, "exthci GetImportCredentials(picSerialNumber: {0}, blockNumber: {1})", picSerialNumber.DebugBufferToString(), blockNumber);
            }

            // After the opcode and zero byte, the command packs the block number, the constant
            // 0x01, the serial-number bytes and 16 bytes of 0x11.
            byte[] counter = Enumerable.Repeat((byte)0x11, 16).ToArray();
            byte[] cmd = StructPack.Pack("HB BBbb", GetImportCredentialsOpcode.Value, 0x00, blockNumber, 0x01, picSerialNumber, counter);

            var response = _controller.Hci.SendHciCommand<GenericResponse<byte[]>>(GetImportCredentialsOpcode, cmd).Result;
            // A successful reply has its first two data bytes dropped; a failed reply is returned
            // unchanged. A short reply with a non-zero first byte never reaches this point,
            // because the registered parser throws HciCommandException.
            if (response.IsSuccess)
            {
                return GenericResponse<byte[]>.CreateSuccessResponse(GetImportCredentialsOpcode, response.Data.Skip(2).ToArray(), response.PacketInfo);
            }

            return response;
        }

        public HciStatusResponse PutImportCredentials(byte[] credentials)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException(nameof(credentials));
            }

            ApiLoggingHelpers.LogApiCall(Logger, "exthci PutImportCredentials([..])");

            // The credentials go out as raw bytes after the opcode and zero byte, with no length
            // check here.
            byte[] cmd = StructPack.Pack("HB b", PutImportCredentialsOpcode.Value, 0x00, credentials);

            return _controller.Hci.SendHciCommand<HciStatusResponse>(PutImportCredentialsOpcode, cmd).Result;
        }

        /// <summary>
        /// Returns the PIC reply trimmed to its header and payload, or null when sending fails or
        /// the reply is too short. The two bytes are an op-code and a zero length, the shape
        /// SendHciPicCommand requires.
        /// </summary>
        public byte[] GetFirmwareVersion()
        {
            return SendHciPicCommand(0xFF, 0x00);
        }

        /// <summary>
        /// Goes through the proximity path, which returns nothing, so no reply is checked.
        /// </summary>
        public void SendNrfReboot()
        {
            SendHciProximityCommandNoReply(0xF5, 0x00);
        }

        /// <summary>
        /// Checks the op-code-plus-length shape and hands the bytes to IHciLayerEx. The cast throws
        /// InvalidCastException if the controller's HCI layer does not implement that interface.
        /// </summary>
        private void SendHciProximityCommandNoReply(params byte[] proximityCommand)
        {
            if (proximityCommand == null)
            {
                throw new ArgumentException("picCommand");
            }

            if (proximityCommand.Length < 2)
            {
                throw new ArgumentException("The command must have at least 2 bytes (op-code and length)");
            }

            ((IHciLayerEx)_controller.Hci).SendHciProximityCommand(proximityCommand);
        }

        private byte[] SendHciPicCommand(params byte[] picCommand)
        {
            if (picCommand == null)
            {
                throw new ArgumentNullException(nameof(picCommand));
            }

            if (picCommand.Length < 2)
            {
                throw new ArgumentException("The command must have at least 2 bytes (op-code and length)");
            }

            // The same cast applies here. A failed send makes the method return null rather than
            // throw.
            PicCommandResponse response = ((IHciLayerEx)_controller.Hci).SendHciPicCommand(picCommand);
            if (!response.IsSuccess)
            {
                return null;
            }

            byte[] data = response.RawData.ToArray();
            if (data.Length < data[2])
            {
                // invalid response. Not enough data
                return null;
            }

            // Byte 2 of the raw reply is read as the payload length, and the result keeps the
            // three bytes before the payload plus the payload itself. With data[2] = 4, the first
            // 7 bytes are returned.
            int payloadLength = data[2];
            int responseLength = 3 + payloadLength;

            return data.Take(responseLength).ToArray();
        }

        /// <summary>
        /// Tells the controller how to parse each opcode's reply. Opcodes registered with null get
        /// no delegate from this class.
        /// </summary>
        private static void RegisterExtendedHciCommands(IBleHostController controller)
        {
            controller.Hci.RegisterCustomHciCommand(
                GetPicSerialNumberOpcode,
                (data, start, packetInfo) =>
                {
                    // Parses the whole reply as one byte array. If it is longer than 10 bytes, a
                    // zero first byte is stripped and the rest kept as data, while a non-zero
                    // first byte becomes the status of a failure response. Replies of ten bytes or
                    // fewer pass through unchanged.
                    var response = GenericResponse<byte[]>.CreateFromData(GetPicSerialNumberOpcode, "b", data, start, packetInfo);
                    if (response.Data.Length > 10)
                    {
                        if (response.Data[0] == 0x00)
                        {
                            return new GenericResponse<byte[]>(response, response.Data.Skip(1).ToArray());
                        }

                        return new GenericResponse<byte[]>(GetPicSerialNumberOpcode, response.Data[0], packetInfo);
                    }

                    return response;
                });

            controller.Hci.RegisterCustomHciCommand(
                GetImportCredentialsOpcode,
                (data, start, packetInfo) =>
                {
                    // Replies of 132 bytes or more skip this check. Shorter ones must start with
                    // Ok (0x00); any other first byte throws HciCommandException, and an empty
                    // reply is reported as InvalidResponse.
                    int dataLength = data.Length - start;
                    if (dataLength < 132)
                    {
                        int errorCode = dataLength >= 1 ? data[start] : -1;
                        if (errorCode != (int)AirlinkCertificateErrorCodes.Ok)
                        {
                            var knownErrorCode = (AirlinkCertificateErrorCodes)(errorCode == -1 ? (int)AirlinkCertificateErrorCodes.InvalidResponse : errorCode);
                            throw new HciCommandException(GetImportCredentialsOpcode, "Get Import Credentials failed: Error: {0} ({1}). Response length: {2}", knownErrorCode, errorCode, data.Length);
                        }
                    }

                    // Parsed with the format "130b". GetImportCredentials then shortens this data
                    // by two bytes.
                    var response = GenericResponse<byte[]>.CreateFromData(GetImportCredentialsOpcode, "130b", data, start, packetInfo);
                    return response;
                });

            controller.Hci.RegisterCustomHciCommand(PutImportCredentialsOpcode, null);

            controller.Hci.RegisterCustomHciCommand(NrfQueryOpcode, null);

            controller.Hci.RegisterCustomHciCommand(NrfReadDeviceIdOpcode, (data, start, packetInfo) =>
            {
                // Device ID replies are parsed with the "8b" format.
                var response = GenericResponse<byte[]>.CreateFromData(NrfReadDeviceIdOpcode, "8b", data, start, packetInfo);
                return response;
            });

            controller.Hci.RegisterCustomHciCommand(NrfEraseOpcode, null);

            controller.Hci.RegisterCustomHciCommand(NrfWriteOpcode, null);

            controller.Hci.RegisterCustomHciCommand(NrfReadOpcode, (data, start, packetInfo) =>
            {
                // Read replies are kept as one byte array including their leading byte, which Read
                // strips itself.
                var response = GenericResponse<byte[]>.CreateFromData(NrfReadOpcode, "b", data, start, packetInfo);
                return response;
            });

            controller.Hci.RegisterCustomHciCommand(NrfResetOpcode, null);

            controller.Hci.RegisterCustomHciCommand(NrfErasePagesOpcode, null);

            controller.Hci.RegisterCustomHciCommand(NrfWriteCertificateOpcode, null);

            controller.Hci.RegisterCustomHciCommand(NrfTransferCertificateOpcode, null);
        }
    }
}
