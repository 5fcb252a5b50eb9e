using System.Runtime.CompilerServices;
using CyveZo.Nibelung.Communication.Base.L2CAP.Response;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.L2CAP.Signalling
{
    /// <summary>
    /// Builds signalling packets. Each one starts with a "BBH" header of opcode, identifier and
    /// payload length, and the length must equal the bytes in the rest of the format: each H is 2
    /// bytes, so "HH" means 4 and "HHHHH" means 10.
    /// </summary>
    internal class L2CapSignallingPacking
    {
        #region Disconnect response

        /// <summary>
        /// Payload order is destination CID then source CID, the reverse of the parameter order.
        /// </summary>
        public static byte[] PackDisconnectResponse(byte remoteIdentifier, ushort sourceCid, ushort destinationCid)
        {
            return
                StructPack.Pack("BBH HH",
                    (int)L2CapSignallingOpcode.DisconnectionResponse,
                    remoteIdentifier, 
                    4, // Destination CID + Source CID
                    destinationCid,
                    sourceCid
                );
        }

        #endregion Disconnect response

        #region Disconnect request

        public static byte[] PackDisconnectRequest(byte remoteIdentifier, ushort sourceCid, ushort destinationCid)
        {
            return
                StructPack.Pack("BBH HH",
                    (int)L2CapSignallingOpcode.DisconnectionRequest,
                    remoteIdentifier,
                    4, // Destination CID + Source CID
                    destinationCid,
                    sourceCid
                );
        }

        #endregion Disconnect request

        #region Connection parameter response

        public static byte[] PackConnectionParameterResponse(byte remoteIdentifier, bool updateAccepted)
        {
            // The result field is 0 for accepted and 1 for rejected.
            int result = updateAccepted ? 0x0000 : 0x0001;

            return
                StructPack.Pack("BBH H",
                    (int)L2CapSignallingOpcode.ConnectionParameterUpdateResponse,
                    remoteIdentifier,
                    2, // 0x0000: Connection Parameters accepted, 0x0001: Connection Parameters rejected
                    (ushort)result
                );
        }

        #endregion Connection parameter response

        #region LE Credit Based Connection request/response

        /// <summary>
        /// Takes the identifier as ushort, but the "B" format writes it into one byte.
        /// </summary>
        public static byte[] PackLeCreditBasedConnectionRequest(ushort remoteIdentifier, ushort lePsm, ushort sourceCid, ushort maxSduSize, ushort maxPduSize, ushort initialCredits)
        {
            return
                StructPack.Pack("BBH HHHHH",
                    (int)L2CapSignallingOpcode.LeCreditBasedConnectionRequest,
                    remoteIdentifier,
                    10, // LE_PSM + Source CID + MTU + MPS + Initial Credits
                    lePsm,
                    sourceCid,
                    maxSduSize,
                    maxPduSize,
                    initialCredits
                );
        }

        /// <summary>
        /// Payload order is destination CID, MTU, MPS, credits, then the result as a 16-bit value.
        /// </summary>
        public static byte[] PackLeCreditBasedConnectionResponse(ushort remoteIdentifier, ushort destinationCid, ushort maxSduSize, ushort maxPduSize, ushort initialCredits, LeCreditBasedConnectionResult result)
        {
            return
                StructPack.Pack("BBH HHHHH",
                    (int)L2CapSignallingOpcode.LeCreditBasedConnectionResponse,
                    remoteIdentifier,
                    10, // Destination CID + MTU + MPS + Initial Credits + Result
                    destinationCid,
                    maxSduSize,
                    maxPduSize,
                    initialCredits,
                    (ushort)result
                );
        }

        #endregion LE Credit Based Connection request/response

        #region LE Flow Control Credit event

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] PackLeFlowControlCreditEvent(byte remoteIdentifier, ushort sourceCid, ushort credits)
        {
            return
                StructPack.Pack("BBH HH",
                    (int)L2CapSignallingOpcode.LeFlowControlCredit,
                    remoteIdentifier,
                    4, // sourceCid + credits
                    sourceCid,
                    credits
                );
        }

        #endregion LE Flow Control Credit event

        #region Command reject response

        /// <summary>
        /// Reason 0x0002 (invalid CID), then the local CID and the source CID from the rejected
        /// packet.
        /// </summary>
        public static byte[] PackCommandRejectInvalidCidResponse(byte remoteIdentifier, ushort sourceCid, ushort localCid)
        {
            return
                StructPack.Pack("BBH HHH",
                    (int)L2CapSignallingOpcode.CommandReject,
                    remoteIdentifier,
                    6, // Reason + localCid + sourceCid,
                    0x0002, // 0x0001: Command Reject (not understood), 0x0002: invalid CID
                    localCid, // it is the responsibility of the invoker to ensure CID and idenfier readback values match
                    sourceCid // per BT Spec 5.3, Vol. 3, Part A, section 4, pg. 1128, the SCID of the rejected packet SHOULD be sent back to the remote host for troubleshooting.
                );
        }

        /// <summary>
        /// Carries reason 0x0000 only, so the opcode given to SendCommandRejectResponse shows up in
        /// the log but never in the packet.
        /// </summary>
        public static byte[] PackCommandRejectResponse(byte remoteIdentifier)
        {
            return
                StructPack.Pack("BBH H",
                    (int)L2CapSignallingOpcode.CommandReject,
                    remoteIdentifier,
                    2, // Reason
                    0x0000 // 0x0000: Command Reject (not understood), 0x0001: Command Reject (signaling MTU exceeded) 0x0002: invalid CID
                );
          
        }

        #endregion Command reject response
    }
}
