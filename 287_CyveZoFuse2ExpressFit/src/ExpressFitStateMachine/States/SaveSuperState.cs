/*
 * A super state with milestone 80 that leads to saving and then to completion. On activation it
 * awaits the base activation and then performs the active transition. Both transitions use
 * Transition.Always, so the choice between SaveState and ExpressFitCompletedState is not made by
 * any condition here. It depends on how the base class selects the current active transition.
 */
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    [Milestone(80)]
    public class SaveSuperState:FuseState<IExpressFitContext>
    {
        private IRegionManager _RegionManager;
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;

        public SaveSuperState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, IFittingAPIConnectionValidation connectionValidator) : base(context, logger)
        {
            _RegionManager = regionManager;
            _ConnectionValidator = connectionValidator;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1) { Condition = Transition.Always, State = typeof(SaveState), TrailLog="Proceed to Save" },
                new Transition(2) { Condition = Transition.Always, State = typeof(ExpressFitCompletedState), TrailLog = "ExpressFit completed" },
            };
        }
        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            await base.PerformCurrentActiveTransition().ConfigureAwait(false);
        }
    }
}
