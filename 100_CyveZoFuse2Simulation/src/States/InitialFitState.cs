/*
 * Shows the initial fit view during a simulation and chooses where to go next from whether the
 * context carries a SimulationFailed parameter. On success, the only transition leads into
 * FittingSuperState. On failure, the state ends the simulation context and hands control to the
 * launch pad if it is active, otherwise to the fitting session, otherwise to a shutdown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Simulation.States
{
    public class InitialFitState : SimulationViewState
    {
        public InitialFitState(ISimulationContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemStateService, IWebpageActionRequest webpageActionRequest)
            : base(context, logger, regionManager, systemStateService, webpageActionRequest)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1)
            {
                Condition = IsSimulationSuccessful, 
                State = typeof(FittingSuperState)
            });
            return transitions;
        }

        protected override string ViewName() => "InitialFitView";

        /// <summary>
        /// The base call runs first, so a Back request or the guarded transition is handled before
        /// the failure check. The check then runs whichever of those two paths the base took.
        /// </summary>
        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            await base.OnExternalActionPerformed(parameters);

            if (!IsSimulationSuccessful())
            {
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
                    // Reached from neither the launch pad nor a fitting session; the application
                    // shuts down without a save prompt.
                    await SystemStateService.RequestShutDown(showSavePrompt: false);
                }
            }
        }

        /// <summary>
        /// Success means only that the context parameters contain no SimulationFailed entry; the
        /// entry's value is never read.
        /// </summary>
        private bool IsSimulationSuccessful()
        {
            return !Context.Parameters.Has("SimulationFailed");
        }
    }
}
