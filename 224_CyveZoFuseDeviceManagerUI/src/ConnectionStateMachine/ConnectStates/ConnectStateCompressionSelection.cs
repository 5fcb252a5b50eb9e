/*
 * Decides once per session whether the connection flow should stop so the user can pick a
 * compression mode, and if so sets that choice up on the compression view model. ShouldExecute
 * gates the state. It runs the check only while Session.IsCompModeSelected is false, and then sets
 * that flag, so later passes skip the state. The check needs a first-time or linear experience
 * level and no data loadable from the host. It also needs at least one active product with
 * multiple compression modes, and fresh instruments on the fitted side or sides.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates {

  internal class ConnectStateCompressionSelection : IConnectState {

    #region IConnectState Members

    public override ConnectionStates State {
      get { return ConnectionStates.CompressionSelection; }
    }

    public ConnectStateCompressionSelection(ConnectionDialogViewModel connectionDialogViewModel,
                                            ISession session,
                                            IFrameWorkController frameworkController)
      : base(connectionDialogViewModel, session, frameworkController) {
    }

    public override bool ShouldExecute() {
      var shouldExecute = false;

      // Wont ask for CompressionMode if set earlier fx at binaural fitting.
      if (!Session.IsCompModeSelected) {
        shouldExecute = IsItFirstFitWithSPBTE();
        // The flag is set whether or not the check passed, so this state is offered at most once
        // until IsCompModeSelected is cleared elsewhere.
        Session.IsCompModeSelected = true;
      }

      return shouldExecute;
    }

    public override ConnectionViewModelStates GetViewModelState() {
      return ConnectionViewModelStates.CompressionSelection;
    }

    public override void ExecuteAction() {
      Logger.NlogUserWait(State.ToString());
      base.ExecuteAction();
          
      ConnectionCompressionSelectionViewModel.SetUpCompressionMode();

    }

    public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent) {
      Logger.NlogUserContinue(State.ToString());
      // Any event moves on to the default next state after the user-continue log entry.
      return defaultNextState;
    }

    #endregion

    private bool IsItFirstFitWithSPBTE() {

      var isFirstFit = false;

      // The experience level ID is turned into a string and parsed as ExperienceLevels, so it is
      // matched by the enum's numeric value or name. The parse is done twice, once for each
      // comparison.
      if ((ExperienceLevels)Enum.Parse(typeof(ExperienceLevels), Session.Patient.ExperienceLevel.ID.ToString()) ==
          ExperienceLevels.FirstTimeUser ||
        (ExperienceLevels)Enum.Parse(typeof(ExperienceLevels), Session.Patient.ExperienceLevel.ID.ToString()) == ExperienceLevels.ExperienceLinear) {

        if (!Session.CanLoadFromHost()) {

          if (IsSPBTE(Session.ActiveProductLeft) || IsSPBTE(Session.ActiveProductRight)) {
            isFirstFit = IsFirstFit();
          }

        }

      }

      return isFirstFit;
    }

    private bool IsFirstFit() {
      var isFirstFit = false;
      // Binaural fittings count as a first fit only when both instruments are fresh.
      if (Session.IsBinaural) {
        if (Validator.GetIsFreshInstrument(EarSide.RIGHT_EAR, true) &&
            Validator.GetIsFreshInstrument(EarSide.LEFT_EAR, true)) {
          isFirstFit = true;
        }
      } else {
        // Monaural: the missing product decides which ear must be fresh. For example, with no left
        // product only the right instrument is checked.
        if ((Session.ActiveProductLeft == null && Validator.GetIsFreshInstrument(EarSide.RIGHT_EAR, true)) ||
          (Session.ActiveProductRight == null && Validator.GetIsFreshInstrument(EarSide.LEFT_EAR, true))) {
          isFirstFit = true;
        }
      }

      return isFirstFit;
    }

    private bool IsSPBTE(ActiveProduct product) {
      var isSPBTE = false;
      // A missing product counts as not having multiple compression modes.
      if (product != null) {
        isSPBTE = product.HasMutipleCompressionMode;
      }
      return isSPBTE;
    }
  }
}
