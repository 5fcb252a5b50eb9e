/*
 * Shows the view for a lost receiver connection and reacts to external actions. A report of
 * connected receivers makes the context go back to the previous state. Anything else, including a
 * null parameter collection, goes to the base handler, and the one transition leads
 * unconditionally to ReceiverReconnectSuperState.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using Prism.Regions;

namespace CyveZo.Fuse2.HITest.States
{
    public class ReceiverLostConnectionState : BaseViewState<IHITestContext>
    {
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private ISystemStateService _SystemStateService;

        public ReceiverLostConnectionState(IHITestContext context,
            ICyveZoLogger logger, IRegionManager regionManager, 
            ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager)
        {
            _SystemStateService = systemStateService;
            _SessionHandler = sessionHandler;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof (ReceiverReconnectSuperState),
                    TrailLog = "Transition to Receiver Evaluation SuperState"
                }
            };
        }
        protected override string ViewName()
        {
            return "ReceiverConnectionLostView";
        }

        /// <summary>
        /// This method is not async: the task from either branch is returned directly, so the
        /// caller awaits the very task that GoBack or the base handler produced. The initial
        /// CompletedTask is always replaced.
        /// </summary>
        protected override Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            var retval = Task.CompletedTask;
            
            // Comparing with true makes a null collection count as no report, because the
            // conditional call yields null and null equals true is false.
            if (parameters?.Has("ReceiversConnected") == true)
            {
                retval = Context.GoBack();
            }
            else
            {
                retval = base.OnExternalActionPerformed(parameters);
            }

            return retval;
        }
    }
}
