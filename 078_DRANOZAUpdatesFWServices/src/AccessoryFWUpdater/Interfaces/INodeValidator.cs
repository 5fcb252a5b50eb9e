using System;

using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;

namespace DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Interfaces
{
    /// <summary>
    /// Node validator to verify if the accessory that connected is the accessory that is expected to update FW
    /// </summary>
    public interface INodeValidator : IDisposable
    {
        /// <summary>
        /// Verifies the accessory before upgrade
        /// </summary>
        /// <param name="accessoryNode"><see cref="FittingNetworkNode" /> object</param>
        /// <returns>Returns true when the accessory is verified
        /// Otherwise returns false</returns>
        public bool VerifyAccessory(FittingNetworkNode accessoryNode);
    }
}
