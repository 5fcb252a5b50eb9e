/*
 * Routes the fitting stage. An audiogram check comes first and can divert to
 * InvalidAudiogramState, then the initial fit, then ReconfigurationSuperState. On activation the
 * base handling runs before the current transition is performed. The audiogram check stores the
 * affected side under InvalidAudiogramSide for the state it leads to.
 */
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    [Milestone(20)]
    public class FittingSuperState : FuseState<IExpressFitContext>
    {
        /// <summary>
        /// Smallest number of audiogram points asked of the validator for each side.
        /// </summary>
        private const int MinimumPoints = 2;
        private IRegionManager _RegionManager;
        private IFittingAPIConnectionValidation _ConnectionValidator;

        public FittingSuperState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager,
                                  IFittingAPIConnectionValidation connectionValidator) : base(context, logger)
        {
            _RegionManager = regionManager;
            _ConnectionValidator = connectionValidator;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var sortedSet = new SortedSet<Transition>();

            // Invalid audiogram?
            sortedSet.Add(new Transition(1)
            {
                Condition = IsAudiogramInvalid,
                State = typeof(InvalidAudiogramState),
                TrailLog = "Audiogram Invalid"
            });
            // Initial Fit
            sortedSet.Add(new Transition(2)
            {
                Condition = Transition.Always,
                State = typeof(InitialFitState),
                TrailLog = "Initial Fit State"
            });
            // Reconfigure
            sortedSet.Add(new Transition(3)
            {
                Condition = Transition.Always,
                State = typeof(ReconfigurationSuperState),
                TrailLog = "Proceed to Reconfiguration State"
            });
            return sortedSet;
        }

        /// <summary>
        /// The base activation is awaited before the transition so that its handling finishes
        /// first.
        /// </summary>
        protected async override Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        /// <summary>
        /// Sides without a product parameter are excluded from the validator's answer. For example,
        /// if the validator returns Both but only LeftProduct exists, the result is Left, which is
        /// stored and gives true.
        /// </summary>
        private bool IsAudiogramInvalid()
        {
            var invalidAudiogramSide = _ConnectionValidator.GetMissingAudiogramMinimumPointsSide(MinimumPoints);

            invalidAudiogramSide.ExcludeIf(() => !Context.Parameters.Has("LeftProduct"), EarSide.Left);
            invalidAudiogramSide.ExcludeIf(() => !Context.Parameters.Has("RightProduct"), EarSide.Right);

            if (invalidAudiogramSide != EarSide.None)
            {
                Context.Parameters.Add("InvalidAudiogramSide", invalidAudiogramSide);
            }

            return invalidAudiogramSide != EarSide.None;
        }
    }
}
