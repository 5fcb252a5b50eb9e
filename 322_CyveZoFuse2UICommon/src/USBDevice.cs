/*
 * Holds the string properties of one USB device and tests its hardware ID against a vendor ID.
 */
using System;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// The registry properties of one device present under the USB enumerator, as USB reads them.
    /// </summary>
    public class USBDevice
    {
        /// <summary>
        /// IsVendorIdMatch searches this string; while it is null, no vendor ID matches.
        /// </summary>
        public string HardwareId { get; set; }
        public string Address { get; set; }
        public string BusNumber { get; set; }
        public string BusTypeGuid { get; set; }
        public string Capabilities { get; set; }
        public string Characteristics { get; set; }
        public string Class { get; set; }
        public string ClassGUID { get; set; }
        public string CompatibleIds { get; set; }
        public string ConfigFlags { get; set; }
        public string DeviceDescription { get; set; }
        public string DevicePowerData { get; set; }
        public string DeviceType { get; set; }
        public string Driver { get; set; }
        public string EnumeratorName { get; set; }
        public string Exclusive { get; set; }
        public string FriendlyName { get; set; }
        public string InstallState { get; set; }
        public string LegacyBusType { get; set; }
        public string LocationInformation { get; set; }
        public string LocationPath { get; set; }
        public string LowerFilters { get; set; }
        public string Manufacturer { get; set; }
        public string PhysicalDeviceObjectName { get; set; }
        public string RemovalPolicy { get; set; }
        public string RemovalPolicyHardwareDefault { get; set; }
        public string RemovalPolicyOverride { get; set; }
        public string Security { get; set; }
        public string SecurityDescriptor { get; set; }
        public string Service { get; set; }
        public string UINumber { get; set; }
        public string UINumberDescription { get; set; }
        public string UpperFilters { get; set; }

        /// <summary>
        /// True when the hardware ID (for example USB\VID_0483&amp;PID_5740) names the vendor ID.
        /// </summary>
        public bool IsVendorIdMatch(string vendorId)
        {
            // A null or empty vendorId gives false. The search ignores case and looks anywhere in
            // the string, so vendorId 0483 matches both USB\VID_0483&PID_5740 and
            // usb\vid_0483&pid_5740, and a shorter vendorId such as 04 matches those as well.
            return !string.IsNullOrEmpty(vendorId) && HardwareId != null
                && HardwareId.IndexOf("VID_" + vendorId, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
