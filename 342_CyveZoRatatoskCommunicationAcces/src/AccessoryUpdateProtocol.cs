namespace CyveZo.Ratatosk.Communication.Accessories.Ble
{
    /// <summary>
    /// How an accessory image is sent: over GATT writes or over an L2CAP connection-oriented channel.
    /// </summary>
    public enum AccessoryUpdateProtocol
    {
        NONE,
        GATT,
        CoC
    }
}
