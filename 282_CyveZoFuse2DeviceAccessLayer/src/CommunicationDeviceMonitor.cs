/*
 * Tracks which communication devices are attached and raises add and remove events keyed by device
 * name. A USB handler reports arrivals and removals by product id. Each id is turned into a device
 * name through a fixed map, the Ratatosk Channel device list is refreshed, and a cached list of
 * CommunicationDeviceId objects is updated. Initialize fills that cache once from
 * Channel.AvailableDevices, and UpdateConnectedCommunicationDeviceIDs reloads it on demand. Pause
 * and Resume only gate the events; the cache keeps changing while paused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RatatoskDetectionWorkArounds;
using CyveZo.Fuse3.Logging;
using CyveZo.Ratatosk;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    internal sealed class CommunicationDeviceMonitor : IDisposable
    {
        #region - fields and ctors -

        
        /// <summary>
        /// Stays null if its construction in the constructor threw; Dispose checks for that.
        /// </summary>
        private CyveZoUSBManagementObjectHandler _CyveZoUSBManagementObjectHandler;

        /// <summary>
        /// Keyed by the Pid from USB change events, e.g. Pid 3 resolves to "FittingDongle:0"; an
        /// unknown Pid resolves to an empty string.
        /// </summary>
        private Dictionary<int, String> _VendorIdDeviceNameMap;

        private bool _IsInitialized;

        /// <summary>
        /// Cache read by the name lookups and shared by Initialize, the update method and both USB
        /// handlers.
        /// </summary>
        private List<CommunicationDeviceId> _ConnectedCommunicationDeviceIDs;

        /// <summary>
        /// While true, arrivals and removals still change the cache but raise no event.
        /// </summary>
        private bool _IsMonitorPaused;

        public void Dispose()
        {
            if (_CyveZoUSBManagementObjectHandler != null)
            {
                _CyveZoUSBManagementObjectHandler.OnDeviceRemoved -= OnCommunicationDeviceRemoved;
                _CyveZoUSBManagementObjectHandler.OnDeviceArrived -= OnCommunicationDeviceAdded;
                _CyveZoUSBManagementObjectHandler.Dispose();
            }
        }

        public event Action<String> CommunicationDeviceRemoved;

        public event Action<String> CommunicationDeviceAdded;
        
        
        public CommunicationDeviceMonitor()
        {
            _ConnectedCommunicationDeviceIDs = new List<CommunicationDeviceId>();

            // The map is built before the USB handler is subscribed because both event handlers
            // read it.
            SetupDeviceNameProductIdMap();
            try
            {
                _CyveZoUSBManagementObjectHandler = new CyveZoUSBManagementObjectHandler(5872);
                _CyveZoUSBManagementObjectHandler.OnDeviceArrived += OnCommunicationDeviceAdded;
                _CyveZoUSBManagementObjectHandler.OnDeviceRemoved += OnCommunicationDeviceRemoved;
                
            }
            catch (Exception e)
            {
                // A failed handler setup is only logged; the monitor then relies on Initialize and
                // manual updates and gets no USB events.
                CyveZoLogger.Instance.LogException(e);
            }
        }

        #endregion

        #region - public functions -

        /// <summary>
        /// True if the cached list holds the exact name. Otherwise it falls back to a
        /// case-insensitive substring match over Channel.AvailableDevices; e.g. "hipro" matches a
        /// device named "Hipro:0" through the fallback.
        /// </summary>
        public bool IsCommunicationDeviceConnected(string communicationDeviceName)
        {
            return _ConnectedCommunicationDeviceIDs.Any(x => x.Name == communicationDeviceName) ||
                   IsAvailableDevice(communicationDeviceName);
        }

        public Task Initialize()
        {
            return Task.Run(() =>
            {
                // The guard lets the refresh and initial fill run once; later calls return a task
                // that does nothing.
                if (!_IsInitialized)
                {
                    Channel.RefreshAvailableDevices();

                    foreach (CommunicationDeviceId  communicationDeviceId in Channel.AvailableDevices.Values)
                    {
                        _ConnectedCommunicationDeviceIDs.Add(communicationDeviceId);
                    }
                    
                    _IsInitialized = true;
                }
            });
        }

        // this methods updates the current state of the available communication devices list
        public void UpdateConnectedCommunicationDeviceIDs()
        {
            // Does not refresh the Channel first, so the cache mirrors whatever the last
            // RefreshAvailableDevices left in AvailableDevices.
            _ConnectedCommunicationDeviceIDs.Clear();

            foreach (CommunicationDeviceId  communicationDeviceId in Channel.AvailableDevices.Values)
            {
                _ConnectedCommunicationDeviceIDs.Add(communicationDeviceId);
            }
        }

        public CommunicationDeviceId GetCommunicationDeviceId(string communicationDeviceName)
        {
        
            CommunicationDeviceId communicationDeviceId = null;

            // Can still yield null when the name passed only through the substring fallback, since
            // this lookup needs an exact name in the cache.
            if (IsCommunicationDeviceConnected(communicationDeviceName)) 
            {
                communicationDeviceId = _ConnectedCommunicationDeviceIDs.FirstOrDefault(x => x.Name == communicationDeviceName);
            }

            return communicationDeviceId;
        }

        #endregion

        #region - internal functions -

        internal void Resume()
        {
            _IsMonitorPaused = false;
        }

        internal void Pause()
        {
            _IsMonitorPaused = true;
        }

        #endregion

        #region - private functions -

        private bool IsAvailableDevice(string communicationDeviceName)
        {
            // Without this check an empty name would match every device, because Contains with an
            // empty string is true.
            if (string.IsNullOrEmpty(communicationDeviceName))
            {
                return false;
            }
            
            var device = Channel.AvailableDevices.Values.FirstOrDefault(it => it.Name.ToLower().Contains(communicationDeviceName?.ToLower()));
            return device != null;
        }

        private void OnCommunicationDeviceAdded(object sender, USBDeviceChangedEventArgs e)
        {
            var communicationDeviceName = GetCommunicationDeviceNamePerProductId(e.Pid);

            // Unmapped Pids give an empty name and are ignored; an already cached name is skipped
            // so a repeated arrival adds no duplicate.
            if (!String.IsNullOrEmpty(communicationDeviceName) && !IsCommunicationDeviceConnected(communicationDeviceName))
            {
                // The refresh comes before the lookup so AvailableDevices includes the device that
                // just arrived.
                Channel.RefreshAvailableDevices();
                CommunicationDeviceId deviceId = Channel.AvailableDevices[communicationDeviceName];
                _ConnectedCommunicationDeviceIDs.Add(deviceId);
            
                if (!_IsMonitorPaused)
                {
                    CommunicationDeviceAdded?.Invoke(communicationDeviceName);
                }
            }
        }

        private void OnCommunicationDeviceRemoved(object sender, USBDeviceChangedEventArgs e)
        {
            var communicationDeviceName = GetCommunicationDeviceNamePerProductId(e.Pid);

            // For an unmapped Pid the empty name finds no id, so nothing is removed and no event
            // is raised.
            CommunicationDeviceId communicationDeviceId = GetCommunicationDeviceId(communicationDeviceName);

            if (communicationDeviceId != null)
            {
                _ConnectedCommunicationDeviceIDs.Remove(communicationDeviceId);
                Channel.RefreshAvailableDevices();
                
                if (!_IsMonitorPaused)
                {
                    CommunicationDeviceRemoved?.Invoke(communicationDeviceName);
                }
            }
        }

        /// <summary>
        /// Callers pass the event's Pid here; a miss returns an empty string rather than null.
        /// </summary>
        private string GetCommunicationDeviceNamePerProductId(int vendorId)
        {
            var result = string.Empty;
            
            if (_VendorIdDeviceNameMap.ContainsKey(vendorId))
            {
                result = _VendorIdDeviceNameMap[vendorId];
            }
            
            return result;
        }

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

        #endregion
    }
}
