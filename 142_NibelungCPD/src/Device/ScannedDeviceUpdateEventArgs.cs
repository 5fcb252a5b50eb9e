/*
 * Announces that a scanned device was added or removed, and lets a handler stop the scan through
 * the device object that raised the event. That device is held only weakly, so an event that
 * outlives it cannot keep it alive, and StopScanning then does nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.CPD.Device
{
    public class ScannedDeviceUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// StopScanning sets this to null, so only the first call can reach the device; later calls
        /// find null and return without acting.
        /// </summary>
        private WeakReference<ICPDevice> _cpd;

        public bool Added { get; }
        public IBleDevice BleDevice { get; }

        public virtual void StopScanning()
        {
            /*
             * Attempt to stop scanning. The TryGetTarget method fails if the object it references
             * has already been collected. This check is done on a weak reference, so it can fail.
             */
            GetCpDeviceInstance()?.StopScanning();
            _cpd = null;
        }

        public ScannedDeviceUpdateEventArgs(bool added, IBleDevice bleDevice, ICPDevice cpd)
        {
            // cpd is checked before bleDevice, so when both are null the exception names cpd.
            if (cpd == null)
            {
                throw new ArgumentNullException(nameof(cpd));
            }

            BleDevice = bleDevice ?? throw new ArgumentNullException(nameof(bleDevice));
            Added = added;

            /*
             * Pass a weak reference to the device. The weak reference must be provided because the
             * weak reference in the scanned devices list may get garbage collected. This can happen if
             * the event data object gets distributed asynchronously, and analyzers get the event after
             * the scanned device list was updated (which removed the weak reference from the list).
             */
            _cpd = new WeakReference<ICPDevice>(cpd);
        }

        /*
         * This method attempts to get the device object reference from the weak reference. If it
         * succeeds, the device object is returned and the caller can attempt to set scanning to FALSE.
         * If it fails, null is returned.
         */
        private ICPDevice GetCpDeviceInstance()
        {
            if (_cpd == null || !_cpd.TryGetTarget(out var cpDevice))
            {
                return null;
            }
            return cpDevice;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString() => $"Device: {BleDevice}, Added: {Added}";
    }
}
