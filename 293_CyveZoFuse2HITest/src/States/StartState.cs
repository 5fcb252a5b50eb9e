/*
 * Start screen of the flow: it shows StartView, clears a leftover Back entry from the context
 * parameters on activation, and always names StartSuperState as the next state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using Prism.Regions;

namespace CyveZo.Fuse2.HITest.States
{
    public class StartState : BaseViewState<IHITestContext>
    {
        public StartState(IHITestContext context, ICyveZoLogger logger, IRegionManager regionManager)
            : base(context,logger,regionManager)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(StartSuperState),
                    TrailLog = "Going to DeviceTest StartSuperState"
                }
            };
        }

        protected override string ViewName()
        {
            return "StartView";
        }

        protected override Task HandleStateActivation()
        {
            // The null check guards against a context without parameters; removing Back here keeps
            // a back request from an earlier pass from staying set when this state is entered
            // again.
            if (Context.Parameters != null &&  Context.Parameters.Has("Back"))
            {
                Context.Parameters.Remove("Back");
            }

            return base.HandleStateActivation();
        }
    }
}
