using System;

namespace CyveZo.Ratatosk.Communication.Advertisement
{
    /// <summary>
    /// A class containing parameters controlling how the advertisement scan is performed
    /// </summary>
    public class ScanParameters
    {
        /// <summary>
        /// Set to true to actively scan for Scan response packages. Actively scanning implies that the scanner will transmit
        /// Scan Request packets in between the scan windows. This is the default. Set it to false to perform a passive scan.
        /// Passive scanning implies that the scanner will not transmit Scan Request packets in between the scan windows.
        /// You might opt for using passive scan in high resource environments where saving packets and power is important.
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Set to true to perform RSSI filtering. RSSI filtering is done to avoid duplicate scan responses to be handled.
        /// </summary>
        public bool DuplicateFiltering { get; set; }

        /// <summary>
        /// The time that the scanner should spend in total scanning for advertisements.
        /// </summary>
        public TimeSpan ScanTimeout { get; set; }

        /// <summary>
        /// This is the amount of time that scanner should wait between scan windows. Default value is 100 ms.
        /// </summary>
        public TimeSpan ScanInterval { get; set; }

        /// <summary>
        /// The amount of time that the scanner should spend in continuous scanning in each scan interval.
        /// </summary>
        public TimeSpan ScanWindow { get; set; }

        /// <summary>
        /// The minimum amount of time that a scan should run. Default value is 500 ms.
        /// </summary>
        public TimeSpan MinimumScanTime { get; set; }

        /// <summary>
        /// The maximum amount of time between scan schedules. Default value is 5000 ms.
        /// </summary>
        public TimeSpan MaxTimeBetweenScanSchedules { get; set; }

        /// <summary>
        /// The defaults give a 60 ms scan window inside each 100 ms interval, so the radio listens
        /// about 60% of the time.
        /// </summary>
        private static readonly TimeSpan DefaultScanWindow = TimeSpan.FromMilliseconds(60);
        private static readonly TimeSpan DefaultScanInterval = TimeSpan.FromMilliseconds(100);
        private static readonly TimeSpan DefaultMinimumScanTime = TimeSpan.FromMilliseconds(500);
        private static readonly TimeSpan DefaultMaxTimeBetweenScanSchedules = TimeSpan.FromMilliseconds(5000);

        /// <summary>
        /// Default constructor - will matche previous behaviour
        /// </summary>
        public ScanParameters()
        {
            Active = true;
            DuplicateFiltering = false;
            // TimeSpan.MaxValue leaves the total scan time without a practical limit.
            ScanTimeout = TimeSpan.MaxValue;
            ScanWindow = DefaultScanWindow;
            ScanInterval = DefaultScanInterval;
            MinimumScanTime = DefaultMinimumScanTime;
            MaxTimeBetweenScanSchedules = DefaultMaxTimeBetweenScanSchedules;
        }

        /// <summary>
        /// Values are stored as given, with no range or ordering check between window and interval.
        /// </summary>
        public ScanParameters(bool active, bool duplicateFiltering, TimeSpan scanTimeout, TimeSpan scanInterval, TimeSpan scanWindow, TimeSpan minimumScanTime, TimeSpan maxTimeBetweenScanSchedules)
        {
            Active = active;
            DuplicateFiltering = duplicateFiltering;
            ScanTimeout = scanTimeout;
            ScanInterval = scanInterval;
            ScanWindow = scanWindow;
            MinimumScanTime = minimumScanTime;
            MaxTimeBetweenScanSchedules = maxTimeBetweenScanSchedules;
        }

        /// <summary>
        /// Only the scan mode and total timeout are set here; the window, interval and both
        /// scheduling times keep the defaults.
        /// </summary>
        public ScanParameters(bool active, bool duplicateFiltering, TimeSpan scanTimeout)
        {
            Active = active;
            DuplicateFiltering = duplicateFiltering;
            ScanTimeout = scanTimeout;
            ScanWindow = DefaultScanWindow;
            ScanInterval = DefaultScanInterval;
            MinimumScanTime = DefaultMinimumScanTime;
            MaxTimeBetweenScanSchedules = DefaultMaxTimeBetweenScanSchedules;
        }

        /// <summary>
        /// Equality ignores MinimumScanTime and MaxTimeBetweenScanSchedules, so instances that
        /// differ only in those compare equal. GetHashCode uses the same five fields, which keeps
        /// the two consistent.
        /// </summary>
        protected bool Equals(ScanParameters other)
        {
            return Active == other.Active && DuplicateFiltering == other.DuplicateFiltering && ScanTimeout.Equals(other.ScanTimeout) && ScanInterval.Equals(other.ScanInterval) && ScanWindow.Equals(other.ScanWindow);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so a subclass instance never equals a base-class
            // instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ScanParameters)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-397 steps wrap on overflow instead of throwing in a
            // checked build.
            unchecked
            {
                var hashCode = Active.GetHashCode();
                hashCode = (hashCode * 397) ^ DuplicateFiltering.GetHashCode();
                hashCode = (hashCode * 397) ^ ScanTimeout.GetHashCode();
                hashCode = (hashCode * 397) ^ ScanInterval.GetHashCode();
                hashCode = (hashCode * 397) ^ ScanWindow.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            // Lists the same five fields that Equals compares; the two scheduling times are not
            // shown.
            return string.Format("{0}: {1}, {2}: {3}, {4}: {5}, {6}: {7}, {8}: {9}", "Active", Active, "DuplicateFiltering", DuplicateFiltering, "ScanTimeout", ScanTimeout, "ScanInterval", ScanInterval, "ScanWindow", ScanWindow);
        }
    }
}
