using System;
using System.Threading.Tasks;

using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Models;

using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;

namespace DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Interfaces
{
    /// <summary>
    /// The interface required for updating accessory firmware
    /// </summary>
    public interface IAccessoryUpdate : IDisposable
    {
        /// <summary>
        /// Updates accessory latest firmware based on accessory type
        /// </summary>
        /// <param name="accessoryNode"><see cref="FittingNetworkNode" /> object</param>
        /// <returns><see cref="AccessoryUpdateStatus" /> object</returns>
        Task<AccessoryUpdateStatus> UpdateFirmware(FittingNetworkNode accessoryNode);

        /// <summary>
        /// Gets latest FW for selected accessory from RFU
        /// </summary>
        /// <param name="accessoryNode">The selected accessoryNode to return the latest firmware version for.</param>
        /// <returns><see cref="Version" /> object
        /// representing available firmware version on RFU/>
        /// </returns>
        Task<Version> GetLatestFirmwareVersionFromRFU(FittingNetworkNode accessoryNode);
    }
}
