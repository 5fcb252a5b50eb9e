/*
 * Collects the options for starting a scan: one-shot or continuous, active or passive, a timeout,
 * and optional explicit timing. Explicit timing is range-checked when it is assigned. When no
 * timing is given, the effective ScanWindow and ScanInterval come from defaults chosen by the
 * Active flag. Equality and hashing cover the timing, Once, Active and Timeout.
 */
using System;

namespace Nibelung.CPD
{
    public sealed class StartScanParameters
    {
        private ScanTiming _scanTiming;

        /// <summary>
        /// Inclusive bounds applied to both timing values by ValidateScanParameters.
        /// </summary>
        internal const int ScanMinMs = 3;
        internal const int ScanMaxMs = 10240;

        public bool Once { get; set; }

        public ScanTiming ScanTiming
        {
            get => _scanTiming;
            set
            {
                // A value equal to the current one is skipped without validation. Any other value,
                // including null, is validated first, so an invalid timing is never stored.
                if (_scanTiming?.Equals(value) == true)
                {
                    return;
                }

                ValidateScanParameters(value);

                _scanTiming = value;
            }
        }

        /// <summary>
        /// With no explicit timing, active scans use ScanWindow and passive ones ScanFastWindow,
        /// and an explicit value wins whatever Active is.
        /// </summary>
        public ushort ScanWindow => CalculateTimingValue(
            ScanTiming?.ScanWindow, 
            CpdConsts.Scan.ScanWindow,
            CpdConsts.Scan.ScanFastWindow);

        public ushort ScanInterval => CalculateTimingValue(
            ScanTiming?.ScanInterval,
            CpdConsts.Scan.ScanInterval, 
            CpdConsts.Scan.ScanFastInterval);

        /// <summary>
        /// Defaults to true, so the default window and interval come from the active constants.
        /// </summary>
        public bool Active { get; set; } = true;

        public TimeSpan Timeout { get; set; } = CpdConsts.WaitIndefinitely;

        public StartScanParameters()
        {
            
        }

        public StartScanParameters(bool once, bool active, TimeSpan timeout, ScanTiming scanTiming)
        {
            Once = once;
            Active = active;
            Timeout = timeout;
            // Goes through the setter, so the timing is validated and an invalid one makes the
            // constructor throw.
            ScanTiming = scanTiming;
        }

        public StartScanParameters(bool once, bool active, TimeSpan timeout)
            : this(once, active, timeout, null)
        {
        }

        public void ValidateScanParameters(ScanTiming scanTiming)
        {
            if (scanTiming == null)
            {
                return;
            }

            // Example: an interval of 20 and a window of 30 both lie in 3–10240, but they fail the
            // last check because the window exceeds the interval. A window of 10 with an interval
            // of 20 passes.
            if (scanTiming.ScanInterval < ScanMinMs || scanTiming.ScanInterval > ScanMaxMs)
            {
                throw new ArgumentOutOfRangeException(nameof(ScanInterval), scanTiming.ScanInterval, $"{nameof(ScanInterval)}: Valid range is {ScanMinMs} - {ScanMaxMs}");
            }

            if (scanTiming.ScanWindow < ScanMinMs || scanTiming.ScanWindow > ScanMaxMs)
            {
                throw new ArgumentOutOfRangeException(nameof(ScanWindow), scanTiming.ScanWindow, $"{nameof(ScanWindow)}: Valid range is {ScanMinMs} - {ScanMaxMs}");
            }

            if (scanTiming.ScanWindow > scanTiming.ScanInterval)
            {
                throw new ArgumentOutOfRangeException(nameof(ScanWindow), scanTiming.ScanWindow, $"{nameof(ScanWindow)} cannot be greater than {nameof(ScanInterval)}");
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is StartScanParameters other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (_scanTiming != null ? _scanTiming.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Once.GetHashCode();
                hashCode = (hashCode * 397) ^ Active.GetHashCode();
                hashCode = (hashCode * 397) ^ Timeout.GetHashCode();
                return hashCode;
            }
        }

        private ushort CalculateTimingValue(ushort? explicitValue, ushort activeValue, ushort inactiveValue)
        {
            if (explicitValue.HasValue)
            {
                return explicitValue.Value;
            }

            return Active ? activeValue : inactiveValue;
        }

        private bool Equals(StartScanParameters other)
        {
            return Equals(_scanTiming, other._scanTiming) && Once == other.Once && Active == other.Active &&
                   Timeout.Equals(other.Timeout);
        }

        public override string ToString()
        {
            // Shows "Indefinitely" only when Timeout equals the GAP WaitIndefinitely value, and
            // prints any other value as a TimeSpan.
            var timeoutString = (Timeout == CyveZo.Nibelung.GAP.GapConsts.WaitIndefinitely)
                ? "Indefinitely"
                : Timeout.ToString();
            return
                $"{nameof(StartScanParameters)}: [{nameof(Once)}: {Once}, {nameof(Active)}: {Active}, {nameof(Timeout)}: {timeoutString}, {nameof(ScanTiming)}: {ScanTiming}, {nameof(ScanWindow)}: {ScanWindow}, {nameof(ScanInterval)}: {ScanInterval}]";
        }
    }
}
