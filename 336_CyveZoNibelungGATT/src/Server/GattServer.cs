/*
 * Answers raw ATT requests from a handle-indexed GATT database. The constructor fills the database
 * with a default GAP and GATT service, and LoadDatabase can replace it from text lines. Query logs
 * each request and passes it to InternalQuery. InternalQuery checks the length against the MTU,
 * looks up the connection and dispatches on the first byte. Each handler returns a finished
 * response PDU or an ATT error packet. Reads and writes check the entry's properties, pairing
 * state and SMP key size, and use GetNextEntry to skip empty handles.
 */
using System;
using System.Linq;
using System.Text;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using Nibelung.Domain;

namespace CyveZo.Nibelung.GATT.Server
{
    /// <summary>
    /// This class is able to handle ATT requests, along with some GATT Services and their information.
    /// It holds a database of all available services, accessible from ATT.
    /// </summary>
    class GattServer : IGattServer
    {
        /// <summary>
        /// Log (formatted) initialization, handling and errors
        /// </summary>
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Representation of our database
        /// </summary>
        readonly DictionaryGattDb _handles;

        /// <summary>
        /// IConnectionList is useful for fast lookup of connection's info.
        /// </summary>
        readonly IConnectionList _connectionList;

        /// <summary>
        /// This is one past the largest 16-bit handle, so GetNextEntry stops here. Every end handle
        /// is at most 0xFFFF, so a scan that reaches this value always ends its loop.
        /// </summary>
        const int NotFound = 0x10000;

        /// <summary>
        /// Default values for defaultdatabase
        /// </summary>
        const string DefaultName = "NoahLINK Wireless";
        /// <summary>
        /// BitConverter.GetBytes turns this into a two-byte value in the platform's byte order.
        /// </summary>
        const ushort DefaultAppearance = 0x0000;

        /// <summary>
        /// Initializes a new instance of the <see cref="GattServer" /> class.
        /// </summary>
        /// <param name="connectionList">The connection list to use for lookup of connection info</param>
        public GattServer(IConnectionList connectionList)
        {
            _connectionList = connectionList ?? throw new ArgumentNullException(nameof(connectionList));

            Logger.Debug("GattServer Initializing (name: \"{0}\", appearance: {1})", DefaultName, DefaultAppearance);
            
            _handles = new DictionaryGattDb();

            // Setup default GAP service and characteristics
            Logger.Debug("GattServer: Adding GAP Service");
            // The default database is built before any query can run. LoadDatabase later discards
            // it.
            SetupDefaultDatabase();
        }

        /// <summary>
        /// Interpret and execute an ATT message.
        /// </summary>
        /// <param name="request">The full ATT message obtained from bluez's gatt-database</param>
        /// <param name="connectionHandle">The connection over which the request was received</param>
        /// <param name="attMtuSize">MTU size for returned request</param>
        /// <returns>The response, telling if the command was handled by the database and holding the response bytes, if any.</returns>
        public QueryResponse Query(byte[] request, ConnectionHandle connectionHandle, ushort attMtuSize)
        {
            if(request == null)
                throw new ArgumentNullException(nameof(request));

            // A request of zero or one byte logs opcode -1, which shows as 0xFF after the byte
            // casts. This value is used only for logging.
            var opcode = request.Length > 1 ? request[0] : -1;

            Logger.Debug(
                "Query   : Opcode {0,-25} (0x{1:X2}) (Connection Handle: {2}) ATT MTU Size: {3}  {4}", 
                (RequestCommandOpcode) (byte)opcode, opcode, connectionHandle, attMtuSize, request.ToHexString());

            var response = InternalQuery(request, connectionHandle, attMtuSize);
            
            if(response.CommandHandled)
            {
                if(response.HasResponse)
                {
                    // The first byte of every response PDU is its ATT opcode.
                    var responseOpcode = (ResponseOpcode) response.Response[0];
                    Logger.Debug(
                        "Response: Opcode {0,-25} (0x{1:X2}) (Connection Handle: {2})  {3} ({4} bytes)",
                        responseOpcode, (int) responseOpcode, connectionHandle, response.Response.ToHexString(), response.Response.Length);
                }
                else
                    Logger.Debug("Response: (Connection Handle: {0}). No Response. REQUEST Opcode was {1,-25} (0x{2:X2})", connectionHandle, (RequestCommandOpcode)(byte) opcode, opcode);
            }
            else
                Logger.Debug("Command without response ({0} ({1:X2}))", (RequestCommandOpcode)(byte) opcode, opcode);

            return response;
        }

        /// <inheritdoc cref="IGattServer.LoadDatabase" />
        public void LoadDatabase(System.IO.StreamReader filename)
        {
            if (filename == null)
                throw new ArgumentNullException(nameof(filename));

            ApiLoggingHelpers.LogApiCall(Logger, "#GATTSERVER# LoadDatabase(filename: '{0}')", filename);

            // The whole database is replaced, including the default GAP and GATT entries.
            _handles.Clear();

            int loaded = 0;
            while (!filename.EndOfStream)
            {
                // Each line carries its own handle. When a handle repeats, the later line
                // overwrites the earlier one, but loaded still counts both lines.
                var entry = GattEntry.FromString(filename.ReadLine(), out var handle);

                loaded++;
                _handles[handle] = entry;
            }

            // Only run the heavy algorithm if debug is enabled
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Internal GATT Database:\n{0}", DumpGattServer());
            }

            Logger.Debug("LoadDatabase : {0} entries loaded", loaded);
        }
        #region Private Members

        /// <summary>
        /// Setup our default GATT services, with GAP and GATT.
        /// </summary>
        private void SetupDefaultDatabase()
        {
            // ********************************************************************
            // GAP - Generic Access Profile (UUID: 1800)
            // ********************************************************************
            _handles[0x0001] = GattEntry.PrimaryService(0x0005, new BTUUID("0x1800"));

            Logger.Debug("GattServer: Adding GAP Service");

            // GAP - Device Name (UUID: 2A00) 
            // (Support READ-Operations / properties READ)
            var gapDeviceNameCharacteristicUuid = new BTUUID("0x2A00");

            // The declaration points at its value entry at 0x0003, which comes right after it.
            _handles[0x0002] = GattEntry.CharacteristicDefinition(0x0003, CharProperties.Read, gapDeviceNameCharacteristicUuid);
            _handles[0x0003] = GattEntry.CharacteristicValue(gapDeviceNameCharacteristicUuid, CharProperties.Read, Encoding.UTF8.GetBytes(DefaultName), 2, true);

            Logger.Debug("GattServer: Adding GAP.DeviceName Characteristic: \"{0}\"", DefaultName);
            

            // GAP - Appearance (UUID: 2A01)
            // (Support READ-Operations / properties READ)
            var gapAppearanceCharacteristicUuid = new BTUUID("0x2A01");

            _handles[0x0004] = GattEntry.CharacteristicDefinition(0x0005, CharProperties.Read, gapAppearanceCharacteristicUuid);
            _handles[0x0005] = GattEntry.CharacteristicValue(gapAppearanceCharacteristicUuid, CharProperties.Read, BitConverter.GetBytes(DefaultAppearance), -1, true);
            Logger.Debug("GattServer: Adding GAP.Appearance Characteristic: {0}", DefaultAppearance);

            // ********************************************************************
            // GATT - Generic Attribute Profile  (UUID: 1801)
            // ********************************************************************
            _handles[0x0006] = GattEntry.PrimaryService(0x0006, new BTUUID("0x1801"));
            Logger.Debug("GattServer: Adding GATT Service");

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Internal GATT Database:\n{0}", DumpGattServer());
            }
        }

        /// <summary>
        /// Dump the entire GATT database in a somewhat nice way (with indentation) into a string
        /// </summary>
        private string DumpGattServer()
        {
            var sb = new StringBuilder();
            var prefix = string.Empty;

            // Dump the entries in a nice format
            for (var i = 0; i < _handles.Length; i++)
            {
                // Empty handles are skipped, so only handles that hold an entry are printed.
                var handle = _handles[i];
                if (handle == null)
                    continue;

                var isPrimaryServiceType = handle.IsPrimaryServiceType();
                // The prefix resets at each primary service and becomes a tab after it. For
                // example, handles 0x0002 to 0x0005 are indented under 0x0001.
                if (isPrimaryServiceType)
                    prefix = string.Empty;

                sb.AppendLine($"[{i:0000}]{prefix} {handle}");

                if (isPrimaryServiceType)
                    prefix = "\t";
            }

            return sb.ToString();
        }

         /// <summary>
        /// Internal query handler
        /// </summary>
        /// <param name="request">Full ATT request</param>
        /// <param name="connectionHandle">The connection over which the request was received</param>
        /// <param name="attMtuSize">MTU size for returned request</param>
        /// <returns>QueryResponse</returns>
        private QueryResponse InternalQuery(byte[] request, ConnectionHandle connectionHandle, ushort attMtuSize)
        {
            // A request longer than the MTU is passed back as not handled instead of getting an
            // ATT error.
            if (request.Length < 1 || request.Length > attMtuSize)
            {
                // NOTE: Commands having length < 1 should be impossible, as the ATT layer
                // already have timed out, and handled the packet.
                return QueryResponse.CreateNotHandled();
            }

            var connection = _connectionList.GetConnection(connectionHandle);
            // An unknown connection throws instead of returning an ATT error, so Query also throws
            // to its caller.
            if (connection == null)
            {
                var msg = $"Query: Unknown Connection Handle: {connectionHandle}";
                Logger.Error(msg);
                throw new GattServerException(msg);
            }

            var opcode = (RequestCommandOpcode)request[0];

            switch (opcode)
            {
                case RequestCommandOpcode.FindInformationRequest:
                        return QueryResponse.CreateResponse(FindInformation(opcode, request, attMtuSize));
                case RequestCommandOpcode.FindByTypeValueRequest:
                    return QueryResponse.CreateResponse(FindByTypeValue(opcode, request, attMtuSize));
                case RequestCommandOpcode.ReadByTypeRequest:
                    return QueryResponse.CreateResponse(ReadByType(opcode, request, connection, false, attMtuSize));
                case RequestCommandOpcode.ReadRequest:
                    return QueryResponse.CreateResponse(Read(request, connection, attMtuSize));
                case RequestCommandOpcode.WriteRequest:
                    return QueryResponse.CreateResponse(Write(request, connection));
                case RequestCommandOpcode.WriteCommand:
                    // Write Command never gets a reply, so the request counts as handled with no
                    // response bytes.
                    WriteCommand(request, connection);
                    return QueryResponse.CreateResponse(null);
                case RequestCommandOpcode.ReadByGroupTypeRequest:
                    return QueryResponse.CreateResponse(ReadByType(opcode, request, connection, true, attMtuSize));
                default:
                    // Any other opcode is reported as not handled, and no ATT error is built for
                    // it.
                    return QueryResponse.CreateNotHandled();
            }
        }

        private byte[] ReadByType(RequestCommandOpcode opcode, byte[] request, IConnection connection,bool readByGroupType, ushort attMtuSize)
        {
            // A valid request is 1 opcode byte, two 2-byte handles and a 2- or 16-byte UUID,
            // giving 7 or 21 bytes.
            if (request.Length != 7 && request.Length != 21)
                return ReportError(opcode, AttErrorCode.InvalidPDU);

            int opcodeStartHandle = BitConverter.ToUInt16(request, 1);
            int opcodeEndHandle = BitConverter.ToUInt16(request, 3);
            var opcodeType = new BTUUID(request.Skip(5).ToArray());
            
            if (opcodeStartHandle == 0 || opcodeStartHandle > opcodeEndHandle)
                return ReportError(opcode, (ushort)opcodeStartHandle, AttErrorCode.InvalidHandle);

            var commandName = opcode.ToString().Replace("Request","");
            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
                ApiLoggingHelpers.LogApiCall(Logger, "#GATTSERVER# {0}(startHandle: {1}, endHandle: {2}, UUID: '{3}')", commandName, opcodeStartHandle, opcodeEndHandle, GetUuidString(opcodeType));

            // Setup return value
            var startHandle = (ushort) opcodeStartHandle;
            // A start handle with no entry moves forward to the next filled handle, or to
            // NotFound. The loop condition then makes sure NotFound is never used as an index.
            opcodeStartHandle = GetNextEntry(opcodeStartHandle);
            // Read By Group Type adds a 2-byte group end handle to each entry.
            var prefixSize = readByGroupType ? 2 : 0;
            byte length = 0;
            // The response opcode is the request opcode plus one.
            var ret = new byte[] { (byte)(request[0] + 1) };
            // This flag equals readByGroupType and never changes, so the key-size check runs only
            // for Read By Type.
            var prefixToBeWritten = readByGroupType;

            // Length is the size of one entry. The loop continues only while one more entry of
            // that size still fits in the MTU.
            while (opcodeStartHandle <= opcodeEndHandle && ret.Length + length <= attMtuSize) {
                var attribute = _handles[opcodeStartHandle];

                if (attribute.Type == opcodeType)
                {
                    if (attribute.AuthenticationRequired && connection.State != ConnectionState.Paired)
                    {
                        // An access failure gives an ATT error only if it happens at the first
                        // match. After that, the entries already packed are returned and the scan
                        // stops.
                        if (ret.Length > 1)
                            break;

                        Logger.Error($"GattServer-ReadByType: GATT entry requires authentication but connection is not bonded: {attribute}");
                        return ReportError(opcode, (ushort)opcodeStartHandle, AttErrorCode.InsufficientAuthentication);
                    }

                    var keySizeErrorCode = prefixToBeWritten ? AttErrorCode.NoError : CheckKeySize(attribute, (ushort) opcodeStartHandle, connection);
                    if (!attribute.Properties.HasFlag(CharProperties.Read) || keySizeErrorCode != AttErrorCode.NoError)
                    {
                        if (ret.Length > 1)
                            break;

                        // if we have no response packed entries already in return, just return an error back
                        if (keySizeErrorCode != AttErrorCode.NoError)
                            return ReportError(opcode, (ushort)opcodeStartHandle, keySizeErrorCode);

                        return ReportError(opcode, (ushort) opcodeStartHandle, AttErrorCode.ReadNotPermitted);
                    }

                    var value = attribute.Value;
                    // Four bytes are reserved for the opcode, the length byte and the handle. For
                    // example, with MTU 23 a 30-byte value in Read By Type is cut to 19 bytes,
                    // giving length 21 and a 23-byte response.
                    if (value.Length > attMtuSize - 4 - prefixSize)
                        value = value.Take(attMtuSize - 4 - prefixSize).ToArray();

                    // The first match sets the shared entry length. A later match of a different
                    // size ends the response, because one response can hold only one entry size.
                    if (length == 0)
                    {
                        length = (byte) (value.Length + 2 + prefixSize);
                        ret = ret.Concat(new[] { length }).ToArray();
                    }
                    else if (value.Length + 2 + prefixSize != length)
                        break;

                    ret = ret.Concat(BitConverter.GetBytes((ushort) opcodeStartHandle)).ToArray();
                    if (readByGroupType)
                        ret = ret.Concat(BitConverter.GetBytes(attribute.EndHandle)).ToArray();

                    ret = ret.Concat(value).ToArray();
                }
                
                // The scan moves past the current handle, skipping empty handles.
                opcodeStartHandle = GetNextEntry(opcodeStartHandle + 1);
            }
            
            // If nothing matched, the error refers to the handle the request started at, not the
            // handle where the scan stopped.
            if (ret.Length == 1)
                return ReportError(opcode, startHandle, AttErrorCode.AttributeNotFound);

            return ret;
        }

        /// <summary>
        /// ATT Find By Type Value Request.
        /// </summary>
        /// <param name="opcode">The opcode</param>
        /// <param name="request">The original ATT request</param>
        /// <param name="attMtuSize">MTU size for returned request</param>
        /// <returns>Response Bytes</returns>
        byte[] FindByTypeValue(RequestCommandOpcode opcode, byte[] request, ushort attMtuSize)
        {
            if(request.Length < 7)
                return ReportError(opcode, AttErrorCode.InvalidPDU);

            int handleStart = BitConverter.ToUInt16(request, 1);
            int handleEnd = BitConverter.ToUInt16(request, 3);
            // The attribute type here is always a 2-byte UUID, and every byte from offset 7 onward
            // is the value to match.
            var attType = new BTUUID(request.Skip(5).Take(2).ToArray());
            var attValue = request.Skip(7).ToArray();
            // Only logging uses this. It reads the first two bytes of the value as a UUID.
            var attValueType = new BTUUID(request.Skip(7).Take(2).ToArray());

            if (handleStart == 0 || handleStart > handleEnd)
                return ReportError(opcode, (ushort)handleStart, AttErrorCode.InvalidHandle);

            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
                ApiLoggingHelpers.LogApiCall(Logger, "#GATTSERVER# FindByTypeValue(startHandle: {0}, endHandle: {1}, Type: '{2}', Value: '{3}')", handleStart, handleEnd, GetUuidString(attType), GetUuidString(attValueType));

            // Setup return value
            var startHandle = (ushort)handleStart;
            handleStart = GetNextEntry(handleStart);
            var ret = new byte[] { 7 };

            // Each match adds 4 bytes, the found handle and its group end. For example, with MTU
            // 23 the response holds at most 5 matches (1 + 5×4 = 21).
            while (handleStart <= handleEnd && ret.Length + 4 <= attMtuSize) {
                var attribute = _handles[handleStart];

                if (attribute.Type == attType && attribute.Value.SequenceEqual(attValue))
                {
                    // A match that cannot be read cancels the whole response, even if entries were
                    // already collected.
                    if (!attribute.Properties.HasFlag(CharProperties.Read))
                        return ReportError(opcode, (ushort)handleStart, AttErrorCode.ReadNotPermitted);

                    ret = ret.Concat(BitConverter.GetBytes((ushort)handleStart)).ToArray();
                    ret = ret.Concat(BitConverter.GetBytes(attribute.EndHandle)).ToArray();
                }

                handleStart = GetNextEntry(handleStart + 1);
            }
            
            if (ret.Length == 1)
                return ReportError(opcode, startHandle, AttErrorCode.AttributeNotFound);

            return ret;
        }

        /// <summary>
        /// ATT Find Information Request.
        /// </summary>
        /// <param name="opcode">The opcode</param>
        /// <param name="request">The original ATT request</param>
        /// <param name="attMtuSize">MTU size for returned request</param>
        /// <returns>Response Bytes</returns>
        byte[] FindInformation(RequestCommandOpcode opcode, byte[] request, ushort attMtuSize)
        {
            // A valid request is exactly the opcode and two handles.
            if (request.Length != 5)
                return ReportError(opcode, AttErrorCode.InvalidPDU);

            int startHandle = BitConverter.ToUInt16(request, 1);
            int endHandle = BitConverter.ToUInt16(request, 3);

            if (startHandle == 0 || startHandle > endHandle)
                return ReportError(opcode, (ushort)startHandle, AttErrorCode.InvalidHandle);

            var correctedStartHandle = GetNextEntry(startHandle);
            if (correctedStartHandle > endHandle)
                return ReportError(opcode, (ushort)startHandle, AttErrorCode.AttributeNotFound);

            ApiLoggingHelpers.LogApiCall(Logger, $"#GATTSERVER# FindInformation(startHandle: {startHandle}, endHandle: {endHandle})");

            var uuid = _handles[correctedStartHandle].Type;
            // Format 1 uses 4-byte entries, a handle plus a 16-bit UUID. Format 2 uses 18-byte
            // entries with a 128-bit UUID. The first entry found sets the format.
            var format = uuid.IsShort ? 0x01 : 0x02;
            var entrySize = uuid.IsShort ? 4 : 18;
            var typeFilter = uuid.IsShort;
            
            var res = new byte[] { 0x05, (byte)format };
            startHandle = correctedStartHandle;
            // The scan stops when the UUID size changes, because a response holds only one format.
            // For example, with MTU 23 and short UUIDs it holds 5 entries (2 + 5×4 = 22).
            while ((res.Length + entrySize) <= attMtuSize && startHandle <= endHandle && typeFilter == uuid.IsShort)
            {
                res = res.Concat(BitConverter.GetBytes((ushort)startHandle)).ToArray();
                res = res.Concat(uuid.AsCanonicalBytes()).ToArray();

                startHandle = GetNextEntry(startHandle + 1);
                // At NotFound the old uuid is kept, and the loop ends because NotFound is greater
                // than endHandle.
                if(startHandle != NotFound)
                    uuid = _handles[startHandle].Type;
            }

            return res;
        }


        /// <summary>
        /// Read from Attribute.
        /// </summary>
        /// <param name="request">The original ATT request</param>
        /// <param name="connection">the ATT layer object</param>
        /// <param name="attMtuSize">MTU size for returned request</param>
        /// <returns>
        /// An ATT error response on error.
        /// If there is no error, we return the response in a byte array, marshaled and ready to be send.
        /// </returns>
        private byte[] Read(byte[] request, IConnection connection, ushort attMtuSize)
        {
            const RequestCommandOpcode opcode = RequestCommandOpcode.ReadRequest;

            // The request must be the opcode plus a 2-byte handle.
            if (request.Length != 3)
                return ReportError(opcode, AttErrorCode.InvalidPDU);

            var handle = BitConverter.ToUInt16(request, 1);
            // A handle with no entry gives null, and that becomes InvalidHandle.
            var att = _handles[handle];

            if (att == null)
                return ReportError(opcode, handle, AttErrorCode.InvalidHandle);

            if (!att.Properties.HasFlag(CharProperties.Read))
            {
                Logger.Error($"GattServer-Read: GATT entry does not support Read: {att}");
                return ReportError(opcode, handle, AttErrorCode.ReadNotPermitted);
            }

            if (att.AuthenticationRequired && connection.State != ConnectionState.Paired )
            {
                Logger.Error($"GattServer-Read: GATT entry requires authentication but connection is not bonded: {att}");
                return ReportError(opcode, handle, AttErrorCode.InsufficientAuthentication);
            }

            // The length check above means this is always request[0].
            var opcodeEvent = request.Length > 1 ? request[0] : -1;

            Logger.Debug($"Command {(RequestCommandOpcode)(byte)opcodeEvent}(handle: 0x{handle:X})");

            var keySizeErrorCode = CheckKeySize(att, handle, connection);
            if (keySizeErrorCode != AttErrorCode.NoError)
            {
                Logger.Error($"GattServer-Read: Wrong key-size: {att}");
                return ReportError(opcode, handle, keySizeErrorCode);
            }

            ApiLoggingHelpers.LogApiCall(Logger, $"#GATTSERVER# Read(handle: {handle})");

            byte[] retVal = { 0x0B };
            retVal = retVal.Concat(_handles[handle].Value).ToArray();

            // A long value is cut so that the opcode byte plus the value fit the MTU. For example,
            // with MTU 23 only 22 value bytes are returned. Reading the rest of the value is not
            // supported here.
            if (retVal.Length > attMtuSize)
                retVal = retVal.Take(attMtuSize).ToArray();

            return retVal;

        }

        /// <summary>
        /// Write to a specified handle.
        /// </summary>
        /// <param name="request">The original ATT request</param>
        /// <param name="connection">the request object for application callback</param>
        /// <returns>
        /// An ATT error response on error, otherwise we return the response in a byte array, ready to be send.
        /// </returns>
        private byte[] Write(byte[] request, IConnection connection)
        {
            const RequestCommandOpcode opcode = RequestCommandOpcode.WriteRequest;

            // Three bytes are the opcode and handle. A three-byte request writes an empty value.
            if (request.Length < 3)
                return ReportError(RequestCommandOpcode.WriteRequest, AttErrorCode.InvalidPDU);
            
            var handle = BitConverter.ToUInt16(request, 1);
            var att = _handles[handle];

            if (att == null)
                return ReportError(opcode, handle, AttErrorCode.InvalidHandle);

            // Checks run in this order: entry exists, Write property, security, then value length.
            // The first failure decides the error code.
            if (!att.Properties.HasFlag(CharProperties.Write))
            {
                Logger.Error($"GattServer-Write: GATT entry does not support Write: {att}");
                // Write not permitted error
                return ReportError(opcode, handle, AttErrorCode.WriteNotPermitted);
            }

            var securityErrorReport = WriteCommandsSecurityCheck("Write", connection, opcode, att, handle);
            if (securityErrorReport != null)
                return securityErrorReport;

            var newValue = request.Skip(3).ToArray();

            ApiLoggingHelpers.LogApiCall(Logger, "#GATTSERVER# Write(handle: {0}, Data: {1})", handle, newValue.ToHexString());

            // The maximum size is enforced only for fixed-size entries. Other entries take any
            // length that fits in the request.
            if (att.FixedSize && newValue.Length > att.MaxValueSize)
                return ReportError(opcode, handle, AttErrorCode.InvalidAttributeValueLength);

            // The stored value is replaced with the new bytes, not merged with the old ones.
            att.Value = newValue;

            // The Write Response is just its opcode byte.
            return new byte[] { 0x13 };
        }

        /// <summary>
        /// Handle Write Command. No reply is sent to the device, also not on errors.
        /// </summary>
        /// <param name="request">The original ATT request</param>
        /// <param name="connection">the request object for application callback</param>
        private void WriteCommand(byte[] request, IConnection connection)
        {
            const RequestCommandOpcode opcode = RequestCommandOpcode.WriteCommand;

            // Every failure below returns without a response, because Write Command is never
            // answered.
            if (request.Length < 3)
                return;

            var handle = BitConverter.ToUInt16(request, 1);
            var att = _handles[handle];

            if (att == null)
                return;

            // Write Command needs the WriteWithoutResponse property, not the Write property that
            // Write checks.
            if (!att.Properties.HasFlag(CharProperties.WriteWithoutResponse))
            {
                Logger.Error($"GattServer-WriteCommand: GATT entry does not support WriteCommand: {att} - Ignoring!");
                // Write not permitted error (but we do not report errors on failed "WriteCommands")
                return;
            }

            var securityErrorReport = WriteCommandsSecurityCheck("Write", connection, opcode, att, handle);
            if (securityErrorReport != null)
                return;

            var newValue = request.Skip(3).ToArray();

            ApiLoggingHelpers.LogApiCall(Logger, "#GATTSERVER# WriteCommand(handle: {0}, Data: {1})", handle, newValue.ToHexString());

            if (att.FixedSize && newValue.Length > att.MaxValueSize)
                return;

            att.Value = newValue;
        }

        /// <summary>
        /// Generate an error response for this component (ATT Error response)
        /// </summary>
        /// <param name="opcode">The opcode</param>
        /// <param name="reason">The reason for the error</param>
        /// <returns>The error response packed and ready to be sent.</returns>
        private static byte[] ReportError(RequestCommandOpcode opcode, AttErrorCode reason)
        {
            return AttProtocolPacking.CreateAttErrorResponse(opcode, reason, null);
        }

        /// <summary>
        /// Generate an error response for this component (ATT Error response)
        /// </summary>
        /// <param name="opcode">The opcode</param>
        /// <param name="handle">Handle reference on initiating error. 0 = none</param>
        /// <param name="reason">The reason for the error</param>
        /// <returns>The error response packed and ready to be sent.</returns>
        private static byte[] ReportError(RequestCommandOpcode opcode, ushort handle, AttErrorCode reason)
        {
            // Handle 0 is not a valid attribute handle, so it is sent as "no handle" in the error
            // packet.
            return AttProtocolPacking.CreateAttErrorResponse(opcode, reason, handle == 0 ? null : (AttributeHandle?)new AttributeHandle(handle));
        }

        /// <summary>
        /// Handles common security-check on <see cref="Write"/> and <see cref="WriteCommand"/> : Has the remote device required bond/encryption,
        /// and is the encryption strong enough for this operation
        /// </summary>
        /// <returns>null if Ok (No errors), otherwise an error-response to be send to LCP</returns>
        private static byte[] WriteCommandsSecurityCheck(string commandName, IConnection connection, RequestCommandOpcode opcode, GattEntry entry, ushort handle)
        {
            // Entries that need authentication can only be accessed over a paired connection.
            if (entry.AuthenticationRequired && connection.State != ConnectionState.Paired)
            {
                Logger.Error($"GattServer-Write: GATT entry requires authentication but connection is not bonded: {entry}");
                return ReportError(opcode, handle, AttErrorCode.InsufficientAuthentication);
            }

            var keySizeErrorCode = CheckKeySize(entry, handle, connection);
            if (keySizeErrorCode != AttErrorCode.NoError)
            {
                Logger.Error($"GattServer-Write: Wrong key-size: {entry}");
                return ReportError(opcode, handle, keySizeErrorCode);
            }

            return null;
        }

        /// <summary>
        /// Returns the first handle from <paramref name="start"/> on that holds an entry, or <see cref="NotFound"/> if there is none.
        /// </summary>
        /// <param name="start">The handle currently used as seed.</param>
        int GetNextEntry(int start)
        {
            // The scan is linear, so large gaps between handles make every later lookup slower.
            while (start < NotFound && _handles[start] == null)
            {
                start++;
            }

            return start;
        }

        private static AttErrorCode CheckKeySize(GattEntry entry, ushort handle, IConnection connection)
        {
            var smp = connection.GetController<ISmpController>();
            // An unencrypted link counts as key size 0.
            var keySize = smp.IsEncrypted ? smp.KeySize : 0;

            if (keySize < entry.RequiredKeySize)
            {
                Logger.Debug(
                    "Access to '{0}' (type {1}) require Key-Size {2} or more but connection is encrypted with Key-Size {3}",
                    handle, entry.Type, entry.RequiredKeySize, keySize);

                // A link that is not encrypted gets InsufficientAuthentication, and an encrypted
                // link with too short a key gets InsufficientEncryptionKeySize. For example, if 16
                // is required, key size 7 gives the second error and no encryption gives the
                // first. A required size of 0 always passes.
                return keySize > 0 ? AttErrorCode.InsufficientEncryptionKeySize : AttErrorCode.InsufficientAuthentication;
            }

            return AttErrorCode.NoError;
        }

        private static object GetUuidString(BTUUID uuid)
        {
            // Only the API logging calls use this, to turn a UUID into a readable name.
            return GattConsts.GetNameFromUuid(global::Nibelung.Domain.Uuid.Create(uuid.ToString()));
        }

        #endregion
    }
}
