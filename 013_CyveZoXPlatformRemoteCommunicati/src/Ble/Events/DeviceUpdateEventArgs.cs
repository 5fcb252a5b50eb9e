/*
 * Pairs a device with an Added flag. A null device throws ArgumentNullException, so Device is
 * never null, and ToString relies on the device's own ToString.
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events
{
    public class DeviceUpdateEventArgs : EventArgs
    {
        public IBleDevice Device { get; }

        public bool Added { get; }

        public DeviceUpdateEventArgs(IBleDevice device, bool added)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
            Added = added;
        }

        public override string ToString()
        {
            return $"Device: {Device}, Added: {Added}";
        }
    }
}
