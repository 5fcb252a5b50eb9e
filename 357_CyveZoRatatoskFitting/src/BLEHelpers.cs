/*
 * Returns the BLE device behind a fitting network node's address, throwing
 * InvalidOperationException when the address is not a BleNodeIdentifier.
 */
using System;

using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;

using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Extended;

namespace CyveZo.Ratatosk.Fitting
{
    internal static class BLEHelpers
    {
        public static IBleDevice GetBleDevice(FittingNetworkNode node)
        {
            if (node.Address is BleNodeIdentifier bleNodeIdentifier)
                return bleNodeIdentifier.Device;

            throw new InvalidOperationException("BLE Device expected");
        }

        public static IBleDeviceEx GetBleDeviceEx(FittingNetworkNode node)
        {
            // Both checks must pass, so a BLE address whose device lacks the extended interface
            // still throws.
            if (node.Address is BleNodeIdentifier bleNodeIdentifier && bleNodeIdentifier.Device is IBleDeviceEx bleDeviceEx)
                return bleDeviceEx;

            throw new InvalidOperationException("Extended BLE Device expected");
        }
    }
}
