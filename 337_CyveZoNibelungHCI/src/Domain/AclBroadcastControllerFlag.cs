/*
 * Byte flag values; the park-state value 0x03 also contains the 0x01 bit.
 */
using System;

namespace CyveZo.Nibelung.HCI.Domain
{
    [Flags]
    internal enum AclBroadcastControllerFlag : byte
    {
        PointToPoint = 0x00,
        BR_EDR_PacketReceivedAsSlaveNotInParkState = 0x01,
        BR_EDR_PacketReceivedAsSlaveInParkState = 0x03,
    }
}
