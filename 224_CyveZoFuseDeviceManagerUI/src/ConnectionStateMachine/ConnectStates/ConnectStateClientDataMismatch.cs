/*
 * Detects a client-data mismatch on one or both ears, shows the Connect view to prompt the user,
 * and records the answer in the session and the state machine. ShouldExecute computes the mismatch
 * side and caches it in a field. ExecuteAction and HandleStateEvent both read that field, so
 * ShouldExecute has to run first. A ReadDevice event adds the side to the sides that need a read
 * and clears the ClientMismatch flag. Any other event sets the flag and publishes the side and
 * FirstFit on the state machine.
 */
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateClientDataMismatch : IConnectState
    {
        #region Private Fields

        /// <summary>
        /// Filled only by ShouldExecute, so ExecuteAction and HandleStateEvent see a meaningful
        /// side only after ShouldExecute has run on this instance.
        /// </summary>
        private Fuse.Common.EarSide _ClientDataMismatchSide;

        #endregion

        #region Public Constructors

        public ConnectStateClientDataMismatch(ViewModels.ConnectionDialogViewModel connectionDialogViewModel, Domain.Interfaces.ISession session, FrameWorkController.Interfaces.IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        #endregion

        #region Public Properties

        public override Common.ConnectionStates State => Common.ConnectionStates.ClientDataMismatch;

        #endregion

        #region Public Methods

        public override bool ShouldExecute()
        {
            _ClientDataMismatchSide = Validator.ClientDataMismatch();
            // The validator's mismatch side is passed through GetFilteredSide with the state
            // machine's DeviceCorruptSide before the test below, and the state runs only when the
            // result is not NO_EARS.
            _ClientDataMismatchSide = _ClientDataMismatchSide.GetFilteredSide(StateMachine.DeviceCorruptSide);
            return _ClientDataMismatchSide != Fuse.Common.EarSide.NO_EARS;
        }

        public override Common.ConnectionViewModelStates GetViewModelState()
        {
            return Common.ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            Support.Logger.NlogUserWait(State.ToString());

            base.ExecuteAction();
            // The cached side and the SkipPinValidation setting are handed to the view model after
            // the base action runs.
            ConnectionViewModel.PrepareClientDataMismatch(_ClientDataMismatchSide, StateMachine.SkipPinValidation);
        }

        public override Common.ConnectionStates HandleStateEvent(Common.ConnectionStates defaultNextState, Common.ConnectionStateEvents connectionStateEvent)
        {
            Support.Logger.NlogUserContinue(State.ToString());

            Common.ConnectionStates nextState = defaultNextState;

            // ReadDevice combines the mismatch side into ReadDeviceNeededSide and clears the
            // ClientMismatch flag where it is set. Every other event marks the flag on each
            // mismatched ear instead.
            if (connectionStateEvent == Common.ConnectionStateEvents.ReadDevice)
            {
                StateMachine.ReadDeviceNeededSide = StateMachine.ReadDeviceNeededSide.GetCombinedSide(_ClientDataMismatchSide);

                if (_ClientDataMismatchSide.ContainsSide(Fuse.Common.EarSide.RIGHT_EAR))
                {
                    if (Session.RightInstrumentStatus.HasFlag(Fuse.Common.InstrumentStatus.ClientMismatch))
                    {
                        // XOR only clears the flag here because the HasFlag check above guarantees
                        // it is set. Without that check, XOR would toggle the flag on.
                        Session.RightInstrumentStatus = Session.RightInstrumentStatus ^ Fuse.Common.InstrumentStatus.ClientMismatch;
                    }
                }

                if (_ClientDataMismatchSide.ContainsSide(Fuse.Common.EarSide.LEFT_EAR))
                {
                    if (Session.LeftInstrumentStatus.HasFlag(Fuse.Common.InstrumentStatus.ClientMismatch))
                    {
                        Session.LeftInstrumentStatus = Session.LeftInstrumentStatus ^ Fuse.Common.InstrumentStatus.ClientMismatch;

                        return nextState;
                    }
                }
            }
            else
            {
                if (_ClientDataMismatchSide.ContainsSide(Fuse.Common.EarSide.RIGHT_EAR))
                {
                    Session.RightInstrumentStatus |= Fuse.Common.InstrumentStatus.ClientMismatch;

                    // Both the read-needed side and the use-connected side are passed through
                    // GetFilteredSide with this ear.
                    StateMachine.ReadDeviceNeededSide = StateMachine.ReadDeviceNeededSide.GetFilteredSide(Fuse.Common.EarSide.RIGHT_EAR);
                    StateMachine.UseConnectedSide = StateMachine.UseConnectedSide.GetFilteredSide(Fuse.Common.EarSide.RIGHT_EAR);
                }

                if (_ClientDataMismatchSide.ContainsSide(Fuse.Common.EarSide.LEFT_EAR))
                {
                    Session.LeftInstrumentStatus |= Fuse.Common.InstrumentStatus.ClientMismatch;

                    StateMachine.ReadDeviceNeededSide = StateMachine.ReadDeviceNeededSide.GetFilteredSide(Fuse.Common.EarSide.LEFT_EAR);
                    StateMachine.UseConnectedSide = StateMachine.UseConnectedSide.GetFilteredSide(Fuse.Common.EarSide.LEFT_EAR);
                }

                StateMachine.ClientDataMismatchSide = _ClientDataMismatchSide;
                // FirstFit becomes true whenever any ear mismatched. For example, LEFT_EAR gives
                // true and NO_EARS gives false.
                StateMachine.FirstFit = _ClientDataMismatchSide != Fuse.Common.EarSide.NO_EARS;
            }
            return nextState;
        }
        #endregion
    }
}
