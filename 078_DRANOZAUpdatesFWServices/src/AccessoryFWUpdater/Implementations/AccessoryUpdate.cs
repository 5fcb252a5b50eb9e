using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Rfu.Service.Client.Interfaces;
using DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Interfaces;
using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Models;
using Microsoft.Extensions.Configuration;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Helpers;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Implementations
{
    /// <summary>
    /// Finds an accessory's latest firmware among the RFU packages ("name.version.rfu") in the
    /// configured RFU folders and writes the newest firmware update package of those folders to it.
    /// </summary>
    public class AccessoryUpdate : IAccessoryUpdate
    {
        private readonly IConfiguration _Configuration;
        private readonly IRfuClientService _RfuClientService;

        public AccessoryUpdate(IConfiguration configuration, IRfuClientService rfuClientService)
        {
            _Configuration = configuration;
            _RfuClientService = rfuClientService;
        }

        public async Task<Version> GetLatestFirmwareVersionFromRFU(FittingNetworkNode accessoryNode)
        {
            // An accessory's advertised name carries its version; a name without one asks from 0.0.0.0.
            var cdiName = new StringVersion(accessoryNode.DeviceName).Version == null ? $"{accessoryNode.DeviceName}.0.0.0.0" : accessoryNode.DeviceName;
            var file = await _RfuClientService.GetProductUpdatePackageAsync(GetRfuFolders(), cdiName).ConfigureAwait(false);
            return file == null ? null : new StringVersion(Path.GetFileNameWithoutExtension(file)).Version;
        }

        public async Task<AccessoryUpdateStatus> UpdateFirmware(FittingNetworkNode accessoryNode)
        {
            GetRfuFolders().ToList().ForEach(FirmwareUpdateHelper.AddUpdateLocation);
            var deviceId = new CommunicationDeviceId(accessoryNode.DeviceName, accessoryNode.SerialNumber, accessoryNode.SerialNumber);
            var package = FirmwareUpdateHelper.GetUpdateInformation(deviceId)
                .Where(p => p.FirmwareUpdateType == FirmwareUpdateType.FirmwareUpdate)
                .OrderByDescending(p => p.Version).FirstOrDefault();
            if (package == null)
            {
                return AccessoryUpdateStatus.CommandFailed;
            }

            var completed = new TaskCompletionSource<Exception>();
            EventHandler<UpdateCompletedEventArgs> onCompleted = (_, e) => completed.TrySetResult(e?.Error);
            FirmwareUpdateHelper.UpdateCompletedHandler += onCompleted;
            try
            {
                FirmwareUpdateHelper.Update(package, deviceId, false, false);
                var error = await completed.Task.ConfigureAwait(false);
                // The manager tells a pairing failure from the others by the error's message.
                return error == null ? AccessoryUpdateStatus.Success : throw error;
            }
            finally
            {
                FirmwareUpdateHelper.UpdateCompletedHandler -= onCompleted;
            }
        }

        /// <summary>
        /// The RFU install and download folders, as the RFU package service reads them.
        /// </summary>
        private IList<string> GetRfuFolders()
        {
            return new[] { "Rfu:InstallFolders", "Rfu:DownloadFolders" }
                .SelectMany(key => _Configuration[key]?.Split(',') ?? Array.Empty<string>())
                .Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
        }

        public void Dispose()
        {
        }
    }
}
