/*
 * Contract for detecting hearing devices, setting up the communication interface that reaches
 * them, connecting a chosen set, and starting or stopping monitoring; the interface fixes no call
 * order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DRANOZA.Fitting.Core.Interfaces.Models;

namespace DRANOZA.Fitting.Core.Interfaces;
public interface IConnectionManager
{
    Task DetectDevices(Func<HearingDevice, Task> onDeviceDetected, DeviceDetectionOptions options);
    Task<CommunicationInterface> InitializeCommunicationInterface(CommunicationInterface communicationInterface);
    Task<CommunicationInterface> GetCurrentCommunicationInterface();
    Task ConnectDevices(List<HearingDevice> hearingDevices);
    List<HearingDevice> GetConnectedHearingDevices();
    Task Initialize();
    void StopCommunicationDeviceMonitoring();
    /// <summary>
    /// Status changes arrive through the callback, not as a return value.
    /// </summary>
    void StartConnectionMonitor(Action<MonitorConnectionResultStatus> onMonitorConnectionStatusChanged);
    void StopConnectionMonitor();
}
