/*
 * Handles an audiogram that fails the connection validator's minimum-point check. The user can
 * continue to ClientDataEvaluationSuperState, exit, or go back. Going back first removes the
 * fitting for the side the validator reports. It then routes to the fitting session, the launch
 * pad or shutdown, depending on the system state and on whether a valid fitted product remains,
 * and finally asks the context to terminate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    public class InvalidAudiogramState : ConnectionViewState
    {
        /// <summary>
        /// These fields hold the same service instances that are also passed to the base
        /// constructor.
        /// </summary>
        private ISystemStateService _SystemStateService;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;
        /// <summary>
        /// The threshold handed to GetMissingAudiogramMinimumPointsSide. Changing it changes which
        /// side, if any, is cleared on Back.
        /// </summary>
        private const int Minimum_Audiogram_Points = 2;


        public InvalidAudiogramState(IConnectionContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPIConnectionValidation connectionValidator, IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
            _SystemStateService = systemStateService;
            _SessionHandler = sessionHandler;
            _ConnectionValidator = connectionValidator;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitionIndex = 0;

            var transitions = new SortedSet<Transition>();

            transitions.Add(new Transition(transitionIndex++)
            {
                Condition = Transition.Always,
                State = typeof(ClientDataEvaluationSuperState),
                TrailLog = "Insitu requested"
            });

            return transitions;
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // Exit requests a shutdown and skips the base handler entirely. A null collection or
            // any other action goes to the base handler.
            if (parameters?.Has("Exit") ?? false)
            {
                await _SystemStateService.RequestShutDown(false, true).ConfigureAwait(false);
            }
            else
            {
                await base.OnExternalActionPerformed(parameters).ConfigureAwait(false);
            }
        }

        protected override async Task OnBackRequested(ParameterCollection parameters)
        {
            // Runs first so that the HasValidFittedProduct checks below see the session after the
            // reported side's fitting has been removed.
            await ClearSessionForInvalidAudiogramSide().ConfigureAwait(false);

            // Both routing branches require a valid fitted product. Without one, shutdown is
            // requested even inside a fitting session or the launch pad.
            if (_SystemStateService.IsInFittingSession && _SessionHandler.HasValidFittedProduct())
            {
                await _SystemStateService.ActivateFittingSession().ConfigureAwait(false);
            }
            else if (_SystemStateService.IsInLaunchPad && _SessionHandler.HasValidFittedProduct())
            {
                await _SystemStateService.RequestLaunchPad().ConfigureAwait(false);
            }
            else
            {
                await _SystemStateService.RequestShutDown(false, true).ConfigureAwait(false);
            }

            // Termination is requested on every branch, after the routing call has completed.
            await Context.RequestTermination();
        }

        protected override string ViewName()
        {
            return "InvalidAudiogramView";
        }

        private Task ClearSessionForInvalidAudiogramSide()
        {
            // Starting from a completed task lets the caller await the result even when no side
            // needs clearing.
            var task = Task.CompletedTask;

            var invalidAudiogramSide = _ConnectionValidator.GetMissingAudiogramMinimumPointsSide(Minimum_Audiogram_Points);

            // EarSide.None means the validator reported no side, so the session is left untouched.
            if (invalidAudiogramSide != EarSide.None)
            {
                // Removal also clears the host time stamp and the loaded product, so the fitting for
                // that side cannot be recovered from this session.
                task = _SessionHandler.RemoveFittingForSideAsync(invalidAudiogramSide);
            }

            return task;
        }


        private bool WasActivatedFromConnectedInstrumentValidation()
        {
            return Context.Parameters.Has("AudiogramMismatchSide");
        }

        private bool WasActivatedFromClientEvaluation()
        {
            return !Context.Parameters.Has("AudiogramMismatchSide");
        }

        private bool IsSimulating()
        {
            return Context.Parameters.Has("Simulate");
        }
    }
}
