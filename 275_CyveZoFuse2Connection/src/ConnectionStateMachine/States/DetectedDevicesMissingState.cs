using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    /// <summary>
    /// State representing the scenario where a device from the fitting session was not detected.
    /// The user can retry the detection, remove the missing side from the fitting, or continue with the detected devices.
    /// </summary>
    public class DetectedDevicesMissingState : ConnectionViewState
    {
        /// <summary>
        /// Reassigned on each non-simulate action. The simulate path leaves it untouched because it
        /// ends the session instead of transitioning.
        /// </summary>
        private bool _IsRetryRequested;

        public DetectedDevicesMissingState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override System.Collections.Generic.SortedSet<CyveZo.Fuse2.StateMachineCore.Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    // Takes priority over the Always fallback. Both the "remove from fitting" and
                    // "continue" choices fall through to device evaluation.
                    Condition = () => _IsRetryRequested,
                    State = typeof(DeviceDetectionSuperState),
                    TrailLog = "Retry Detection"
                },

                new Transition(2)
                {
                    Condition = Transition.Always,
                    State = typeof(DeviceEvaluationSuperState),
                    TrailLog = "Return to Device Evaluation"
                }
            };
        }
        /// <summary>
        /// Handler for the external actions (signals) from the local view.
        /// The input parameter must indicate which action has been triggered from the UI, which can then be used to determine
        /// which direction of transition leaving the state should be taken.
        /// </summary>
        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {

            // If a binaural mode was previously requested, but the only a single device was detected, handle that first (SimulateSide)
            // because it is the most specific action, and should override the "RemoveFromFittingRequested" action.
            // Otherwise, if the user requested to remove the unassigned device from fitting, we do that.
            if ((parameters?["SimulateSide"]?.GetValueAs<EarSide>() ?? default).IsBinaural())
            {
                // The base handler is not called on this path, so no transition is taken.
                // HandleSimulateBinaural navigates away and terminates the session itself.
                await HandleSimulateBinaural().ConfigureAwait(false); 
            }
            else
            {
                // A null collection or a missing key gives false, so a previous retry request is
                // cleared.
                _IsRetryRequested = parameters?.Has("RetryRequested") ?? false;

                // A missing key, a null collection or a null entry all give the default EarSide,
                // which means nothing is removed.
                var side = parameters?["RemoveFromFittingRequested"]?.GetValueAs<EarSide>() ?? default;
                if (side != default(EarSide))
                {
                    // Any non-default side other than EarSide.Left selects the right-side keys.
                    string unAssignedkey = (side == EarSide.Left) ? "LeftProduct" : "RightProduct"; // Key for the product to be removed from fitting 
                    string detectionKey = (side == EarSide.Left) ? "LeftDeviceInformation" : "RightDeviceInformation";

                    //Resetting the selection context
                    parameters.Add(unAssignedkey, null);
                    // Both entries are set to null so the removed side's product and detection
                    // data are cleared for the next stage. The collection is known to be non-null
                    // here because a null collection would have produced the default side.
                    parameters.Add(detectionKey, null);
                }

                // Runs after the keys are added, so the base handler receives the cleared entries.
                await base.OnExternalActionPerformed(parameters).ConfigureAwait(false);

            }
        }

        /// <summary>
        /// Handles the simulation command, where a binaural mode is requested. Returns to the fitting session if a valid
        /// fitted product exists, otherwise to the launch pad, and terminates the current detection session.
        /// </summary>
        private async Task HandleSimulateBinaural()
        {
            
            // The destination is chosen before terminating. With a valid fitted product the user
            // returns to the fitting session; otherwise the user goes to the launch pad.
            if (SessionHandler.HasValidFittedProduct())
            {
                await SystemStateService.ActivateFittingSession().ConfigureAwait(false);
            }
            else
            {
                await SystemStateService.RequestLaunchPad().ConfigureAwait(false);
            }
            // Termination follows navigation. Unlike the calls above, it is awaited without
            // ConfigureAwait(false).
            await Context.RequestTermination(); // Terminate the current detection session.
        }

        protected override string ViewName()
        {
            return "DetectedDevicesMissingView";
        }
    }
}
