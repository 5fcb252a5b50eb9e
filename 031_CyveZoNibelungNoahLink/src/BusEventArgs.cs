/*
 * Immutable event data for a device bus event, carrying its event and device types, Vid and Pid
 * values and a required device ID string. ToString prints Pid and Vid in hex for logs.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.NoahLink
{
    [ExcludeFromCodeCoverage]
    public class BusEventArgs : EventArgs
    {
        public BusEventType EventType { get; }

        public BusEventDeviceType DeviceType { get; }

        public int Pid { get; }

        public int Vid { get; }

        public string DeviceId { get; }

        public BusEventArgs(string deviceId, BusEventType eventType, BusEventDeviceType deviceType, int vid, int pid)
        {
            // A null device ID throws; the other values are stored as given.
            DeviceId = deviceId ?? throw new ArgumentNullException(nameof(deviceId));
            EventType = eventType;
            DeviceType = deviceType;
            Vid = vid;
            Pid = pid;
        }

        public override string ToString()
        {
            return $"EventType: {EventType}, DeviceType: {DeviceType}, PID: 0x{Pid:X}, VID: 0x{Vid:X}, DeviceId: {DeviceId}";
        }
    }
}
