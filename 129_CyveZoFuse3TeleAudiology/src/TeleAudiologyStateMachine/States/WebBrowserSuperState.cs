/*
 * Loads the web browser. Transition 1 always enters LoadWebBrowserState. Transitions 2 and 3 both
 * go to LoadWebBrowserFailedState, when IsBrowserLoaded is absent or when IsBrowserLoadedTimeOut
 * is present. Transition 4 always moves on to DevicesSuperState.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Milestone 50 follows ConsentSuperState (40) and comes before DevicesSuperState (60).
    /// </summary>
    [Milestone(50)]
    public class WebBrowserSuperState : FuseState<ITeleAudiologyContext>
    {
        public WebBrowserSuperState(ITeleAudiologyContext context, ICyveZoLogger logger)
            : base(context, logger)
        { }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    // Failure and timeout share one target state; only the TrailLog text, Load
                    // WebBrowser Failed versus Load WebBrowser Time Out, tells them apart in the
                    // trail.
                    Condition = Transition.Always,
                    State = typeof(LoadWebBrowserState),
                    TrailLog = $"Load WebBrowser"
                },
                new Transition(2)
                {
                    Condition = () => !IsBrowserLoaded(),
                    State = typeof(LoadWebBrowserFailedState),
                    TrailLog = $"Load WebBrowser Failed"
                },
                new Transition(3)
                {
                    Condition = () => IsBrowserTimeout(),
                    State = typeof(LoadWebBrowserFailedState),
                    TrailLog = $"Load WebBrowser Time Out"
                },
                new Transition(4)
                {
                    Condition = Transition.Always,
                    State = typeof(DevicesSuperState),
                    TrailLog = $"Begin Device Selection"
                }
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        private bool IsBrowserLoaded() => Context.Parameters.Has("IsBrowserLoaded");

        /// <summary>
        /// Only the presence of the key matters; its stored value is never read here.
        /// </summary>
        private bool IsBrowserTimeout() => Context.Parameters.Has("IsBrowserLoadedTimeOut");
    }
}
