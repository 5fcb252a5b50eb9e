/*
 * Handles a device missing on one or both sides. When the communication device preference ID is
 * "FittingDongle:0", ShouldExecute finds the missing side with a wireless check against the state
 * machine's right and left devices. Otherwise it uses a general check. It caches the result for
 * the later calls. ExecuteAction shows the missing-device prompt and sets the fitting dongle LEDs.
 * HandleStateEvent maps the user's choice (retry, replace wireless, simulate, binaural to
 * monaural, back) to a next state. Unless the next state is LostConnection, it sets the
 * reconnecting side's dongle LED back to Idle on the way out.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateDeviceMissing : IConnectState
    {
        /// <summary>
        /// Side found missing by the last ShouldExecute call. ExecuteAction and HandleStateEvent
        /// read it, so they depend on ShouldExecute having run first.
        /// </summary>
        private EarSide _DeviceMissingSide;

        public override ConnectionStates State
        {
            get { return ConnectionStates.DeviceMissing; }
        }

        public ConnectStateDeviceMissing(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            if (Session.CommDevicePreference.Value.ID == "FittingDongle:0")
            {
                _DeviceMissingSide = Validator.DeviceMissingWireless(this.StateMachine.RightDevice, this.StateMachine.LeftDevice);
            }
            else
            {
                _DeviceMissingSide = Validator.DeviceMissing();
            }
                
            // NO_EARS from either check means nothing is missing and this state is skipped.
            return _DeviceMissingSide != EarSide.NO_EARS;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            Logger.NlogUserWait(State.ToString());
            base.ExecuteAction();
            // The connected side feeds both the prompt and the LED choices below.
            EarSide connectedSide = this.Session.GetConnectedSide();
            this.ConnectionViewModel.PrepareDeviceMissing(_DeviceMissingSide, connectedSide);

            // Update reconnect side to make sure that the ready sign is shown on the right instrument
            if (this.StateMachine.ReconnectingSide != EarSide.NO_EARS)
            {
                // While a reconnect is in progress, the connected side's LED shows NotConnected
                // and the reconnecting side's LED shows DetectingNahDspo.
                this.FrameworkController.DeviceManager.FittingDongleSetLedStatus(connectedSide, FittingDongleStatus.NotConnected);
                this.FrameworkController.DeviceManager.FittingDongleSetLedStatus(this.StateMachine.ReconnectingSide, FittingDongleStatus.DetectingNahDspo);
            }
            else if (connectedSide != EarSide.NO_EARS)
            {
                // With no reconnect but one side connected, the connected side's LED shows
                // NotConnected and the opposite side's shows Idle. When nothing is connected, the
                // LEDs are left as they are.
                this.FrameworkController.DeviceManager.FittingDongleSetLedStatus(connectedSide, FittingDongleStatus.NotConnected);
                this.FrameworkController.DeviceManager.FittingDongleSetLedStatus(connectedSide.GetOppositeSide(), FittingDongleStatus.Idle);
            }
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Logger.NlogUserContinue(State.ToString());
            var stateEvent = defaultNextState;
            switch (connectionStateEvent)
            {
                case ConnectionStateEvents.Retry:
                    // The wireless selections are copied into the connection view model before
                    // detection restarts.
                    CopyWirelessInstrumentsToConnect();
                    stateEvent = ConnectionStates.Detect;
                    break;
                case ConnectionStateEvents.ReplaceDeviceWirelessConnection:
                    // On the dongle path the side to replace comes from LostConnectionSide and the
                    // next state is DetectWireless. The other path uses the missing side and goes
                    // to ReplaceWireless.
                    if (Session.CommDevicePreference.Value.ID == "FittingDongle:0")
                    {
                        this.StateMachine.ReplaceWirelessSide = this.StateMachine.LostConnectionSide;
                        stateEvent = ConnectionStates.DetectWireless;
                    }
                    else
                    {
                        this.StateMachine.ReplaceWirelessSide = _DeviceMissingSide;
                        stateEvent = ConnectionStates.ReplaceWireless;
                    }
                    break;
                case ConnectionStateEvents.SimulateMissingDevice:
                    // The activated product side is combined with the detected side and filtered
                    // by the missing side. If any side remains, the missing side is simulated and
                    // its device is cleared. Otherwise every active product is marked as a session
                    // mismatch for BOTH_EARS and the dialog closes.
                    if (Session.GetActivatedProductSide().GetCombinedSide(this.StateMachine.GetDetectedSide()).GetFilteredSide(_DeviceMissingSide) != EarSide.NO_EARS)
                    {
                        this.StateMachine.SimulatingOneSide = _DeviceMissingSide;
                        this.FrameworkController.DeviceManager.ClearDevice(_DeviceMissingSide);
                    }
                    else
                    {
                        this.StateMachine.FrameworkController.SetActiveProductsStateForSessionMisMatch(EarSide.BOTH_EARS);
                        stateEvent = ConnectionStates.CloseDialog;
                    }
                    break;
                case ConnectionStateEvents.BinauralToMonauralSession:
                    this.StateMachine.BinauralToMonauralNeededSide = _DeviceMissingSide;
                    break;
                case ConnectionStateEvents.Back:
                    // Back checks in a fixed order. One side connected and one simulated closes
                    // the dialog. A pending reconnect returns to LostConnection. Any connected
                    // products close the dialog. Otherwise the flow goes back to choosing the
                    // communication device.
                    if (Session.IsOneSideConnectedOneSideSimulated(EarSide.BOTH_EARS))
                    {
                        stateEvent = ConnectionStates.CloseDialog;
                    }
                    else if (this.StateMachine.ReconnectingSide != EarSide.NO_EARS)
                    {
                        stateEvent = ConnectionStates.LostConnection;
                    }
                    else if(Session.HasConnectedProducts())
                    {
                        stateEvent = ConnectionStates.CloseDialog; 
                    }
                    else
                    {
                        stateEvent = ConnectionStates.SelectCommDevice;
                    }
                    break;
            }
            // For every other next state the reconnecting side's LED is set to Idle, including
            // when ReconnectingSide is NO_EARS.
            if (stateEvent != ConnectionStates.LostConnection)
            {
                this.FrameworkController.DeviceManager.FittingDongleSetLedStatus(this.StateMachine.ReconnectingSide, FittingDongleStatus.Idle);
            }
            return stateEvent;
        }

        /// <summary>
        /// Acts only on the "FittingDongle:0" path when the session has no product serial numbers.
        /// It copies the right and left product (null where no wireless instrument is set) and the
        /// device info from the wireless view model.
        /// </summary>
        private void CopyWirelessInstrumentsToConnect()
        {
            if (Session.CommDevicePreference.Value.ID == "FittingDongle:0" && !Session.HaveProductsSerialNumber())
            {
                this.ConnectionViewModel.RightProduct = this.ConnectionWirelessViewModel.RightInstrument != null ? this.ConnectionWirelessViewModel.RightInstrument.Product : null;
                this.ConnectionViewModel.LeftProduct = this.ConnectionWirelessViewModel.LeftInstrument != null ? this.ConnectionWirelessViewModel.LeftInstrument.Product : null;
                this.ConnectionViewModel.RightDevice = this.ConnectionWirelessViewModel.RightDeviceInfo;
                this.ConnectionViewModel.LeftDevice = this.ConnectionWirelessViewModel.LeftDeviceInfo;
            }
        }
    }
}
