/*
 * Carries the reason a scan stopped, fixed at construction.
 */
using System;

namespace Nibelung.CPD.Device
{
    public sealed class ScanStoppedEventArgs : EventArgs
    {
        public ScanStopReason Reason { get; }

        public ScanStoppedEventArgs(ScanStopReason reason)
        {
            Reason = reason;
        }

        public override string ToString() => $"{nameof(Reason)}: {Reason}";
    }
}
