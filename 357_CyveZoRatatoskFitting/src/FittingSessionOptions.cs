using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting
{
    /// <summary>
    /// What a fitting session does when it connects to instruments, and its per-session settings.
    /// </summary>
    public class FittingSessionOptions
    {
        private readonly Dictionary<string, TimeSpan> timeouts = new Dictionary<string, TimeSpan>();

        public bool ShouldCreateHi { get; set; } = true;

        public bool ShouldEnableFittingMode { get; set; } = true;

        public bool ShouldReceiveFittingBlock { get; set; } = true;

        public bool ShouldLoadFittingBlockToRam { get; set; } = true;

        public bool ShouldCreatePrograms { get; set; } = true;

        public bool ShouldReadPrograms { get; set; } = true;

        public bool ShouldReadOsPreset { get; set; }

        public bool ShouldInitializeLola { get; set; } = true;

        public bool DoBleBonding { get; set; } = true;

        /// <summary>
        /// True when a connection fails if the instrument could not be bonded.
        /// </summary>
        public bool RequireBonding { get; set; }

        public bool DoMonitoring { get; set; }

        /// <summary>
        /// The interval at which connected instruments are monitored.
        /// </summary>
        public TimeSpan MonitorInternal { get; set; }

        public bool ExactDetect { get; set; }

        public bool DoStopDetectionWhenAllNodesFound { get; set; }

        /// <summary>
        /// The duration of the fast BLE scan, in seconds; 0 leaves the default.
        /// </summary>
        public int BleFastScanningDuration { get; set; }

        /// <summary>
        /// Creates the instrument of a node instead of the configured one, when set.
        /// </summary>
        public Func<FittingNetworkNode, HearingInstrument> CreatorMethod { get; set; }

        public TimeSpan GetOrDefault(string name, TimeSpan defaultValue)
        {
            TimeSpan value;
            return timeouts.TryGetValue(name, out value) ? value : defaultValue;
        }
    }
}
