/*
 * Reuses all the inherited behaviour of ConnectStateSetStateMachineProperties inside the factory
 * reset flow. It overrides only the state identity and the view, so this step shows the
 * FactoryReset screen.
 */
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateFactoryResetSetProperties : ConnectStateSetStateMachineProperties
    {
        public override ConnectionStates State { get { return ConnectionStates.FactoryResetSetProperties; } }

        public ConnectStateFactoryResetSetProperties(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.FactoryReset;
        }
    }
}
