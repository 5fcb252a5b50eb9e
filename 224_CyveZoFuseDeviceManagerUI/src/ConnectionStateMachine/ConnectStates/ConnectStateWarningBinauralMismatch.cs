/*
 * Warns when the right and left products cannot be fitted binaurally. ShouldExecute stores the
 * validator's CanFitBinaural result, and any value other than OK enters the state.
 * GetViewModelState maps that result to a warning type. HandleStateEvent closes the dialog, unless
 * a single side is reconnecting, in which case it returns to LostConnection.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateWarningBinauralMismatch : IConnectState
    {
        /// <summary>
        /// Written by ShouldExecute and read by GetViewModelState, so ShouldExecute must run first.
        /// </summary>
        private CanFitBinaural _CanFitBinaurally;

        public override ConnectionStates State
        {
            get { return ConnectionStates.WarningBinauralMismatch; }
        }

        public ConnectStateWarningBinauralMismatch(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            _CanFitBinaurally = Validator.CanDevicesBeFitBinaurally(this.StateMachine.RightProduct, this.StateMachine.LeftProduct);
            return _CanFitBinaurally != CanFitBinaural.OK;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            // Four mismatch kinds have a warning. Any other value other than OK throws, so a new
            // CanFitBinaural value needs a case here.
            switch (_CanFitBinaurally)
            {
                case CanFitBinaural.MisMatchAccessories:
                    this.InitializeWarning(WarningStates.AccessoryMismatch, EarSide.NO_EARS);
                    break;
                case CanFitBinaural.MisMatchAlgo:
                    this.InitializeWarning(WarningStates.AlgoMismatch, EarSide.NO_EARS);
                    break;
                case CanFitBinaural.MisMatchMFI:
                    this.InitializeWarning(WarningStates.MFINonMFI, EarSide.NO_EARS);
                    break;
                case CanFitBinaural.MisMatchWireless:
                    this.InitializeWarning(WarningStates.WirelessWired, EarSide.NO_EARS);
                    break;
                default:
                    throw new Exception("ViewModel State handling not defined for SetViewModelStateBinauralError: " + _CanFitBinaurally);
            }
            return ConnectionViewModelStates.Warning;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // The event and the default next state are both ignored.
            var stateEvent = ConnectionStates.CloseDialog;
            // Only a single side counts. BOTH_EARS or NO_EARS closes the dialog.
            if (StateMachine.ReconnectingSide == EarSide.RIGHT_EAR || StateMachine.ReconnectingSide == EarSide.LEFT_EAR)
            {
                stateEvent = ConnectionStates.LostConnection;
            }
            return stateEvent;
        }
    }
}
