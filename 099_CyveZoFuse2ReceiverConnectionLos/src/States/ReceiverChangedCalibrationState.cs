/*
 * Shows the calibration view after a receiver change and treats any external action as the end of
 * this flow, without looking at the action's parameters. After requesting termination, it reads
 * from the context which ear side a replacement was requested for. With no side, it either
 * activates the fitting session or opens in-situ preparation, depending on whether an audiogram
 * exists. With a side, it starts a new connection through the connection invoker.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ReceiverConnectionLost.States
{
    public class ReceiverChangedCalibrationState : BaseViewState<IReceiverConnectionLostContext>
    {
        private readonly ISystemStateService                _SystemStateService;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IConnectionInvoker                  _ConnectionInvoker;
        private readonly IRegionManager                      _RegionManager;

        public ReceiverChangedCalibrationState(
            IReceiverConnectionLostContext       context,
            ICyveZoLogger                       logger,
            IRegionManager                       regionManager,
            IFittingAPISessionPropertiesHandler  sessionHandler,
            ISystemStateService                  systemStateService,
            IConnectionInvoker connectionInvoker) : base(context, logger, regionManager)
        {
            _SystemStateService = systemStateService;
            _SessionHandler     = sessionHandler;
            _ConnectionInvoker  = connectionInvoker;
            _RegionManager      = regionManager;
        }

        /// <summary>
        /// Returns null instead of a set, so this state declares no transitions of its own.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions() => null;
        protected override string ViewName() => "DFSCalibrationView";

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            await Context.RequestTermination();

            // A missing "ReplaceRequestedSide" entry yields default(EarSide) through the
            // null-coalescing fallback.
            var side = Context.Parameters["ReplaceRequestedSide"]?.GetValueAs<EarSide>() ?? default;
            if (side == EarSide.None)
            {
                if (_SessionHandler.HasAnyAudiogram)
                {
                    await _SystemStateService.ActivateFittingSession().ConfigureAwait(false);
                }
                else
                {
                    // This call follows an await without ConfigureAwait(false), so it resumes on
                    // whatever synchronization context was captured when the handler started.
                    _RegionManager.NavigateTo("InSituMainPreparationView")
                                  .In("ShellContent")
                                  .ThenTo("InSituPrepInstrumentView")
                                  .In("PreparationRegion");
                }
            }
            else
            {
                // The untyped result of BeginConnection is cast to Task<object> so it can be
                // awaited; its value is discarded.
                await ((Task<object>)_ConnectionInvoker.BeginConnection()).ConfigureAwait(false);
            }
        }
    }
}
