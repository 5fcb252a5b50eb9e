/*
 * Extension checks that a fitting node is an authenticated BLE node. They also extract its
 * underlying BLE device, either the platform contract device or the Nibelung CPD device behind it.
 */
using System;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Cpd.Ble;
using Nibelung.CPD.Device;
using CyveZo.Ratatosk.Helpers;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.FittingDongleDriver.Helpers
{
    static internal class FittingNetworkNodeExtensions
    {
        public static void ThrowIfNotAuthenticated(this FittingNetworkNode node)
        {
            if (node == null) { throw new ArgumentNullException("node"); }
            node.MustBeBleNodeOrThrow();
            if (!(node.IsAuthenticated)) { throw new InvalidOperationException("Not authenticated"); }

        }

        /// <summary>
        /// Uses the CPD device attached to the node address;
        /// throws if there is none.
        /// </summary>
        public static global::Nibelung.CPD.Device.IBleDevice MustBeCpdBleNodeOrThrow(this FittingNetworkNode node)
        {
            if (node == null) { throw new ArgumentNullException("node"); }
            node.MustBeBleNodeOrThrow();
            // Shortcut
            var bleAdd = node.Address as BleNodeIdentifier;
            // Both casts must succeed: the address must be a BleNodeIdentifier and its device a
            // CpdBleDevice. Anything else ends in ArgumentException.
            if (bleAdd != null)
            {
                var device = bleAdd.Device as CpdBleDevice;
                if (device != null)
                {
                    return device.NibelungBleDevice;
                }
            }
            throw new ArgumentException("Not a CPD BLE device", "node");
        }

        public static CyveZo.XPlatform.Ble.Contracts.IBleDevice MustBeBleNodeOrThrow(this FittingNetworkNode node)
        {
            if (node == null) { throw new ArgumentNullException("node"); }
            var bleAdd = node.Address as BleNodeIdentifier;
            // A node whose address is not a BleNodeIdentifier yields null rather than an
            // exception.
            if (bleAdd == null) return null;
            return bleAdd.Device;
        }
    }
}
