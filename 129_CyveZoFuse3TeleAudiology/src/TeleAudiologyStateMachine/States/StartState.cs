/*
 * On activation it requests termination of the context. Unless a device reboot was flagged, it
 * also returns the main content regions to the fitting page. It defines no transitions, and its
 * view is StartView.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using Prism.Regions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    public class StartState : TeleAudiologyViewState
    {
        public StartState(ITeleAudiologyContext context, ICyveZoLogger logger, IRegionManager regionManager)
            : base(context, logger, regionManager)
        {
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            // Read before awaiting RequestTermination, so the navigation decision uses the
            // parameters as they were on entry.
            var isRebootDevices = Context.Parameters.Has("IsRebootDevices");
            await Context.RequestTermination();

            if (!isRebootDevices)
            {
                RegionManager
                    .NavigateTo("MainSystemContentView")
                    .In("MainSystemContent")
                    .ThenTo("FittingPage")
                    .In("MainContent");
            }
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // Returns null rather than an empty set, so this state has no outgoing transitions.
            return null;
        }

        protected override string ViewName() => "StartView";
    }
}
