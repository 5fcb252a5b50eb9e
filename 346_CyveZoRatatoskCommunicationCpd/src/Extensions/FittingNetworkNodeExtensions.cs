using Nibelung.CPD.Device;

namespace CyveZo.Ratatosk.Communication.Cpd.Extensions
{
    public static class FittingNetworkNodeExtensions
    {
        /// <summary>
        /// Throws InvalidOperationException when the node's address is not a BLE node, and
        /// InvalidCastException when it wraps a non-CPD device.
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
