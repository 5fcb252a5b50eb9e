using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    /// <summary>
    /// State representing the scenario where the detected devices are different from the ones from the fitting session (right and left mismatch).
    /// The user can either reconnect the correct HIs, or continue with the detected devices in fit-all-in mode, which will result in other command to be initiated.
    /// </summary>
    public class DetectedDevicesDifferentState : ConnectionViewState
    {
        /// <summary>
        /// This flag is overwritten on every view action, so it only reflects the most recent
        /// action.
        /// </summary>
        private bool _IsRetryRequested;
        public DetectedDevicesDifferentState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override System.Collections.Generic.SortedSet<CyveZo.Fuse2.StateMachineCore.Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    // Checked before the Always fallback. Without a retry request, the flow
                    // continues with the detected devices in device evaluation.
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

        protected override Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // A null collection or a missing key yields false. Any action other than a retry
            // therefore clears an earlier retry request and leads to device evaluation.
            _IsRetryRequested = parameters?.Has("RetryRequested") ?? false;
            // Called after the flag is updated so the transition choice sees the current action.
            return base.OnExternalActionPerformed(parameters);
        }

        protected override string ViewName()
        {
            return "DetectedDevicesDifferentView";
        }
    }
}
