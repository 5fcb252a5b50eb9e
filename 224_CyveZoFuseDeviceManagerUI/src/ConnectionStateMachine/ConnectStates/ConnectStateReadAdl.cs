/*
 * Reads the ADL from connected instruments. ShouldExecute narrows the session's connected side
 * into _ReadAdlSide. ExecuteAction shows progress and starts the read for that side, passing
 * DateMismatchUseSessionSide. HandleStateEvent clears progress data and sends a failure to
 * ErrorRead.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateReadAdl : IConnectState
    {
        /// <summary>
        /// Reset to NO_EARS on every ShouldExecute call, so a side from an earlier pass cannot
        /// carry over.
        /// </summary>
        private EarSide _ReadAdlSide;
        public override ConnectionStates State
        {
            get { return ConnectionStates.ReadAdl; }
        }

        public ConnectStateReadAdl(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            _ReadAdlSide = EarSide.NO_EARS;
            // In simulation mode nothing is read and the state is skipped.
            if (!StateMachine.IsSimulationMode)
            {
                _ReadAdlSide = this.Session.GetConnectedSide();

                // if not fitting then we shouldnt be reading the adl
                if (_ReadAdlSide.ContainsSide(EarSide.RIGHT_EAR) && Session.RightInstrumentStatus.HasFlag(InstrumentStatus.FittingLocked))
                {
                    _ReadAdlSide = _ReadAdlSide.GetFilteredSide(EarSide.RIGHT_EAR);
                }
                if (_ReadAdlSide.ContainsSide(EarSide.LEFT_EAR) && Session.LeftInstrumentStatus.HasFlag(InstrumentStatus.FittingLocked))
                {
                    _ReadAdlSide = _ReadAdlSide.GetFilteredSide(EarSide.LEFT_EAR);
                }

                // adjust which sides to read adl for
                if (_ReadAdlSide != EarSide.NO_EARS)
                {
                    // The opposite of MonauralToBinauralSide is filtered only when that side is
                    // monaural. After that, sides needing a device read and corrupt sides are
                    // always filtered as well.
                    if (StateMachine.MonauralToBinauralSide.IsMonaural())
                    {
                        _ReadAdlSide = _ReadAdlSide.GetFilteredSide(StateMachine.MonauralToBinauralSide.GetOppositeSide());
                    }
                    _ReadAdlSide = _ReadAdlSide.GetFilteredSide(StateMachine.ReadDeviceNeededSide);
                    _ReadAdlSide = _ReadAdlSide.GetFilteredSide(StateMachine.DeviceCorruptSide);
                }
            }

            return _ReadAdlSide != EarSide.NO_EARS;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            this.ConnectionViewModel.PrepareProgress(true);
            this.ConnectionViewModel.ProgressViewModel.ReadAdl(_ReadAdlSide,this.StateMachine.DateMismatchUseSessionSide);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // Progress data is cleared for every event before the next state is chosen.
            this.ConnectionViewModel.ClearProgressData();
            var nextState = defaultNextState;
            if (connectionStateEvent == ConnectionStateEvents.Failed)
            {
                // Only Failed leaves the default path.
                nextState = ConnectionStates.ErrorRead;
            }
            return nextState;
        }
    }
}
