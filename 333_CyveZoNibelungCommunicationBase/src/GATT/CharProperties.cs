/*
 * Characteristic property bits, one per member, combined by bitwise OR; e.g. Read | Notify is
 * 0x12, tested with HasFlag or a mask.
 */
using System;

namespace CyveZo.Nibelung.Communication.Base.GATT {
    [Flags]
    public enum CharProperties : byte
    {
        None                    = 0x00,
        Broadcast               = 0x01,
        Read                    = 0x02,
        WriteWithoutResponse    = 0x04,
        Write                   = 0x08,
        Notify                  = 0x10,
        Indicate                = 0x20,
        AuthenticatedSignedWrites = 0x40,
        ExtendedProperties      = 0x80,        
    }
}
