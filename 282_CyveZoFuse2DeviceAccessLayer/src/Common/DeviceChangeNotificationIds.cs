using System;

namespace CyveZo.Fuse2.DeviceAccessLayer.Common
{
    /// <summary>
    /// Contains Ids for the different device types that the DeviceChangeNotificationService can filter on.
    /// </summary>
    class DeviceChangeNotificationIds
    {
        /// <summary>
        /// The vendor id and the link product ids are compared against USB device descriptors when
        /// filtering device-change notifications.
        /// </summary>
        public const Int32 CyveZoVendorId = 5872; // 0x16F0
        public const Int32 SpeedLinkId = 0x0001; // 1
        public const Int32 AirLinkId = 0x0003; // 3
        public const String UsbType = "USB";
    }
}
