/*
 * Two-bit ACL packet boundary codes: 0x00 first, 0x01 continuing fragment, 0x02 and 0x03 as named.
 */
using System;

namespace CyveZo.Nibelung.Communication.Base.L2CAP {
    [Flags]
    public enum AclPacketBoundaryFlags : byte
    {
        None                    = 0X00,
        FirstPacket             = 0X00,
        ContinuingFragment      = 0x01,
        FirstAutomaticallyPacket= 0x02,
        Complete                = 0x03,
    }
}
