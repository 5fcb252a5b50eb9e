/*
 * Wraps only the new scan state, with no previous state kept; ToString gives text such as "State:
 * Scanning".
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events
{
    public class ScanStateChangedEventArgs : EventArgs
    {
        public ScanState State { get; }

        public ScanStateChangedEventArgs(ScanState state)
        {
            State = state;
        }

        public override string ToString()
        {
            return $"{nameof(State)}: {State}";
        }
    }
}
