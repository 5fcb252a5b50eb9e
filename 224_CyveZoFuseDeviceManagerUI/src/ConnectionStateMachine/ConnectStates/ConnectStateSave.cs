/*
 * Runs the save step of the connection flow and chooses where device data is saved from the
 * initial window state, the fitting mode and the connected ear sides. ShouldExecute runs the step
 * only when a side needs saving or express fit is active. GetViewModelState resets the save view
 * model before ExecuteAction starts the save. HandleStateEvent sends a failed save to the
 * save-error state and otherwise keeps the default next state.
 */
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateSave : IConnectState
    {
        private ConnectionDialogViewModel _ConnectionDialogViewModel;

        public override ConnectionStates State
        {
            get { return Common.ConnectionStates.Save; }
        }

        public ConnectStateSave(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
            ArgumentValidator validator = new ArgumentValidator();
            validator.VerifyParamsNonNull(connectionDialogViewModel);
            _ConnectionDialogViewModel = connectionDialogViewModel;
        }

        public override bool ShouldExecute()
        {
            return (StateMachine.SaveNeededSide != EarSide.NO_EARS || StateMachine.IsInExpressFitMode);
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            SaveViewModel.ResetViewModel();
            return ConnectionViewModelStates.Save;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            // Lets the dialog fit its height to the save content.
            _ConnectionDialogViewModel.SizeToContent = SizeToContent.Height;
            if (StateMachine.InitialState == ConnectionWindowState.AutomaticConnectSaveReadOtherDevice)
            {
                DeviceSaveOptions saveOption = DeviceSaveOptions.Both;
                // In the automatic connect-save-read mode, saving both targets happens only in
                // normal fitting mode, and any other mode saves to the host only.
                if (Session.Mode != FittingMode.NormalFittingMode)
                {
                    saveOption = DeviceSaveOptions.Host;
                }
                SaveViewModel.StartSave(saveOption);
            }
            else if (Session.GetConnectedSide() != EarSide.NO_EARS)
            {
                if (Session.CanLoadFromHost() || StateMachine.IsInExpressFitMode)
                {
                    SaveViewModel.StartSave(DeviceSaveOptions.Both);
                }
                else
                {
                    SaveViewModel.StartSave(DeviceSaveOptions.Both);
                }
            }
            else if (Session.CanLoadFromHost())
            {
                SaveViewModel.StartSave(DeviceSaveOptions.Host);
            }
            else
            {
                // With no connected side and nothing to load from the host, there is nothing to
                // save, so the completion event is raised at once and the machine moves on.
                StateMachine.SetNextState(ConnectionStateEvents.SaveDevicesCompleted);
            }
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, Common.ConnectionStateEvents connectionStateEvent)
        {
            // Progress data is cleared for every event, success or failure, before the next state
            // is chosen.
            ConnectionViewModel.ClearProgressData();
            ConnectionStates state = defaultNextState;
            if (connectionStateEvent == ConnectionStateEvents.Failed)
            {
                state = ConnectionStates.ErrorSave;
            }
            return state;
        }
    }
}
