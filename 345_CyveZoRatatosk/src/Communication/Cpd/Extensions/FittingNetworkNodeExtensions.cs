/*
 * Returns the BLE device behind a fitting network node, and throws InvalidOperationException when
 * the node's address is not a BleNodeIdentifier.
 */
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Cpd.Extensions
{
    using System;
    public static class FittingNetworkNodeExtensions
    {
        public static IBleDevice ToBleDevice(this FittingNetworkNode fittingNetworkNode)
        {
            var bleNodeIdentifier = fittingNetworkNode.Address as BleNodeIdentifier;
            if (bleNodeIdentifier != null)
            {
                return bleNodeIdentifier.Device;
            }

            throw new InvalidOperationException("BLE Device expected");
        }
    }
}
