/*
 * Root of the tele-audiology flow, at milestone 00, the lowest here. Its one transition always
 * leads to PrerequisiteSuperState, and activation runs base handling and then
 * PerformCurrentActiveTransition.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    [Milestone(00)]
    public class TeleAudiologySuperState : FuseState<ITeleAudiologyContext>
    {
        public TeleAudiologySuperState(ITeleAudiologyContext context, ICyveZoLogger logger)
            : base(context, logger)
        { }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    // Following the final Always transition of each super state gives the chain
                    // Prerequisite, SignIn, CreateSession, Consent, WebBrowser, Devices, Session
                    // and Publisher, whose milestones rise from 10 to 80.
                    Condition = Transition.Always,
                    State = typeof(PrerequisiteSuperState),
                    TrailLog = $"Check Prerequisites"
                },
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }
    }
}
