/*
 * Handles the error state reached when ConnectStateRead gets a Failed event. It always runs and
 * shows the FailedRead warning in the Warning view. Like the other error states, it hands the
 * routing decision to the base class's HandleErrorStateEvent.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using System.Security.Policy;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateErrorRead : IConnectState
    {
        public override ConnectionStates State => ConnectionStates.ErrorRead;

        public ConnectStateErrorRead(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController) {
        }

        /// <summary>
        /// No check on ReadDeviceNeededSide is made here, unlike ConnectStateRead.
        /// </summary>
        public override bool ShouldExecute()
        {
            return true;
        }
        public override ConnectionViewModelStates GetViewModelState()
        {
            // EarSide.NO_EARS: the read warning is not given for a single ear.
            InitializeWarning(WarningStates.FailedRead, EarSide.NO_EARS);
            return ConnectionViewModelStates.Warning;
        }
        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }
        /// <summary>
        /// The ignored parameters mean the same next state results whatever event is raised.
        /// </summary>
        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            return HandleErrorStateEvent();
        }
    }
}
