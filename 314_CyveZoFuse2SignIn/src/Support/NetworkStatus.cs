/*
 * Tracks network availability and per-adapter state, and reports changes to subscribers. When the
 * type is initialised it takes an availability flag and a list of non-tunnel, non-loopback
 * adapters. The first subscriber to AvailabilityChanged hooks the system NetworkChange events, and
 * removing the last one unhooks them. On each system notification a handler builds a fresh adapter
 * list and pairs new and old entries by MAC address. It raises one event per adapter whose status
 * or IPv4 address differs, then replaces the stored list. Snapshot updates use one lock object,
 * while subscriber changes use the type lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse2.SignIn.Support
{
    /// <summary>
    /// GetInstalledNics only ever assigns LinkUp, LinkDown or Unknown.
    /// </summary>
    public enum NetworkAdapterStatus
    {
        CannotFindNicForSubnet = 0,
        LinkDown = 1,
        LinkUp = 2,
        Unknown = 3
    }

    /// <summary>
    /// Tells subscribers which comparison raised the event; this class raises only IPAddress and
    /// ConnectionStatus.
    /// </summary>
    public enum NetworkChangeType
    {
        IPAddress,
        ConnectionStatus,
        PortAvailable
    }

    /// <summary>
    /// This class wraps the NetworkChange class from System.Net.NetworkInformation
    /// and add events wen ip or connection status is changed.
    /// </summary>
    public static class NetworkStatus
    {
        /// <summary>
        /// Guards _NetworkDevices and serialises the two change handlers, so one comparison and
        /// replacement of the snapshot finishes before the next one starts.
        /// </summary>
        private static readonly object _NetworkChangedObject = new object();
        /// <summary>
        /// This flag is set when the class is initialised and refreshed whenever the availability
        /// handler runs.
        /// </summary>
        private static volatile bool _IsNetworkAvailable = IsNetworkAvailable();
        /// <summary>
        /// Combined subscriber delegate; null means there are no subscribers and no system handlers
        /// are hooked.
        /// </summary>
        private static EventHandler<StatusChangedEventArgs> _StatusChangedHandler;
        /// <summary>
        /// Snapshot from the last notification, which is compared against the next fresh list to
        /// find changed adapters.
        /// </summary>
        private static List<NetworkDeviceObject> _NetworkDevices = GetInstalledNics();

        /// <summary>
        /// Occurs when the network availability changes.
        /// </summary>
        /// <remarks>
        /// Add event lazy to register native handler at first access add, and unregister when notification list are empty.
        /// </remarks>
        public static event EventHandler<StatusChangedEventArgs> AvailabilityChanged
        {
            // On static accessors, Synchronized locks on the NetworkStatus type, which is the same
            // lock FireAvailabilityChanged takes to read the delegate. Hooking only while the
            // delegate is still null means the first subscriber attaches the system events once.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                if (_StatusChangedHandler == null)
                {
                    NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
                    NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
                }

                _StatusChangedHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _StatusChangedHandler -= value;

                // Once the last subscriber leaves, the system handlers are detached and the
                // snapshot is no longer refreshed until a later subscriber hooks them again.
                if (_StatusChangedHandler == null)
                {
                    NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
                    NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
                }
            }
        }

        public static bool IsNetworkCurrentlyAvailable => _IsNetworkAvailable;

        /// <summary>
        /// Gets a list of all the devices with network information.
        /// </summary>
        public static List<NetworkDeviceObject> NetworkDevices
        {
            get
            {
                lock (_NetworkChangedObject)
                {
                    // Returns a new list, so callers can add or remove items without touching the
                    // snapshot; the device objects themselves are shared.
                    return _NetworkDevices.ToList();
                }
            }
        }

        private static void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs args)
        {
            lock (_NetworkChangedObject)
            {
                _IsNetworkAvailable = IsNetworkAvailable();
                List<NetworkDeviceObject> newInstalledNics = GetInstalledNics();

                // Inner join on MAC address: an adapter present in only one of the two lists never
                // pairs, so added or removed adapters raise nothing. For example, an adapter at
                // LinkUp in the old list and LinkDown in the new one yields one ConnectionStatus
                // event carrying the new entry.
                var availabilityChanged = (from i in newInstalledNics
                        join n in _NetworkDevices
                            on i.MacAddress equals n.MacAddress
                        where !(i.AdapterStatus == n.AdapterStatus)
                        select i)
                    .ToList();

                // The snapshot is replaced before firing, so a handler reading NetworkDevices on
                // this thread sees the new list.
                _NetworkDevices = new List<NetworkDeviceObject>(newInstalledNics);

                foreach (NetworkDeviceObject networkDeviceObject in availabilityChanged)
                {
                    FireAvailabilityChanged(sender, new StatusChangedEventArgs(NetworkChangeType.ConnectionStatus, networkDeviceObject));
                }
            }
        }

        /// <summary>
        /// Handle Network Address Change. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void OnNetworkAddressChanged(object sender, EventArgs args)
        {
            lock (_NetworkChangedObject)
            {
                List<NetworkDeviceObject> newInstalledNics = GetInstalledNics();

                if (newInstalledNics != null && _NetworkDevices != null)
                {
                    // Handle change of ip address
                    List<NetworkDeviceObject> ipAddressChanged = (from i in newInstalledNics
                            join n in _NetworkDevices
                                on i.MacAddress equals n.MacAddress
                            where !(i.LocalIPAddress?.Equals(n.LocalIPAddress) ?? true)
                            select i)
                        .ToList();

                    foreach (NetworkDeviceObject deviceObject in ipAddressChanged)
                    {
                        FireAvailabilityChanged(sender, new StatusChangedEventArgs(NetworkChangeType.IPAddress, deviceObject));
                    }
                }

                // Status is compared here too, so an adapter whose address and status both differ
                // raises two events: IPAddress first, then ConnectionStatus.
                if (newInstalledNics != null && _NetworkDevices != null)
                {
                    // Handle: Check adapter status. If status differs then fire pni event. 
                    List<NetworkDeviceObject> adapterStatusChanged = (from i in newInstalledNics
                            join n in _NetworkDevices
                                on i.MacAddress equals n.MacAddress
                            where !Equals(i?.AdapterStatus, n?.AdapterStatus)
                            select i)
                        .ToList();

                    foreach (NetworkDeviceObject deviceObject in adapterStatusChanged)
                    {
                        FireAvailabilityChanged(sender, new StatusChangedEventArgs(NetworkChangeType.ConnectionStatus, deviceObject));
                    }
                }

                // The list is replaced only after both passes fire, so handlers on this thread
                // still see the previous snapshot through NetworkDevices.
                _NetworkDevices = newInstalledNics;
            }
        }

        private static void FireAvailabilityChanged(object sender, StatusChangedEventArgs statusEventArgs)
        {
            EventHandler<StatusChangedEventArgs> eventHandler;

            // Copies the delegate under the type lock that the accessors use, then invokes the
            // copy outside that lock. Handlers can therefore subscribe or unsubscribe during the
            // call.
            lock (typeof(NetworkStatus))
            {
                eventHandler = _StatusChangedHandler;
            }

            if (eventHandler != null)
            {
                eventHandler(sender, statusEventArgs);
            }
        }

        private static List<NetworkDeviceObject> GetInstalledNics()
        {
            var networkDevices = new List<NetworkDeviceObject>();

            // Only tunnel and loopback interfaces are dropped, so adapters that are down stay in
            // the list and can still be paired with the previous snapshot.
            List<NetworkInterface> activeInterface = NetworkInterface.GetAllNetworkInterfaces()
                .Where(networkInterface => networkInterface?.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                                           && networkInterface?.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .ToList();

            if (activeInterface != null && activeInterface.Any())
            {
                foreach (NetworkInterface networkInterface in activeInterface)
                {
                    var nwDevice = new NetworkDeviceObject();
                    nwDevice.AdapterName = networkInterface?.Name;
                    // Up maps to LinkUp and Unknown maps to Unknown; every other status, such as
                    // Down, Dormant, Testing, NotPresent or LowerLayerDown, counts as LinkDown.
                    switch (networkInterface?.OperationalStatus)
                    {
                        case OperationalStatus.Up:
                            nwDevice.AdapterStatus = NetworkAdapterStatus.LinkUp;
                            break;
                        case OperationalStatus.Unknown:
                            nwDevice.AdapterStatus = NetworkAdapterStatus.Unknown;
                            break;
                        default:
                            nwDevice.AdapterStatus = NetworkAdapterStatus.LinkDown;
                            break;
                    }
                    // Takes the first IPv4 unicast address and ignores IPv6; an adapter with no
                    // IPv4 address gets null.
                    nwDevice.LocalIPAddress = networkInterface?.GetIPProperties()?.UnicastAddresses?.FirstOrDefault(u => u?.Address?.AddressFamily == AddressFamily.InterNetwork)?.Address;
                    nwDevice.MacAddress = networkInterface?.GetPhysicalAddress();
                    networkDevices.Add(nwDevice);
                }
            }

            // Returns an empty list, never null, when no interface passes the filter.
            return networkDevices;
        }


        private static bool IsNetworkAvailable()
        {
            bool activeInterface = false;

            // The system check must pass first. At least one interface must then be up, be neither
            // tunnel nor loopback, and show both received and sent IPv4 bytes above zero. An
            // adapter that is up but has carried no traffic in either direction does not count.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                activeInterface = NetworkInterface.GetAllNetworkInterfaces()
                    .Select(networkInterface => new { networkInterface, statistics = networkInterface.GetIPv4Statistics() })
                    .Where(c =>
                        c.networkInterface.OperationalStatus == OperationalStatus.Up
                        && c.networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                        && c.networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback
                        && c.statistics.BytesReceived > 0
                        && c.statistics.BytesSent > 0)
                    .Select(c => c.networkInterface)
                    .Any();
            }

            return activeInterface;
        }
    }
}
