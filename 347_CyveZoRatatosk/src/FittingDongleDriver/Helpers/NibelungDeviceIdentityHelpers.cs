/*
 * Builds a Nibelung DeviceIdentity from a fitting network node's BLE identity blob, and turns an
 * identity's address into a string, either plain or passed through the advertisement address
 * mangler.
 */
using System;
using Nibelung.CPD.Device;
using Nibelung.Domain;
using RC = CyveZo.Ratatosk;
using RCA = CyveZo.Ratatosk.Communication.Advertisement;

namespace CyveZo.Ratatosk.FittingDongleDriver.Helpers
{
    internal static class NibelungDeviceIdentityHelpers
    {
        public static DeviceIdentity NibelungDeviceIdentityFromNode(RC.FittingNetworkNode node)
        {
            if ((object)node == null) { throw new ArgumentNullException(nameof (node)); }
            // A node with no identity or no blob returns null instead of throwing, so callers must
            // check the result.
            if (node.DeviceIdentity?.BleDeviceIdentityBlob == null) { return null; }
            return new DeviceIdentity(node.DeviceIdentity.BleDeviceIdentityBlob);
        }

        public static string PublicAddressFromNibelungDeviceIdentity(DeviceIdentity deviceIdentity)
        {
            var noType = deviceIdentity?.Address;
            // A null identity and an identity with a null address both throw as a null
            // deviceIdentity argument.
            if ((object)noType == null) { throw new ArgumentNullException(nameof (deviceIdentity)); }
            return (string)(AddressWithoutType)noType;
        }

        public static string MangledPublicAddressFromNibelungDeviceIdentity(DeviceIdentity deviceIdentity)
        {
            if (deviceIdentity == null) { throw new ArgumentNullException(nameof (deviceIdentity)); }
            return RCA.AddressMangleHelpers.MangleAddress((string)(AddressWithoutType)deviceIdentity.Address);
        }
    }
}
