/*
 * Decides whether DFS calibration is needed for connected instruments, resets the DFS view model
 * when its view is requested, and prepares calibration in ExecuteAction. The user-wait log is
 * written before the base action here, and HandleStateEvent logs the user's continue and always
 * follows the default next state.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateDfsCalibration : IConnectState
    {
        public ConnectStateDfsCalibration(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override ConnectionStates State => ConnectionStates.DfsCalibration;

        public override bool ShouldExecute()
        {
            EarSide connectedSide = Session.GetConnectedSide();
            bool retVal = false;
            // With nothing connected the state is skipped. Otherwise, express fit mode, DFS
            // calibration mode or a side flagged by the framework controller is enough to run it.
            if (connectedSide != EarSide.NO_EARS)
            {
                retVal = this.StateMachine.IsInExpressFitMode ||
                         this.StateMachine.IsDfsCalibrationMode ||
                         FrameworkController.NeedDfsCalibrationSide != EarSide.NO_EARS;

                // Once reconfiguration has completed, any connected side whose instrument the
                // validator does not report as fresh also triggers calibration; for example, a
                // connected right ear with a non-fresh instrument makes the result true even if
                // the left one is fresh.
                if (!retVal && this.StateMachine.IsReconfigurationCompleted)
                {
                    if (connectedSide.ContainsSide(EarSide.RIGHT_EAR) && !Validator.GetIsFreshInstrument(EarSide.RIGHT_EAR, false) ||
                        connectedSide.ContainsSide(EarSide.LEFT_EAR) && !Validator.GetIsFreshInstrument(EarSide.LEFT_EAR, false))
                    {
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            ConnectionDFSViewModel.ResetViewModel();
            return ConnectionViewModelStates.DFS;
        }

        public override void ExecuteAction()
        {
            Logger.NlogUserWait(State.ToString());
            base.ExecuteAction();
            ConnectionDFSViewModel.PrepareDfsCalibration();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Logger.NlogUserContinue(State.ToString());
            return defaultNextState;
        }
    }
}
