using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;

namespace CyveZo.Fuse2.HIFirmwareUpdate
{
    /// <seealso cref="CyveZo.Fuse2.StateMachineCore.IFuseContext" />
    public interface IHIFirmwareUpdateContext : IFuseContext, IDisposable
    {
        /// <summary>
        /// Initiates the firmware application.
        /// </summary>
        Task InitiateHIFirmwareUpdate();

        /// <summary>
        /// Sets the actual previous transition.
        /// </summary>
        void EnablePreviousTransition();
    }
}
