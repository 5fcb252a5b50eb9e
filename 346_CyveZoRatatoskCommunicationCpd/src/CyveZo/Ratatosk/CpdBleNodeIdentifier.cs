/*
 * Wraps a CPD BLE device as a node identifier that compares equal by DeviceId and hands out the
 * wrapped device, or the Nibelung BLE device it holds, through GetByType.
 */
using CyveZo.Ratatosk.Communication.Cpd.Ble;
using System;

namespace CyveZo.Ratatosk
{
    public class CpdBleNodeIdentifier : BleNodeIdentifier, IEquatable<CpdBleNodeIdentifier>
    {
        readonly CpdBleDevice _cpdBleDevice;

        internal CpdBleDevice CpdBleDevice => _cpdBleDevice;

        public string Address => _cpdBleDevice?.NibelungBleDevice?.Address;

        internal CpdBleNodeIdentifier(CpdBleDevice device) :
            base(device)
        {
            // Rejecting null here keeps CpdBleDevice set for later members; GetByType dereferences
            // it without a check.
            _cpdBleDevice = device ?? throw new ArgumentNullException(nameof(device));
        }

        public override FittingNetworkAddress Clone()
        {
            // The clone wraps the same device instance, so both identifiers refer to one device.
            return new CpdBleNodeIdentifier(CpdBleDevice);
        }

        public bool Equals(CpdBleNodeIdentifier other)
        {
            // Equality rests only on DeviceId, so two wrappers around different device objects
            // with the same id are equal.
            return other != null && DeviceId == other.DeviceId;
        }

        public override bool Equals(FittingNetworkAddress other)
        {
            CpdBleNodeIdentifier p = other as CpdBleNodeIdentifier;
            return p != null && Equals(p);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CpdBleNodeIdentifier);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override T GetByType<T>()
        {
            if (typeof(T) == typeof(CpdBleDevice)) return CpdBleDevice as T;

            // Both interfaces resolve to the one NibelungBleDevice; the as cast yields null if it
            // does not implement T.
            if (typeof(T) == typeof(global::Nibelung.CPD.Device.IBleDevice) ||
                typeof(T) == typeof(global::Nibelung.CPD.Internal.IBleDeviceEx))
                return CpdBleDevice.NibelungBleDevice as T;

            return base.GetByType<T>();
        }
    }
}
