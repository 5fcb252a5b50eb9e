/*
 * Byte identifiers for two notification categories: proximity pairing and event.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1.BleFitting.Notification
{
    public enum MainId : byte
    {
        // 0x12=18
        ProximityPairing = 0x12,

        Event = 0x13,
    }
}
