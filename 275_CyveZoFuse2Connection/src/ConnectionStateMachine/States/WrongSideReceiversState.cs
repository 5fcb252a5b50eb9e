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
    /// State representing the scenario where the connected wireless receivers are on the opposite ear side and a side swap is possible.
    /// The user can accept the side swap, which will update the state and continue.
    /// Otherwise, the detection flow can be repeated to ensure that the hearing instrument has been reconnected correctly.
    /// </summary>
    public class WrongSideReceiversState : ConnectionViewState
    {
        /// <summary>
        /// This flag is set only by OnExternalActionPerformed and never cleared in this class. Once
        /// a swap is requested, every later evaluation of the transitions on this instance takes
        /// the swap path.
        /// </summary>
        private bool _IsSideSwapRequested;

        public WrongSideReceiversState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {

        }

        protected override System.Collections.Generic.SortedSet<CyveZo.Fuse2.StateMachineCore.Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    // Numbered 1 so it sorts ahead of the Always fallback below. If the fallback
                    // came first, the swap path could never be chosen.
                    Condition = () => _IsSideSwapRequested,
                    State = typeof(ReceiverEvaluationSuperState),
                    TrailLog = "Accept side swap"
                },

                new Transition(2)
                {
                    Condition = Transition.Always,
                    State = typeof(DeviceDetectionSuperState),
                    TrailLog = "Retry Detection"
                }
            };
        }

        protected override string ViewName()
        {
            return "ReceiverSideMismatchView";
        }

        protected override Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // Only the presence of the key counts, not its value. A null collection or a missing
            // key leaves the flag unchanged.
            if (parameters?.Has("SwapSidesRequested") == true)
            {
                _IsSideSwapRequested = true;
            } 
            // The flag is set before the base handler runs, so the transition conditions already
            // see the request.
            return base.OnExternalActionPerformed(parameters);
        }
    }
}
