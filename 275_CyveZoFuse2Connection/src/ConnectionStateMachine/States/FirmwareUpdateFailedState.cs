/*
 * Shows HIFirmwareUpdateFailedView and offers two exits from the update flow, both of which end
 * the connection context first. Back then returns to the fitting session if one is active, or to
 * the launch pad if not. A skip request always activates the fitting session. Other actions are
 * passed to the base handler, and the transition table points to FirmwareUpdateSuperState.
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
    public class FirmwareUpdateFailedState : ConnectionViewState
    {
        public FirmwareUpdateFailedState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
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
            return "HIFirmwareUpdateFailedView";
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // Parameters is dereferenced without a null check, so this handler needs a non-null
            // collection; a null one throws before any branch is chosen.
            if (parameters.Has("Back"))
            {
                await Context.RequestTermination();
                if (SystemStateService.IsInFittingSession)
                {
                    await SystemStateService.ActivateFittingSession().ConfigureAwait(false);
                }
                else
                {
                    await SystemStateService.RequestLaunchPad().ConfigureAwait(false);
                }
            }
            else if (parameters.Has("FirmwareUpdateSkipRequested"))
            {
                // Termination is awaited before the fitting session is activated, the same order
                // the Back branch uses.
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
