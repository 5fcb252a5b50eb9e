/*
 * Starts the asynchronous transfer of test settings on the framework controller and routes its
 * outcome: None moves on to TDTest, and Failed moves to TDBackupTransfer.
 */
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates {

  public class ConnectStateTDTransfering : IConnectState {

    #region IConnectState Members

    public override ConnectionStates State {
      get { return ConnectionStates.TDTransfering; }
    }

    public ConnectStateTDTransfering(ConnectionDialogViewModel connectionDialogViewModel,
                                     ISession session,
                                     IFrameWorkController frameworkController)
      : base(connectionDialogViewModel, session, frameworkController) {
    }

    public override bool ShouldExecute() {
      return true;
    }

    public override void ExecuteAction() {
      // The transfer is started before base.ExecuteAction, and its return value is not kept here.
      // Completion and failure are mapped as events in HandleStateEvent.
      FrameworkController.TransferTestSettingsAsync();

      base.ExecuteAction();
    }

    public override ConnectionViewModelStates GetViewModelState() {
      return ConnectionViewModelStates.TDTransfering;
    }

    public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent) {
      switch (connectionStateEvent) {
        case ConnectionStateEvents.None:
          return ConnectionStates.TDTest;

        case ConnectionStateEvents.Failed:
          return ConnectionStates.TDBackupTransfer;
      }
      // Any event other than None and Failed takes the default next state.
      return defaultNextState;
    }
    #endregion
  }
}
