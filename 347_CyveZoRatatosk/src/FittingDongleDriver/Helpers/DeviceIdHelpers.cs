/*
 * Derives a device Guid seeded by the hash of the device address, so equal addresses give equal
 * ids.
 */
using System;
using Nibelung.CPD.Device;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk.FittingDongleDriver.Helpers
{
    internal class DeviceIdHelpers
    {
        public static Guid CreateDeviceIdFromBleDevice(IBleDevice device)
        {
            return SeededGuid.NewGuidFromSeed(device.Address.GetHashCode());
        }
    }
}
