/*
 * Detects devices on both ears unless the validator says the wireless wizard is needed, then
 * decides whether a failure counts as a real detection error. A failure goes to ErrorDetect only
 * when no device is reported missing. If a device is missing, the flow continues to the default
 * next state. DetectIgnoreSession is passed to detection and reset once any event is handled, so
 * it applies to a single detection pass.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateDetect : IConnectState
    {
        public ConnectStateDetect(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override ConnectionStates State => ConnectionStates.Detect;

        public override bool ShouldExecute()
        {
            return !Validator.WirelessWizardNeeded();
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            ConnectionViewModel.DetectDevices(EarSide.BOTH_EARS, StateMachine.DetectIgnoreSession);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            StateMachine.DetectIgnoreSession = false;
            ConnectionStates retVal = defaultNextState;
            if(connectionStateEvent == ConnectionStateEvents.Failed && !IsDeviceMissing())
            {
                retVal = ConnectionStates.ErrorDetect;
            }
            return retVal;
        }

        private bool IsDeviceMissing()
        {
            EarSide earSide = EarSide.NO_EARS;
            
            // With the preferred communication device ID "FittingDongle:0", the missing side is
            // worked out from the wireless view model's right and left device info; otherwise the
            // validator's parameterless DeviceMissing is used.
            if (Session.CommDevicePreference.Value.ID == "FittingDongle:0")
            {
                earSide = Validator.DeviceMissingWireless(ConnectionWirelessViewModel.RightDeviceInfo, ConnectionWirelessViewModel.LeftDeviceInfo);
            }
            else
            {
                earSide = Validator.DeviceMissing();
            }
            return earSide != EarSide.NO_EARS;
        }   
    }
}
