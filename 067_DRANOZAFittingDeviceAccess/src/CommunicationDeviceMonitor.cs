/*
 * Keeps a list of connected communication devices by name and reports USB arrivals and removals as
 * device names. The constructor builds a product-id-to-name map and subscribes to a USB handler
 * filtered to one vendor id. Initialize seeds the list once from Channel.AvailableDevices. After
 * that, handler callbacks map each event's Pid to a name and add or remove a
 * CommunicationDeviceId. CommunicationDeviceAdded or CommunicationDeviceRemoved is raised only
 * while the monitor is not paused. Dispose detaches from the handler and disposes it.
 */
using DRANOZA.Fitting.DeviceAccess.DeviceCommunicators;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Windows;
using System.Runtime.Versioning;

namespace DRANOZA.Fitting.DeviceAccess;

[SupportedOSPlatform("windows")]
internal sealed class CommunicationDeviceMonitor : ICommunicationDeviceMonitor, IDisposable
{
    private CyveZoUSBManagementObjectHandler _CyveZoUSBManagementObjectHandler;
    /// <summary>
    /// Keyed by the Pid carried in handler events, despite the field name; the values are the names
    /// that every lookup in this class compares against.
    /// </summary>
    private Dictionary<int, string> _VendorIdDeviceNameMap;
    /// <summary>
    /// Holds IDs copied from Channel.AvailableDevices and IDs created on arrival; all lookups
    /// compare only their Name.
    /// </summary>
    private List<CommunicationDeviceId> _ConnectedCommunicationDeviceIDs;
    public event Action<string>? CommunicationDeviceRemoved;
    public event Action<string>? CommunicationDeviceAdded;


    /// <summary>
    /// Set at the end of the first Initialize run so later runs do not add the available devices a
    /// second time.
    /// </summary>
    private bool _IsInitialized = false;
    /// <summary>
    /// Pausing only silences the two events; the connected list keeps being updated, so
    /// IsCommunicationDeviceConnected stays current while paused.
    /// </summary>
    private bool _IsMonitorPaused = false;

    public CommunicationDeviceMonitor()
    {
        _ConnectedCommunicationDeviceIDs = new List<CommunicationDeviceId>();

        // Built before the handler is created and subscribed, so every callback finds the map
        // filled.
        SetupDeviceNameProductIdMap();

        // 5872 is 0x16F0. The handler passes on only events of this vid; the monitor maps them by
        // pid.
        _CyveZoUSBManagementObjectHandler = new CyveZoUSBManagementObjectHandler(5872);

        _CyveZoUSBManagementObjectHandler.OnDeviceArrived += OnCommunicationDeviceAdded;
        _CyveZoUSBManagementObjectHandler.OnDeviceRemoved += OnCommunicationDeviceRemoved;
    }

    public bool IsCommunicationDeviceConnected(string communicationDeviceName)
    {
        // Exact, case-sensitive match on Name; false when no entry matches.
        return _ConnectedCommunicationDeviceIDs?.Any(x => x.Name == communicationDeviceName) ?? false;
    }

    public Task Initialize()
    {
        // Runs on a thread-pool task: refreshes the channel's device list, then appends each
        // available device.
        return Task.Run(() =>
        {
            if (!_IsInitialized)
            {
                Channel.RefreshAvailableDevices();

                foreach (var device in Channel.AvailableDevices.Values)
                {
                    _ConnectedCommunicationDeviceIDs.Add(device);
                }

                _IsInitialized = true;
            }
        });
    }

    /// <summary>
    /// Returns the first listed ID with that name, or null when none is listed.
    /// </summary>
    public CommunicationDeviceId? GetCommunicationDeviceId(string communicationDeviceName)
    {
        CommunicationDeviceId? communicationDeviceId = null;
        if (IsCommunicationDeviceConnected(communicationDeviceName))
        {
            communicationDeviceId =
                _ConnectedCommunicationDeviceIDs?.FirstOrDefault(x => x.Name == communicationDeviceName);
        }

        return communicationDeviceId;
    }

    internal void Resume()
    {
        _IsMonitorPaused = false;
    }

    internal void Pause()
    {
        _IsMonitorPaused = true;
    }

    /// <summary>
    /// Unsubscribes before disposing the handler so no later USB callback reaches this monitor.
    /// </summary>
    public void Dispose()
    {
        if (_CyveZoUSBManagementObjectHandler is not null)
        {
            _CyveZoUSBManagementObjectHandler.OnDeviceRemoved -= OnCommunicationDeviceRemoved;
            _CyveZoUSBManagementObjectHandler.OnDeviceArrived -= OnCommunicationDeviceAdded;

            _CyveZoUSBManagementObjectHandler.Dispose();
        }
    }

    private bool IsAvailableDevice(string communicationDeviceName)
    {
        return Channel.AvailableDevices.Values.FirstOrDefault(it =>
            it.Name.ToLower().Contains(communicationDeviceName.ToLower())) != default;
    }

    /// <summary>
    /// Example: an event with Pid 7 has no map entry, so the name is empty and nothing is added or
    /// raised.
    /// </summary>
    private void OnCommunicationDeviceAdded(object sender, USBDeviceChangedEventArgs e)
    {
        var communicationDeviceName = GetCommunicationDeviceNamePerProductId(e.Pid);

        // A repeated arrival for a name already listed adds no duplicate and raises no second
        // event.
        if (!string.IsNullOrEmpty(communicationDeviceName) && !IsCommunicationDeviceConnected(communicationDeviceName))
        {
            var communicationDeviceId = new CommunicationDeviceId(communicationDeviceName);
            _ConnectedCommunicationDeviceIDs?.Add(communicationDeviceId);

            if (!_IsMonitorPaused)
            {
                CommunicationDeviceAdded?.Invoke(communicationDeviceName);
            }
        }
    }

    private void OnCommunicationDeviceRemoved(object sender, USBDeviceChangedEventArgs e)
    {
        // An unmapped Pid gives an empty name; removal then goes ahead only if a listed ID has
        // that name.
        var communicationDeviceName = GetCommunicationDeviceNamePerProductId(e.Pid);

        var communicationId = GetCommunicationDeviceId(communicationDeviceName);
        if (communicationId is not null)
        {
            // The instance passed to Remove was taken from this list, so Remove finds it.
            _ConnectedCommunicationDeviceIDs?.Remove(communicationId);

            if (!_IsMonitorPaused)
            {
                CommunicationDeviceRemoved?.Invoke(communicationDeviceName);
            }
        }
    }

    /// <summary>
    /// Receives the product id from events; returns the empty string when the map has no such key.
    /// </summary>
    private string GetCommunicationDeviceNamePerProductId(int vendorId)
    {
        var communicationDeviceName = string.Empty;
        if (_VendorIdDeviceNameMap?.ContainsKey(vendorId) ?? false)
        {
            communicationDeviceName = _VendorIdDeviceNameMap[vendorId];
        }

        return communicationDeviceName;
    }

    /// <summary>
    /// Five entries with keys 1 to 5; any other product id maps to no name.
    /// </summary>
    private void SetupDeviceNameProductIdMap()
    {
        _VendorIdDeviceNameMap = new Dictionary<int, string>()
        {
            {5, "Hipro"},
            {4, "Hipro:0"},
            {2, "NoahLink"},
            {1, "SpeedLink:0"},
            {3, "FittingDongle:0"},
        };
    }

}
