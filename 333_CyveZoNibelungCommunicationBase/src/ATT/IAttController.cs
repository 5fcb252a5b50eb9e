/*
 * Declares the per-connection ATT client contract: MTU negotiation, attribute discovery, reads,
 * writes, and the handling of notifications and indications the server sends unprompted. Most
 * request methods come in blocking and Task-returning pairs that return one of the types in the
 * Response namespace. Queued writes follow the ATT pattern of preparing segments at offsets, then
 * executing or clearing the queue. The controller also exposes its connection handle and state,
 * and raises events for notifications, indications and MTU changes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Nibelung.Domain;
using CyveZo.Nibelung.Communication.Base.ATT.Response;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.ATT
{
    /// <summary>
    /// Handler signature for an incoming ATT packet. It receives the raw bytes, the
    /// WaitForL2CapResponse instance and the connection the packet belongs to, and
    /// GetResponseHandler maps a response opcode to one of these.
    /// </summary>
    public delegate void AttResponseHandler(byte[] packet,
        WaitForL2CapResponse wfr,
        ConnectionHandle connectionHandle);

    //### By convention all methods that requires a response, must throw InvalidDataException if a none matching response is received
    public interface IAttController : IController, IDisposable
    {
        ConnectionHandle ConnectionHandle { get; }
        ConnectionState ConnectionState { get; }
        ServerInitiatedCallback DefaultIndicationHandler { get; }

        #region Event
        event EventHandler<ServerInitiatedEventArgs> OnNotification;
        event EventHandler<ServerInitiatedEventArgs> OnIndication;
        event EventHandler<MtuSizeChangedEventArgs> OnMtuSizeChange;
        #endregion

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "mtu")]
        ushort MtuSize { get; }

        #region Protocol Methods
        ushort NegotiateMTUSize();
        /// <summary>
        /// Sends the requested MTU and returns the server's value in ExchangeMTUResponse.ServerMTU,
        /// whereas NegotiateMTUSize returns a plain ushort.
        /// </summary>
        ExchangeMTUResponse ExchangeMtuRequest(ushort requestedMtuSize);
        FindInformationResponse FindInformationRequest(AttributeHandle startHandle, AttributeHandle endHandle);
        FindInformationResponse FindInformationRequestAll(AttributeHandle startHandle, AttributeHandle endHandle);
        FindByTypeResponse FindByTypeValueRequest(AttributeHandle startHandle, AttributeHandle endHandle,
            Uuid attributeType, byte[] value);
        ReadResponse ReadRequest(AttributeHandle attributeHandle);
        Task<ReadResponse> ReadRequestAsync(AttributeHandle attributeHandle);
        ReadByTypeResponse ReadByTypeRequest(AttributeHandle startHandle, AttributeHandle endHandle, Uuid attributeType);
        ReadByGroupTypeResponse ReadByGroupTypeRequest(AttributeHandle startHandle, AttributeHandle endHandle, Uuid attributeGroupType);
        ReadResponse ReadBlobRequest(AttributeHandle attributeHandle, int offset);
        Task<ReadResponse> ReadBlobRequestAsync(AttributeHandle attributeHandle, int offset);
        ReadResponse ReadMultipleRequest(params AttributeHandle[] attributeHandles);
        WriteResponse WriteRequest(AttributeHandle attributeHandle, byte[] data);
        Task<WriteResponse> WriteRequestAsync(AttributeHandle attributeHandle, byte[] data);
        /// <summary>
        /// Commands have no response type, so unlike WriteRequest they return void or a plain Task.
        /// </summary>
        void WriteCommand(AttributeHandle attributeHandle, byte[] data);
        Task WriteCommandAsync(AttributeHandle attributeHandle, byte[] data);
        void WriteSignedCommand(AttributeHandle attributeHandle, byte[] data, byte[] signature);
        /// <summary>
        /// Queues data for attributeHandle at offset. Under ATT queued writes the data takes effect
        /// with ExecuteWriteRequest and is discarded by ClearPrepareWriteRequest.
        /// </summary>
        PrepareWriteResponse PrepareWriteRequest(AttributeHandle attributeHandle, ushort offset, byte[] data);
        Task<PrepareWriteResponse> PrepareWriteRequestAsync(AttributeHandle attributeHandle, ushort offset, byte[] data);
        ExecuteWriteResponse ExecuteWriteRequest();
        Task<ExecuteWriteResponse> ExecuteWriteRequestAsync();
        ClearPrepareWriteResponse ClearPrepareWriteRequest();
        Task<ClearPrepareWriteResponse> ClearPrepareWriteRequestAsync();
        /// <summary>
        /// The bulk writes return ExecuteWriteResponse, the same type the execute step of a queued
        /// write produces.
        /// </summary>
        ExecuteWriteResponse BulkWriteRequest(AttributeHandle attributeHandle, byte[] data);
        Task<ExecuteWriteResponse> BulkWriteRequestAsync(AttributeHandle attributeHandle, byte[] data);
        ExecuteWriteResponse BulkWriteReliableRequest(AttributeHandle attributeHandle, byte[] data);
        byte[] SlaveInitiatedExchangeMtuSize(byte[] packet);
        void HandleServerInitiatedCommands(ResponseOpcode opcode, byte[] packet);
        /// <summary>
        /// Returns raw bytes starting from startOffset rather than a ReadResponse.
        /// </summary>
        byte[] ReadLongValue(AttributeHandle valueHandle, int startOffset);
        Task<byte[]> ReadLongValueAsync(AttributeHandle valueHandle, int startOffset);
        AttResponseHandler GetResponseHandler(ResponseOpcode opcode);
        #endregion
    }
}
