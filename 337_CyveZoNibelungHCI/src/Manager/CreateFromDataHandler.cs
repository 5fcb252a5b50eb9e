/*
 * Delegate that builds a command response from a received buffer, starting at a given index.
 */
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.HCI.Manager
{
    public delegate CommandResponseBase CreateFromDataHandler(byte[] data, int index, IncomingPacketInfo packetInfo);
}
