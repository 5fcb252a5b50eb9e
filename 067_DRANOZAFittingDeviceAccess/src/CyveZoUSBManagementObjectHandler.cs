/*
 * Watches WMI for operations on Win32_USBControllerDevice associations and turns them into arrival
 * and removal callbacks for one vendor id. The constructor builds the polling query and starts a
 * ManagementEventWatcher at once. UsbEventArrived parses the associated device path with a regex
 * into type, vid, pid and instance. Dispatch drops any vid other than the configured one and then
 * invokes OnDeviceArrived for creation events, or OnDeviceRemoved for every other operation class.
 * Dispose stops the watcher and frees the GC handle that keeps it alive. USBDeviceChangedEventArgs
 * carries the parsed fields.
 */
using System.ComponentModel;
using System.Globalization;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using CyveZo.Ratatosk.Communication.Windows;
using CyveZo.Ratatosk.Communication.Windows.DeviceChangeNotification;

namespace DRANOZA.Fitting.DeviceAccess
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class CyveZoUSBManagementObjectHandler : IDisposable
    {
        private readonly WqlEventQuery _q0;
        private GCHandle _gcHandle;
        private ManagementEventWatcher? _w0;
        private readonly int _Vid;
        private readonly AsyncOperation? _asyncOperation;
        /// <summary>
        /// Records whether UsbEventArrived is attached to the watcher, so HandleUsbEvents never
        /// attaches it twice.
        /// </summary>
        private bool IsHandlingUsbEvents { get; set; }

        // capture device type, VID, PID and instance from device string
        private readonly Regex _pattern = new(
            @".*:Win32_PnPEntity\.DeviceID=\""(?<type>\w+)\\\\Vid_(?<vid>[0-9a-f]+)&Pid_(?<pid>[0-9a-f]+)\\\\(?<instance>.*)\""$",
            RegexOptions.IgnoreCase);

        public CyveZoUSBManagementObjectHandler(int vid)
        {
            // WithinInterval makes WMI poll for changes about once a second, so a callback can lag
            // a plug or unplug by up to that interval.
            _q0 = new WqlEventQuery("__InstanceOperationEvent", "TargetInstance ISA 'Win32_USBControllerDevice'")
                {WithinInterval = TimeSpan.FromMilliseconds(1000)};
            ManagementWatcherInit();
            _Vid = vid;
            _asyncOperation = AsyncOperationManager.CreateOperation(null);
        }

        private void ManagementWatcherInit()
        {
            _w0 = new ManagementEventWatcher(_q0);
            _w0.EventArrived += UsbEventArrived;
            IsHandlingUsbEvents = true;
            _w0.Start();
            // A Normal handle roots the watcher until DisposeManagementEventWatcher frees it.
            _gcHandle = GCHandle.Alloc(_w0, GCHandleType.Normal);
        }

        private void Dispatch(bool isArriving, MatchCollection matches)
        {
            // Hex parse: "16F0" gives 5872, which passes the filter for a handler built with 5872.
            var vid = int.Parse(matches[0].Groups["vid"].Value, NumberStyles.AllowHexSpecifier);
            if (vid != _Vid)
            {
                return;
            }
            var pid = int.Parse(matches[0].Groups["pid"].Value, NumberStyles.AllowHexSpecifier);

            if (isArriving)
            {
                // EventType is always the enum default, so receivers tell arrival from removal
                // only by which delegate fired.
                OnDeviceArrived?.Invoke(
                    this, new USBDeviceChangedEventArgs(
                        default(DeviceChangeEventType), matches[0].Groups["type"].Value, vid, pid,
                        matches[0].Groups["instance"].Value)
                );
            }
            else
            {
                OnDeviceRemoved?.Invoke(
                    this, new USBDeviceChangedEventArgs(
                        default(DeviceChangeEventType), matches[0].Groups["type"].Value, vid, pid,
                        matches[0].Groups["instance"].Value)
                );
            }
        }

        #region event watcher
        private void DebugWr(EventArrivedEventArgs e)
        {
            StringBuilder sb = new();

            sb.AppendLine(DateTime.Now.ToLongTimeString() + "." + DateTime.Now.Millisecond);
            foreach (PropertyData prop in e.NewEvent.Properties)
            {
                sb.AppendFormat("{0}:{1}", prop.Name, Environment.NewLine);

                if (prop.Value is ManagementBaseObject)
                {
                    foreach (PropertyData proppv in (prop.Value as ManagementBaseObject)!.Properties)
                    {
                        sb.AppendFormat("    {0}:{1}{2}", proppv.Name, proppv.Value, Environment.NewLine);
                    }
                }
            }

            string s = sb.ToString();
        }

        private void UsbEventArrived(object sender, EventArrivedEventArgs e)
        {
            var evt = e.NewEvent;
            if (evt == null)
            {
                return;
            }

            // TargetInstance is the controller-to-device association; its Dependent property holds
            // the device path string that the regex parses.
            var targetInstance = e.NewEvent.Properties["TargetInstance"].Value as ManagementBaseObject;

            PropertyData antecedentData = targetInstance!.Properties["Dependent"];
            MatchCollection matches = _pattern.Matches(antecedentData.Value.ToString()!);
            // Paths without a Vid and Pid pair in the expected form are ignored.
            if (matches.Count <= 0)
            {
                return;
            }

            // Only __InstanceCreationEvent counts as an arrival; deletion and modification events
            // both go the removal way.
            if (evt.ClassPath.ClassName == "__InstanceCreationEvent")
            {
                Dispatch(true, matches);
            }
            else
            {
                Dispatch(false, matches);
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Attaches or detaches the listener while the watcher keeps running; asking for the
        /// current state changes nothing.
        /// </summary>
        internal void HandleUsbEvents(bool doHandle)
        {
            if (doHandle != IsHandlingUsbEvents)
            {
                if (doHandle)
                {
                    _w0!.EventArrived += UsbEventArrived;
                }
                else
                {
                    _w0!.EventArrived -= UsbEventArrived;
                }
            }

            IsHandlingUsbEvents = doHandle;
        }

        /// <summary>
        /// A settable delegate property rather than an event: assigning with = replaces every
        /// earlier subscriber, while += adds one.
        /// </summary>
        public EventHandler<USBDeviceChangedEventArgs>? OnDeviceArrived { get; set; }

        public EventHandler<USBDeviceChangedEventArgs>? OnDeviceRemoved { get; set; }
        #endregion

        // not used
        private CyveZoUSBManagementObjectHandler()
        {
        }

        internal struct Pair<T, T2> where T : struct where T2 : struct
        {
            public T First;
            public T2 Second;

            public Pair(T f, T2 s)
            {
                First = f;
                Second = s;
            }
        }

        #region disposal
        public void Dispose()
        {
            DisposeManagementEventWatcher();
        }

        /// <summary>
        /// After one call _w0 is null and the handle is freed, so a second call does nothing.
        /// </summary>
        private void DisposeManagementEventWatcher()
        {
            if (_w0 != null)
            {
                _w0.EventArrived -= UsbEventArrived;
                _w0.Stop();
            }

            if (_gcHandle.IsAllocated)
            {
                _gcHandle.Free();
            }

            _w0 = null;
        }
        #endregion
    }

    /// <summary>
    /// Immutable after construction, because every setter is private.
    /// </summary>
    public class USBDeviceChangedEventArgs : EventArgs
    {
        public DeviceChangeEventType EventType { get; private set; }
        public int Vid { get; private set; }
        public int Pid { get; private set; }
        public string? DeviceType { get; private set; }
        public string? Instance { get; private set; }

        public USBDeviceChangedEventArgs(DeviceChangeEventType eventType, string? deviceType, int vid, int pid,
            string? instance)
        {
            EventType = eventType;
            DeviceType = deviceType;
            Vid = vid;
            Pid = pid;
            Instance = instance;
        }

        /// <summary>
        /// Vid is printed in hex and Pid in decimal; for example, Vid 5872 and Pid 2 give "Vid:
        /// 0x16F0, Pid: 2".
        /// </summary>
        public override string ToString() =>
            $"EventType: {EventType}, Vid: 0x{Vid:X}, Pid: {Pid}, DeviceType: {DeviceType}, Instance: {Instance}";
    }
}
