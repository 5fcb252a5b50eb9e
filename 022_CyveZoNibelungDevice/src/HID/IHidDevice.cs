using System;

namespace CyveZo.Nibelung.Device.HID
{
    /// <summary>
    /// A HID interface of the dongle (its PIC boot loader and accessory interface).
    /// </summary>
    public interface IHidDevice : IDisposable
    {
        void Initialize();

        void Close();

        void Write(byte[] data);

        byte[] Read(int bytesToRead);
    }
}
