using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;

namespace CyveZo.Fuse2.StatemachinePresentation.States
{
    /// <summary>
    /// base abstract state that contains all common code for regioned views.
    /// </summary>
    public abstract class BaseViewState<TContext> : FuseState<TContext> where TContext : IFuseContext
    {
        /// <summary>
        /// concrete states implement this method to specify the name of the view that will be navigated into the main region.
        /// </summary>
        /// <returns>name of the main view that is to be navigated</returns>
        protected abstract string ViewName();

        protected IRegionManager RegionManager { get; }

        /// <summary>
        /// this is the base constructor for all concrete implementation of regioned (i.e. main) view states.
        /// </summary>
        protected BaseViewState(TContext context, ICyveZoLogger logger, IRegionManager regionManager)
            : base(context, logger)
        {
            RegionManager = regionManager;
        }

        /// <summary>
        /// default implementation of HandleStateActivation(). Will perform the following steps in this order:<br/>
        /// 1. base HandleStateActivation()<br/>
        /// 2. HandleMainViewNavigation() <br/>
        /// Note that this method is intended to be used by concrete implementations and should not be overridden.
        /// </summary>
        protected override async Task HandleStateActivation()
        {
            // The base activation must finish before navigating, so the main view sees a fully
            // activated state and context parameters.
            await base.HandleStateActivation().ConfigureAwait(continueOnCapturedContext: false);
            HandleMainViewNavigation();
        }
        
        /// <summary>
        /// default implementation of HandleMainViewNavigation().<br/>
        /// Specify the correct main region first in Parameters (i.e. by setting Parameters["MainRegionName"])
        /// </summary>
        protected virtual void HandleMainViewNavigation()
        {
            // Throws or fails if Context.Parameters lacks "MainRegionName"; that entry must be set
            // before activation reaches this point.
            RegionManager.NavigateTo(ViewName()).In(Context.Parameters["MainRegionName"].GetValueAs<string>(), GetNavigationParameters());
        }
                
        /// <summary>
        /// Any external action simply advances along the currently active transition; the passed
        /// parameters are ignored here.
        /// </summary>
        protected override Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            return PerformCurrentActiveTransition();
        }
    }
}
