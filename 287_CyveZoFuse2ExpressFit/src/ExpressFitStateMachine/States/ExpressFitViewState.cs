/*
 * Base for ExpressFit view states. On entry it puts the ExpressFit main view into the shell
 * content region if that view isn't already showing, then navigates the subclass's view into its
 * region. An external action carrying Back set to true disables the subclass's navigation item and
 * asks the context to go back. Any other action runs the current active transition.
 */
using System.Linq;
using System.Threading.Tasks;

using Prism;
using Prism.Regions;

using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.ExpressFit.Common;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.ExpressFit.Views;
using System;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public abstract class ExpressFitViewState : BaseViewState<IExpressFitContext>
    {
        private ISyneNia _Navigation;
        private bool _IsBackRequested;

        protected ExpressFitViewState(IExpressFitContext context, Fuse3.Logging.Interfaces.ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation)
        : base(context, logger, regionManager)
        {
            _Navigation = navigation;
        }

        protected override void HandleMainViewNavigation()
        {
            // Navigating the main view only when it isn't already the first active view stops it
            // being reloaded for each child state. Null active views count as not present.
            if (!(RegionManager.Regions["ShellContent"]?.ActiveViews?.FirstOrDefault() is ExpressFitMainView))
                RegionManager.NavigateTo("ExpressFitMainView").In("ShellContent", GetNavigationParameters());
            RegionManager.NavigateTo(ViewName()).In(RegionName(), GetNavigationParameters());
        }

        protected virtual string RegionName() => ExpressFitRegionNames.ExpressFitContent;

        /// <summary>
        /// The default of null means a back request disables no navigation item.
        /// </summary>
        protected virtual string NavigationId() => null;

        protected bool IsBackRequested() => _IsBackRequested;

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // A null collection or a missing Back entry gives false, so only an explicit true
            // takes the back path. The value is kept for IsBackRequested.
            _IsBackRequested = parameters?["Back"]?.GetValueAs<bool>() ?? false;
            if (_IsBackRequested)
            {
                var navigationId = NavigationId();
                if (!string.IsNullOrEmpty(navigationId))
                    _Navigation.GetNavigationItem(navigationId).IsEnabled = false;
                await Context.GoBack().ConfigureAwait(false);
            }
            else
                await PerformCurrentActiveTransition().ConfigureAwait(false);
        }
    }
}
