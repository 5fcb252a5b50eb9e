/*
 * Resolves the BLE device behind a fitting network node whose address is a BleNodeIdentifier. It
 * returns either the cross-platform device held by the identifier or, when that device is a
 * CpdBleDevice, its wrapped Nibelung device. Any other address throws rather than returning null.
 */
using Nibelung.CPD.Device;

namespace CyveZo.Ratatosk.Communication.Cpd.Extensions
{
    public static class FittingNetworkNodeExtensions
    {
        public static CyveZo.XPlatform.Ble.Contracts.IBleDevice ToBleDevice(this FittingNetworkNode fittingNetworkNode)
        {
            var bleNodeIdentifier = fittingNetworkNode.Address as BleNodeIdentifier;
            if (bleNodeIdentifier != null)
            {
                return bleNodeIdentifier.Device;
            }

            throw new System.InvalidOperationException("BLE Device expected");
        }

        /// <summary>
        /// Unlike ToBleDevice, this also requires the device to be a CpdBleDevice, and fails with
        /// InvalidCastException rather than InvalidOperationException when it is not.
        /// </summary>
        public static IBleDevice ToNibelungBleDevice(this FittingNetworkNode fittingNetworkNode)
        {
            var cpdAddress = fittingNetworkNode.Address as BleNodeIdentifier;
            if (cpdAddress != null)
            {
                var device = cpdAddress.Device as Communication.Cpd.Ble.CpdBleDevice;
                if (device == null) throw new System.InvalidCastException("FittingNetworkNode does not contain CPD BleDevice");

                return device.NibelungBleDevice;
            }

            throw new System.InvalidOperationException("FittingNetworkNode does not reference CPD");
        }
    }
}
