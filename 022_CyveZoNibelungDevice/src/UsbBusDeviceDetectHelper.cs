/*
 * Finds devices of one interface class GUID by listing present device paths through
 * DeviceManagement, and defaults to NoahLinkDeviceGuid. FindDevicePaths can cap the result at one
 * device, and FindExactlyOneDevice builds on it to require exactly one, throwing the detection
 * exceptions otherwise. The messages name NoahLINK Wireless only when that default GUID is in use.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CyveZo.Nibelung.Device
{
    [ExcludeFromCodeCoverage]
    public class UsbBusDeviceDetectHelper
    {
        public Guid DeviceGuid { get; }
        
        public bool IsNoahLinkWireless => DeviceGuid == NoahLinkConsts.NoahLinkDeviceGuid;

        public UsbBusDeviceDetectHelper() : this(NoahLinkConsts.NoahLinkDeviceGuid)
        {
        }

        public UsbBusDeviceDetectHelper(Guid deviceGuid)
        {
            DeviceGuid = deviceGuid;
        }

        public string[] FindDevicePaths(bool maxOneDongle)
        {
            // ToArray runs the lazy enumeration to its end, so the native device list is released
            // before the count is checked.
            var matchingDevicePaths = USB.DeviceManagement.FindDevicesFromGuid(DeviceGuid).ToArray();
            if (maxOneDongle && matchingDevicePaths.Length > 1)
            {
                if (IsNoahLinkWireless)
                {
                    throw new MoreThanOneNoahLINKWirelessException("More than one NoahLINK Wireless connected");
                }

                throw new MoreThanOneNoahLINKWirelessException("More than one matching device connected");
            }

            return matchingDevicePaths;
        }

        /// <summary>
        /// With zero paths this throws DidNotFindNoNoahLINKWirelessException, and with two paths
        /// FindDevicePaths throws MoreThanOneNoahLINKWirelessException. With exactly one path, that
        /// path is returned.
        /// </summary>
        public string FindExactlyOneDevice()
        {
            var matchingDevicePaths = FindDevicePaths(true);
            if (!matchingDevicePaths.Any())
            {
                if (IsNoahLinkWireless)
                {
                    throw new DidNotFindNoNoahLINKWirelessException("Cannot find NoahLINK Wireless");
                }

                throw new DidNotFindNoNoahLINKWirelessException("Device not found");
            }

            return matchingDevicePaths.First();
        }
    }
}
