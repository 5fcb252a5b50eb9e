/*
 * Finds device nodes registered under a fixed interface GUID and asks each HID device for a
 * two-character name through one write-read exchange. FindAll yields paths for the constructor,
 * and GetBootloaderName opens and disposes its own HidDevice on each call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace CyveZo.Nibelung.Device.HID
{
    [ExcludeFromCodeCoverage]
    public class AccessoryInterfaceDevice
    {
        private static readonly Guid AccessoryInterfaceGuid = new Guid("{3b45e6fe-bb06-43af-8b84-ac9501ecc80c}");

        public string DevicePath { get; }

        public AccessoryInterfaceDevice(string devicePath)
        {
            DevicePath = devicePath ?? throw new ArgumentNullException(nameof(devicePath));
        }

        public static IEnumerable<string> FindAll()
        {
            // ToList runs the enumeration at once, so devices attached later don't change the
            // returned sequence.
            var list = USB.DeviceManagement.FindDevicesFromGuidAsDevNodes(AccessoryInterfaceGuid, false).ToList();
            return list.Select(dev => dev.DevicePath);
        }

        public string GetBootloaderName()
        {
            try
            {
                using (var device = new HidDevice(DevicePath))
                {
                    device.Initialize();
                    var writeBuffer = new byte[65];
                    // The request is 65 zero bytes with only index 1 set to 2, and the reply is
                    // read at the same length.
                    writeBuffer[1] = 2;
                    device.Write(writeBuffer);
                    var data = device.Read(65);
                    var bootLoaderName = Encoding.ASCII.GetString(data, 23, 2);
                    return bootLoaderName;
                }
            }
            catch (Exception)
            {
                // Any failure, from opening the path to decoding the reply, returns the device
                // path instead, so the caller always gets a string.
                return DevicePath;
            }
        }
    }
}
