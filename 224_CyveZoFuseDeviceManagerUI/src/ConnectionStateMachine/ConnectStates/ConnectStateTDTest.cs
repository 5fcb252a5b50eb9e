/*
 * State for the TDTest view. It always runs, adds nothing to the base action and only routes
 * events.
 */
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates {

  public class ConnectStateTDTest : IConnectState {

    #region IConnectState Members

    public override ConnectionStates State {
      get { return ConnectionStates.TDTest; }
    }

    public ConnectStateTDTest(ConnectionDialogViewModel connectionDialogViewModel,
                              ISession session,
                              IFrameWorkController frameworkController)
      : base(connectionDialogViewModel, session, frameworkController) {
    }

    public override bool ShouldExecute() {
      return true;
    }

    public override ConnectionViewModelStates GetViewModelState() {
      return ConnectionViewModelStates.TDTest;
    }

    public override void ExecuteAction() {
      base.ExecuteAction();
    }

    /// <summary>
    /// ShowWarning goes to TDWarning and Back to TDSelection. ReConnectSucceeded goes to TDRestore
    /// rather than back into TDTest, which is the same target TDConnectionLost picks when resuming
    /// from TDTest. Any other event takes the default.
    /// </summary>
    public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent) {
      switch (connectionStateEvent) {
        case ConnectionStateEvents.ShowWarning:
          return ConnectionStates.TDWarning;

        case ConnectionStateEvents.Back:
          return ConnectionStates.TDSelection;

        case ConnectionStateEvents.ReConnectSucceeded:
          return ConnectionStates.TDRestore;

        default:
          return defaultNextState;
      }
    }
    #endregion
  }
}
