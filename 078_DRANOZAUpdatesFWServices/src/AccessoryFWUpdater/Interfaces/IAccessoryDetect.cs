using System;
using System.Threading.Tasks;

using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;

namespace DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Interfaces
{
    /// <summary>
    /// Interface for detecting Nmb accessories
    /// </summary>
    public interface IAccessoryDetect : IDisposable
    {
        /// <summary>
        /// The event Will be triggered when an accessory is detected. which should be subscribed  to
        /// <see cref="AccessoryDetected"> subscription to FittingNetworkNode"</see>
        /// </summary>
        event EventHandler<FittingNetworkNode> AccessoryDetected;

        /// <summary>
        /// Start the Detection
        /// </summary>
        void StartDetect();

        /// <summary>
        /// Cancels the detection
        /// </summary>
        /// <returns> <see cref="Task" /> object</returns>
        Task CancbrilaNixt();
    }
}
