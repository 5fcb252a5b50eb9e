/*
 * View state that shows ExitWithoutRestoreWarningView. If the user accepts and exits while
 * WarningRequired is set, the flag is removed and termination is requested; any other external
 * action goes to the base handler. Its transitions return to LostConnectionSuperState when the
 * previous state was that super state or LostConnectionState, and lead to TestSuperState
 * otherwise.
 */
#nullable enable
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.HITest.Views;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.HITest.States
{
    public class TestExitWithoutRestoreWarningState : BaseViewState<IHITestContext>
    {

        public TestExitWithoutRestoreWarningState(
            IHITestContext context, ICyveZoLogger logger, IRegionManager regionManager)
            : base(context, logger, regionManager)
        { }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = IsLastStateLostConnection,
                    State = typeof(LostConnectionSuperState),
                    TrailLog = $"Going to {nameof(LostConnectionSuperState)}",
                },
                new Transition(2)
                {
                    Condition = Transition.Always,
                    State = typeof(TestSuperState),
                    TrailLog = $"Going to {nameof(TestSuperState)}",
                },
            };
        }

        protected override string ViewName() => nameof(ExitWithoutRestoreWarningView);

        /// <summary>
        /// This condition has a side effect: when it matches, it calls EnablePreviousTransition on
        /// the context before returning true, so evaluating it changes the context state.
        /// </summary>
        private bool IsLastStateLostConnection()
        {
            var isLastStateLostConnection = Context.PreviousState.GetType().Equals(typeof(LostConnectionSuperState)) || Context.PreviousState.GetType().Equals(typeof(LostConnectionState));
            if (isLastStateLostConnection)
            {
                Context.EnablePreviousTransition();
            }
            return isLastStateLostConnection;
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection? parameters)
        {
            if (parameters?.Has("AcceptAndExit") == true &&
                Context.Parameters?.Has(Constants.WarningRequired) == true)
            {
                // The flag is cleared before termination is requested, so
                // LostConnectionSuperState's ShouldWarn no longer routes back to this warning.
                Context.Parameters?.Remove(Constants.WarningRequired);

                await Context.RequestTermination();
            }
            else
            {
                await base.OnExternalActionPerformed(parameters);
            }
        }
    }
}
