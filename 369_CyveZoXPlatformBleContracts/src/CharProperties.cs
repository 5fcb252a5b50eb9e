/*
 * Characteristic property bits, one per flag, combined with bitwise OR; for example, Read | Notify
 * is 0x12.
 */
using System;

namespace CyveZo.XPlatform.Ble.Contracts {
    [Flags]
    public enum CharProperties {
        None = 0x0,
        Broadcast = 0x1,
        Read = 0x2,
        WriteWithoutResponse = 0x4,
        Write = 0x8,
        Notify = 0x10,
        Indicate = 0x20,
        AuthenticatedSignedWrites = 0x40,
        ExtendedProperties = 0x80
    }
}
