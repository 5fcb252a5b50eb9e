/*
 * A super state that chooses between in-situ audiometry and skipping ahead to saving. After the
 * base activation it performs the active transition. The in-situ branch needs both conditions: the
 * fit must not have come from in-situ, and the preparation handler must report a valid connection
 * state.
 */
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    [Milestone(70)]
    public class InsituAudiometrySuperState:FuseState<IExpressFitContext>
    {
        private IRegionManager _RegionManager;
        private readonly IFittingAPIInSituPreparationHandler _InSituPreparationHandler;

        public InsituAudiometrySuperState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager,
                                          IFittingAPIInSituPreparationHandler inSituPreparationHandler) : base(context, logger)
        {
            _RegionManager = regionManager;
            _InSituPreparationHandler = inSituPreparationHandler;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1) { Condition = IsInsituSupported, State = typeof(InsituAudiometryState) },
                new Transition(2) { Condition = Transition.Always, State = typeof(SaveSuperState), TrailLog = "Proceed to Save State" }
            };
        }
        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            await base.PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        /// <summary>
        /// Short-circuits: if IsAutoFitFromInsitu is true, the handler is never asked. For example,
        /// flag false and handler true gives true, while flag true gives false and leaves only the
        /// Always transition to SaveSuperState.
        /// </summary>
        private bool IsInsituSupported()
        {
            return !IsAutoFitFromInsitu() && _InSituPreparationHandler.IsConnectionStateValidForInSitu();
        }

        private bool IsAutoFitFromInsitu()
        {
            // Reads the parameter by its literal key, which must match
            // ExpressFitParameter.IsAutoFitFromInsitu, and converts it to bool.
            return Context.Parameters["IsAutoFitFromInsitu"].GetValueAs<bool>(); 
        }
    }
}
