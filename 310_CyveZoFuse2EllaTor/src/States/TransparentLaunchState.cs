/*
 * Acts as a routing state that, once activated, immediately performs a transition chosen by the
 * "Host" launch parameter. A host of "sa" leads to StandAloneState and "noah" leads to NoahState.
 * Checking the stand-alone condition also stores its result in the shared parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.EllaTor.States
{
    public class TransparentLaunchState : SystemState
    {
        private const string StandAlone = "sa";
        private const string Noah = "noah";

        public TransparentLaunchState(ISystemContext context, ICyveZoLogger logger) : base(context, logger)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition((short)TransitionEvents.Default) { Condition = IsStandAloneLaunch, State = typeof(StandAloneState), TrailLog = "Launch StandAlone" },
                new Transition((short)TransitionEvents.NoahProtocol) { Condition = IsLaunchFromNoah, State = typeof(NoahState), TrailLog = "Launch From Noah" },
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            // Base activation finishes first; then the transition is performed at once, so this
            // state never waits for outside input.
            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        private bool IsLaunchFromNoah()
        {
            // If the stored parameter is null, host becomes null and neither host constant
            // matches.
            string host = Context.Parameters["Host"]?.GetValueAs<string>();
            return host == Noah;
        }

        private bool IsStandAloneLaunch()
        {
            string host = Context.Parameters["Host"]?.GetValueAs<string>();
            bool launchedFromStandAlone = host == StandAlone;
            // Records the outcome whenever this condition is evaluated, so later states can read
            // how the launch happened.
            Context.Parameters.Add("LaunchedFromStandAlone", launchedFromStandAlone);
            return launchedFromStandAlone;
        }
    }
}
