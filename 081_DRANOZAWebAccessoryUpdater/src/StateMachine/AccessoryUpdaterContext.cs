/*
 * Drives the accessory updater's state machine. Begin enters the detection state, and Back
 * re-enters the type of whatever state preceded the current one.
 */
using DRANOZA.Web.AccessoryUpdater.StateMachine.States;
using DRANOZA.Web.Machine;
using System;
using System.Threading.Tasks;

namespace DRANOZA.Web.AccessoryUpdater.StateMachine
{
    public class AccessoryUpdaterContext : BaseContext
    {
        public AccessoryUpdaterContext(IServiceProvider serviceProvider) : base(serviceProvider)
        {

        }

        public override async Task Begin()
        {
            await SetCurrentState(new StateTransition
            {
                State = typeof(AccessoryDetectionState)
            });
        }

        public async Task Back()
        {
            // With no previous state, Back does nothing. Otherwise only the previous state's type,
            // not the instance, is handed to SetCurrentState.
            if (PreviousState != null)
            {
                await SetCurrentState(new StateTransition
                {
                    State = PreviousState?.GetType()
                });
            }
        }
    }
}
