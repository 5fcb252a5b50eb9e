/*
 * State for the TDRestore view. It always runs, has no action beyond the base, and sends the user
 * on through HandleStateEvent.
 */
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates {

  public class ConnectStateTDRestore : IConnectState {

    #region IConnectState Members

    public override ConnectionStates State {
      get { return ConnectionStates.TDRestore; }
    }

    public ConnectStateTDRestore(ConnectionDialogViewModel connectionDialogViewModel,
                                 ISession session,
                                 IFrameWorkController frameworkController)
      : base(connectionDialogViewModel, session, frameworkController) {
    }

    public override bool ShouldExecute() {
      return true;
    }

    public override ConnectionViewModelStates GetViewModelState() {
      return ConnectionViewModelStates.TDRestore;
    }

    public override void ExecuteAction() {
      base.ExecuteAction();
    }

    /// <summary>
    /// ShowWarning leads to TDWarning and Back to TDSelection. ReConnectSucceeded re-enters
    /// TDRestore itself, and any other event, Continue included, falls to the default next state.
    /// </summary>
    public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent) {
      var nextState = defaultNextState;
      switch (connectionStateEvent) {
        case ConnectionStateEvents.ShowWarning:
          nextState = ConnectionStates.TDWarning;
          break;

        case ConnectionStateEvents.Back:
          nextState = ConnectionStates.TDSelection;
          break;

        case ConnectionStateEvents.ReConnectSucceeded:
          nextState = ConnectionStates.TDRestore;
          break;
      }
      return nextState;
    }
    #endregion
  }
}
