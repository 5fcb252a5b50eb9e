using System;
using Nibelung.CPD.Device;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk.Communication.Cpd.Helpers
{
    internal class DeviceIdHelpers
    {
        /// <summary>
        /// The Guid comes from the address's GetHashCode, so two addresses with the same hash give
        /// the same id.
        /// </summary>
        public static Guid CreateDeviceIdFromBleDevice(IBleDevice device)
        {
            // Build a Guid in a more comfortable (for the human mind) representation
            return SeededGuid.NewGuidFromSeed(device.Address.GetHashCode());
        }
    }
}
