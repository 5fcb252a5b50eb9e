using System;

namespace CyveZo.Ratatosk.Communication.Accessories.Ble
{
    /// <summary>
    /// An accessory lacks a GATT characteristic, or a characteristic property, that a firmware
    /// update needs.
    /// </summary>
    public class FirmwareUpdaterGattException : Exception
    {
        public FirmwareUpdaterGattException(string message) : base(message)
        {
        }
    }
}
