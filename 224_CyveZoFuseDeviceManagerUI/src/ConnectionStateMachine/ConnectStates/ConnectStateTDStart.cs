/*
 * State for the TDStart view. It always runs, its action only calls the base, and every event goes
 * to the default next state, so the caller's default transition alone decides what follows.
 */
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates {

  public class ConnectStateTDStart : IConnectState {

    #region IConnectState Members

    public override ConnectionStates State {
      get { return ConnectionStates.TDStart; }
    }

    public ConnectStateTDStart(ConnectionDialogViewModel connectionDialogViewModel,
                               ISession session,
                               IFrameWorkController frameworkController)
      : base(connectionDialogViewModel, session, frameworkController) {
    }

    /// <summary>
    /// Returning true means this state is never skipped.
    /// </summary>
    public override bool ShouldExecute() {
      return true;
    }

    public override ConnectionViewModelStates GetViewModelState() {
      return ConnectionViewModelStates.TDStart;
    }

    public override void ExecuteAction() {
      base.ExecuteAction();
    }

    public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent) {
      return defaultNextState;
    }
    #endregion
  }
}
