using DRANOZA.Web.FirmwareUpdate.StateMachine.States;
using DRANOZA.Web.Machine;
using System;
using System.Threading.Tasks;

namespace DRANOZA.Web.FirmwareUpdate.StateMachine
{
    public class FirmwareUpdateContext : BaseContext
    {
        public FirmwareUpdateContext(IServiceProvider serviceProvider) : base(serviceProvider)
        {

        }

        /// <summary>
        /// The flow starts on the detection page.
        /// </summary>
        public override async Task Begin()
        {
            await SetCurrentState(new StateTransition
            {
                State = typeof(FirmwareUpdateDetectionState)
            });
        }
    }
}
