/*
 * Computes, in one pass, the side sets the connection state machine uses for later decisions:
 * corrupted fitting data, reconfiguration, wrong product or serial, and devices whose data must be
 * read. FilterSide accumulates the sides claimed by earlier checks. Each new result is passed
 * through GetFilteredSide with FilterSide and then combined into it, so the order of the checks
 * affects which condition a side ends up under. ExecuteAction ends by firing Continue itself, so
 * this state advances without user input.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates {

  public class ConnectStateSetStateMachineProperties : IConnectState {

    #region IConnectState Members

    public override ConnectionStates State {
      get { return ConnectionStates.SetStateMachineProperties; }
    }

    public ConnectStateSetStateMachineProperties(ConnectionDialogViewModel connectionDialogViewModel,
                                                 ISession session,
                                                 IFrameWorkController frameworkController)
      : base(connectionDialogViewModel, session, frameworkController) {
    }

    public override bool ShouldExecute() {
      return true;
    }

    public override ConnectionViewModelStates GetViewModelState() {
      return ConnectionViewModelStates.Connect;
    }

    public override void ExecuteAction() {
      base.ExecuteAction();

      // In simulation the corruption and first-fit checks are skipped, and FilterSide keeps
      // whatever value it already had.
      if (!StateMachine.IsSimulationMode) {
        StateMachine.FilterSide = StateMachine.SimulatingOneSide;

        StateMachine.DeviceCorruptSide = Validator.FittingDataCorrupted();
        StateMachine.DeviceCorruptSide = StateMachine.DeviceCorruptSide.GetFilteredSide(StateMachine.FilterSide);
        StateMachine.FilterSide = StateMachine.FilterSide.GetCombinedSide(StateMachine.DeviceCorruptSide);

        // FirstFit is refreshed only when no ear has corrupt data; otherwise it keeps its earlier
        // value.
        if (StateMachine.DeviceCorruptSide == EarSide.NO_EARS) {
          StateMachine.FirstFit = Validator.FirstFit();
        }
      }

      // The reconfiguration outputs are cleared on every pass, so conversions from a previous run
      // do not survive when the block below is skipped.
      StateMachine.ReconfigureCheckSide = EarSide.NO_EARS;
      StateMachine.RightDesiredConversion = null;
      StateMachine.LeftDesiredConversion = null;
      if (!StateMachine.IsReconfigurationCompleted) {
        DomainSupport.ProductConversion rightconversion = null;
        DomainSupport.ProductConversion leftconversion = null;

        // In reconfiguration mode the detected side is used directly, and both local conversions
        // stay null.
        if (StateMachine.IsReconfigurationMode) {
          StateMachine.ReconfigureCheckSide = FrameworkController.DeviceManager.GetDetectedSide();
        } else {
          StateMachine.ReconfigureCheckSide = Validator.ReconfigurationNeeded(StateMachine.RightProduct,
                                                                              StateMachine.LeftProduct,
                                                                              out rightconversion,
                                                                              out leftconversion);
        }

        StateMachine.ReconfigureCheckSide = StateMachine.ReconfigureCheckSide.GetFilteredSide(StateMachine.FilterSide);
        StateMachine.FilterSide = StateMachine.FilterSide.GetCombinedSide(StateMachine.ReconfigureCheckSide);

        // A conversion is stored only for an ear still present in ReconfigureCheckSide after
        // filtering.
        if (StateMachine.ReconfigureCheckSide.ContainsSide(EarSide.RIGHT_EAR)) {
          StateMachine.RightDesiredConversion = rightconversion;
        }
        if (StateMachine.ReconfigureCheckSide.ContainsSide(EarSide.LEFT_EAR)) {
          StateMachine.LeftDesiredConversion = leftconversion;
        }
      }

      // Runs only when the two flags agree: false and false, or true and true after a finished
      // reconfiguration. When they differ, for example mode true and completed false, the product,
      // serial and read checks are all skipped.
      if (StateMachine.IsReconfigurationMode == StateMachine.IsReconfigurationCompleted) {
        var wrongProductId = Validator.WrongProductId(StateMachine.RightProduct, StateMachine.LeftProduct);
        wrongProductId = wrongProductId.GetFilteredSide(StateMachine.FilterSide);
        // Over a wireless link or in simulation, the wrong-product side goes to UseConnectedSide
        // and is added to TempProductsNeededSide, which this method does not reset. Otherwise it
        // is written to DeviceDifferentSide.
        if (Validator.WirelessConnection() || StateMachine.IsSimulationMode) {
          StateMachine.UseConnectedSide = wrongProductId;
          StateMachine.TempProductsNeededSide = StateMachine.TempProductsNeededSide.GetCombinedSide(wrongProductId);
        } else {
          StateMachine.DeviceDifferentSide = wrongProductId;
        }
        StateMachine.FilterSide = StateMachine.FilterSide.GetCombinedSide(wrongProductId);

        if (!StateMachine.IsSimulationMode) {
          // The serial number check runs only without a wireless link. It adds its side to
          // DeviceDifferentSide, which may already hold the wrong-product side.
          if (!Validator.WirelessConnection()) {
            StateMachine.WrongSerialSide = Validator.DeviceHasWrongSerialNumber().GetFilteredSide(StateMachine.FilterSide);
            StateMachine.DeviceDifferentSide = StateMachine.DeviceDifferentSide.GetCombinedSide(StateMachine.WrongSerialSide);
          }


          // Device data is considered for reading only when ReadOnConnect is set or both
          // instruments are fresh.
          if (Session.ReadOnConnect
              || ((Session.RightInstrumentStatus == InstrumentStatus.FreshInstrument)
                  && (Session.LeftInstrumentStatus == InstrumentStatus.FreshInstrument))) {
            // A host timestamp that is null or MinValue counts as a new session.
            var sessionIsNew = Session.TimestampHostData == null || Session.TimestampHostData.Value.DateTime == DateTime.MinValue;

            // An ear is added when the session is new or its product is not activated, and its
            // instrument has a timestamp that is neither null nor MinValue.
            if (sessionIsNew || !Session.RightProductActivated) {
              if (Session.TimestampHIDataRight != null) {
                if (Session.TimestampHIDataRight.Value.DateTime != DateTime.MinValue) {
                  StateMachine.ReadDeviceNeededSide = StateMachine.ReadDeviceNeededSide.GetCombinedSide(EarSide.RIGHT_EAR);
                }
              }
            }

            if (sessionIsNew || !Session.LeftProductActivated) {
              if (Session.TimestampHIDataLeft != null) {
                if (Session.TimestampHIDataLeft.Value.DateTime != DateTime.MinValue) {
                  StateMachine.ReadDeviceNeededSide = StateMachine.ReadDeviceNeededSide.GetCombinedSide(EarSide.LEFT_EAR);
                }
              }
            }
          }

          // ReadDeviceNeededSide is not reset in this method, so sides it already held are kept.
          // The result is then narrowed three times: by FilterSide, by the connected side and by
          // ReconnectingSide.
          StateMachine.ReadDeviceNeededSide = StateMachine.ReadDeviceNeededSide.GetFilteredSide(StateMachine.FilterSide);
          StateMachine.ReadDeviceNeededSide = StateMachine.ReadDeviceNeededSide.GetFilteredSide(Session.GetConnectedSide());
          StateMachine.ReadDeviceNeededSide = StateMachine.ReadDeviceNeededSide.GetFilteredSide(StateMachine.ReconnectingSide);
        }
      }

      // The state fires Continue on itself, and HandleStateEvent maps every event to the default
      // next state.
      StateMachine.SetNextState(ConnectionStateEvents.Continue);

    }

    public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent) {
      return defaultNextState;
    }

    #endregion
  }
}
