using DRANOZA.Fitting.DeviceAccess.DeviceCommunicators;

/// <summary>
/// Stand-in for 067's CommunicationDeviceMonitor, whose USB plug events come from WMI (Windows
/// only): it reports no communication device plugged in and raises no events.
/// </summary>
internal sealed class NoUsbDeviceMonitor : ICommunicationDeviceMonitor
{
    public event Action<string> CommunicationDeviceRemoved { add { } remove { } }
    public event Action<string> CommunicationDeviceAdded { add { } remove { } }
    public Task Initialize() => Task.CompletedTask;
    public bool IsCommunicationDeviceConnected(string communicationDeviceName) => false;
    public void Dispose() { }
}
