/*
 * Shows HIFirmwareUpdateAvailableView and lets the user leave the firmware-update flow. Its only
 * transition goes to FirmwareUpdateSuperState, but OnExternalActionPerformed intercepts two
 * actions, Back and FirmwareUpdateSimulate. Both end the connection context and then hand control
 * to the fitting session or the launch pad. Every other action reaches the base handler.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    public class FirmwareUpdateAvailableState : ConnectionViewState
    {
        public FirmwareUpdateAvailableState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler,IFittingAPIHostHandler hostHandler, 
            IRegionManager regionManager, ISystemStateService systemStateService, 
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1) { Condition = Transition.Always, State = typeof(FirmwareUpdateSuperState) });
            return transitions;
        }

        protected override string ViewName()
        {
            return "HIFirmwareUpdateAvailableView";
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // The null-conditional call plus == true treats a null parameter collection as no Back
            // request. A null collection therefore fails both checks and falls through to the base
            // handler.
            if (parameters?.Has("Back") == true)
            {
                await Context.RequestTermination();
                // After termination, the destination depends on the system state: an open fitting
                // session is reactivated, otherwise the launch pad is requested.
                if (SystemStateService.IsInFittingSession)
                {
                    await SystemStateService.ActivateFittingSession().ConfigureAwait(false);
                }
                else
                {
                    await SystemStateService.RequestLaunchPad().ConfigureAwait(false);
                }
            }
            else if (parameters?.Has("FirmwareUpdateSimulate") == true)
            {
                // FirmwareUpdateSimulate skips the session check and always activates the fitting
                // session.
                await Context.RequestTermination();
                await SystemStateService.ActivateFittingSession().ConfigureAwait(false);
            }
            else
            {
                await base.OnExternalActionPerformed(parameters).ConfigureAwait(false);
            }
        }
    }
}
