/*
 * Starts the asynchronous settings restore on the framework controller and maps the outcome
 * events: None closes the dialog, Failed returns to TDRestore, and others take the default next
 * state.
 */
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates {

  public class ConnectStateTDRestoring : IConnectState {

    #region IConnectState Members

    public override ConnectionStates State {
      get { return ConnectionStates.TDRestoring; }
    }

    public ConnectStateTDRestoring(ConnectionDialogViewModel connectionDialogViewModel,
                                   ISession session,
                                   IFrameWorkController frameworkController)
      : base(connectionDialogViewModel, session, frameworkController) {
    }

    public override bool ShouldExecute() {
      return true;
    }

    public override void ExecuteAction() {
      // The restore is started before base.ExecuteAction, and its return value is not kept here.
      // Success and failure are mapped as events in HandleStateEvent.
      FrameworkController.RestoreSettingsAsync();

      base.ExecuteAction();
    }

    public override ConnectionViewModelStates GetViewModelState() {
      return ConnectionViewModelStates.TDRestoring;
    }

    public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent) {
      var nextState = defaultNextState;
      switch (connectionStateEvent) {
        // None, not Continue, is the event that closes the dialog from this state.
        case ConnectionStateEvents.None:
          nextState = ConnectionStates.CloseDialog;
          break;

        case ConnectionStateEvents.Failed:
          nextState = ConnectionStates.TDRestore;
          break;
      }
      return nextState;
    }

    #endregion
  }
}
