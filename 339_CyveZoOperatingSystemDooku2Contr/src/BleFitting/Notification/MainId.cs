/*
 * Byte-sized main identifiers for notifications: proximity pairing or event.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls.BleFitting.Notification
{
    public enum MainId : byte
    {
        ProximityPairing = 0x12,
        Event = 0x13
    }
}
