/*
 * Internal byte codes for the ACL broadcast flag, visible only within this assembly, two of them
 * reserved.
 */
using System;

#pragma warning disable 1591

namespace CyveZo.Nibelung.Communication.Base.HCI {
	[Flags]
    internal enum AclBroadcastHostFlag : byte
    {
        NoBroadcast             = 0x00,
        ActiveSlaveBroadcast    = 0x01,
        Reserved1               = 0x02, 
        Reserved2               = 0x03, 
    }
}
