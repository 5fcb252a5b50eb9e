/*
 * Contract for watching USB plug and unplug events for AirLink and HID devices. BusMonitorFlags
 * mixes event kinds and device types, and AllEvents and AllTypes each cover only one group, so
 * monitoring everything takes AllEvents | AllTypes.
 */
using System;

namespace CyveZo.Nibelung.NoahLink
{
    public interface IAirLinkBusManager : IDisposable
    {
        bool IsRunning { get; }

        event EventHandler<BusEventArgs> OnAirLinkUSBEvent;

        bool StartMonitor(BusMonitorFlags eventFlags);

        void StopMonitor();
    }

    public enum BusEventType
    {
        None = 0,
        PlugEvent,
        UnplugEvent
    }

    public enum BusEventDeviceType
    {
        None = 0,
        AirLink,
        HID
    }

    [Flags]
    public enum BusMonitorFlags
    {
        None = 0,
        MonitorPlugEvent = 1 << 0,
        MonitorUnplugEvent = 1 << 1,
        MonitorAirLink = 1 << 2,
        MonitorHID = 1 << 3,

        AllEvents = MonitorPlugEvent | MonitorUnplugEvent,
        AllTypes = MonitorAirLink | MonitorHID
    }
}
