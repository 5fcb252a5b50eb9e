/*
 * Base for states that show a view. Subclasses name the view, and activation navigates the region
 * manager to it in the TeleAudiologyContentRegion region with the base's navigation parameters.
 * Any external action goes to the base before the current active transition runs.
 */
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{  
    public abstract class TeleAudiologyViewState : FuseState<ITeleAudiologyContext>
    {
        public IRegionManager RegionManager { get; }

        protected TeleAudiologyViewState(ITeleAudiologyContext context, ICyveZoLogger logger, IRegionManager regionManager) : base(context, logger)
        {
            RegionManager = regionManager;
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            
            RegionManager.NavigateTo(ViewName()).In("TeleAudiologyContentRegion", GetNavigationParameters());
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            await base.OnExternalActionPerformed(parameters).ConfigureAwait(false);
            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the name of the view to navigate to; it is called on every activation.
        /// </summary>
        protected abstract string ViewName();
    }
}
