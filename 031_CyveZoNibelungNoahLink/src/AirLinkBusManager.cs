/*
 * Watches Windows Plug and Play entity creation and deletion through a WMI event query and turns
 * matching events into OnAirLinkUSBEvent notifications. Each event is narrowed in turn. It must
 * carry a device ID and be a plug or unplug allowed by the monitor flags. It must have a parsable
 * vendor ID equal to CyveZoVid and a product ID that maps to a device type the flags include. When
 * a device path was given at construction, it must also sit on that path's USB port. StartMonitor
 * stores the flags and starts the watcher, and StopMonitor and Dispose detach and release it.
 * Exceptions from WMI parsing and from subscribers are logged, not rethrown.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using NLog;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.NoahLink
{
    internal sealed class AirLinkBusManager : IAirLinkBusManager, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Captures the hex digits after VID_ and PID_. For a device ID containing
        /// "VID_16F0&amp;PID_0003", the groups are "16F0" and "0003".
        /// </summary>
        private static readonly Regex VidPidMatchExpr = new Regex("VID_([0-9A-F]+)&PID_([0-9A-F]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// GetDeviceType maps these product IDs to the AirLink and HID device types; any other
        /// product ID becomes None and is dropped.
        /// </summary>
        private const int AirLinkPid = 3;
        private const int HidPid = 5;
        private const int CyveZoVid = 0x16F0;

        private readonly string _devicePath;
        /// <summary>
        /// Set to -1 when the given path could not be parsed. It stays 0 when no path was given, in
        /// which case port filtering is off anyway.
        /// </summary>
        private readonly int _portNr;

        public event EventHandler<BusEventArgs> OnAirLinkUSBEvent;

        private BusMonitorFlags _eventFlags;
        private ManagementEventWatcher _eventWatcher;

        public bool IsRunning { get; private set; }

        public AirLinkBusManager(string devicePath)
        {
            _devicePath = devicePath;
            if (devicePath != null)
            {
                _portNr = SafeGetUsbPort(devicePath);
            }
        }

        private bool IsWatchingSpecificPort { get { return _devicePath != null; } }

        public bool StartMonitor(BusMonitorFlags eventFlags)
        {
            // A second start is a no-op that keeps the flags from the first start.
            if (IsRunning)
            {
                return true;
            }
            if (_portNr == -1)
            {
                Logger.Warn("StartMonitor: Invalid port number. Monitor not started!");
            }

            // Stored before the watcher starts, because the event handler reads these flags to
            // decide which events to pass on.
            _eventFlags = eventFlags;

            try
            {
                _eventWatcher = new ManagementEventWatcher();
                _eventWatcher.EventArrived += WatcherOnEventArrived;

                // The query covers creation, deletion and modification of PnP entities, with WMI
                // polling every two seconds. Modification events are later mapped to None and
                // ignored.
                var query = new WqlEventQuery("SELECT * FROM __InstanceOperationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");

                _eventWatcher.Query = query;
                _eventWatcher.Start();
                IsRunning = true;

                if (IsWatchingSpecificPort)
                {
                    Logger.Debug("Monitor started. Listening for specific device: {0} - {1}", _portNr, _eventFlags);
                }
                else
                {
                    Logger.Debug("Monitor started. Listening for specific device - {0}", _eventFlags);
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Unable to start Monitor. Probably a WMI problem?");
                // The watcher object is not disposed here; it stays in _eventWatcher, and Dispose
                // releases it through DisposeEventWatcher.
                if (_eventWatcher != null)
                {
                    _eventWatcher.EventArrived -= WatcherOnEventArrived;
                }
                return false;
            }
            return true;

        }

        public void StopMonitor()
        {
            if (IsRunning)
            {
                _eventWatcher.EventArrived -= WatcherOnEventArrived;
                _eventWatcher.Stop();
                DisposeEventWatcher();
                IsRunning = false;
                Logger.Debug("Monitor stopped");
            }
        }

        private void WatcherOnEventArrived(object sender, EventArrivedEventArgs e)
        {
            // Copying the delegate to a local keeps it from becoming null between the check and
            // the call if a subscriber is removed meanwhile.
            var handler = OnAirLinkUSBEvent;
            if (handler == null)
            {
                // We can abort early if noone is listening
                return;
            }

            try
            {
                // Get the device id of the device
                var target = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                if (target == null)
                {
                    return;
                }
                var deviceId = GetDeviceId(target);
                if (deviceId == null)
                {
                    // We can abort early if this is not the right type of event
                    return;
                }

                // Determine the type of event
                var eventType = GetAndMapEventType(e.NewEvent);
                if (eventType == BusEventType.None)
                {
                    // We can abort if we don't want to monitor this event
                    return;
                }

                int vid, pid;
                GetVidAndPid(deviceId, out vid, out pid);
                // Both stay -1 when the ID has no VID/PID pair or parsing failed. A -1 pid alone
                // also rejects the event.
                if (vid == -1 || pid == -1)
                {
                    return;
                }

                if (vid != CyveZoVid)
                {
                    return;
                }

                // We are only concerned with changes to the NoahLINK Wireless USB (AirLink) 
                var deviceType = GetDeviceType(pid);
                // The device type must be enabled in the flags. The port check then applies only
                // when a device path was given at construction.
                if (IsRelevantDeviceType(deviceType))
                {
                    // We are only concerned with our own USB device
                    if (!IsWatchingSpecificPort || IsOurDeviceId(deviceId))
                    {
                        Logger.LogApiCall("NoahLink Disconnect EVENT");

                        var args = new BusEventArgs(deviceId, eventType, deviceType, vid, pid);
                        InvokeUserHandler(handler, args);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception in WatcherOnEventArrived ({0})", ex.Message);
            }
        }

        private BusEventType GetAndMapEventType(ManagementBaseObject newEvent)
        {
            // Example: with flags MonitorUnplugEvent and MonitorAirLink, an
            // __InstanceCreationEvent maps to PlugEvent here but returns None below, so the
            // handler drops it.
            var eventType = GetEventType(newEvent);

            if (eventType == BusEventType.PlugEvent && _eventFlags.HasFlag(BusMonitorFlags.MonitorPlugEvent))
            {
                return BusEventType.PlugEvent;
            }
            if (eventType == BusEventType.UnplugEvent && _eventFlags.HasFlag(BusMonitorFlags.MonitorUnplugEvent))
            {
                return BusEventType.UnplugEvent;
            }
            return BusEventType.None;
        }

        private static BusEventType GetEventType(ManagementBaseObject newEvent)
        {
            switch (newEvent.ClassPath.ClassName)
            {
                case "__InstanceCreationEvent":
                    return BusEventType.PlugEvent;
                case "__InstanceDeletionEvent":
                    return BusEventType.UnplugEvent;
                default:
                    return BusEventType.None;
            }
        }

        private void InvokeUserHandler(EventHandler<BusEventArgs> handler, BusEventArgs args)
        {
            try
            {
                // If one subscriber throws, later subscribers in the same delegate chain are not
                // called for this event, but the exception goes no further than the log.
                handler(this, args);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Exception in OnUSBDisconnect event ({0})", ex.Message);
            }
        }

        private static string GetDeviceId(ManagementBaseObject instance)
        {
            var property = instance.Properties["DeviceID"];
            // A null or non-string value gives null, which the event handler treats as an event to
            // skip.
            return property.Value as string;
        }

        private bool IsOurDeviceId(string deviceId)
        {
            // Uses the same port parsing as the constructor, so an event matches when both paths
            // resolve to the same port number.
            var port = SafeGetUsbPort(deviceId);
            Logger.Debug("USB NoahLINK Wireless Disconnect for port {0} detected", port);

            return port == _portNr;
        }

        private static BusEventDeviceType GetDeviceType(int pid)
        {
            switch (pid)
            {
                case AirLinkPid:
                    return BusEventDeviceType.AirLink;
                case HidPid:
                    return BusEventDeviceType.HID;
            }
            return BusEventDeviceType.None;
        }

        private bool IsRelevantDeviceType(BusEventDeviceType deviceType)
        {
            if (_eventFlags.HasFlag(BusMonitorFlags.MonitorAirLink) && deviceType == BusEventDeviceType.AirLink)
            {
                return true;
            }
            if (_eventFlags.HasFlag(BusMonitorFlags.MonitorHID) && deviceType == BusEventDeviceType.HID)
            {
                return true;
            }
            return false;
        }

        internal static void GetVidAndPid(string deviceId, out int vid, out int pid)
        {
            vid = -1;
            pid = -1;
            if (string.IsNullOrEmpty(deviceId))
            {
                return;
            }
            try
            {
                // Only the first VID/PID match in the ID is used.
                var mp = (from Match m in VidPidMatchExpr.Matches(deviceId) select new { Vid = m.Groups[1].ToString(), Pid = m.Groups[2].ToString() }).FirstOrDefault();
                if (mp != null)
                {
                    // int.Parse with HexNumber throws on overflow. If that happens for the PID
                    // after the VID was parsed, vid keeps its value and pid stays -1, which
                    // callers still reject.
                    vid = int.Parse(mp.Vid, NumberStyles.HexNumber);
                    pid = int.Parse(mp.Pid, NumberStyles.HexNumber);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error parsing '{0}'", deviceId);
            }
        }

        /// <summary>
        /// Returns the port reported by DevicePathHelpers, or -1 when it reports -1 or throws.
        /// </summary>
        private static int SafeGetUsbPort(string devicePath)
        {
            try
            {
                var usbPort = DevicePathHelpers.GetPortFromDeviceId(devicePath);
                if (usbPort != -1)
                {
                    return usbPort;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Unable to parse device-path '{0}'", devicePath);
            }
            Logger.Warn("Unable to start Monitor!");
            return -1;
        }

        private void DisposeEventWatcher()
        {
            if (_eventWatcher != null)
            {
                // Each step has its own try, so a failure to unsubscribe does not stop disposal.
                // Setting the field to null makes repeated calls no-ops.
                try
                {
                    _eventWatcher.EventArrived -= WatcherOnEventArrived;
                }
                catch (Exception) { }

                try
                {
                    _eventWatcher.Dispose();
                }
                catch (Exception) { }

                _eventWatcher = null;
            }
        }

        #region IDisposable
        public void Dispose()
        {
            // Clearing subscribers first makes any event still arriving return early before the
            // watcher is stopped. DisposeEventWatcher then also releases a watcher left from a
            // failed StartMonitor, which StopMonitor skips because IsRunning is false. Calling
            // Dispose twice does nothing more.
            OnAirLinkUSBEvent = null;

            StopMonitor();
            DisposeEventWatcher();
        }
        #endregion
    }
}
