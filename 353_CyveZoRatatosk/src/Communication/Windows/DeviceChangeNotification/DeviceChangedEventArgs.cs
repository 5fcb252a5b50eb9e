using System;

namespace CyveZo.Ratatosk.Communication.Windows.DeviceChangeNotification
{
    /// <summary>
    /// Device has been added/removed from PC event argument
    /// </summary>
    public class DeviceChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Event type
        /// </summary>
        /// <value>
        /// Event type
        /// </value>
        public DeviceChangeEventType EventType { get; }

        /// <summary>
        /// Device VID
        /// </summary> 
        /// <value>
        /// Device VID
        /// </value>
        public int Vid { get; }

        /// <summary>
        /// Device PID
        /// </summary>
        /// <value>
        /// Device PID
        /// </value>
        public int Pid { get; }

        /// <summary>
        /// Device Type
        /// </summary>
        /// <value>
        /// Device Type
        /// </value>
        public string DeviceType { get; }

        /// <summary>
        /// Device Type instance
        /// </summary>
        /// <value>
        /// Device type instance
        /// </value>
        public string Instance { get; }

        /// <summary>
        /// VID and PID are kept as given, with no range check.
        /// </summary>
        internal DeviceChangedEventArgs(DeviceChangeEventType eventType, string deviceType, int vid, int pid, string instance)
        {
            EventType  = eventType;
            DeviceType = deviceType;
            Vid        = vid;
            Pid        = pid;

            Instance   = instance;
        }

        /// <inheritdoc cref="Object.ToString"/>
        public override string ToString()
        {
            // Vid is printed in hex but Pid in decimal, so the two are not directly comparable in
            // log output.
            return $"EventType: {EventType}, Vid: 0x{Vid:X}, Pid: {Pid}, DeviceType: {DeviceType}, Instance: {Instance}";
        }
    }
}
