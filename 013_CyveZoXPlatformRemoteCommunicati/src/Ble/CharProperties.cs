/*
 * Characteristic property flags, each a separate bit so they combine; for example Read | Notify is
 * 2 + 16 = 18.
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    [Flags]
    public enum CharProperties
    {
        None = 0,
        Broadcast = 1,
        Read = 2,
        WriteWithoutResponse = 4,
        Write = 8,
        Notify = 16,
        Indicate = 32,
        AuthenticatedSignedWrites = 64,
        ExtendedProperties = 128
    }
}
