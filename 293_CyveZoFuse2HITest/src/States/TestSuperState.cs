/*
 * Super state that wraps TestDeviceState. Initialize deactivates every transition whose order is
 * below the saved OrderOfCurrentState, so re-entry can skip steps already passed. On activation it
 * drops any "Back" parameter and then performs the current active transition.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.HITest.States
{
    [Milestone(500)]
    public class TestSuperState : FuseState<IHITestContext>
    {
        public TestSuperState(IHITestContext context, ICyveZoLogger logger) : base(context, logger)
        {
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Falls back to 0 when Parameters is null or the entry is null; 0 deactivates nothing.
            var orderOfCurrentState = Context.Parameters?["OrderOfCurrentState"]?.GetValueAs<int>() ?? 0;
            // Example: a stored value of 2 deactivates order 1, which is this state's only
            // transition, while a value of 1 leaves it active.
            Transitions.Where(x => x.Order < orderOfCurrentState).ToList().ForEach(x => x.IsActive = false);
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();

            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(TestDeviceState),
                TrailLog = "Going to DeviceTest TestDeviceState"
            });

            return transitions;
        }

        protected override Task HandleStateActivation()
        {
            // Parameters may be null here, as Initialize also allows, so it is checked before Has.
            if (Context.Parameters != null && Context.Parameters.Has("Back"))
            {
                Context.Parameters.Remove("Back");
            }
          
            return base.PerformCurrentActiveTransition();
        }
    }
}
