/*
 * On entry, cancels any running AsyncManager operation, then shows the TDConnectionLost view and
 * routes the reconnection result. After a successful reconnect it resumes
 * StateMachine.PreviousState, except that TDTest resumes at TDRestore.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates {

  public class ConnectStateTDConnectionLost : IConnectState {

    #region IConnectState Members

    public override ConnectionStates State {
      get { return ConnectionStates.TDConnectionLost; }
    }

    public ConnectStateTDConnectionLost(ConnectionDialogViewModel connectionDialogViewModel,
                                        ISession session,
                                        IFrameWorkController frameworkController)
      : base(connectionDialogViewModel, session, frameworkController) {
    }

    public override bool ShouldExecute() {
      // Cancellation is requested only while an operation is running; ShouldExecute returns true
      // either way, so the state always runs.
      if (AsyncManager.IsRunning) {
        AsyncManager.Cancel();
      }

      return true;
    }

    public override ConnectionViewModelStates GetViewModelState() {
      return ConnectionViewModelStates.TDConnectionLost;
    }

    public override void ExecuteAction() {

      base.ExecuteAction();
    }

    public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent) {
	  var nextState = defaultNextState;
      switch (connectionStateEvent) {
        case ConnectionStateEvents.ShowWarning:
          nextState = ConnectionStates.TDWarning;
          break;

        // Example: a PreviousState of TDTransfering returns to TDTransfering, while TDTest goes to
        // TDRestore instead of re-entering the test.
        case ConnectionStateEvents.ReConnectSucceeded:
          if (StateMachine.PreviousState == ConnectionStates.TDTest) {
            nextState = ConnectionStates.TDRestore;
          } else {
            nextState = StateMachine.PreviousState;
          }
          break;
      }
      // Every other event keeps the default next state.
      return nextState;
    }

    #endregion
  }
}
