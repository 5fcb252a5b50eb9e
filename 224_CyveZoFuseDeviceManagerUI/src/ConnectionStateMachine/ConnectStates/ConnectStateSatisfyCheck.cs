/*
 * Works out which connected ears need a satisfy check and starts that check through the progress
 * view model. ShouldExecute stores its result in _SatisfyCheckNeededSide, which ExecuteAction then
 * reads, so ShouldExecute must run first on each pass. HandleStateEvent clears the progress data
 * and only records whether a satisfy warning should be shown later, leaving the next state at its
 * default.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates {

  public class ConnectStateSatisfyCheck : IConnectState {

    /// <summary>
    /// Ears needing the satisfy check; NO_EARS means none and makes ShouldExecute return false.
    /// </summary>
    private EarSide _SatisfyCheckNeededSide;

    #region IConnectState Members

    public override ConnectionStates State {
      get { return ConnectionStates.SatisfyCheck; }
    }

    public ConnectStateSatisfyCheck(ConnectionDialogViewModel connectionDialogViewModel,
                                    ISession session,
                                    IFrameWorkController frameworkController)
      : base(connectionDialogViewModel, session, frameworkController) {
    }

    public override bool ShouldExecute() {
      // Both outputs are reset on every call so that a result from an earlier pass cannot carry
      // into this one.
      StateMachine.ShowSatisfyCompletion = false;
      _SatisfyCheckNeededSide = EarSide.NO_EARS;

      // When a date-mismatch side is already set on the state machine, no ear is added and the
      // state is skipped.
      if (StateMachine.DateMismatchUseSessionSide == EarSide.NO_EARS) {
        var connectedSide = Session.GetConnectedSide();

        if (connectedSide.ContainsSide(EarSide.RIGHT_EAR)) {
          if (Session.ActiveProductRight.IsSatisfyEnabled) {
            _SatisfyCheckNeededSide = _SatisfyCheckNeededSide.GetCombinedSide(EarSide.RIGHT_EAR);
          }
        }

        if (connectedSide.ContainsSide(EarSide.LEFT_EAR)) {
          if (Session.ActiveProductLeft.IsSatisfyEnabled) {
            _SatisfyCheckNeededSide = _SatisfyCheckNeededSide.GetCombinedSide(EarSide.LEFT_EAR);
          }
        }
      }

      return _SatisfyCheckNeededSide != EarSide.NO_EARS;
    }

    public override ConnectionViewModelStates GetViewModelState() {
      return ConnectionViewModelStates.Connect;
    }

    public override void ExecuteAction() {
      base.ExecuteAction();

      ConnectionViewModel.PrepareProgress(true);
      ConnectionViewModel.ProgressViewModel.SatisfyCheck(_SatisfyCheckNeededSide);
    }

    public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent) {
      ConnectionViewModel.ClearProgressData();

      var nextState = defaultNextState;
      switch (connectionStateEvent) {
        case ConnectionStateEvents.ShowSatisfyWarning:
          // Only this event sets the flag; any other event leaves it false from the reset in
          // ShouldExecute.
          StateMachine.ShowSatisfyCompletion = true;
          break;
      }
      return nextState;
    }
    #endregion
  }
}
