/*
 * Byte identifiers that tell proximity pairing apart from event notifications.
 */
using System;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6.BleFitting.Notification
{
    public enum MainId : byte
    {
        ProximityPairing = 0x12,
        Event = 0x13,
    }
}
