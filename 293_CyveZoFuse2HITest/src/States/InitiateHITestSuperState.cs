/*
 * Entry super state of the HITest flow. On activation it first completes the base activation and
 * then shows the HITestMainViewName view in the ShellContent region, passing the parameters from
 * GetNavigationParameters. It then hands control to its single transition, which always leads to
 * StartSuperState.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.HITest.States
{
    [Milestone(100)]
    public class InitiateHITestSuperState : FuseState<IHITestContext>
    {
        private readonly IRegionManager _RegionManager;
        private IFittingAPIConnectionHandler _ConnectionHandler;

        public InitiateHITestSuperState(IHITestContext context, ICyveZoLogger logger, IRegionManager regionManager, IFittingAPIConnectionHandler connectionHandler)
           : base(context, logger)
        {
            _RegionManager = regionManager;
            _ConnectionHandler = connectionHandler;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(StartSuperState),
                    TrailLog = $"Going to {nameof(StartSuperState)}",
                },
            };
        }

        /// <summary>
        /// Order matters here: base activation finishes before navigation, and the transition runs
        /// only after the navigation call returns, so StartSuperState begins with the main view
        /// already requested.
        /// </summary>
        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            _RegionManager
                .NavigateTo(Constants.HITestMainViewName)
                .In(RegionNames.ShellContent, GetNavigationParameters());

            await base.PerformCurrentActiveTransition().ConfigureAwait(false);
        }
    }
}
