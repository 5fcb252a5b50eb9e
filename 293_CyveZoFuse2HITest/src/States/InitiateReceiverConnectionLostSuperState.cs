/*
 * Entry state used when the receiver connection is lost. It shows the HITest main view, choosing
 * the region from the session state, and then always moves on to ReceiverReconnectSuperState for
 * re-evaluation. The region comes from GetRegionName, which reads the session handler's
 * IsTAInSession flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.HITest.States
{
    [Milestone(0)]
    public class InitiateReceiverConnectionLostSuperState : FuseState<IHITestContext>
    {
        private IRegionManager _RegionManager;
        private IFittingAPISessionPropertiesHandler _SessionHandler;

        public InitiateReceiverConnectionLostSuperState(IHITestContext context, ICyveZoLogger logger, IRegionManager regionManager, IFittingAPISessionPropertiesHandler sessionHandler)
           : base(context, logger)
        {
            _RegionManager = regionManager;
            _SessionHandler = sessionHandler;
        }


        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(ReceiverReconnectSuperState),
                    TrailLog = $"Transition to Receiver Evaluation SuperState",
                },
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            // No navigation parameters are passed here, unlike InitiateHITestSuperState, which
            // passes GetNavigationParameters.
            _RegionManager
                .NavigateTo(Constants.HITestMainViewName)
                .In(GetRegionName());

            await base.PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        /// <summary>
        /// Picks MainSystemContent only when IsTAInSession is true. A null session handler or a
        /// false value falls back to ShellContent, the region InitiateHITestSuperState uses.
        /// </summary>
        private string GetRegionName()
        {
            return (_SessionHandler?.IsTAInSession == true) ? RegionNames.MainSystemContent : RegionNames.ShellContent;
        }        
    }
}
