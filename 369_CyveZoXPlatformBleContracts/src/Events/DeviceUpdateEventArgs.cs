/*
 * Carries one device and whether it was added, for the manager's device-update event; a null
 * device is rejected when the object is built.
 */
using System;

namespace CyveZo.XPlatform.Ble.Contracts.Events {
    public class DeviceUpdateEventArgs : EventArgs {
        public IBleDevice Device { get; }

        public bool Added { get; }

        public DeviceUpdateEventArgs(IBleDevice device, bool added) {
            // Rejecting null here lets handlers read Device without checking it.
            Device = device ?? throw new ArgumentNullException(nameof(device));
            Added = added;
        }

        public override string ToString() {
            return $"Device: {Device}, Added: {Added}";
        }
    }
}
