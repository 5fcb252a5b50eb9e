/*
 * Entry state of the firmware update flow. On activation it completes the base activation, shows
 * HIFirmwareUpdateMainView in the ShellContent region with the parameters from
 * GetNavigationParameters, and then performs its single transition, which always leads to
 * HIFirmwareUpdateSuperState.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

namespace CyveZo.Fuse2.HIFirmwareUpdate.States
{
    [Milestone(100)]
    public class InitiateHIFirmwareUpdateSuperState : FuseState<IHIFirmwareUpdateContext>
    {
        private readonly IRegionManager _RegionManager;
        private IFittingAPIConnectionHandler _ConnectionHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="InitiateHIFirmwareUpdateSuperState" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="logger">The logger.</param>
        public InitiateHIFirmwareUpdateSuperState(IHIFirmwareUpdateContext context, ICyveZoLogger logger, IRegionManager regionManager, IFittingAPIConnectionHandler connectionHandler) : base(context, logger)
        {
            _RegionManager = regionManager;
            _ConnectionHandler = connectionHandler;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {

            var result = new SortedSet<Transition>
            {
                new Transition(1)
                {
                    // There is no condition to test: every activation of this state moves on to
                    // HIFirmwareUpdateSuperState.
                    Condition = Transition.Always,
                    State = typeof(HIFirmwareUpdateSuperState),
                    TrailLog = "Going to Hi Firmware Update SuperState"
                }
            };

            return result;
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            // The main view is navigated to after the base activation and before the transition,
            // so the super state's checks run with the shell view already requested.
            _RegionManager.NavigateTo("HIFirmwareUpdateMainView").In("ShellContent", GetNavigationParameters());
            await base.PerformCurrentActiveTransition().ConfigureAwait(false);
        }

    }
}
