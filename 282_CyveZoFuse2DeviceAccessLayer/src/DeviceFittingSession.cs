/*
 * Owns one FittingSession, one CommunicationDeviceMonitor and at most one active
 * DeviceCommunicator, and forwards detection, connection, boot and disconnect to that
 * communicator. SetCommunicationDevice or SetDeviceCommunicatorValues picks the communicator by
 * device name through DeviceCommunicatorFactory. The monitor's add and remove events are passed
 * on. Losing the active device cancels the current operation, flags DeviceTask and drops the
 * communicator. Dispose tears everything down and waits a bounded time for DeviceTask cleanup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// Class to wrap the FittingSession of the Ratatosk. This is to make sure we can easy facade out the details of Ratatosk and make sure we have control of the communications.
    /// </summary>
    internal sealed class DeviceFittingSession : IDisposable
    {
        #region - fields  -

        private String _SelectedCommunicationDeviceName;

        #endregion

        #region - public properties -

        public FittingSession FittingSession { get; set; }

        /// <summary>
        /// Null until a device is selected, and again after the active device is removed; the
        /// forwarding methods then do nothing.
        /// </summary>
        public DeviceCommunicator DeviceCommunicator { get; set; }

        public CommunicationDeviceMonitor CommunicationDevicesMonitor { get; }

        #endregion

        #region - ctors -

        public DeviceFittingSession()
        {
            CommunicationDevicesMonitor = new CommunicationDeviceMonitor();
            FittingSession = new FittingSession();
            // DeviceTask receives the session before any communicator queues work through it.
            DeviceTask.Initialize(FittingSession);
            CommunicationDevicesMonitor.CommunicationDeviceRemoved += CommunicationDevicesMonitor_CommunicationDeviceRemoved;
            CommunicationDevicesMonitor.CommunicationDeviceAdded += CommunicationDevicesMonitor_CommunicationDeviceAdded;
        }

        #endregion

        #region - events -

        public event Action<String,bool> CommunicationDeviceRemoved;
        
        public event Action<String> CommunicationDeviceAdded;

        private void CommunicationDevicesMonitor_CommunicationDeviceRemoved(String communicationDeviceName)
        {
            // The bool on the outgoing event is true only when the removed device belongs to the
            // active communicator; in that case the session operation is cancelled and DeviceTask
            // is flagged before the communicator is dropped.
            if (DeviceCommunicator?.GetCommunicationDeviceName() == communicationDeviceName)
            {
                FittingSession.CancelCurrentOperation();
                DeviceTask.IsCancelRequested = true;
                DeviceCommunicator = null;
                CommunicationDeviceRemoved?.Invoke(communicationDeviceName, true);
            }
            else
            {
                CommunicationDeviceRemoved?.Invoke(communicationDeviceName, false);
            }
        }

        private void CommunicationDevicesMonitor_CommunicationDeviceAdded(string communicationDeviceName)
        {
            CommunicationDeviceAdded?.Invoke(communicationDeviceName);
        }
        #endregion

        #region - public functions -

        public Task InitializeCommunicationDeviceMonitor()
        {
            // start monitoring
            return CommunicationDevicesMonitor.Initialize();

        }

        public void UpdateCommunicationDeviceMonitor()
        {
            CommunicationDevicesMonitor.UpdateConnectedCommunicationDeviceIDs();
        }

        public async Task Detect(Action<FittingNetworkNode> deviceDetectedAction,
                                 IEnumerable<FittingNetworkNode> expectedNodes,
                                 int? detectTimeout,
                                 bool isExactDetect,
                                 int? multiDetectMaxRetryCount)
        {
            // With no communicator selected, detection is skipped and the task completes at once.
            if (DeviceCommunicator != null)
            {
                // Monitor events are suppressed during Initialize, which may block for a long
                // time. The finally block resumes them even if initialization fails, and the cache
                // keeps updating meanwhile.
                CommunicationDevicesMonitor.Pause();
                try
                {
                    // Wait for initialize to complete before we continue even if initializing takes a long time.             
                    await DeviceCommunicator.Initialize(FittingSession).ConfigureAwait(false);
                }
                finally
                {
                    CommunicationDevicesMonitor.Resume();
                }

                // Reached only after Initialize succeeded; an exception from Initialize skips
                // detection.
                await DeviceCommunicator.Detect(node=>{ deviceDetectedAction.Invoke(node);},expectedNodes, detectTimeout, isExactDetect,multiDetectMaxRetryCount).ConfigureAwait(false);
            }
        }

        public Task StopDetection()
        {
            // These forwarders return a completed task when no communicator is selected.
            return DeviceCommunicator?.StopDetection()??Task.CompletedTask;
        }

        public Task Beep(FittingNetworkNode node)
        {
            return DeviceCommunicator?.Beep(node) ?? Task.CompletedTask;
        }

        public Task Connect(IEnumerable<FittingNetworkNode> detectedDevices, FittingSessionOptions options = null)
        {
            return DeviceCommunicator?.Connect(detectedDevices, options) ?? Task.CompletedTask;
        }

        internal Task Boot(XPlatform.Common.EarSide side)
        {
            // EarSide is converted to the Ratatosk Side the communicator expects.
            return DeviceCommunicator?.Boot(EarSideExtensions.ToRatatoskSide(side)) ?? Task.CompletedTask;
        }

        public Task Disconnect(XPlatform.Common.EarSide side)
        {
            return DeviceCommunicator?.Disconnect(EarSideExtensions.ToRatatoskSide(side)) ?? Task.CompletedTask;
        }
        
        public void Reconfigure(ReconfigurationValues reconfiguration, Side side)
        {
            FittingSession.Reconfigure(reconfiguration,side);
        }

        public void Synchronize(Ratatosk.Product.SynchronizationType synchronizationType)
        {
            FittingSession.Synchronize(synchronizationType);
        }

        public void SetCommunicationDevice(String communicationDeviceName)
        {
            // Selecting the already active device keeps the existing communicator. A name the
            // monitor reports as connected but the factory does not know, such as a substring-only
            // match, throws ArgumentException.
            if (IsCommunicationDeviceConnected(communicationDeviceName) && IsNotCurrentCommunicationDevice(communicationDeviceName))
            {
                _SelectedCommunicationDeviceName = communicationDeviceName;
                DeviceCommunicator = DeviceCommunicatorFactory.GetDeviceCommunicator(communicationDeviceName);                
            }
        }

        public bool IsCommunicationDeviceConnected(String communicationDeviceName)
        {
            // "WebLink:0" bypasses the monitor, which has no Pid mapped to it.
            if (communicationDeviceName == "WebLink:0")
                return true;
            return CommunicationDevicesMonitor.IsCommunicationDeviceConnected(communicationDeviceName); 
        }

        public void Dispose()
        {
            // Events are detached first so no device notification arrives during teardown.
            // DeviceTask cleanup is then waited on for at most five seconds.
            CommunicationDevicesMonitor.CommunicationDeviceRemoved -= CommunicationDevicesMonitor_CommunicationDeviceRemoved;
            CommunicationDevicesMonitor.CommunicationDeviceAdded -= CommunicationDevicesMonitor_CommunicationDeviceAdded;
            CommunicationDevicesMonitor?.Dispose();
            DeviceCommunicator?.Dispose();
            FittingSession?.Dispose();

            DeviceTask.CleanUp().Wait(TimeSpan.FromSeconds(5));
        }

        #endregion
        
        #region - private functions-
        
        private bool IsNotCurrentCommunicationDevice(string communicationDeviceName)
        {
            // With no communicator this is true for any non-null name; e.g. a null communicator
            // and "Hipro:0" compares null with "Hipro:0".
            return DeviceCommunicator?.GetCommunicationDeviceName() != communicationDeviceName;            
        }
        public Task SetDeviceCommunicatorValues(object deviceCommunicator)
        {
            // Reads a public DeviceId property by reflection and uses its string form as the
            // device name; a missing property or value gives null, which the factory rejects.
            var deviceId = deviceCommunicator.GetType()
                                             .GetProperty("DeviceId")
                                             ?.GetValue(deviceCommunicator)
                                             ?.ToString();
            // Unlike SetCommunicationDevice, this replaces the communicator without checking the
            // connection or the current device, and returns its Initialize task.
            DeviceCommunicator = DeviceCommunicatorFactory.GetDeviceCommunicator(deviceId);
            return DeviceCommunicator.Initialize(FittingSession);
        }

        #endregion
    }
}
