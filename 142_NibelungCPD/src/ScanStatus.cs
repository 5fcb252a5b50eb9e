/*
 * Reports whether a scan is running and why it ended, either from a fixed reason or by asking a
 * CPDevice held through a weak reference. Once WaitForScan or ScanStopped records a reason, the
 * reference is dropped and later queries return that fixed reason. If the device has been
 * collected, IsScanning reads false.
 */
using System;

namespace Nibelung.CPD
{
    public class ScanStatus
    {
        private ScanStopReason? _fixedReason;
        /// <summary>
        /// Held weakly so this status does not keep the device alive, and set to null once the
        /// reason is fixed.
        /// </summary>
        private WeakReference<ICPDevice> _cpd;

        public virtual bool IsScanning
        {
            get
            {
                if (_fixedReason.HasValue)
                {
                    return false;
                }

                var cpdInstance = GetCpDeviceInstance();
                if (cpdInstance == null)
                {
                    return false;
                }

                return cpdInstance.IsScanning;
            }
        }

        public ScanStopReason GetReason()
        {
            return GetScanStopReason();
        }

        public ScanStatus(ICPDevice cpd)
        {
            if (cpd == null)
            {
                throw new ArgumentNullException(nameof(cpd));
            }

            _cpd = new WeakReference<ICPDevice>(cpd, false);
        }

        public ScanStatus(ScanStopReason fixedReason)
        {
            _fixedReason = fixedReason;
        }

        public virtual ScanStopReason WaitForScan()
        {
            if (!_fixedReason.HasValue)
            {
                // Blocks in the device's WaitForScan while a scan is active, then caches the
                // result so later calls return at once.
                _fixedReason = GetScanStopReason();
                _cpd = null;
            }

            return _fixedReason.Value;
        }

        public virtual void StopScanning()
        {
            if (!_fixedReason.HasValue)
            {
                var cpdInstance = GetCpDeviceInstance();
                cpdInstance?.StopScanning();
            }
        }

        /// <summary>
        /// Fixing the reason here also makes IsScanning false and StopScanning do nothing.
        /// </summary>
        internal void ScanStopped(ScanStopReason reason)
        {
            _fixedReason = reason;
            _cpd = null;
        }

        private ScanStopReason GetScanStopReason()
        {
            var cpdInstance = GetCpDeviceInstance();
            if (cpdInstance != null)
            {
                // Any exception from the device is swallowed and falls back to the stored reason.
                try
                {
                    if (cpdInstance.IsScanning)
                    {
                        return cpdInstance.WaitForScan();
                    }
                }
                catch (Exception)
                {
                }
            }

            // With no reason stored, this is the default ScanStopReason value.
            return _fixedReason.GetValueOrDefault();
        }

        private ICPDevice GetCpDeviceInstance()
        {
            var cpd = _cpd;
            if (cpd == null)
            {
                return null;
            }

            if (!cpd.TryGetTarget(out ICPDevice cpdInstance))
            {
                return null;
            }

            return cpdInstance;
        }

        public override string ToString()
        {
            return $"{nameof(IsScanning)}: {IsScanning}, {nameof(ScanStopReason)}: {_fixedReason.GetValueOrDefault()}";
        }
    }
}
