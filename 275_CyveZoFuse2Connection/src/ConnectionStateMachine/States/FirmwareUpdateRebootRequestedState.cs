/*
 * Shows HIFirmwareUpdateRebootRequestedView. Its only transition goes to
 * DeviceDetectionSuperState, not back into FirmwareUpdateSuperState as the other firmware-update
 * screens do. Only a Back action is handled here. Anything else, including a null parameter
 * collection, goes to the base handler.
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
    public class FirmwareUpdateRebootRequestedState : ConnectionViewState
    {
        public FirmwareUpdateRebootRequestedState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
            IRegionManager regionManager, ISystemStateService systemStateService, 
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();
            // The only transition is unconditional and targets DeviceDetectionSuperState.
            transitions.Add(new Transition(1) { Condition = Transition.Always, State = typeof(DeviceDetectionSuperState) });
            return transitions;
        }

        protected override string ViewName()
        {
            return "HIFirmwareUpdateRebootRequestedView";
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            if (parameters?.Has("Back") == true)
            {
                // Unlike the other firmware-update states, Back picks the destination first and
                // ends the connection context last. An active fitting session is reactivated,
                // otherwise the launch pad is requested, and only after that call is termination
                // awaited.
                if (SystemStateService.IsInFittingSession)
                {
                    await SystemStateService.ActivateFittingSession().ConfigureAwait(false);
                }
                else
                {
                    await SystemStateService.RequestLaunchPad().ConfigureAwait(false);
                }
                await Context.RequestTermination();
            }
            else
            {
                await base.OnExternalActionPerformed(parameters).ConfigureAwait(false);
            }
        }
    }
}
