/*
 * State for the TDSelection view. It always runs, its action only calls the base, and ShowWarning
 * is the only event with a fixed target.
 */
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates {

  public class ConnectStateTDSelection : IConnectState {

    #region IConnectState Members

    public override ConnectionStates State {
      get { return ConnectionStates.TDSelection; }
    }

    public ConnectStateTDSelection(ConnectionDialogViewModel connectionDialogViewModel,
                                   ISession session,
                                   IFrameWorkController frameworkController)
      : base(connectionDialogViewModel, session, frameworkController) {
    }

    public override bool ShouldExecute() {
      return true;
    }

    public override ConnectionViewModelStates GetViewModelState() {
      return ConnectionViewModelStates.TDSelection;
    }

    public override void ExecuteAction() {
      base.ExecuteAction();
    }

    /// <summary>
    /// Every event except ShowWarning, Back included, goes to the defaultNextState supplied by the
    /// caller.
    /// </summary>
    public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent) {
      switch (connectionStateEvent) {
        case ConnectionStateEvents.ShowWarning:
          return ConnectionStates.TDWarning;
      }
      return defaultNextState;
    }
    #endregion
  }
}
