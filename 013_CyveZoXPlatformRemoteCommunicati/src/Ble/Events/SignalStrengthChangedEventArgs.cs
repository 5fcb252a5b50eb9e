/*
 * Wraps only the new signal strength level, without the previous level or a raw RSSI; ToString
 * gives text such as "SignalStrength: Weak".
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events
{
    public class SignalStrengthChangedEventArgs : EventArgs
    {
        public SignalStrength SignalStrength { get; }

        public SignalStrengthChangedEventArgs(SignalStrength signalStrength)
        {
            SignalStrength = signalStrength;
        }

        public override string ToString()
        {
            return $"{nameof(SignalStrength)}: {SignalStrength}";
        }
    }
}
