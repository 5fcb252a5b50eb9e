/*
 * Routes events while the TDBackupTransfer view is shown. The state always runs, and its action
 * only calls the base.
 */
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates {

  public class ConnectStateTDBackupTransfer : IConnectState {

    #region IConnectState Members

    public override ConnectionStates State {
      get { return ConnectionStates.TDBackupTransfer; }
    }

    public ConnectStateTDBackupTransfer(ConnectionDialogViewModel connectionDialogViewModel,
                                        ISession session,
                                        IFrameWorkController frameworkController)
      : base(connectionDialogViewModel, session, frameworkController) {
    }

    public override bool ShouldExecute() {
      return true;
    }

    public override ConnectionViewModelStates GetViewModelState() {
      return ConnectionViewModelStates.TDBackupTransfer;
    }

    public override void ExecuteAction() {
      base.ExecuteAction();
    }

    /// <summary>
    /// Failed and ReConnectSucceeded both return this same state, so the view is re-entered rather
    /// than left. Back goes to TDSelection, ShowWarning to TDWarning, and any other event to the
    /// default next state.
    /// </summary>
    public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent) {
      switch (connectionStateEvent) {
        case ConnectionStateEvents.Failed:
        case ConnectionStateEvents.ReConnectSucceeded:
          return ConnectionStates.TDBackupTransfer;

        case ConnectionStateEvents.Back:
          return ConnectionStates.TDSelection;

        case ConnectionStateEvents.ShowWarning:
          return ConnectionStates.TDWarning;

        default:
          return defaultNextState;
      }
    }

    #endregion
  }
}
