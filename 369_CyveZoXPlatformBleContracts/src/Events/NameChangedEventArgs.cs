using System;

namespace CyveZo.XPlatform.Ble.Contracts.Events
{
    /// <summary>
    /// Event data for when the name of a device changes.
    /// </summary>
    public class NameChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The name of the device.
        /// </summary>
        public string DeviceName { get; }

        /// <param name="deviceName">The new name of the device.</param>
        public NameChangedEventArgs(string deviceName)
        {
            // A name is required. An empty string is accepted.
            DeviceName = deviceName ?? throw new ArgumentNullException(nameof(deviceName));
        }

        /// <summary>
        /// Text for logging only.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(DeviceName)}: {DeviceName}";
        }
    }
}
