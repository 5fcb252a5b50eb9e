/*
 * Shows the invalid audiogram view and moves to the fitting super state on a normal action. An
 * action carrying an Exit key shuts the system down instead, and other actions use the base
 * back-or-transition handling. OnBackRequested first removes the fitting for an ear side that
 * lacks enough audiogram points. It then returns to the fitting session or the launch pad if
 * either is active and a valid fitted product remains, and otherwise shuts down.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Prism;
using Prism.Regions;

using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ExpressFit.Views;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class InvalidAudiogramState : ExpressFitViewState
    {
        /// <summary>
        /// Threshold handed to the connection validator: a side with fewer points than this counts
        /// as missing.
        /// </summary>
        private const int Minimum_Audiogram_Points = 2;

        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private IFittingAPIConnectionValidation _ConnectionValidator;
        private ISystemStateService _SystemStateService;

        // Constructors
        public InvalidAudiogramState(
            IExpressFitContext context,
            ICyveZoLogger logger,
            IRegionManager regionManager,
            ISystemStateService systemStateService,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIConnectionValidation connectionValidator,
            ISyneNia navigation)
            : base(context, logger, regionManager, navigation)
        {
            _SystemStateService = systemStateService;
            _SessionHandler = sessionHandler;
            _ConnectionValidator = connectionValidator;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            SortedSet<Transition> result = new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(FittingSuperState),
                    TrailLog = "Go to Fitting Super State",
                }
            };
            return result;
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // Only the presence of the Exit key is checked, not its value. A null collection
            // counts as no Exit.
            if (parameters?.Has("Exit") ?? false)
                await _SystemStateService.RequestShutDown(false, true).ConfigureAwait(false);
            else
                await base.OnExternalActionPerformed(parameters).ConfigureAwait(false);
        }

        protected async Task OnBackRequested(ParameterCollection parameters)
        {
            // The invalid side is removed before HasValidFittedProduct is checked, so that check
            // sees the session without it.
            await ClearSessionForInvalidAudiogramSide().ConfigureAwait(false);
            // The fitting session wins when both flags are set. In a session whose only product
            // was just removed, both branches fail and control reaches shutdown.
            if (_SystemStateService.IsInFittingSession && _SessionHandler.HasValidFittedProduct())
                await _SystemStateService.ActivateFittingSession().ConfigureAwait(false);
            else if (_SystemStateService.IsInLaunchPad && _SessionHandler.HasValidFittedProduct())
                await _SystemStateService.RequestLaunchPad().ConfigureAwait(false);
            else
                await _SystemStateService.RequestShutDown(false, true).ConfigureAwait(false);
        }

        protected override string ViewName() => "InvalidAudiogramView";
        private Task ClearSessionForInvalidAudiogramSide()
        {
            // Starts as a completed task, so callers can still await the result when no side is
            // invalid and nothing is removed.
            Task resultTask = Task.CompletedTask;
            // EarSide.None means no side is missing points, and nothing is removed.
            EarSide invalidSide = _ConnectionValidator.GetMissingAudiogramMinimumPointsSide(Minimum_Audiogram_Points);
            if (invalidSide != EarSide.None)
                resultTask = _SessionHandler.RemoveFittingForSideAsync(invalidSide, true, true, true);
            return resultTask;
        }
    }
}
