/*
 * Entry point that hands raw ACL data to L2CAP, with its connection, sequence number and packet
 * boundary flags.
 */
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.L2CAP {
    public interface IL2CapReceiver
    {
        void DispatchL2CAPData( CyveZo.Nibelung.Core.Domain.ConnectionHandle connectionHandle, long dataPacketSequenceNo,  AclPacketBoundaryFlags pbFlags, byte[] data );
    }
}
