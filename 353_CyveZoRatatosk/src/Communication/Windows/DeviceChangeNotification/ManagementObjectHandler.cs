/*
 * Watches WMI for USB controller device creation and removal events through one static
 * ManagementEventWatcher shared by all instances, and forwards matching events to registered
 * handlers. Each handler registers a vendor and product ID in a locked static dictionary.
 * UsbEventArrived parses the device path with the regex, and dispatch finds handlers whose IDs
 * match and calls their ReportArrived or ReportRemoved. Those post onto the synchronization
 * context captured at construction, where OnDeviceArrived or OnDeviceRemoved fire. Disposing the
 * last handler stops the watcher, and the next constructor starts a new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Windows;

namespace CyveZo.Ratatosk.Communication.Windows.DeviceChangeNotification
{
    public class ManagementObjectHandler: IDisposable
    {
        // Remember to hold a reference to the GCHandle to prevent it from being collected
        private static GCHandle gcHandle;

        /// <summary>
        /// Captures the type, hex vid, hex pid and instance from a WMI path such as
        /// ...:Win32_PnPEntity.DeviceID="USB\\VID_1234&amp;PID_5678\\ABC". The doubled backslashes
        /// are the escaped form inside the WMI string, and case is ignored, so VID and Vid both
        /// match.
        /// </summary>
        private static readonly Regex pattern = new Regex(@".*:Win32_PnPEntity\.DeviceID=\""(?<type>\w+)\\\\Vid_(?<vid>[0-9a-f]+)&Pid_(?<pid>[0-9a-f]+)\\\\(?<instance>.*)\""$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Maps each live handler to its (vid, pid) filter, where a pid of -1 matches any product
        /// of that vendor. Always accessed under a lock on the dictionary itself.
        /// </summary>
        private static readonly Dictionary<ManagementObjectHandler, Pair<int, int>> toBeNotified = new Dictionary<ManagementObjectHandler, Pair<int, int>>();

        /// <summary>
        /// Matches any instance event on Win32_USBControllerDevice, which WMI polls every 1000 ms,
        /// so a notification can lag by up to about a second.
        /// </summary>
        private static readonly WqlEventQuery q0 = new WqlEventQuery("__InstanceOperationEvent", "TargetInstance ISA 'Win32_USBControllerDevice'")
        {
            WithinInterval = new TimeSpan(0, 0, 0, 0, 1000),
        };

        private static ManagementEventWatcher w0;

        private readonly AsyncOperation asyncOperation;

        /// <summary>
        /// Starts the shared watcher when the type is first used, before any handler exists.
        /// </summary>
        static ManagementObjectHandler()
        {
            if (null == w0)
            {
                ManagementWatcherInit();
            }
        }

        private static void ManagementWatcherInit()
        {
            w0 = new ManagementEventWatcher(q0);

            w0.EventArrived += UsbEventArrived;
            IsHandlingUsbEvents = true;
            w0.Start();
            gcHandle = GCHandle.Alloc(w0, GCHandleType.Normal);
        }

        internal struct Pair<T, TS> where T : struct where TS : struct
        {
            public T First;
            public TS Second;

            public Pair(T f, TS s)
            {
                this.First = f;
                this.Second = s;
            }
        }

        private delegate void Reporter(string type, Int32 vid, Int32 pid, string instance);

        /// <summary>
        /// Parses only the first match; for the sample path, vid "1234" becomes 4660 and pid "5678"
        /// becomes 22136. Devices of type usb (in any case) are dropped unless their pid is
        /// Pid.Airlink, while other types pass regardless of pid.
        /// </summary>
        private static void dispatch(bool isArriving, MatchCollection matches)
        {
            string type = matches[0].Groups["type"].Value;
            int vid = Int32.Parse(matches[0].Groups["vid"].Value, NumberStyles.AllowHexSpecifier);
            int pid = Int32.Parse(matches[0].Groups["pid"].Value, NumberStyles.AllowHexSpecifier);
            if (type.ToLowerInvariant() == "usb" && pid != Ratatosk.Windows.Pid.Airlink)
            {
                return;
            }
            // Copies the entries under the lock so callbacks run without holding it, and handlers
            // can be added or disposed during dispatch.
            List<KeyValuePair<ManagementObjectHandler, Pair<int, int>>> snapshot;
            lock (toBeNotified)
            {
                snapshot = new List<KeyValuePair<ManagementObjectHandler, Pair<int, int>>>(toBeNotified);
            }
            foreach (var pair in snapshot)
            {
                // The vendor must match exactly; the product must match exactly or through the -1
                // wildcard.
                if (pair.Value.First == vid)
                {
                    if (pair.Value.Second == pid || pair.Value.Second == -1)
                    {
                        Reporter cb;
                        if (isArriving)
                        {
                            cb = pair.Key.ReportArrived;
                        }
                        else
                        {
                            cb = pair.Key.ReportRemoved;
                        }
                        cb(matches[0].Groups["type"].Value,
                           vid,
                           pid,
                           matches[0].Groups["instance"].Value);
                    }
                }
            }
        }

        private static void UsbEventArrived(object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject mo = e.NewEvent;
            if (null == mo)
            {
                return;
            }
            // TargetInstance is the Win32_USBControllerDevice association, and its Dependent
            // property holds the path of the Win32_PnPEntity device.
            PropertyData pd = (e.NewEvent.Properties["TargetInstance"].Value as ManagementBaseObject).Properties["Dependent"];
            MatchCollection matches = pattern.Matches(pd.Value.ToString());
            if (0 == matches.Count)
            {
                return;
            }
            // Only creation events count as arrival; every other event class returned by the query
            // is reported as removal.
            if (mo.ClassPath.ClassName == "__InstanceCreationEvent")
            {
                dispatch(true, matches);
            }
            else
            {
                dispatch(false, matches);
            }
        }

        private static bool IsHandlingUsbEvents { get; set; }

        /// <summary>
        /// Changes the subscription only when the requested state differs, so repeated calls never
        /// attach a second handler.
        /// </summary>
        internal static void HandleUsbEvents(bool doHandle)
        {
            if (doHandle != IsHandlingUsbEvents)
            {
                if (doHandle)
                {
                    w0.EventArrived += UsbEventArrived;
                }
                else
                {
                    w0.EventArrived -= UsbEventArrived;
                }
            }
            IsHandlingUsbEvents = doHandle;
        }

        public EventHandler<DeviceChangedEventArgs> OnDeviceArrived;
        public EventHandler<DeviceChangedEventArgs> OnDeviceRemoved;

        private void OnReportArrived(object o)
        {
            DeviceChangedEventArgs e = (DeviceChangedEventArgs)o;
            OnDeviceArrived?.Invoke(this, e);
        }

        private void OnReportRemoved(object o)
        {
            DeviceChangedEventArgs e = (DeviceChangedEventArgs)o;
            OnDeviceRemoved?.Invoke(this, e);
        }

        /// <summary>
        /// Post queues OnReportArrived on the context captured in the constructor. An
        /// InvalidOperationException from it is swallowed, so dispatch goes on to the remaining
        /// handlers.
        /// </summary>
        private void ReportArrived(string type, Int32 vid, Int32 pid, string instance)
        {
            DeviceChangedEventArgs e = new DeviceChangedEventArgs(DeviceChangeEventType.Arrive, type, vid, pid, instance);
            try
            {
                this.asyncOperation.Post(OnReportArrived, e);
            }
            catch (System.InvalidOperationException)
            {
                // Ignore no listeners
            }
        }

        private void ReportRemoved(string type, Int32 vid, Int32 pid, string instance)
        {
            DeviceChangedEventArgs e = new DeviceChangedEventArgs(DeviceChangeEventType.Remove, type, vid, pid, instance);
            try
            {
                this.asyncOperation.Post(OnReportRemoved, e);
            }
            catch (System.InvalidOperationException)
            {
                // Ignore no listeners
            }
        }

        private ManagementObjectHandler(): base()
        {}

        /// <summary>
        /// Restarts the watcher if an earlier Dispose of the last handler cleared it.
        /// CreateOperation captures the current SynchronizationContext, so events are raised on the
        /// constructing thread's context, such as a UI thread.
        /// </summary>
        public ManagementObjectHandler(int vid, int pid)
        {
            if (null == w0)
            {
                ManagementWatcherInit();
            }
            this.asyncOperation = AsyncOperationManager.CreateOperation(null);
            lock (toBeNotified)
            {
                toBeNotified.Add(this, new Pair<int, int>(vid, pid));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unregisters this handler; when none remain, the shared watcher is stopped and released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (toBeNotified)
            {
                toBeNotified.Remove(this);
            }
            if (0 == toBeNotified.Count && null != w0)
            {
                DisposeManagementEventWatcher();
            }
        }

        private static void DisposeManagementEventWatcher()
        {
            // Unsubscribes and stops the watcher before freeing the handle and clearing w0, and a
            // null w0 tells constructors to start a fresh watcher.
            w0.EventArrived -= UsbEventArrived;
            w0.Stop();
            if (gcHandle.IsAllocated)
            {
                gcHandle.Free();
            }
            w0 = null;
        }
    }
}
