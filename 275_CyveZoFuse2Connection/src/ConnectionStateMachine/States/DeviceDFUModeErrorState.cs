using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    /// <summary>
    /// State representing the scenario where one of the ears to be used for the fitting is in Device Firmware Update (DFU) mode.
    /// In this case, the user cannot continue fitting, and the system should provide feedback to prompt the user to retry or terminate it all.
    /// </summary>
    public class DeviceDFUModeErrorState : ConnectionViewState
    {
        public DeviceDFUModeErrorState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override System.Collections.Generic.SortedSet<CyveZo.Fuse2.StateMachineCore.Transition> BuildTransitions()
        {
            // No transitions are defined. This state is left only through
            // OnExternalActionPerformed, which ends the session.
            return null;
        }

        protected override string ViewName()
        {
            return "DeviceDFUModeErrorView";
        }

        /// <summary>
        /// Any action from the view ends detection, and the parameters are not read. The base
        /// handler is never called, so no transition is evaluated.
        /// </summary>
        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // Termination is requested before navigation, so the detection session is ended before
            // the user is sent elsewhere.
            await Context.RequestTermination(); // request fitting session to be terminated without moving to side selection/evaluation
            // If a fitting session is open the user returns to it; otherwise the user goes to the
            // launch pad.
            if (SystemStateService.IsInFittingSession)
            {
                await SystemStateService.ActivateFittingSession().ConfigureAwait(false);
            }
            else
            {
                await SystemStateService.RequestLaunchPad().ConfigureAwait(false);
            }
        }
    }
}
