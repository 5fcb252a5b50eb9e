/*
 * Warns that a device's factory data is corrupt and routes the flow back to detection.
 * ShouldExecute stores the corrupt side reported by the validator, and GetViewModelState uses that
 * side to set up the warning. When the user goes on, the state machine is armed for a factory
 * reset. FirmwareCorruptedSide is later read by the pre-reset step and by the reset PIN check.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateDeviceFactoryCorrupt : IConnectState
    {
        /// <summary>
        /// Set in ShouldExecute and read later by GetViewModelState and HandleStateEvent, so
        /// ShouldExecute has to run first.
        /// </summary>
        private EarSide _DeviceFactoryCorruptSide;

        public override ConnectionStates State { get { return ConnectionStates.DeviceFactoryCorrupt; } }

        public ConnectStateDeviceFactoryCorrupt(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            _DeviceFactoryCorruptSide = Validator.GetFactoryCorruptside();

            return _DeviceFactoryCorruptSide != EarSide.NO_EARS;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            // GetViewModelState has a side effect: it prepares the warning for the stored side
            // before reporting the Warning view.
            InitializeWarning(WarningStates.FactoryCorrupt, _DeviceFactoryCorruptSide);
            return ConnectionViewModelStates.Warning;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // Every event restarts at Detect. Only non-Back events arm the factory
            // reset and record the corrupt side, so Back restarts without a reset.
            ConnectionStates retState = ConnectionStates.Detect;

            if (connectionStateEvent != ConnectionStateEvents.Back)
            {
                StateMachine.ResetToFactoryStart = true;
                // The pre-reset step turns this side into its single-side flag, and the reset PIN
                // check is skipped while this side is not NO_EARS.
                StateMachine.FirmwareCorruptedSide = _DeviceFactoryCorruptSide;
            }
            return retState;
        }
    }
}
