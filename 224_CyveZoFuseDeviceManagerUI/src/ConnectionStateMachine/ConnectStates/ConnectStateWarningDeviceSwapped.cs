/*
 * Detects right and left devices that have been swapped and warns the user. When the wireless
 * wizard is needed, ShouldExecute passes the wireless view model's right and left device info to
 * the swap check; otherwise it passes nulls. GetViewModelState picks the warning variant from the
 * product images and the communication device preference. HandleStateEvent restarts detection on
 * the wireless or the wired path, chosen by the same wizard test.
 */
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateWarningDeviceSwapped : IConnectState
    {
        public override ConnectionStates State
        {
            get { return ConnectionStates.WarningDeviceSwapped; }
        }

        public ConnectStateWarningDeviceSwapped(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            var isDeviceSwapped = false;
            // The same WirelessWizardNeeded check decides the restart path in HandleStateEvent.
            if (Validator.WirelessWizardNeeded())
            {
                isDeviceSwapped = Validator.DeviceSwapped(ConnectionWirelessViewModel.RightDeviceInfo, ConnectionWirelessViewModel.LeftDeviceInfo);
            }
            else
            {
                isDeviceSwapped = Validator.DeviceSwapped(null, null);
            }
            return isDeviceSwapped;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            // WrongSide stays in effect when at least one side has a non-blank product image.
            WarningStates warningState = WarningStates.WrongSide;
            var rightProductName = this.StateMachine.GetProductImage(CyveZo.Fuse.Common.EarSide.RIGHT_EAR);
            var leftProductName = this.StateMachine.GetProductImage(CyveZo.Fuse.Common.EarSide.LEFT_EAR);
            // When both images are null or whitespace, the generic swapped warning is used
            // instead, in a wireless or a wired variant.
            if ((rightProductName == null || string.IsNullOrWhiteSpace(rightProductName)) && (leftProductName == null || string.IsNullOrWhiteSpace(leftProductName)))
            {
                PreferenceEnum commDevicePreference = Session.GetCommDevicePreference();
                // The preference is checked for null before its ID is compared. An ID of
                // "FittingDongle:0" selects the wireless variant.
                if ((object)commDevicePreference != null && commDevicePreference.ID != null && commDevicePreference.ID == "FittingDongle:0")
                {
                    warningState = WarningStates.DevicesSwappedWireless;
                }
                else
                {
                    warningState = WarningStates.DevicesSwapped;
                }
            }
            this.InitializeWarning(warningState, CyveZo.Fuse.Common.EarSide.NO_EARS);
            return ConnectionViewModelStates.Warning;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // Both branches overwrite this, so the default next state is never returned.
            var stateEvent = defaultNextState;
            if (Validator.WirelessWizardNeeded())
            {
                stateEvent = ConnectionStates.DetectWireless;
            }
            else
            {
                stateEvent = ConnectionStates.Detect;
            }
            return stateEvent;
        }
    }
}
