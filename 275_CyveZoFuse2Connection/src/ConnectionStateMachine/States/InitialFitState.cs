using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    /// <summary>
    /// Let the user decide if the product should be read or now or later.If no backing session can be found on setup device the user is
    /// forced to take one.Otherwise the user can also decide to continue with a new set of fitting data. This is called a Initial fit.
    /// </summary>
    public class InitialFitState : ConnectionViewState
    {
        public InitialFitState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        /// <summary>
        /// The transition runs only when simulation did not fail; otherwise no transition applies
        /// and the handler below leaves the wizard.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();

            transitions.Add(new Transition(1)
            {
                Condition = IsSimulationSuccessful,
                State = typeof(SessionInitializationSuperState)
            });

            return transitions;
        }

        protected override string ViewName()
        {
            return "InitialFitView";
        }

        protected async override Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // The base runs first so a successful simulation can transition before the failure
            // check.
            await base.OnExternalActionPerformed(parameters);

            if (!IsSimulationSuccessful())
            {
                // Termination is requested before the destination screen is activated, the reverse
                // of the connection failed state.
                await Context.RequestTermination();

                if (SystemStateService.IsInLaunchPad)
                {
                    await SystemStateService.RequestLaunchPad();
                }
                else if (SystemStateService.IsInFittingSession)
                {
                    await SystemStateService.ActivateFittingSession();
                }
                else
                {
                    // Shutdown is the fallback when neither the launch pad nor a fitting session
                    // is active.
                    await SystemStateService.RequestShutDown(false, true);
                }
            }
        }

        /// <summary>
        /// Success means only that the failure flag is missing, so if simulation never ran this
        /// still returns true.
        /// </summary>
        private bool IsSimulationSuccessful()
        {
            return !Context.Parameters.Has("SimulationFailed");
        }
    }
}
