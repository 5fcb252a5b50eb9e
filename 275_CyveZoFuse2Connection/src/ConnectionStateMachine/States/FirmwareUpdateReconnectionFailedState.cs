/*
 * Shows HIFirmwareUpdateReconnectionFailedView and handles two exits. Back ends the connection
 * context and returns to the fitting session or the launch pad. Otherwise, if the context's own
 * parameters contain Reconnect, the context is ended and a RequestConnectionEvent is published
 * through the event aggregator. Other actions are not passed to the base handler, so they cause
 * nothing here.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using Prism.Events;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    public class FirmwareUpdateReconnectionFailedState : ConnectionViewState
    {
        private readonly IConnectionInvoker _ConnectionInvoker;
        /// <summary>
        /// Used only to publish RequestConnectionEvent in the Reconnect branch.
        /// </summary>
        private readonly IEventAggregator _EventAggregator;

        public FirmwareUpdateReconnectionFailedState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
            IRegionManager regionManager, ISystemStateService systemStateService, 
            IFittingAPISessionPropertiesHandler sessionHandler, IConnectionInvoker connectionInvoker, IEventAggregator eventAggregator)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
            _ConnectionInvoker = connectionInvoker;
            _EventAggregator = eventAggregator;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1) { Condition = Transition.Always, State = typeof(FirmwareUpdateSuperState) });
            return transitions;
        }

        protected override string ViewName()
        {
            return "HIFirmwareUpdateReconnectionFailedView";
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            if (parameters?.Has("Back") == true)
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
            else if (Context.Parameters?.Has("Reconnect") == true)
            {
                // Termination is awaited before the event is published, so the connection request
                // is raised only after this context has been asked to end.
                await Context.RequestTermination();
                _EventAggregator.GetEvent<UICommon.RequestConnectionEvent>().Publish();
            }
        }
    }
}
