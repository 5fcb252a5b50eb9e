namespace CyveZo.Nibelung.HCI.Manager
{
    /// <summary>
    /// The sub-event of the dongle's vendor event (byte 3 of the event packet).
    /// </summary>
    internal enum ManufacturerEventType : byte
    {
        ProximityBeacon = 0xFC,
        AdaptiveHopping = 0xFE,
    }
}
