/*
 * Outside simulation, and when the validator reports no wireless connection, checks that the
 * session's connected devices cover the detected side. It then posts its own Continue or Failed
 * event based on the device manager's verification result. HandleStateEvent turns a failure into
 * ErrorConnect in express fit mode; otherwise it resets the properties and returns to Detect.
 */
using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateVerifyWiredDevices : IConnectState
    {
        public ConnectStateVerifyWiredDevices(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)
        {
        }
        public override ConnectionStates State => ConnectionStates.VerifyWiredDevices;

        public override bool ShouldExecute()
        {
            // Runs only when the connected side contains the detected side, so verification starts
            // once every detected device is connected.
            return Session.GetConnectedSide().ContainsSide(this.StateMachine.GetDetectedSide()) && !this.StateMachine.IsSimulationMode && !Validator.WirelessConnection();
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            CommunicationStatusMessage verificationStatus = FrameworkController.DeviceManager.VerifyConnectingDevices(Session.GetConnectedSide());
            ConnectionStateEvents connectionStateEvent = ConnectionStateEvents.Continue;
            // Any status other than Success counts as a failure, not just one specific error.
            if (verificationStatus != CommunicationStatusMessage.Success)
            {
                connectionStateEvent = ConnectionStateEvents.Failed;
            }
            this.StateMachine.SetNextState(connectionStateEvent);
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            ConnectionStates retVal = defaultNextState;
            if (connectionStateEvent == ConnectionStateEvents.Failed)
            {
                //If in express fit mode then give error.
                if (this.StateMachine.IsInExpressFitMode)
                {
                    retVal = ConnectionStates.ErrorConnect;
                }
                else
                {
                    //Need to start over from detection
                    this.StateMachine.ResetProperties();
                    // ResetProperties runs before the return to Detect, so detection starts again
                    // from cleared state-machine properties.
                    retVal = ConnectionStates.Detect;
                }
            }

            return retVal;
        }
    }
}
