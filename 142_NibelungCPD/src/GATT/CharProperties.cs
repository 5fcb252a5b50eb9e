/*
 * Characteristic property bits, one per flag, so values combine by bitwise OR; for example Read |
 * Notify is 0x12.
 */
using System;

namespace Nibelung.CPD.GATT
{
    [Flags]
    public enum CharProperties
    {
        None = 0x00,
        Broadcast = 0x01,
        Read = 0x02,
        WriteWithoutResponse = 0x04,
        Write = 0x08,
        Notify = 0x10,
        Indicate = 0x20,
        AuthenticatedSignedWrites = 0x40,
        ExtendedProperties = 0x80
    }
}
