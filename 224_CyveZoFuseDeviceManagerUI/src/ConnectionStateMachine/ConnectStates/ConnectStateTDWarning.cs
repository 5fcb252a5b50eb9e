/*
 * Hub for the TDWarning view. From here Continue leads to TDRestoring, and separate events lead to
 * TDBackupTransfer, TDRestore, TDConnectionLost or back to TDTest.
 */
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates {

  public class ConnectStateTDWarning : IConnectState {

    #region IConnectState Members

    public override ConnectionStates State {
      get { return ConnectionStates.TDWarning; }
    }

    public ConnectStateTDWarning(ConnectionDialogViewModel connectionDialogViewModel,
                                 ISession session,
                                 IFrameWorkController frameworkController)
      : base(connectionDialogViewModel, session, frameworkController) {
    }

    public override bool ShouldExecute() {
      return true;
    }

    public override ConnectionViewModelStates GetViewModelState() {
      return ConnectionViewModelStates.TDWarning;
    }

    public override void ExecuteAction() {
      base.ExecuteAction();
    }

    /// <summary>
    /// Back always returns to TDTest, whichever state raised the warning. Any unlisted event takes
    /// the default next state.
    /// </summary>
    public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent) {
      switch (connectionStateEvent) {
        case ConnectionStateEvents.Continue:
          return ConnectionStates.TDRestoring;

        case ConnectionStateEvents.ShowBackupTransfer:
          return ConnectionStates.TDBackupTransfer;

        case ConnectionStateEvents.ShowRestore:
          return ConnectionStates.TDRestore;

        case ConnectionStateEvents.ShowConnectionLost:
          return ConnectionStates.TDConnectionLost;

        case ConnectionStateEvents.Back:
          return ConnectionStates.TDTest;

        default:
          return defaultNextState;
      }
    }

    #endregion
  }
}
