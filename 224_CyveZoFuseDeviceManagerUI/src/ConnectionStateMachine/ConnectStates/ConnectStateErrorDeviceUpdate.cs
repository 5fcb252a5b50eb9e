/*
 * Handles the error state entered after a failed device update. It always reports itself as
 * runnable, raises the FailedDeviceUpdate warning with no ear singled out, and asks for the
 * Warning view. The choice of the next state is left to the shared HandleErrorStateEvent logic of
 * the base class.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using System.Security.Policy;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{	
	public class ConnectStateErrorDeviceUpdate : IConnectState
	{
		public override ConnectionStates State => ConnectionStates.ErrorDeviceUpdate;

        public ConnectStateErrorDeviceUpdate(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)	{
		}

		/// <summary>
		/// Unconditionally true: no side set or flag gates this state.
		/// </summary>
		public override bool ShouldExecute()
		{
            return true;
        }
		public override ConnectionViewModelStates GetViewModelState()
		{		
			// EarSide.NO_EARS: the warning is not tied to one ear.
			InitializeWarning(WarningStates.FailedDeviceUpdate, EarSide.NO_EARS);
			return ConnectionViewModelStates.Warning;
		}
		public override void ExecuteAction()
		{
			base.ExecuteAction();            
		}
		/// <summary>
		/// Both arguments are ignored, so every incoming event is routed by HandleErrorStateEvent
		/// alone.
		/// </summary>
		public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
		{
			return HandleErrorStateEvent();
        }
	}
}
