/*
 * Holds a device's new name; null throws ArgumentNullException, while an empty string is accepted
 * and printed as "DeviceName: ".
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events
{
    public class NameChangedEventArgs : EventArgs
    {
        public string DeviceName { get; }

        public NameChangedEventArgs(string deviceName)
        {
            DeviceName = deviceName ?? throw new ArgumentNullException(nameof(deviceName));
        }

        public override string ToString()
        {
            return "DeviceName: " + DeviceName;
        }
    }
}
