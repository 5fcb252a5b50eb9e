/*
 * Delegate that handles an HCI event read from a buffer, starting at an index.
 */
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.HCI.Manager.Event
{
    public delegate void HCIEventHandler(byte[] data, int index, IncomingPacketInfo packetInfo);
}
