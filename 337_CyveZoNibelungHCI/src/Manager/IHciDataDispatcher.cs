/*
 * Receives incoming HCI data: L2CAP payloads with their connection handle and ACL packet boundary
 * flags, and raw echo data.
 */
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.HCI.Manager
{
    public interface IHciDataDispatcher
    {
        void ProcessL2CAPData(byte[] data, ConnectionHandle connectionHandle, AclPacketBoundaryFlags pbFlags, IncomingPacketInfo packetInfo);
        void ProcessHCIEchoData(byte[] data, IncomingPacketInfo packetInfo);
    }
}
