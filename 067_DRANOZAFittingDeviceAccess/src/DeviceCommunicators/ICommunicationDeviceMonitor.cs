/*
 * Interface that watches communication devices, raising events that carry a device name when one
 * is added or removed, and answering connection queries by name.
 */
using System;
using System.Threading.Tasks;

namespace DRANOZA.Fitting.DeviceAccess.DeviceCommunicators;

public interface ICommunicationDeviceMonitor : IDisposable
{
    event Action<string> CommunicationDeviceRemoved;

    event Action<string> CommunicationDeviceAdded;

    Task Initialize();

    bool IsCommunicationDeviceConnected(string communicationDeviceName);
}
