using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Nibelung.Domain;
using CyveZo.Nibelung.ATT.Exceptions;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.ATT.Response;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using NLog;

namespace CyveZo.Nibelung.ATT
{
    /// <summary>
    /// API for communication with a Bluetooth ATT/GATT server device. It can be instantiated either as Central (Client) or as Peripheral (Server).
    /// </summary>
    public class AttController : BaseController, IAttController, IDisposable
    {
        #region Fields and autoprops

        /// <summary>
        /// Access to log
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IAttLayer _attLayer;

        private readonly object _setMtuSizeLock;
        private bool _mtuSizeNegotiated;

        private long _serverInitiatedEventCounter;

        private static readonly byte[] EmptyBuffer = {};

        /// <summary>
        /// Opcode byte of the Handle Value Confirmation that answers an indication.
        /// </summary>
        private static readonly byte[] ValueConformationCommand = { 0x1E };

        private readonly Dictionary<ResponseOpcode, AttResponseHandler> _responseHandlers;

        /// <summary>
        /// Gets the current connection state
        /// </summary>
        public ConnectionState ConnectionState => ConnectionInfo.State;

        /// <summary>
        /// Gets the default handler for server-initiated indication
        /// </summary>
        public ServerInitiatedCallback DefaultIndicationHandler => _attLayer.DefaultIndicationHandler;

        #endregion

        #region Public and Private properties

        /// <summary>
        /// Get the current MTU Size
        /// </summary>
        public ushort MtuSize { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Modifies the logger in the base class to the extended one and stores the link to the given attLayer
        /// </summary>
        /// <param name="connectionInfo">API-generic connection object</param>
        /// <param name="attLayer"></param>
        public AttController(IConnectionInfo connectionInfo, IAttLayer attLayer)
            : base(ValidateAll(connectionInfo, attLayer), connectionInfo)
        {
            _attLayer = attLayer;
            _setMtuSizeLock = new object();
            // Starts at the protocol minimum until an exchange changes it.
            MtuSize = (ushort)AttConsts.MinMTUSize;
            _responseHandlers = GetResponseHandlerMap();
            ControllerLogDebug("Instantiating {0}(Connection Handle: {1})", nameof(AttController), connectionInfo.ConnectionHandle);
        }

        #endregion

        #region Event invokers

        /// <summary>
        /// Fired when a Notification server-initiated event is received
        /// </summary>
        public event EventHandler<ServerInitiatedEventArgs> OnNotification;

        /// <summary>
        /// Fired when a Indication server-initiated event is received
        /// </summary>
        public event EventHandler<ServerInitiatedEventArgs> OnIndication;

        public event EventHandler<MtuSizeChangedEventArgs> OnMtuSizeChange;

        #endregion

        /// <summary>
        /// Runs before the base constructor so that null arguments are rejected before the base
        /// class receives them.
        /// </summary>
        private static Logger ValidateAll(IConnectionInfo connectionInfo, IAttLayer attLayer)
        {
            if (connectionInfo == null) throw new ArgumentNullException("connectionInfo");
            if (attLayer == null) throw new ArgumentNullException("attLayer");

            return Logger;
        }

        /// <summary>
        /// Read Blob and Read Multiple responses share the Read parser, because each is just an
        /// opcode followed by raw value bytes.
        /// </summary>
        private Dictionary<ResponseOpcode, AttResponseHandler> GetResponseHandlerMap() => new Dictionary<ResponseOpcode, AttResponseHandler>
		    {
		        {ResponseOpcode.ExchangeMtuResponse, ExchangeMtuResponseHandler},
		        {ResponseOpcode.FindInformationResponse, FindInformationResponseHandler},
                {ResponseOpcode.FindByTypeValueResponse, FindByTypeResponseHandler},
                {ResponseOpcode.ReadResponse, ReadResponseHandler},
                {ResponseOpcode.ReadByTypeResponse, ReadByTypeResponseHandler},
		        {ResponseOpcode.ReadByGroupTypeResponse, ReadByGroupTypeResponseHandler},
		        {ResponseOpcode.ReadBlobResponse,ReadResponseHandler},
		        {ResponseOpcode.ReadMultipleResponse,ReadResponseHandler},
		        {ResponseOpcode.WriteResponse,SimpleResponseHandler<WriteResponse>},
		        {ResponseOpcode.PrepareWriteResponse,PrepareWriteResponseHandler},
		        {ResponseOpcode.ExecuteWriteResponse,SimpleResponseHandler<ExecuteWriteResponse>}
		    };

        #region Protocol commands

        /// <summary>
        /// Negotiates the MTU size to the supported maximum for the connected ATT Server
        /// </summary>
        public virtual ushort NegotiateMTUSize()
        {
            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("NegotiateMTUSize(Connection Handle: {0})", ConnectionHandle);
            }

            // Only the first call sends an exchange; later calls return the current MtuSize
            // unchanged. The flag is set only after the exchange succeeds, so a failed exchange
            // can be retried.
            if (!_mtuSizeNegotiated)
            {
                _mtuSizeNegotiated = ExchangeMtuRequest((ushort)AttConsts.MaxMTUSize) != null;
            }
            else
            {
                ControllerLogWarn("MTU Size already negotiated. Skipping! (Connection Handle: {0})", ConnectionHandle);
            }
            return MtuSize;
        }

        /// <summary>
        /// Negotiate MTU size
        /// </summary>
        /// <param name="requestedMtuSize"></param>
        /// <returns>ATT response object</returns>
        public virtual ExchangeMTUResponse ExchangeMtuRequest(ushort requestedMtuSize)
        {
            if (requestedMtuSize < AttConsts.MinMTUSize)
            {
                throw new ArgumentOutOfRangeException(nameof(requestedMtuSize),
                    $"Cannot request MTU size less than {AttConsts.MinMTUSize} bytes");
            }

            if (requestedMtuSize > AttConsts.MaxMTUSize)
            {
                throw new ArgumentOutOfRangeException(nameof(requestedMtuSize),
                    $"Cannot request MTU size larger than {AttConsts.MaxMTUSize} bytes");
            }

            // This shares a lock with SlaveInitiatedExchangeMtuSize, so that client-initiated and
            // peer-initiated MTU changes do not interleave their read-modify-write of MtuSize.
            lock (_setMtuSizeLock)
            {
                if (Logger.IsApiLogEnabled())
                {
                    LogApiCall("ExchangeMtuRequest(Connection Handle: {0}, MtuSize: {1})", ConnectionHandle, requestedMtuSize);
                }

                var packet = AttProtocolPacking.PackExchangeMtuRequest(requestedMtuSize);

                var prevMtuSize = MtuSize;
                var response = SendAttCommand<ExchangeMTUResponse>(ResponseOpcode.ExchangeMtuResponse, packet);
                Logger.Debug("ExchangeMtuRequest response : {0}", response);
                if (response == null)
                {
                    Logger.Warn("No Exchange MTU response received. MTU Size stays {0}", MtuSize);
                    return null;
                }

                // If MtuSize changed while the request was outstanding, for example through a
                // peer-initiated exchange handled in SlaveInitiatedExchangeMtuSize, that newer
                // value is kept and the reply to this request is ignored.
                if (MtuSize == prevMtuSize)
                {
                    // The effective MTU is the smaller of both sides. For example, a request of
                    // 517 against a server reporting 247 gives 247.
                    var negotiatedMtuSize = Math.Min(response.ServerMTU, requestedMtuSize);
                    // A server value below the minimum is clamped up rather than rejected, so the
                    // connection stays usable.
                    if (negotiatedMtuSize < AttConsts.MinMTUSize)
                    {
                        Logger.Warn("Server reported invalid MTU Size {0}. Using minimum MTU Size {1}", response.ServerMTU, AttConsts.MinMTUSize);
                        negotiatedMtuSize = (ushort)AttConsts.MinMTUSize;
                    }
                    ChangeMtuSize(negotiatedMtuSize, MtuSizeChangeOrigin.Master);
                }
                else
                {
                    Logger.Warn("Exchange MTU crossover. Was negotiated to {0} (from {1} but MTU size was changed to {2} in the meantime. MTU Size is now {2})", response.ServerMTU, prevMtuSize, MtuSize);
                }

                return response;
            }
        }

        /// <summary>
        /// Parses a received packet that is the response to an Exchange MtuRequest. Signals completion to the waiter.
        /// </summary>
        private static void ExchangeMtuResponseHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle)
        {
            var len = packet.Length;
            if (len < 3)
            {
                throw new AttException("Invalid packet size");
            }

            // The server MTU is little-endian at bytes 1 and 2, following the opcode.
            var serverMtuSize = BitConverter.ToUInt16(packet, 1);

            wfr.SignalCompleted(new ExchangeMTUResponse(serverMtuSize));
        }

        /// <summary>
        /// Send a Find Information Request to the server to retrieve a list of Handle - UUID pairs.
        /// The Response may contain as much data as fits within the MTU size. To retrieve more data,
        /// the caller must issue another Find Information Request using the last handle returned
        /// in the response plus 1.
        /// </summary>
        /// <param name="startHandle"></param>
        /// <param name="endHandle"></param>
        /// <returns>Server response</returns>
        public virtual FindInformationResponse FindInformationRequest(AttributeHandle startHandle, AttributeHandle endHandle)
        {
            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("FindInformationRequest(Connection Handle: {0}, StartHandle: {1}, EndHandle: {2})", ConnectionHandle, startHandle, endHandle);
            }

            if (startHandle > endHandle)
            {
                throw new ArgumentOutOfRangeException(nameof(startHandle), "endHandle must be greater or equal to startHandle");
            }

            var packet = AttProtocolPacking.PackFindInformationRequest(startHandle, endHandle);
            return SendAttCommand<FindInformationResponse>(ResponseOpcode.FindInformationResponse, packet)
                ?? new FindInformationResponse(Enumerable.Empty<HandleUuidPair>());
        }

        /// <summary>
        /// Send a number of Find Information Requests to retrieve a list of Handle - UUID pairs.
        /// There may gartavan data available than what the MTU Size allows, so the caller must
        /// use this function to retrieve everything.
        /// For example, an MTU size of 23 bytes allows 5 Handle-UUID pairs (with 16bit Uuids)
        /// in each response to a Find Information Request. So when there's 90 attributes on
        /// the GATT Server, this function will make 18 requests to the server to retrieve
        /// the full list of 90 attributes.
        /// </summary>
        /// <param name="startHandle"></param>
        /// <param name="endHandle"></param>
        /// <returns>Server response containing full attribute listing within requested handle range</returns>
        public virtual FindInformationResponse FindInformationRequestAll(AttributeHandle startHandle,
            AttributeHandle endHandle)
        {
            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("FindInformationRequestAll(Connection Handle: {0}, StartHandle: {1}, EndHandle: {2})", ConnectionHandle, startHandle, endHandle);
            }

            if (startHandle > endHandle)
            {
                throw new ArgumentOutOfRangeException(nameof(startHandle), "endHandle must be greater or equal to startHandle");
            }

            var items = new List<HandleUuidPair>();
            var nextStartHandle = startHandle;

            do
            {
                var response = FindInformationRequest(nextStartHandle, endHandle);
                // An empty response, including the empty default given for a null result, ends
                // discovery.
                if (response.Items.Count == 0) break;

                items.AddRange(response.Items);
                // The next request starts after the highest handle seen, not the last one in the
                // list, so unordered replies cannot cause a loop. AddOneHandle's behaviour at the
                // top handle value decides whether the loop ends there.
                nextStartHandle = response.Items.Max(e => e.Handle).AddOneHandle();
            }
            while (nextStartHandle <= endHandle);

            return new FindInformationResponse(items);
        }

        /// <summary>
        /// Parses a received packet that is the response to a FindInformationRequest. Signals completion to the waiter.
        /// </summary>
        private static void FindInformationResponseHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle)
        {
            if (packet.Length < 2)
            {
                throw new AttException("Invalid packet size");
            }

            var responseFormat = packet[1];
            if ((responseFormat != 1) && (responseFormat != 2))
            {
                throw new AttException("Invalid format: {0}", responseFormat);
            }

            // Format 1 means 16-bit UUIDs, giving 4-byte records of handle plus UUID; format 2
            // means 128-bit UUIDs, giving 18-byte records.
            var bitSize = (responseFormat == 1) ? 16 : 128;
            var recordSize = 2 + ((responseFormat == 1) ? 2 : 16);
            var items = AttHelpers.GenericParseList(2, recordSize, packet, (d, i) =>
            {
                var handle = BitConverter.ToUInt16(d, i);
                // A zero handle is returned as null for that record.
                if (handle == 0) return null;

                var attributeHandle = new AttributeHandle(handle);
                var uuid = Uuid.Create(d, i + 2, bitSize);
                return new HandleUuidPair(attributeHandle, uuid);
            });

            wfr.SignalCompleted(new FindInformationResponse(items));
        }

        /// <summary>
        /// Send a Find By Type Value Request, to retrieve all attributes with the specified attribute type and attribute value
        /// within the given handle range. The response may require the use of another call to this function if it exceeds 
        /// the MTU Size.
        /// </summary>
        /// <param name="startHandle"></param>
        /// <param name="endHandle"></param>
        /// <param name="attributeType"></param>
        /// <param name="value">Attribute value to match</param>
        /// <returns>Server response</returns>
        public virtual FindByTypeResponse FindByTypeValueRequest(
            AttributeHandle startHandle, AttributeHandle endHandle, Uuid attributeType, byte[] value)
        {
            if (startHandle > endHandle)
            {
                throw new ArgumentOutOfRangeException(nameof(startHandle), "endHandle must be greater or equal to startHandle");
            }

            if (attributeType == null)
            {
                throw new ArgumentNullException(nameof(attributeType));
            }

            // This request carries only a 16-bit attribute type.
            attributeType.Expect16Bit(nameof(attributeType));

            if (value == null)
            {
                value = new byte[0];    // Empty If no value was provided
            }

            // Find By Type Value overhead is 7 bytes: opcode (1), start and end handles (2 each)
            // and a 16-bit type (2). With an MTU of 23, the value may be up to 16 bytes.
            var maxValLen = MtuSize - 7;
            if (value.Length > maxValLen)
            {
                throw new ArgumentException($"Cannot be longer than {maxValLen} bytes", nameof(value));
            }

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("FindByTypeValueRequest(Connection Handle: {0}, StartHandle: {1}, EndHandle: {2}, AttrType: {3}, Value: {4})", ConnectionHandle, startHandle, endHandle, attributeType, value.DebugBufferToString());
            }

            var packet = AttProtocolPacking.PackFindByTypeValueRequest(startHandle, endHandle, attributeType, value);
            return SendAttCommand<FindByTypeResponse>(ResponseOpcode.FindByTypeValueResponse, packet)
                ?? new FindByTypeResponse(Enumerable.Empty<HandleHandlePair>());
        }

        /// <summary>
        /// Parses a received packet that is the response to a FindByTypeValueRequest. Signals completion to the waiter.
        /// </summary>
        private static void FindByTypeResponseHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle)
        {
            // Records are 4 bytes each, found handle then group end handle, starting after the
            // 1-byte opcode.
            var items = AttHelpers.GenericParseList(1, 4, packet, (d, i)
                =>
            {
                var foundHandle =  new AttributeHandle(d, i);
                var groupEndHandle = new AttributeHandle(d, i + 2);
                return new HandleHandlePair(foundHandle, groupEndHandle);
            });
            wfr.SignalCompleted(new FindByTypeResponse(items));
        }

        /// <summary>
        /// Sends a Read Request for the given attribute handle
        /// </summary>
        /// <param name="attributeHandle"></param>
        /// <returns>ATT response object</returns>
        public virtual ReadResponse ReadRequest(AttributeHandle attributeHandle)
        {
            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("ReadRequest(Connection Handle: {0}, Attribute Handle: {1})", ConnectionHandle, attributeHandle);
            }

            var packet = AttProtocolPacking.PackReadRequest(attributeHandle);
            // A null result from the ATT layer is mapped to an empty value rather than passed on
            // to callers.
            return SendAttCommand<ReadResponse>(ResponseOpcode.ReadResponse, packet, attributeHandle) ?? new ReadResponse(EmptyBuffer);
        }

        /// <summary>
        /// Async version of ReadRequest()
        /// </summary>
        /// <param name="attributeHandle"></param>
        /// <returns>ATT response object</returns>
        public virtual async Task<ReadResponse> ReadRequestAsync(AttributeHandle attributeHandle)
        {
            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("ReadRequestAsync(Connection Handle: {0}, Attribute Handle: {1})", ConnectionHandle, attributeHandle);
            }

            var packet = AttProtocolPacking.PackReadRequest(attributeHandle);
            var response = await SendAttCommandAsync<ReadResponse>(ResponseOpcode.ReadResponse, packet, attributeHandle);
            return response ?? await Task.FromResult(new ReadResponse(EmptyBuffer));
        }

        /// <summary>
        /// Parses a received packet that is the response to a ReadRequest or a ReadMultipleRequest. Signals completion to the waiter.
        /// </summary>
        private static void ReadResponseHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle)
        {
            // Everything after the opcode byte is the value; a 1-byte packet yields an empty
            // value.
            var valueLen = packet.Length - 1;
            var values = new byte[valueLen];
            Array.Copy(packet, 1, values, 0, valueLen);
            wfr.SignalCompleted(new ReadResponse(values));
        }

        /// <summary>
        /// Sends a Read By Type Request to read values of Attributes based on their UUID
        /// </summary>
        public ReadByTypeResponse ReadByTypeRequest(AttributeHandle startHandle, AttributeHandle endHandle, Uuid attributeType)
        {
            if (startHandle > endHandle)
            {
                throw new ArgumentOutOfRangeException(nameof(startHandle), "endHandle must be greater or equal to startHandle");
            }

            if (attributeType == null)
            {
                throw new ArgumentNullException(nameof(attributeType));
            }

            attributeType.Expect16Or128Bit(nameof(attributeType));

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("ReadByTypeRequest(Connection Handle: {0}, StartHandle: {1}, EndHandle: {2}, AttrType: {3})", ConnectionHandle, startHandle, endHandle, attributeType);
            }

            var packet = AttProtocolPacking.PackReadByTypeRequest(startHandle, endHandle, attributeType);
            return SendAttCommand<ReadByTypeResponse>(ResponseOpcode.ReadByTypeResponse, packet)
                ?? new ReadByTypeResponse(Enumerable.Empty<HandleDataPair>());
        }

        /// <summary>
        /// Parses a received packet that is the response to a ReadByTypeRequest. Signals completion to the waiter.
        /// </summary>
        private static void ReadByTypeResponseHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle)
        {
            if (packet.Length < 2)
            {
                throw new AttException("Invalid packet size");
            }

            var recordSize = packet[1];
            // The length field covers the 2-byte handle plus the value, so it must be at least 2.
            // The upper check can never fail for a byte.
            if ((recordSize < 2) || (recordSize > 0xFF))
            {
                throw new AttException("Invalid Length field in ReadByTypeResponse");
            }

            var items = AttHelpers.GenericParseList(2, recordSize, packet, (d, i) =>
            {
                var attHandle = new AttributeHandle(d, i);
                var value = d.SubArray(i + 2, (recordSize - 2));
                return new HandleDataPair(attHandle, value.ToArray());
            });

            wfr.SignalCompleted(new ReadByTypeResponse(items));
        }

        /// <summary>
        /// Sends a Read By Group Type Request to get the values of grouped attributes by their Group Type
        /// and return the values from all grouped attributes having a matching Group Type. Usually used for
        /// reading service declarations.
        /// </summary>
        public virtual ReadByGroupTypeResponse ReadByGroupTypeRequest(AttributeHandle startHandle, AttributeHandle endHandle, Uuid attributeGroupType)
        {
            if (startHandle > endHandle)
            {
                throw new ArgumentOutOfRangeException(nameof(startHandle), "endHandle must be greater or equal to startHandle");
            }

            if (attributeGroupType == null)
            {
                throw new ArgumentNullException(nameof(attributeGroupType));
            }

            attributeGroupType.Expect16Or128Bit(nameof(attributeGroupType));

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("ReadByGroupTypeRequest(Connection Handle: {0}, StartHandle: {1}, EndHandle: {2}, AttrGroupType: {3})", ConnectionHandle, startHandle, endHandle, attributeGroupType);
            }

            var packet = AttProtocolPacking.PackReadByGroupTypeRequest(startHandle, endHandle, attributeGroupType);
            return SendAttCommand<ReadByGroupTypeResponse>(ResponseOpcode.ReadByGroupTypeResponse, packet)
                ?? new ReadByGroupTypeResponse(Enumerable.Empty<AttributeData>());
        }

        /// <summary>
        /// Parses a received packet that is the response to a ReadByGroupTypeRequest. Signals completion to the waiter.
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="connectionHandle"></param>
        private static void ReadByGroupTypeResponseHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle)
        {
            if (packet.Length < 2)
            {
                throw new AttException("Invalid packet size");
            }

            var recordSize = packet[1];
            // Each record holds a start handle, an end handle and the value, so the length must be
            // at least 4.
            if ((recordSize < 4) || (recordSize > 0xFF))
            {
                throw new AttException("Invalid Length field in ReadByGroupTypeResponse");
            }

            var items = AttHelpers.GenericParseList(2, recordSize, packet, (d, i) =>
            {
                var startHandle = new AttributeHandle(d, i);
                var endHandle = new AttributeHandle(d, i + 2);
                var value = d.SubArray(i + 4, (recordSize - 4));
                return new AttributeData(startHandle, endHandle, value.ToArray());
            });

            wfr.SignalCompleted(new ReadByGroupTypeResponse(items));
        }

        /// <summary>
        /// Attempt to read the value of an attribute starting at the given offset.
        /// </summary>
        public virtual ReadResponse ReadBlobRequest(AttributeHandle attributeHandle, int offset)
        {
            if (offset < 0) throw new ArgumentOutOfRangeException(nameof(offset));

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("ReadBlobRequest(Connection Handle: {0}, Attribute Handle: {1}, Offset: {2})", ConnectionHandle, attributeHandle, offset);
            }

            var packet = AttProtocolPacking.PackReadBlobRequest(attributeHandle, offset);
            // Unlike ReadRequest, this can return null when the ATT layer gives no response, and
            // ReadLongValue then treats it as an empty part.
            return SendAttCommand<ReadResponse>(ResponseOpcode.ReadBlobResponse, packet, attributeHandle);
        }

        /// <summary>
        /// Async version of ReadBlobRequest()
        /// </summary>
        public virtual async Task<ReadResponse> ReadBlobRequestAsync(AttributeHandle attributeHandle, int offset)
        {
            if (offset < 0) throw new ArgumentOutOfRangeException(nameof(offset));

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("ReadBlobRequest(Connection Handle: {0}, Attribute Handle: {1}, Offset: {2})", ConnectionHandle, attributeHandle, offset);
            }

            var packet = AttProtocolPacking.PackReadBlobRequest(attributeHandle, offset);
            return await SendAttCommandAsync<ReadResponse>(ResponseOpcode.ReadBlobResponse, packet, attributeHandle);
        }

        /// <summary>
        /// Attempt to read the value of several attributes with one request.
        /// </summary>
        public virtual ReadResponse ReadMultipleRequest(params AttributeHandle[] attributeHandles)
        {
            if (attributeHandles == null) throw new ArgumentNullException(nameof(attributeHandles));
            // Read Multiple needs at least two handles.
            if (attributeHandles.Length < 2) throw new ArgumentException("Must specify at least two Attribute Handles", nameof(attributeHandles));

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("ReadMultipleRequest(Connection Handle: {0}, Attribute Handles: [{1}])", ConnectionHandle, string.Join(", ", attributeHandles.Select(h => h.ToString())));
            }

            var packet = AttProtocolPacking.PackReadMultipleRequest(attributeHandles);
            return SendAttCommand<ReadResponse>(ResponseOpcode.ReadMultipleResponse, packet);
        }

        /// <summary>
        /// Send a Write Request for the specified attribute handle, with the given value
        /// </summary>
        public virtual WriteResponse WriteRequest(AttributeHandle attributeHandle, byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("WriteRequest(Connection Handle: {0}, Attribute Handle: {1}, Data: {2})", ConnectionHandle, attributeHandle, data.DebugBufferToString());
            }

            var packet = AttProtocolPacking.PackWriteRequest(attributeHandle, data);
            return SendAttCommand<WriteResponse>(ResponseOpcode.WriteResponse, packet);
        }

        /// <summary>
        /// Async version of WriteRequest()
        /// </summary>
        public virtual async Task<WriteResponse> WriteRequestAsync(AttributeHandle attributeHandle, byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("WriteRequestAsync(Connection Handle: {0}, Attribute Handle: {1}, Data: {2})", ConnectionHandle, attributeHandle, data.DebugBufferToString());
            }

            var packet = AttProtocolPacking.PackWriteRequest(attributeHandle, data);
            return await SendAttCommandAsync<WriteResponse>(ResponseOpcode.WriteResponse, packet).ConfigureAwait(false);
        }

        /// <summary>
        /// Parses a received packet that is the response to multiple requests. Signals completion to the waiter.
        /// </summary>
        private static void SimpleResponseHandler<T>(byte[] packet, WaitForL2CapResponse wfr, ConnectionHandle connectionHandle) where T : SimpleResponse, new()
        {
            wfr.SignalCompleted(new T());
        }

        /// <summary>
        /// Send a Write Command, which is a write request that doesn't wait for a response from the server
        /// </summary>
        public virtual void WriteCommand(AttributeHandle attributeHandle, byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("WriteCommand(Connection Handle: {0}, Attribute Handle: {1}, Data: {2})", ConnectionHandle, attributeHandle, data.DebugBufferToString());
            }

            var packet = AttProtocolPacking.PackWriteCommand(attributeHandle, data);
            SendAttCommandNoResponse(packet);
        }

        /// <summary>
        /// Async version of WriteCommand()
        /// </summary>
        public virtual async Task WriteCommandAsync(AttributeHandle attributeHandle, byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("WriteCommandAsync(Connection Handle: {0}, Attribute Handle: {1}, Data: {2})", ConnectionHandle, attributeHandle, data.DebugBufferToString());
            }

            var packet = AttProtocolPacking.PackWriteCommand(attributeHandle, data);
            await SendAttCommandNoResponseAsync(packet).ConfigureAwait(false);
        }

        /// <summary>
        /// Send a Write Command, also known as "Signed Write", which is a write operation that has been digitally
        /// signed for authentication and integrity checking by the receiver, using a Bluetooth pairing LTK
        /// and a specific signing algorithm. This does not wait for a response from the server.
        /// </summary>
        public virtual void WriteSignedCommand(AttributeHandle attributeHandle, byte[] data, byte[] signature)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (signature == null) throw new ArgumentNullException(nameof(signature));
            // The signature field is a fixed 12 bytes.
            if (signature.Length != 12) throw new ArgumentException("Signature must be 12 bytes", nameof(signature));

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("WriteSignedCommand(Connection Handle: {0}, Attribute Handle: {1}, Data: {2}, Signature: ...)", ConnectionHandle, attributeHandle, data.DebugBufferToString());
            }

            var packet = AttProtocolPacking.PackWriteSignedCommand(attributeHandle, data, signature);
            SendAttCommandNoResponse(packet);
        }

        /// <summary>
        /// Send a Write Prepare Request to ask the server to prepare for receiving a write operation
        /// of a value larger than can fit in a single ATT message.
        /// </summary>
        public virtual PrepareWriteResponse PrepareWriteRequest(AttributeHandle attributeHandle, UInt16 offset, byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("PrepareWriteRequest(Connection Handle: {0}, Attribute Handle: {1}, Offset: {2}, Data: {3})", ConnectionHandle, attributeHandle, offset, data.DebugBufferToString());
            }

            var packet = AttProtocolPacking.PackPrepareWriteRequest(attributeHandle, offset, data);
            return SendAttCommand<PrepareWriteResponse>(ResponseOpcode.PrepareWriteResponse, packet);
        }

        /// <summary>
        /// Async version of PrepareWriteRequest()
        /// </summary>
        public virtual async Task<PrepareWriteResponse> PrepareWriteRequestAsync(AttributeHandle attributeHandle, UInt16 offset, byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("PrepareWriteRequestAsync(Connection Handle: {0}, Attribute Handle: {1}, Offset: {2}, Data: {3})", ConnectionHandle, attributeHandle, offset, data.DebugBufferToString());
            }

            var packet = AttProtocolPacking.PackPrepareWriteRequest(attributeHandle, offset, data);
            return await SendAttCommandAsync<PrepareWriteResponse>(ResponseOpcode.PrepareWriteResponse, packet);
        }

        /// <summary>
        /// Parses a received packet that is the response to a PrepareWriteRequest. Signals completion to the waiter.
        /// </summary>
        private static void PrepareWriteResponseHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle)
        {
            if (packet.Length < 5)
            {
                throw new AttException("Invalid packet size");
            }

            var attributeHandle = new AttributeHandle(packet, 1);
            var offset = BitConverter.ToUInt16(packet, 3);
            // Bytes after opcode, handle and offset are the echoed part value, which may be empty.
            var partValue = packet.Skip(5).ToArray();
            wfr.SignalCompleted(new PrepareWriteResponse(attributeHandle, offset, partValue));
        }

        /// <summary>
        /// Send an Execute Write Request to ask the server to write the value(s) of (a) prepared write request(s)
        /// </summary>
        public virtual ExecuteWriteResponse ExecuteWriteRequest()
        {
            LogApiCall("ExecuteWriteRequest()");

            var packet = AttProtocolPacking.PackExecuteWriteRequest(true);
            return SendAttCommand<ExecuteWriteResponse>(ResponseOpcode.ExecuteWriteResponse, packet);
        }

        /// <summary>
        /// Async version of ExecuteWriteRequest()
        /// </summary>
        public virtual async Task<ExecuteWriteResponse> ExecuteWriteRequestAsync()
        {
            LogApiCall("ExecuteWriteRequestAsync()");

            var packet = AttProtocolPacking.PackExecuteWriteRequest(true);
            return await SendAttCommandAsync<ExecuteWriteResponse>(ResponseOpcode.ExecuteWriteResponse, packet);
        }

        /// <summary>
        /// Wrapper for ExecuteWriteReques() to allow clearing waiting prepared write request
        /// </summary>
        public virtual ClearPrepareWriteResponse ClearPrepareWriteRequest()
        {
            LogApiCall("ClearPrepareWriteResponse()");

            // Passing false cancels all queued prepared writes instead of committing them.
            var packet = AttProtocolPacking.PackExecuteWriteRequest(false);
            SendAttCommand<ExecuteWriteResponse>(ResponseOpcode.ExecuteWriteResponse, packet);

            return new ClearPrepareWriteResponse();
        }

        /// <summary>
        /// Async version of ClearPrepareWriteRequest()
        /// </summary>
        public virtual async Task<ClearPrepareWriteResponse> ClearPrepareWriteRequestAsync()
        {
            LogApiCall("ClearPrepareWriteResponse()");

            var packet = AttProtocolPacking.PackExecuteWriteRequest(false);
            await SendAttCommandAsync<ExecuteWriteResponse>(ResponseOpcode.ExecuteWriteResponse, packet);

            return new ClearPrepareWriteResponse();
        }

        /// <summary>
        /// Sends a (potentially) bulk 'long' write request - i.e. data that can be longer than what fits in a
        /// single MTU message. As the server must confirm the writing of each partial value, the current MTU
        /// size does not limit how much data this method can send.
        /// If the data can fit in a single MTU message, WriteRequest() will be used instead to avoid unnecessary
        /// overhead. Requires upkeep of the MtuSize property.
        /// </summary>
        public virtual ExecuteWriteResponse BulkWriteRequest(AttributeHandle attributeHandle, byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("BulkWriteRequest(Connection Handle: {0}, Attribute Handle: {1}, Data: {2})", ConnectionHandle, attributeHandle, data.DebugBufferToString());
            }

            const int opcodeLength = 1;
            const int attributeHandleLength = 2;

            // Write Request overhead is opcode (1) plus handle (2). With an MTU of 23, up to 20
            // bytes go in a single Write Request.
            if (data.Length <= (MtuSize - (opcodeLength + attributeHandleLength)))
            {
                if (IsControllerDebugEnabled)
                {
                    ControllerLogDebug("BulkWriteRequest: Data short than MtuSize. " +
                                       $"Going to WriteRequest() instead. MtuSize: {MtuSize - (opcodeLength + attributeHandleLength)}, data: {data.Length}");
                }

                WriteRequest(attributeHandle, data);
                // An empty ExecuteWriteResponse is returned so callers see the same result type
                // whichever path was used.
                return new ExecuteWriteResponse();
            }

            UInt16 currentOffset = 0;
            const int offsetLength = 2;
            // Prepare Write adds a 2-byte offset, so each part holds MtuSize - 5 bytes. With an
            // MTU of 23 that is 18, so 50 bytes are sent as parts of 18, 18 and 14.
            var maxPartLength = MtuSize - (opcodeLength + attributeHandleLength + offsetLength);

            do
            {
                var part = data.SubArray(currentOffset, maxPartLength);     // Select and extract
                PrepareWriteRequest(attributeHandle, currentOffset, part);
                // The offset is 16-bit, so data longer than 65535 bytes wraps the offset.
                currentOffset += (ushort)part.Length;
            }
            while (currentOffset < data.Length);

            return ExecuteWriteRequest();
        }

        /// <summary>
        /// Async version of BulkWriteRequest()
        /// </summary>
        public virtual async Task<ExecuteWriteResponse> BulkWriteRequestAsync(AttributeHandle attributeHandle, byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("BulkWriteRequestAsync(Connection Handle: {0}, Attribute Handle: {1}, Data: {2})", ConnectionHandle, attributeHandle, data.DebugBufferToString());
            }

            const int opcodeLength = 1;
            const int attributeHandleLength = 2;

            if (data.Length <= (MtuSize - (opcodeLength + attributeHandleLength)))
            {
                if (IsControllerDebugEnabled)
                {
                    ControllerLogDebug("BulkWriteRequest: Data short than MtuSize. " +
                                       $"Going to WriteRequest() instead. MtuSize: {MtuSize - (opcodeLength + attributeHandleLength)}, data: {data.Length}");
                }

                await WriteRequestAsync(attributeHandle, data);
                return new ExecuteWriteResponse();
            }

            UInt16 index = 0;
            const int offsetLength = 2;
            // Same part size as BulkWriteRequest: MtuSize minus opcode, handle and offset.
            var maxPartLength = MtuSize - (opcodeLength + attributeHandleLength + offsetLength);

            do
            {
                var part = data.SubArray(index, maxPartLength); // Select and extract
                await PrepareWriteRequestAsync(attributeHandle, index, part);
                index += (ushort)part.Length;
            }
            while (index < data.Length);

            return await ExecuteWriteRequestAsync();
        }

        /// <summary>
        /// Send a long write command using Reliable Write.
        /// </summary>
        public virtual ExecuteWriteResponse BulkWriteReliableRequest(AttributeHandle attributeHandle, byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("BulkWriteReliableRequest(Connection Handle: {0}, Attribute Handle: {1}, Data: {2})", ConnectionHandle, attributeHandle, data.DebugBufferToString());
            }

            const int opcodeLength = 1;
            const int attributeHandleLength = 2;
            const int offsetLength = 2;

            UInt16 index = 0;

            do
            {
                // The part size is recomputed on each pass, so an MTU change during the loop
                // changes the size of later parts.
                var maxValLen = MtuSize - (opcodeLength + attributeHandleLength + offsetLength);
                var part = data.SubArray(index, maxValLen);     // Select and extract
                var response = PrepareWriteRequest(attributeHandle, index, part);
                // In a reliable write the server echoes each prepared part. Any difference in
                // handle, offset, length or bytes aborts before Execute Write, and the already
                // queued parts are not cleared here.
                if (response.AttributeHandle != attributeHandle)
                {
                    throw new AttReliableWriteException("Attribute Handle mismatch");
                }
                if (response.Offset != index)
                {
                    throw new AttReliableWriteException("Offset mismatch");
                }
                if (response.Value.Length != part.Length)
                {
                    throw new AttReliableWriteException("Data length mismatch");
                }
                if ( ! response.Value.SequenceEqual(part) )
                {
                    throw new AttReliableWriteException("Data content mismatch");
                }
                index += (ushort)part.Length;
            }
            while (index < data.Length);

            // Execute Write is sent only after every echoed part has matched.
            return ExecuteWriteRequest();
        }

        public byte[] SlaveInitiatedExchangeMtuSize(byte[] packet)
        {
            if (packet == null) throw new ArgumentNullException(nameof(packet));

            // The request needs an opcode byte plus a 2-byte MTU field.
            if (packet.Length < 3)
            {
                return AttProtocolPacking.AttErrorResponseInvalidPdu();
            }

            var opcode = (RequestCommandOpcode)packet[0];
            if (IsControllerDebugEnabled)
            {
                ControllerLogDebug("Server Initiated Command dispatch. Opcode: {0}, Data: {1}", opcode, packet.DebugBufferToString());
            }

            if (opcode != RequestCommandOpcode.ExchangeMtuRequest)
            {
                throw new InvalidOperationException($"{nameof(SlaveInitiatedExchangeMtuSize)} called with wrong opcode: {opcode} (0x{packet[0]:X})");
            }

            // Validating and applying the requested size happens under the same lock used by
            // ExchangeMtuRequest.
            lock (_setMtuSizeLock)
            {
                var requestedMtuSize = BitConverter.ToUInt16(packet, 1);
                Logger.Debug("Client-initiated Exchange MTU Request. MTU Size: {0}", requestedMtuSize);

                // Sizes below the minimum get an Invalid PDU error response, and MtuSize stays as
                // it was.
                if (requestedMtuSize < AttConsts.MinMTUSize)
                {
                    Logger.Warn("Client requested invalid MTU Size. Must be in the range {0}-{1}. Requested size: {2}", AttConsts.MinMTUSize, AttConsts.MaxMTUSize,
                        requestedMtuSize);
                    return AttProtocolPacking.AttErrorResponseInvalidPdu();
                }

                // Oversized requests are accepted but clamped to the supported maximum, and the
                // response reports the clamped value.
                if (requestedMtuSize > AttConsts.MaxMTUSize)
                {
                    Logger.Debug("Client requested ATT MTU Size {0} but we only support up to {1}. Negotiated down to {1}",
                        requestedMtuSize, AttConsts.MaxMTUSize);
                    requestedMtuSize = (ushort)AttConsts.MaxMTUSize;
                }

                ChangeMtuSize(requestedMtuSize, MtuSizeChangeOrigin.Slave);

                return AttProtocolPacking.PackExchangeMtuSizeResponse(MtuSize);
            }
        }

        public void HandleServerInitiatedCommands(ResponseOpcode opcode, byte[] packet)
        {
            if (packet == null) throw new ArgumentNullException(nameof(packet));

            if (IsControllerDebugEnabled)
            {
                ControllerLogDebug("Server Initiated Command dispatch. Opcode: {0}, Data: {1}", opcode, packet.ToHexString(false));
            }

            switch (opcode)
            {
                case ResponseOpcode.HandleValueNotification:
                    HandleNotification(packet);
                    break;

                case ResponseOpcode.HandleValueIndication:
                    HandleIndication(packet);
                    break;

                default:
                    // Only notifications and indications are expected here; other opcodes are a
                    // caller error.
                    throw new InvalidOperationException($"Unexpected opcode in {nameof(HandleServerInitiatedCommands)}: {opcode} (0x{(byte)opcode:X})");
            }
        }

        #endregion

        public byte[] ReadLongValue(AttributeHandle valueHandle, int startOffset)
        {
            if (startOffset < 0) throw new ArgumentOutOfRangeException(nameof(startOffset), "Index must be positive");

            if (IsControllerDebugEnabled)
            {
                ControllerLogDebug("ReadLongValue(Handle: {0}, StartOffset: {1})", valueHandle, startOffset);
            }

            var buffers = new List<byte[]>();
            var offset = startOffset;

            while (true)
            {
                var response = ReadBlobRequest(valueHandle, offset);
                var buffer = response?.Data.ToArray() ?? EmptyBuffer;
                buffers.Add(buffer);

                // A response shorter than MtuSize - 1 bytes ends the read. The Read Blob response
                // spends 1 byte on its opcode, so a full part has MtuSize - 1 bytes: with an MTU
                // of 23, 22 bytes means there may gartavan. A value whose length is an exact
                // multiple of 22 ends with an empty response.
                if (buffer.Length < (MtuSize - 1))
                {
                    break;
                }

                offset += buffer.Length;
                // Read Blob offsets are 16-bit, so reading stops with an exception once the next
                // offset would not fit in a ushort.
                if (offset > ushort.MaxValue)
                {
                    throw new AttException("Attribute value exceeds the maximum readable offset");
                }
            }

            // A single part is returned as is, avoiding a copy.
            return (buffers.Count == 1) ? buffers[0] : buffers.Combine();
        }

        public async Task<byte[]> ReadLongValueAsync(AttributeHandle valueHandle, int startOffset)
        {
            if (startOffset < 0) throw new ArgumentOutOfRangeException(nameof(startOffset), "Index must be positive");

            if (IsControllerDebugEnabled)
            {
                ControllerLogDebug("ReadLongValueAsync(Handle: {0}, StartOffset: {1})", valueHandle, startOffset);
            }

            var buffers = new List<byte[]>();
            var offset = startOffset;

            while (true)
            {
                var response = await ReadBlobRequestAsync(valueHandle, offset);
                var buffer = response?.Data.ToArray() ?? EmptyBuffer;
                buffers.Add(buffer);

                // Same end condition as ReadLongValue: a part shorter than MtuSize - 1 bytes is
                // the last.
                if (buffer.Length < (MtuSize - 1))
                {
                    break;
                }

                // Offsets beyond 65535 cannot be encoded in a Read Blob request.
                offset += buffer.Length;
                if (offset > ushort.MaxValue)
                {
                    throw new AttException("Attribute value exceeds the maximum readable offset");
                }
            }

            return (buffers.Count == 1) ? buffers[0] : buffers.Combine();
        }

        public AttResponseHandler GetResponseHandler(ResponseOpcode opcode)
        {
            // Returns null for opcodes without a registered parser.
            return !_responseHandlers.TryGetValue(opcode, out var handler) ? null : handler;
        }

        private void HandleNotification(byte[] packet)
        {
            DoServerInitiatedEvents(ServerInitialedCommand.Notification, packet, null);
        }

        private void HandleIndication(byte[] packet)
        {
            DoServerInitiatedEvents(ServerInitialedCommand.Indication, packet, IndicationSignalAckCallback);
        }

        private void IndicationSignalAckCallback()
        {
            // The ack must be sent on a separate thread so that the value confirmation
            // with the server can be completed while the L2CAP layer is busy waiting for us

            ControllerLogDebug("IndicationSignalAckCallback: Dispatching to other thread");
            // The confirmation is sent from a thread-pool task so the caller of this callback is
            // not blocked while the send completes.
            Task.Run(() =>
            {
                ControllerLogDebug("IndicationSignalAckCallback: Sending ATT Command Response");
                // This is sent as a command without response, because the server sends no reply to
                // a confirmation.
                SendAttCommandNoResponse(ValueConformationCommand);
            });
        }

        private void DoServerInitiatedEvents(ServerInitialedCommand command, byte[] packet, Action signalAckCallback)
        {
            var commandName = command.ToString();

            if (packet.Length < 3)
            {
                ControllerLogError("Bad {0} packet received", commandName);
            }
            else
            {
                // The value starts after the 1-byte opcode and 2-byte handle, so a packet must
                // hold at least 3 bytes; a 3-byte packet yields an empty value.
                var attributeHandle = AttributeHandle.UnsafeCreate(packet, 1);
                var valueLen = packet.Length - 3;
                var value = new byte[valueLen];
                Array.Copy(packet, 3, value, 0, valueLen);

                // A value of exactly MtuSize - 1 bytes is treated as possibly truncated, and the
                // remainder is read with Read Blob from that offset. With an MTU of 23, a
                // notification or indication carrying 22 value bytes triggers the follow-up read
                // starting at offset 22.
                if (valueLen == (MtuSize - 1))
                {
                    // This blocking read runs on the thread delivering the server-initiated event,
                    // before any handler sees the value.
                    var moreValue = ReadLongValue(attributeHandle, valueLen);
                    var fullLongValue = new byte[valueLen + moreValue.Length];
                    Array.Copy(value, fullLongValue, valueLen);
                    Array.Copy(moreValue, 0, fullLongValue, valueLen, moreValue.Length);
                    value = fullLongValue;
                }

                // The counter value passed in is the one before increment, so the first event
                // carries 0. The increment is not synchronized and assumes events are dispatched
                // one at a time.
                using (var eventArgs =
                    new ServerInitiatedEventArgs(command, ConnectionHandle, attributeHandle, value, _serverInitiatedEventCounter, signalAckCallback))
                {
                    _serverInitiatedEventCounter += 1;

                    if (IsControllerDebugEnabled)
                    {
                        ControllerLogDebug("{0} received: {1}", commandName, eventArgs);
                    }

                    if (command == ServerInitialedCommand.Notification)
                    {
                        this.InvokeUserEvent(nameof(OnNotification), OnNotification, eventArgs);
                    }
                    else
                    {
                        // Only when no user handler is subscribed to OnIndication does the default
                        // handler from the ATT layer receive the indication.
                        if (OnIndication != null && OnIndication.GetInvocationList().Any())
                        {
                            this.InvokeUserEvent(nameof(OnIndication), OnIndication, eventArgs);
                        }
                        else
                        {
                            InvokeDefaultIndicationHandler(eventArgs);
                        }
                    }
                }
            }
        }

        private void InvokeDefaultIndicationHandler(ServerInitiatedEventArgs args)
        {
            var defaultHandler = DefaultIndicationHandler;
            if (defaultHandler != null)
            {
                var handlerArgs = new ServerValueEventArgs(args);

                EventHandler<ServerInitiatedEventArgs> invokeHandler = (sender, e) =>
                {
                    defaultHandler(handlerArgs);
                };

                this.InvokeUserEvent("OnIndication-Default", invokeHandler, args);
            }
        }

        private void ChangeMtuSize(ushort mtuSize, MtuSizeChangeOrigin origin)
        {
            var prevMtuSize = MtuSize;
            MtuSize = mtuSize;

            Logger.Debug("MTU Size set to : {0} (was {1})  ({2}-initiated request)", mtuSize, prevMtuSize, origin);

            // The event args are built by a factory, so nothing is allocated when there are no
            // subscribers, if InvokeUserEvent only calls it then.
            this.InvokeUserEvent(nameof(OnMtuSizeChange), OnMtuSizeChange, 
                () => new MtuSizeChangedEventArgs(mtuSize, prevMtuSize, origin)
                );
        }

        #region Utilities for sending requests and awaiting and asynchronously parsing responses.

        /// <summary>
        /// Send a specific ATT Command (by calling L2Cap layer API), wait for an async response, and then parses it to return
        /// a specific response object. Call this method to make a specific ATT request.
        /// The format of the command and response are controlled by a handler passed to this method, and is specific
        /// to the command send and the parsing required for the specific attribute type requested.
        /// </summary>
        /// <typeparam name="T">Specific Response type this method should return</typeparam>
        /// <param name="opcode">L2Cap Response Opcode specific to the prepared ATT request</param>
        /// <param name="request">L2Cap command packet indicating the requested command</param>
        /// <returns>Server object built from the parsed response to the requested command</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private T SendAttCommand<T>(ResponseOpcode opcode, byte[] request) where T : AttResponseBase
        {
            return _attLayer.SendAttCommand<T>(opcode, ConnectionHandle, request, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private T SendAttCommand<T>(ResponseOpcode opcode, byte[] request, AttributeHandle? attributeHandle)
            where T : AttResponseBase
        {
            return _attLayer.SendAttCommand<T>(opcode, ConnectionHandle, request, attributeHandle);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private async Task<T> SendAttCommandAsync<T>(ResponseOpcode opcode, byte[] request, AttributeHandle? attributeHandle)
            where T : AttResponseBase
        {
            return await _attLayer.SendAttCommandAsync<T>(opcode, ConnectionHandle, request, attributeHandle);
        }

        /// <summary>
        /// Send an ATT Command (by calling L2Cap layer API), which the server is not expected to respond
        /// to, and return.
        /// </summary>
        /// <param name="request">L2Cap command packet indicating the prepared ATT command without response</param>
        /// <returns>If an exception is generated, it's thrown to the caller.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SendAttCommandNoResponse(byte[] request)
        {
            _attLayer.SendAttCommandNoResponse(ConnectionHandle, request);
        }

        /// <summary>
        /// Send an ATT Command (by calling L2Cap layer API), wait for an async response, and then parses it to return
        /// a specific response object. Call this method to make a specific ATT request.
        /// The format of the command and response are controlled by a handler passed to this method, and is specific
        /// to the command send and the parsing required for the specific attribute type requested.
        /// </summary>
        /// <typeparam name="T">Specific Response type this method should return</typeparam>
        /// <param name="opcode">L2Cap Response Opcode specific to the prepared ATT request</param>
        /// <param name="request">L2Cap command packet indicating the requested command</param>
        /// <returns>Server object built from the parsed response to the requested command</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private async Task<T> SendAttCommandAsync<T>(ResponseOpcode opcode, byte[] request) where T : AttResponseBase
        {
            return await _attLayer.SendAttCommandAsync<T>(opcode, ConnectionHandle, request, null);
        }

        /// <summary>
        /// Send an ATT Command (by calling L2Cap layer API), which the server is not expected to respond
        /// to, and return.
        /// </summary>
        /// <param name="request">L2Cap command packet indicating the prepared ATT command without response</param>
        /// <returns>If an exception is generated, it's thrown to the caller.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private async Task SendAttCommandNoResponseAsync(byte[] request)
        {
            await _attLayer.SendAttCommandNoResponseAsync(ConnectionHandle, request);
        }
        #endregion

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"{base.ToString()}, MtuSize: {MtuSize}";
        }

        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {

        }

        public void Dispose() => Dispose(true);

        #endregion

        ConnectionHandle IAttController.ConnectionHandle => ConnectionHandle;
    }
}
