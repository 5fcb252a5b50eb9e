/*
 * Represents a rejected disconnection by setting both channel identifiers to 0xFFFF and keeping
 * only the request's signalling identifier.
 */
namespace CyveZo.Nibelung.Communication.Base.L2CAP.Response
{
    public class L2CapSignallingDisconnectResponse_Rejected : L2CapSignallingDisconnectResponse
    {
        public L2CapSignallingDisconnectResponse_Rejected(byte remoteIdentifier)
            : base(remoteIdentifier, 0xFFFF, 0xFFFF)
        {
        }
    }
}
