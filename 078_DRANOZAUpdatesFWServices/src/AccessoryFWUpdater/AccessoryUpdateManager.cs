using System;
using System.Threading.Tasks;
using DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Common;
using DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Implementations;
using DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Interfaces;
using DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Models;
using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Interfaces;
using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Models;
using Microsoft.Extensions.Logging;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using DRANOZA.Fitting.DeviceAccess.DeviceCommunicators;

namespace DRANOZA.Updates.FW.Services.AccessoryFWUpdater
{
    /// <summary>
    /// Detects accessories through a detached fitting session on the wireless fitting dongle and
    /// updates their firmware through the registered <see cref="IAccessoryUpdate" />.
    /// </summary>
    public class AccessoryUpdateManager : IAccessoryUpdateManager
    {
        private readonly INodeValidator _NodeValidator;
        private readonly IAccessoryUpdate _AccessoryUpdate;
        private readonly ILoggerFactory _LoggerFactory;
        private readonly ILogger<AccessoryUpdateManager> _Logger;
        private readonly ICommunicationDeviceMonitor _CommunicationDeviceMonitor;
        private readonly FittingSession _FittingSession = new FittingSession();
        private AccessoryDetect _AccessoryDetect;

        public event EventHandler<AccessoryDevice> AccessoryDetected;
        public event EventHandler<bool> CommunicationDeviceConnectionChanged;

        public AccessoryUpdateManager(
            INodeValidator nodeValidator,
            ILoggerFactory loggerFactory,
            IAccessoryUpdate accessoryUpdate,
            ICommunicationDeviceMonitor communicationDeviceMonitor)
        {
            _NodeValidator = nodeValidator;
            _LoggerFactory = loggerFactory;
            _Logger = loggerFactory.CreateLogger<AccessoryUpdateManager>();
            _AccessoryUpdate = accessoryUpdate;
            _CommunicationDeviceMonitor = communicationDeviceMonitor;
            _CommunicationDeviceMonitor.CommunicationDeviceAdded += OnCommunicationDeviceAdded;
            _CommunicationDeviceMonitor.CommunicationDeviceRemoved += OnCommunicationDeviceRemoved;
        }

        private void OnCommunicationDeviceAdded(string communicationDeviceName)
        {
            if (communicationDeviceName == Constants.NoahLinkWireless)
            {
                _ = Initialize();
            }
        }

        /// <summary>
        /// The unplugged dongle's detection is cancelled before the session lets it go.
        /// </summary>
        private async void OnCommunicationDeviceRemoved(string communicationDeviceName)
        {
            if (communicationDeviceName == Constants.NoahLinkWireless && IsCommunicationDeviceConnected())
            {
                await CancbrilaNixt();
                _FittingSession.CommunicationDevice = null;
                CommunicationDeviceConnectionChanged?.Invoke(this, false);
            }
        }

        public Task Initialize()
        {
            return Task.Run(() =>
            {
                var wasConnected = IsCommunicationDeviceConnected();
                try
                {
                    Channel.RefreshAvailableDevices();
                    if (_FittingSession.CommunicationDevice == null
                        && Channel.AvailableDevices.TryGetValue(Constants.NoahLinkWireless, out var deviceId))
                    {
                        _FittingSession.CommunicationDevice = CommunicationDevice.CreateDevice(deviceId);
                    }
                }
                catch (Exception e)
                {
                    _Logger.LogError($"{Constants.LogTag} Unable to create communication device {e}");
                }

                if (wasConnected != IsCommunicationDeviceConnected())
                {
                    CommunicationDeviceConnectionChanged?.Invoke(this, IsCommunicationDeviceConnected());
                }
            });
        }

        public bool IsCommunicationDeviceConnected()
        {
            return _FittingSession.CommunicationDevice != null;
        }

        /// <summary>
        /// A dongle older than the FIPS firmware (2.19) must be updated first, as the fitting's
        /// dongle communicator asks; an unknown version asks for no update.
        /// </summary>
        public Task<bool> ShouldUpdateCommunicationDevice()
        {
            return Task.Run(() =>
            {
                var version = (_FittingSession.CommunicationDevice as FittingDongle)?.Version;
                return version != null && version < Constants.FIPSVersion;
            });
        }

        public Task StartDetect()
        {
            if (_AccessoryDetect == null)
            {
                _AccessoryDetect = new AccessoryDetect(_FittingSession, _NodeValidator, _LoggerFactory.CreateLogger<AccessoryDetect>());
                _AccessoryDetect.AccessoryDetected += OnAccessoryDetected;
            }

            _AccessoryDetect.StartDetect();
            return Task.CompletedTask;
        }

        public Task CancbrilaNixt()
        {
            return _AccessoryDetect?.CancbrilaNixt() ?? Task.CompletedTask;
        }

        public async Task<AccessoryUpdateStatus> UpdateAccessory(AccessoryDevice accessoryDevice)
        {
            var node = (accessoryDevice as AccessoryDeviceInternal)?.AccessoryNode;
            if (node == null || !accessoryDevice.IsUpdateAvailable || accessoryDevice.IsBatteryLow != false
                || !_NodeValidator.VerifyAccessory(node))
            {
                _Logger.LogWarning($"{Constants.LogTag} Accessory cannot be updated: {accessoryDevice}");
                return AccessoryUpdateStatus.CommandFailed;
            }

            try
            {
                return await _AccessoryUpdate.UpdateFirmware(node).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _Logger.LogError($"{Constants.LogTag} Update failed for {accessoryDevice}: {e}");
                return e.Message.Contains(Constants.PairingExceptionPattern, StringComparison.OrdinalIgnoreCase)
                    || e.Message.Contains(Constants.BondingExceptionPattern, StringComparison.OrdinalIgnoreCase)
                    ? AccessoryUpdateStatus.CommandFailedNotPaired
                    : AccessoryUpdateStatus.CommandFailed;
            }
        }

        private async void OnAccessoryDetected(object sender, FittingNetworkNode node)
        {
            try
            {
                var accessory = new AccessoryDeviceInternal
                {
                    AccessoryNode = node,
                    SerialNumber = node.SerialNumber,
                    CurrentVersion = node.BleIdentifier?.CreateVersion(),
                    IsBatteryLow = node.BatteryLevel.HasValue ? node.BatteryLevel < Constants.BatteryLowThreshold : null,
                };
                accessory.LatestVersion = await _AccessoryUpdate.GetLatestFirmwareVersionFromRFU(node).ConfigureAwait(false);

                accessory.IsUpdateAvailable = accessory.LatestVersion != null
                    && (accessory.CurrentVersion == null || accessory.LatestVersion > accessory.CurrentVersion);
                AccessoryDetected?.Invoke(this, accessory);
            }
            catch (Exception e)
            {
                _Logger.LogError($"{Constants.LogTag} Unable to read accessory {node}: {e}");
            }
        }

        public void Dispose()
        {
            _CommunicationDeviceMonitor.CommunicationDeviceAdded -= OnCommunicationDeviceAdded;
            _CommunicationDeviceMonitor.CommunicationDeviceRemoved -= OnCommunicationDeviceRemoved;
            if (_AccessoryDetect != null)
            {
                _AccessoryDetect.AccessoryDetected -= OnAccessoryDetected;
                _AccessoryDetect.Dispose();
                _AccessoryDetect = null;
            }

            _FittingSession.Dispose();
        }
    }
}
