/*
 * Shows the DBSPL warning when a connected product exceeds the maximum MPO. The check uses the
 * wireless view model's device info when the wireless wizard is needed, and the validator's own
 * data otherwise. The warning is then suppressed when no detected ear remains after filtering by
 * the simulated side and the session's connected side. The state never alters routing.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateWarningDb : IConnectState
    {
        #region Properties
        public override ConnectionStates State
        {
            get
            {
                return ConnectionStates.WarningDb;
            }
        }
        #endregion

        #region Constructors
        public ConnectStateWarningDb(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : 
            base(connectionDialogViewModel, session, frameworkController)
        {
        }
        #endregion

        #region Methods
        public override bool ShouldExecute()
        {
            bool exceedsDB = false;
            // Two different validator overloads are used. The wireless one needs both right and
            // left device info from the wireless view model.
            if (Validator.WirelessWizardNeeded())
            {
                exceedsDB = Validator.ProductExceedsMaxMPO(ConnectionWirelessViewModel.RightDeviceInfo,
                                                           ConnectionWirelessViewModel.LeftDeviceInfo);
            }
            else
            {
                exceedsDB = Validator.ProductExceedsMaxMPO();
            }

            if (exceedsDB)
            {
                // Detected sides are filtered first by SimulatingOneSide and then by the connected
                // side. If the chain ends at NO_EARS, no real ear is left to warn about, so the
                // result is reset to false.
                if (FrameworkController.DeviceManager.GetDetectedSide().GetFilteredSide(StateMachine.SimulatingOneSide).GetFilteredSide(Session.GetConnectedSide()) == EarSide.NO_EARS)
                {
                    exceedsDB = false;
                }
            }

            return exceedsDB;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            // Choosing the view also sets up the warning content, so this call has a side effect
            // and is more than a lookup.
            InitializeWarning(WarningStates.DBSPL);
            return ConnectionViewModelStates.Warning;
        }

        public override void ExecuteAction()
        {
            Logger.NlogUserWait(State.ToString());
            base.ExecuteAction();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Logger.NlogUserContinue(State.ToString());
            return defaultNextState;
        }
        #endregion
    }
}
