/*
 * Carries one complete cycle of per-channel statistics to OnAfhNotify subscribers, and rejects any
 * null array or one whose length isn't exactly 37.
 */
using System;

namespace CyveZo.Nibelung.Communication.AFH
{
    public class AfhNotifyEventArgs : EventArgs
    {
        /// <summary>
        /// Indexed by channel number; the caller's array is stored as is, not copied.
        /// </summary>
        public int[] LostPackages { get; }

        public int[] ConnectionEvents { get; }

        public int[] HighNoiseSamples { get; }

        /// <summary>
        /// Total noise samples taken; each HighNoiseSamples entry counts how many of them were
        /// high.
        /// </summary>
        public ulong NoiseSampleCount { get; }

        public AfhNotifyEventArgs(int[] lostPackages, int[] connectionEvents, int[] highNoiseSamples, ulong noiseSampleCount)
        {
            LostPackages = lostPackages ?? throw new ArgumentNullException(nameof(lostPackages));
            if (LostPackages.Length != 37) throw new ArgumentException("Expected 37 elements", nameof(lostPackages));
            ConnectionEvents = connectionEvents ?? throw new ArgumentNullException(nameof(connectionEvents));
            if (ConnectionEvents.Length != 37) throw new ArgumentException("Expected 37 elements", nameof(connectionEvents));
            HighNoiseSamples = highNoiseSamples ?? throw new ArgumentNullException(nameof(highNoiseSamples));
            if (HighNoiseSamples.Length != 37) throw new ArgumentException("Expected 37 elements", nameof(highNoiseSamples));
            NoiseSampleCount = noiseSampleCount;
        }
    }
}
