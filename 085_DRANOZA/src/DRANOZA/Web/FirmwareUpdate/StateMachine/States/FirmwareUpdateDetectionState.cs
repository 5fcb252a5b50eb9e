using DRANOZA.Web.Machine;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace DRANOZA.Web.FirmwareUpdate.StateMachine.States
{
    /// <summary>
    /// The detection page, where the devices to update are chosen; no page follows it yet, so it
    /// has no transitions.
    /// </summary>
    public class FirmwareUpdateDetectionState : MachineState<FirmwareUpdateContext>
    {
        private readonly NavigationManager _NavigationManager;

        public FirmwareUpdateDetectionState(FirmwareUpdateContext context, NavigationManager navigationManager) : base(context)
        {
            _NavigationManager = navigationManager;
        }

        public override void BuildTransitions()
        {
        }

        public override async Task Activate()
        {
            await base.Activate();
            _NavigationManager.NavigateTo("/updates/devicefirmware/detection", forceLoad: false, replace: false);
        }
    }
}
