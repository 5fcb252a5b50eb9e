/*
 * Update page state, the second half of a two-state loop with detection. It navigates to the
 * update page, and its single transition goes back to detection.
 */
using DRANOZA.Web.Machine;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;

namespace DRANOZA.Web.AccessoryUpdater.StateMachine.States
{
    public class AccessoryUpdateState : BasePageState
    {
        public AccessoryUpdateState(AccessoryUpdaterContext context, NavigationManager navigationManager) : base(context, navigationManager)
        {
        }

        public override void BuildTransitions()
        {
            int priority = 0;
            Transitions = new SortedSet<StateTransition>
            {
                new StateTransition(priority++)
                {
                    // Always true, so leaving this state always returns to
                    // AccessoryDetectionState, which in turn navigates back to the detect page.
                    Condition = () =>
                    {
                        return true;
                    },
                    State = typeof(AccessoryDetectionState)
                },
            };
        }

        protected override string GetPageUrl()
        {
            return "/updates/accessoryupdater/update";
        }
    }
}
