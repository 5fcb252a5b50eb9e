/*
 * Base class for connection-flow states that show a view. Before the base navigation runs, it
 * makes sure the main connection view is shown in the region that suits the docking mode. External
 * actions carrying "Back" go to OnBackRequested, and any other action performs the state's active
 * transition. The back path first restores fitting data from the host, or drops the session
 * fitting and restores the audiograms. It then either reactivates the fitting session or opens the
 * web shell, clears the technology-level flag and ends the context.
 */
using CyveZo.Fuse2.Connection.Views;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using Prism.Regions;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    public abstract class ConnectionViewState : BaseViewState<IConnectionContext>
    {
        /// <summary>
        /// Handlers shared with every derived state; OnBackRequested uses all four.
        /// </summary>
        protected ISystemStateService SystemStateService { get; }
        protected IFittingAPISessionPropertiesHandler SessionHandler { get; }
        protected IFittingAPIConnectionHandler ConnectionHandler { get; }
        protected IFittingAPIHostHandler HostHandler { get; }

        protected ConnectionViewState(IConnectionContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler) : base(context, logger, regionManager)
        {
            SystemStateService = systemStateService;
            SessionHandler = sessionHandler;
            ConnectionHandler = connectionHandler;
            HostHandler = hostHandler;
        }

        protected override void HandleMainViewNavigation()
        {
            // The "IsSessionDocked" parameter is expected to be present. A docked session hosts
            // the connection view inside MainSystemContent, otherwise it goes into ShellContent.
            bool isSessionDocked = ((bool)Context.Parameters["IsSessionDocked"].GetValueAs<bool>());
            var mainRegion = isSessionDocked ? "MainSystemContent" : "ShellContent";
            // A missing region or an empty active-view list counts as "not shown", so navigation
            // happens. Only the first active view is checked.
            bool hasMainConnectionView = RegionManager.Regions[mainRegion]?.ActiveViews?.FirstOrDefault() is MainConnectionView;

            if (!hasMainConnectionView)
            {
                // Navigating only when the view is absent lets consecutive connection states reuse
                // the view already shown.
                RegionManager.NavigateTo(nameof(MainConnectionView)).In(mainRegion);
            }

            base.HandleMainViewNavigation();
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // The "== true" comparison treats a null parameter collection as a non-back action.
            if (parameters?.Has("Back") == true)
            {
                await OnBackRequested(parameters).ConfigureAwait(false);
            }
            else
            {
                await base.PerformCurrentActiveTransition().ConfigureAwait(false);
            }
        }

        protected virtual async Task OnBackRequested(ParameterCollection parameters)
        {
            // When the technology level was changed from the fitting, the whole host-data step
            // below is skipped. A null collection or a missing key both count as false.
            bool skipHostDataCleaning = Context.Parameters != null && Context.Parameters.Has("TechnologyLevelChangedFromFitting") &&  (bool)Context.Parameters["TechnologyLevelChangedFromFitting"].GetValueAs<bool>();

            // A null collection or a missing key both leave this false, so the fitting session may
            // be reactivated below.
            bool isRequestSmartLauncher = parameters != null && parameters.Has("IsRequestSmartLauncher") && (bool)parameters["IsRequestSmartLauncher"].GetValueAs<bool>();

            EarSide connectedSide = (EarSide)Context.Parameters["ConnectSide"].GetValueAs<EarSide>();

            if (!skipHostDataCleaning)
            {
                // HasFittingData is awaited. When it is false, the session fitting for the side is
                // removed instead of being reloaded.
                var isConnecteable = await HostHandler.HasFittingData;

                if (isConnecteable)
                {
                    // With legacy fitting data nothing is disconnected or reloaded.
                    if (!HostHandler.HasLegacyFittingData)
                    {
                        // The instruments on the connected side are disconnected first, and only
                        // then is the host's fitting data for that side loaded into the session.
                        await ConnectionHandler.DisconnectHearingInstrumentsAsync(connectedSide, true, true);
                        await HostHandler.LoadFittingDataToSession(connectedSide).ConfigureAwait(false);
                    }
                }
                else
                {
                    // ContainsSide lets a side value covering both ears restore both audiograms
                    // after the fitting is removed.
                    await SessionHandler.RemoveFittingForSideAsync(connectedSide, true, true).ConfigureAwait(false);

                    if (connectedSide.ContainsSide(EarSide.Left))
                    {
                        // Restore the persisted audiogram
                        SessionHandler.LeftAudiogram = HostHandler.AudiogramLeft;
                    }

                    if (connectedSide.ContainsSide(EarSide.Right))
                    {
                        // Restore the persisted audiogram
                        SessionHandler.RightAudiogram = HostHandler.AudiogramRight;
                    }
                }
            }

            // The fitting session is reactivated only when all three conditions hold. A
            // smart-launcher request always leads to the web shell.
            if (SystemStateService.IsInFittingSession && SessionHandler.HasValidFittedProduct() && !isRequestSmartLauncher)
            {
                await SystemStateService.ActivateFittingSession();
            }
            else
            {
                // The session is made modifiable again before the shell navigation.
                SessionHandler.CanModifySession = true;
                RegionManager.NavigateTo("MainWebShell").In("ShellContent");
            }

            // The flag is removed so a later back request runs the host-data step again.
            if (Context.Parameters != null && Context.Parameters.Has("TechnologyLevelChangedFromFitting"))
            {
                Context.Parameters.Remove("TechnologyLevelChangedFromFitting");
            }

            // The context is terminated only after navigation or session activation has been
            // requested.
            await Context.RequestTermination();
        }
    }
}
