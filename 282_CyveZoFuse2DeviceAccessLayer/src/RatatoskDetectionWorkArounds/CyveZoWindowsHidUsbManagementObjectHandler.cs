using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Management;
using CyveZo.Ratatosk.Communication.Windows;
using DeviceChangeNotification = CyveZo.Ratatosk.Communication.Windows.DeviceChangeNotification;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace RatatoskDetectionWorkArounds
{

    /// <summary>
    /// Raises OnDeviceArrived and OnDeviceRemoved for USB devices reported by WMI, giving the type,
    /// vendor id, product id and instance parsed from the device id.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class CyveZoUSBManagementObjectHandler : IDisposable
    {
        private GCHandle gcHandle;
        private readonly WqlEventQuery q0;
        private ManagementEventWatcher w0;
        private readonly Dictionary<CyveZoUSBManagementObjectHandler, Pair<int, int>> toBeNotified;
        private readonly int _Vid;
        private bool IsHandlingUsbEvents { get; set; }

       /// <summary>
       /// Matches device ids such as USB\\VID_1234&amp;PID_0005\\instance, case-insensitively; the
       /// vid and pid groups are parsed as hexadecimal, so "0005" gives 5.
       /// </summary>
       private readonly Regex pattern = new Regex(@".*:Win32_PnPEntity\.DeviceID=\""(?<type>\w+)\\\\Vid_(?<vid>[0-9a-f]+)&Pid_(?<pid>[0-9a-f]+)\\\\(?<instance>.*)\""$", RegexOptions.IgnoreCase);
        /// <summary>
        /// The watcher starts inside the constructor, so events can be raised before _Vid and
        /// asyncOperation are assigned.
        /// </summary>
        public CyveZoUSBManagementObjectHandler(int vid)
        {
            //  Construct a Query to subscribe to.
            q0 = new WqlEventQuery("__InstanceOperationEvent", new TimeSpan(0, 0, 0, 0, 1000), "TargetInstance ISA 'Win32_USBControllerDevice'");
            ManagementWatcherInit();
            _Vid = vid;
            this.asyncOperation = AsyncOperationManager.CreateOperation(null);
        }



        /// <summary>
        /// Holds a normal GCHandle on the watcher so it stays reachable while it runs; Dispose
        /// frees it.
        /// </summary>
        private void ManagementWatcherInit()
        {
            w0 = new ManagementEventWatcher(q0);
            w0.EventArrived += new EventArrivedEventHandler(UsbEventArrived);

            // Must be true here because the handler was attached just above, and HandleUsbEvents
            // compares against this flag so it never attaches the handler twice.
            IsHandlingUsbEvents = true;
            w0.Start();
            this.gcHandle = GCHandle.Alloc(w0, GCHandleType.Normal);
        }

        public EventHandler<USBDeviceChangedEventArgs> OnDeviceArrived;
        public EventHandler<USBDeviceChangedEventArgs> OnDeviceRemoved;
        private readonly AsyncOperation asyncOperation;

        internal struct Pair<T, S> where T : struct
        where S : struct
        {
            public T First;
            public S Second;

            public Pair(T f, S s)
            {
                First = f;
                Second = s;
            }
        }

        /// <summary>
        /// Only the first match is used. Both events pass DeviceChangeEventType.None, so which
        /// handler is raised is the only thing that tells arrival from removal.
        /// </summary>
        private void dispatch(bool isArriving, MatchCollection matches)
        {
            // Hex parsing turns "0A12" into 2578; a value too large for int throws
            // OverflowException on the WMI thread.
            int id_vid = int.Parse(matches[0].Groups["vid"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
            if (id_vid != _Vid)
            {
                return;
            }
            int id_pid = int.Parse(matches[0].Groups["pid"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);

            if (isArriving)
            {
                OnDeviceArrived?.Invoke(this, new USBDeviceChangedEventArgs(DeviceChangeNotification.DeviceChangeEventType.None, matches[0].Groups["type"].Value, id_vid, id_pid, matches[0].Groups["instance"].Value));

            }
            else
            {
                OnDeviceRemoved?.Invoke(this, new USBDeviceChangedEventArgs(DeviceChangeNotification.DeviceChangeEventType.None, matches[0].Groups["type"].Value, id_vid, id_pid, matches[0].Groups["instance"].Value));
            }
        }

        private void DebugWr(EventArrivedEventArgs e)
        {

            var sb = new System.Text.StringBuilder();
            var now = DateTime.Now;

            sb.AppendLine($"{now.ToLongTimeString()}.{now.Millisecond}");
            foreach (PropertyData pd in e.NewEvent.Properties)
            {
                sb.AppendFormat("{0}:{1}", pd.Name, Environment.NewLine);

                var mbo = pd.Value as ManagementBaseObject;
                if (mbo is not null)
                {
                    foreach (PropertyData pd2 in mbo.Properties)
                    {
                        sb.AppendFormat("    {0}:{1}{2}", pd2.Name, pd2.Value, Environment.NewLine);
                    }
                }
            }
            var s = sb.ToString();

        }

        /// <summary>
        /// Runs on a WMI thread, not on the thread that created this object.
        /// </summary>
        private void UsbEventArrived(Object sender, EventArrivedEventArgs e)
        {
            var newEvent = e.NewEvent;
            if (newEvent != null)
            {
                var targetInstance = e.NewEvent.Properties["TargetInstance"].Value as ManagementBaseObject;

                var dependent = targetInstance.Properties["Dependent"];

                var matches = pattern.Matches(dependent.Value.ToString());

                if (matches.Count == 0)
                    return;

                // Only creation counts as an arrival; any other subclass of
                // __InstanceOperationEvent, modification included, is reported as a removal.
                switch (newEvent.ClassPath.ClassName)
                {
                    case "__InstanceCreationEvent":
                        {
                            dispatch(true, matches);
                        }
                        break;
                    default:
                        dispatch(false, matches);
                        break;
                }

            }
        }
        /// <summary>
        /// Subscribes or unsubscribes only when the requested state differs from the current one,
        /// so calling it twice in a row has no further effect.
        /// </summary>
        internal void HandleUsbEvents(bool doHandle)
        {
            if (doHandle != IsHandlingUsbEvents)
            {
                if (doHandle)
                {
                    w0.EventArrived += new EventArrivedEventHandler(UsbEventArrived);
                }
                else
                {
                    w0.EventArrived -= new EventArrivedEventHandler(UsbEventArrived);
                }
            }
            IsHandlingUsbEvents = doHandle;
        }



        #region IDisposable implementation

        private CyveZoUSBManagementObjectHandler()
        {
        }

        public void Dispose()
        {
            DisposeManagementEventWatcher();
        }

        /// <summary>
        /// Stop is called after the handler is detached, so nothing is dispatched during shutdown.
        /// Calling this a second time finds w0 null and the handle already freed.
        /// </summary>
        private void DisposeManagementEventWatcher()
        {
            if (w0 is not null)
            {
                w0.EventArrived -= new EventArrivedEventHandler(UsbEventArrived);
                w0.Stop();

            }

            if (this.gcHandle.IsAllocated)
            {
                this.gcHandle.Free();
            }

            w0 = null;
        }

        #endregion
    }

    public class USBDeviceChangedEventArgs : EventArgs
    {
        public DeviceChangeNotification.DeviceChangeEventType EventType { get; private set; }
        public int Vid { get; private set; }
        public int Pid { get; private set; }
        public string DeviceType { get; private set; }
        public string Instance { get; private set; }

        public USBDeviceChangedEventArgs(DeviceChangeNotification.DeviceChangeEventType eventType, string deviceType, int vid, int pid, string instance)
        {

            EventType = eventType;
            DeviceType = deviceType;
            Vid = vid;
            Pid = pid;
            Instance = instance;
        }

        public override string ToString()
        {
            // Vid is printed in hex, but Pid is printed in decimal.
            return $"EventType: {EventType}, Vid: 0x{Vid:X}, Pid: {Pid}, DeviceType: {DeviceType}, Instance: {Instance}"; ;
        }
    }

    public class Pid
    {
        public int SpeedLink = 1;
        public int NoahLink = 2;
        public int HiPro = 6;
        public int Airlink = 3;
        public int Accessory = 4;
        public int BootLoader = 5;
    }
}
