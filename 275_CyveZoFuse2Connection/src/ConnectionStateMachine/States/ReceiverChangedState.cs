using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    /// <summary>
    /// State representing the scenario where an existing wireless production receiver has changed, and the system needs to handle the scenario accordingly.
    /// The default flow is to directly assign the detected receiver to the button on the opposite side of the hearing instrument.
    /// </summary>
    public class ReceiverChangedState : ConnectionViewState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiverChangedState"/> class.
        /// </summary>
        public ReceiverChangedState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override System.Collections.Generic.SortedSet<CyveZo.Fuse2.StateMachineCore.Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    // Unlike the other receiver states, this goes on to
                    // ReceiverEvaluationSuperState instead of retrying detection. The changed
                    // receiver is kept and evaluated as detected. There is no TrailLog label on
                    // this step.
                    Condition = Transition.Always,
                    State = typeof(ReceiverEvaluationSuperState)
                }
                
            };
        }

        protected override string ViewName()
        {
            // This string names the screen shown for the changed-receiver case and must match that
            // view's name.
            return "ReceiverChangedView";
        }
    }
}
