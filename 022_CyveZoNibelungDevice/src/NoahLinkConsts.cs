/*
 * Holds fixed GUIDs for device lookup, and UsbBusDeviceDetectHelper searches by NoahLinkDeviceGuid
 * by default.
 */
using System;

namespace CyveZo.Nibelung.Device
{
    public static class NoahLinkConsts
    {
        public static readonly Guid NoahLinkDeviceGuid = new Guid("{366a8df7-c36a-4cfc-883f-26e291b571ad}");

        public static readonly Guid NoahLinkHidDeviceGuid = new Guid("{4d1e55b2-f16f-11cf-88cb-001111000030}");

        public static readonly Guid AccessoryInterfaceGuid = new Guid("{3b45e6fe-bb06-43af-8b84-ac9501ecc80c}");
    }
}
