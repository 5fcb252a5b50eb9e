/*
 * Super state for cleanup. When activated, it runs the base activation and then asks the base to
 * perform the current active transition. It picks among three numbered transitions: cleanup, a
 * reboot cleanup and a return to the start state.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    [Milestone(999)]
    public class CleanupSuperState : FuseState<ITeleAudiologyContext>
    {
        public CleanupSuperState(ITeleAudiologyContext context, ICyveZoLogger logger)
            : base(context, logger)
        {
        }

        /// <summary>
        /// Transitions 1 and 3 always hold. Only transition 2 depends on context state, through
        /// IsCleanupReboot.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition (1)
                {
                    Condition = Transition.Always,
                    State = typeof(CleanupState),
                    TrailLog = "Cleanup",
                },

                new Transition(2)
                {
                    Condition = () => IsCleanupReboot() ,
                    State = typeof(CleanupRebootState),
                    TrailLog = "Cleanup Reboot",
                },

                new Transition(3)
                {
                    Condition = Transition.Always,
                    State = typeof(StartState),
                    TrailLog = "Start",
                }
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        /// <summary>
        /// True when the context parameters hold the IsRebootDevices key; the key's value is never
        /// read.
        /// </summary>
        private bool IsCleanupReboot()
        {
            return Context.Parameters.Has("IsRebootDevices");
        }
    }
}
