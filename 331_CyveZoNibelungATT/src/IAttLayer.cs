/*
 * Declares the ATT transport contract. It covers sends that wait for a response of a given opcode
 * and return it as T, in blocking and Task forms. It also covers sends that expect no reply, a
 * per-connection send-queue size query and a handler for server-initiated messages.
 */
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.ATT.Response;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core.Domain;
using System.Threading.Tasks;

namespace CyveZo.Nibelung.ATT
{
    public interface IAttLayer
    {
        ServerInitiatedCallback DefaultIndicationHandler { get; set; }

        T SendAttCommand<T>(ResponseOpcode responseOpcode, ConnectionHandle connectionHandle, byte[] data,
            AttributeHandle? attributeHandle = null)
            where T : AttResponseBase;

        Task<T> SendAttCommandAsync<T>(ResponseOpcode responseOpcode, ConnectionHandle connectionHandle, byte[] data,
            AttributeHandle? attributeHandle = null)
            where T : AttResponseBase;

        void SendAttCommandNoResponse(ConnectionHandle connectionHandle, byte[] data);

        Task SendAttCommandNoResponseAsync(ConnectionHandle connectionHandle, byte[] data);
        int GetSendQueueSize(ConnectionHandle connectionHandle);
        /// <summary>
        /// Registers the delegate that builds the exception for one error code.
        /// </summary>
        void AddAttErrorException(AttErrorCode errorCode, MapAndGetAttException attException);
    }
}
