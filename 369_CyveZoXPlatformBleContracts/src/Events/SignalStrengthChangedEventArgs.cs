using System;

namespace CyveZo.XPlatform.Ble.Contracts.Events
{
    /// <summary>
    /// The event data for when the SignalStrength of a device changes.
    /// </summary>
    public class SignalStrengthChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The new SignalStrength.
        /// </summary>
        public SignalStrength  SignalStrength { get; }

        /// <param name="signalStrength">The new signalStrength</param>
        public SignalStrengthChangedEventArgs(SignalStrength signalStrength)
        {
            // Only the bucketed strength is carried. The raw RSSI is read from IBleDevice.Rssi.
            SignalStrength = signalStrength;
        }

        public override string ToString() {
            return $"{nameof(SignalStrength)}: {SignalStrength}";
        }
    }
}
