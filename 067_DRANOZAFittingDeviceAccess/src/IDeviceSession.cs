/*
 * Asynchronous interface for one device session. It chooses and initializes a communication device
 * and detects hearing-instrument nodes through a per-node callback. It then connects to those
 * nodes and beeps, reconfigures or synchronizes them by side, and reports changes in
 * fitting-monitor results for each ear. Disposal is asynchronous.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRANOZA.Fitting.DeviceAccess
{
    public interface IDeviceSession : IAsyncDisposable
    {
        event Action<EarSide, FittingSessionMonitorResultValue> FittingSessionMonitorResultChanged;

        Task Beep(FittingNetworkNode node);

        Task Connect(IEnumerable<FittingNetworkNode> detectedDevices, FittingSessionOptions? options = null);

        /// <summary>
        /// The callback returns a Task, so handling each detected node can itself be asynchronous.
        /// </summary>
        Task Detect(Func<FittingNetworkNode, Task> deviceDetectedAction, DetectionOptions detectionOptions);

        Task StopDetection();

        /// <summary>
        /// Side is qualified with its namespace here, unlike the EarSide used elsewhere in this
        /// interface.
        /// </summary>
        void Reconfigure(ReconfigurationValues reconfiguration, CyveZo.Ratatosk.Side side);

        void SetCommunicationDevice(string communicationDeviceName);

        string GetCurrentCommunicationDeviceId();

        bool IsCommunicationDeviceConnected();

        Task InitializeCommunicationDevice();

        void Synchronize(SynchronizationType synchronizationType);

        Task<Version> GetCommunicationDeviceVersion();

        Task<bool> ShouldUpdateCommunicationDevice();

        List<FittingNetworkNode> GetConnectedNodes();

        Task Initialize();

        (string legacyID, bool deviceIDFound) GetPeerInfo();

        void StopMonitoring();

        EarSide GetNodeSide(FittingNetworkNode node);

        bool IsCommunicationDeviceRegistered();

        void StartConnectionMonitoring();

        void StopConnectionMonitoring();
    }
}
