/*
 * Final state of the connection workflow: it shows ConnectionCompletedView, and on activation it
 * ends the connection context. It then either opens the in-situ preparation screens or hands
 * control to the fitting session. The connection handler is kept in its own field so that
 * activation can ask whether any receiver status changed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    public class ConnectionCompletedState : ConnectionViewState
    {
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        public ConnectionCompletedState(IConnectionContext context, ICyveZoLogger logger,
            IRegionManager regionManager, ISystemStateService systemStateService,
            IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
            _ConnectionHandler = connectionHandler;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // Returns null instead of a transition set, so this state declares no way onward
            // within the machine.
            return null;
        }

        protected override string ViewName()
        {
            return "ConnectionCompletedView";
        }

        protected override async Task HandleStateActivation()
        {
            CyveZoLogger.Instance.Log("Workflow:: Mute toggled on Connection completed", Category.Info);
            // Termination is awaited before either branch runs, so both destinations are reached
            // only after the context has been asked to end.
            await Context.RequestTermination();
            // In-situ is launched only when the context parameters carry InsituRequested and no
            // receiver status changed. If either check fails, the fitting session is activated
            // instead.
            if (Context.Parameters.Has("InsituRequested") && !_ConnectionHandler.AnyReceiversStatusChanged())
            {
                LaunchInsitu();
            }
            else
            {
                await SystemStateService.ActivateFittingSession().ConfigureAwait(false); 
            }
        }

        private void LaunchInsitu()
        {
            // Navigate to the InsituMainPreparation
            RegionManager.DeactivateCurrentViewInRegion("PatientMainContent");

            // The chain loads InSituMainPreparationView into ShellContent first, then
            // InSituPrepInstrumentView into PreparationRegion, passing IsFromConnection = true to
            // the second view.
            RegionManager.NavigateTo("InSituMainPreparationView")
                .In("ShellContent")
                .ThenTo("InSituPrepInstrumentView")
                .In("PreparationRegion", new NavigationParameters { { "IsFromConnection", true } });
        }
    }
}
