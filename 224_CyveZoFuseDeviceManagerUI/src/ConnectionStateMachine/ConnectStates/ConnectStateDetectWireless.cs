/*
 * Runs only when the preferred communication device ID is "FittingDongle:0". It resets the
 * wireless view model when its view is requested and starts wireless device detection in
 * ExecuteAction. HandleStateEvent ignores defaultNextState. A Back event picks where to return,
 * and every other event stores the right and left devices on the connection view model and moves
 * to DetectDone.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateDetectWireless : IConnectState
    {
        public ConnectStateDetectWireless(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override ConnectionStates State => ConnectionStates.DetectWireless;

        public override bool ShouldExecute()
        {
            return Session.CommDevicePreference.Value.ID == "FittingDongle:0";
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            ConnectionWirelessViewModel.ResetViewModel();
            return ConnectionViewModelStates.DetectWireless;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            Logger.NlogUserWait(State.ToString());
            ConnectionWirelessViewModel.StartDeviceDetection();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Logger.NlogUserContinue(State.ToString());
            ConnectionStates retVal = ConnectionStates.DetectDone;
            if (connectionStateEvent == ConnectionStateEvents.Back)
            {
                // Backing out of a reconnect merges ReconnectingSide into LostConnectionSide
                // through GetCombinedSide and clears ReconnectingSide, so the lost-connection
                // state sees both; for example, with RIGHT_EAR already lost and LEFT_EAR
                // reconnecting, both sides end up recorded as lost.
                if (this.StateMachine.ReconnectingSide != EarSide.NO_EARS)
                {
                    this.StateMachine.LostConnectionSide = this.StateMachine.LostConnectionSide.GetCombinedSide(this.StateMachine.ReconnectingSide);
                    this.StateMachine.ReconnectingSide = EarSide.NO_EARS;
                    if (this.StateMachine.IsInExpressFitMode)
                    {
                        retVal = ConnectionStates.LostConnectionExpressFit;

                    }
                    else
                    {
                        retVal = ConnectionStates.LostConnection;
                    }
                }
                else if(Session.HasConnectedProducts())
                {
                    retVal = ConnectionStates.CloseDialog;
                }
                else
                {
                    retVal = ConnectionStates.SelectCommDevice;
                }
            }
            else
            {
                // Sides already connected keep the device info the connection view model holds, so
                // a new wireless scan does not replace it; only unconnected sides take the newly
                // detected info.
                EarSide connectedSide = Session.GetConnectedSide();
                DetectedDeviceInformation? rightInfo = ConnectionWirelessViewModel.RightDeviceInfo;
                DetectedDeviceInformation? leftInfo = ConnectionWirelessViewModel.LeftDeviceInfo;
                //Preserve this info if already connected.
                if (connectedSide.ContainsSide(EarSide.RIGHT_EAR))
                {
                    rightInfo = ConnectionViewModel.RightDevice;
                }
                if (connectedSide.ContainsSide(EarSide.LEFT_EAR))
                {
                    leftInfo = ConnectionViewModel.LeftDevice;
                }
                ConnectionViewModel.SetWirelessDevices(rightInfo, leftInfo);
            }
            return retVal;
        }
    }
}
