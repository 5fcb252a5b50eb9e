/*
 * Declares the outgoing side of the signalling channel. Each Send method takes the link and an
 * identifier chosen by the caller, together with the CIDs or parameters of one command or
 * response, so matching replies to requests is left to callers such as the response queue.
 */
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.L2CAP.Signalling
{
    public interface IL2CapSignallingLink
    {
        /// <summary>
        /// Reports the opcode of the last request sent on the given link.
        /// </summary>
        L2CapSignallingOpcode GetLastSendRequest(ConnectionHandle connectionHandle);

        void SendCommandRejectInvalidCidResponse(ConnectionHandle connectionHandle, byte remoteIdentifier, ushort sourceCid, ushort localCid);

        void SendConnectionParameterUpdateResponse(ConnectionHandle connectionHandle, byte remoteIdentifier, bool updateAccepted);

        void SendDisconnectRequest(ConnectionHandle connectionHandle, byte remoteIdentifier, ushort sourceCid, ushort destinationCid);

        void SendDisconnectResponse(ConnectionHandle connectionHandle, byte remoteIdentifier, ushort sourceCid, ushort destinationCid);

        void SendLeCreditBasedConnectionRequest(ConnectionHandle connectionHandle, ushort remoteIdentifier, ushort lePsm, ushort sourceCid, ushort maxSduSize, ushort maxPduSize, ushort initialCredits);

        void SendLeFlowControlCreditEvent(ConnectionHandle connectionHandle, byte remoteIdentifier, ushort sourceCid, ushort credits);

        void SendCommandRejectResponse(ConnectionHandle connectionHandle, byte remoteIdentifier, byte opcode);
    }
}
