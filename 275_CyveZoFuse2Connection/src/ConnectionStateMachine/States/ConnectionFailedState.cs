/*
 * Shows the connection-failure view and turns the user's response into either a retry or an exit.
 * A retry request removes the failure marker from the shared context parameters and runs the
 * active transition to DeviceDetectionSuperState. Any other response, including a null parameter
 * collection, sends control to the fitting session or the launch pad and then asks the context to
 * terminate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    /// <summary>
    /// Displays message that a connection attempt failed. Proposes to retry the connection attempt.
    /// </summary>
    public class ConnectionFailedState : ConnectionViewState
    {
        public ConnectionFailedState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();

            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(DeviceDetectionSuperState)
            });

            return transitions;
        }

        protected override string ViewName()
        {
            return "ConnectionFailedView";
        }

        protected async override Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // The null-conditional with ?? false sends a missing parameter collection down the
            // exit path rather than the retry path.
            if (parameters?.Has("RetryRequested") ?? false)
            {
                // Removed before the transition runs, so the state reached by the retry no longer
                // finds the ConnectionFailed marker in Context.Parameters.
                Context.Parameters.RemoveThese("ConnectionFailed");

                await PerformCurrentActiveTransition().ConfigureAwait(false);
            }
            else
            {
                // Whether a valid fitted product exists decides the destination: with one, the
                // fitting session is activated; without one, the launch pad is requested.
                if (SessionHandler.HasValidFittedProduct())
                {
                    await SystemStateService.ActivateFittingSession().ConfigureAwait(false);
                }
                else
                {
                    await SystemStateService.RequestLaunchPad();
                }

                // Termination is requested only after the destination request has been awaited.
                await Context.RequestTermination();
            }
        }
    }
}
