/*
 * Warns about missing Tel/DAI options on the instruments. The validator fills the state machine's
 * per-ear missing-option fields. When a monaural-to-binaural side is set, the warning appears only
 * if that side is among the sides missing options. The state otherwise uses the default view and
 * routing.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateWarningMissingOptions : IConnectState
    {
        #region Properties
        public override ConnectionStates State
        {
            get
            {
                return ConnectionStates.WarningMissingOptions;
            }
        }
        #endregion

        #region Constructors
        public ConnectStateWarningMissingOptions(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController):
            base(connectionDialogViewModel, session, frameworkController)
        {
        }
        #endregion

        #region Methods
        public override bool ShouldExecute()
        {
            // Passed by ref, so the validator can overwrite the state machine's right and left
            // missing-option fields as well as return the affected side.
            EarSide sideInNeed = Validator.MissingTelDAIOptions(ref StateMachine.RightHIMissingOptions, ref StateMachine.LeftHIMissingOptions);
            if ( sideInNeed == EarSide.NO_EARS)
            {
                return false;
            }

            // Without a monaural-to-binaural conversion, any side missing options triggers the
            // warning.
            if ( StateMachine.MonauralToBinauralSide == EarSide.NO_EARS)
            {
                return true; // no mono
            }

            // During a conversion, the warning is limited to whether the missing-option side
            // contains the conversion side.
            return sideInNeed.ContainsSide(StateMachine.MonauralToBinauralSide);
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            InitializeWarning(WarningStates.ManageMissingOptions);
            return ConnectionViewModelStates.Warning;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            return defaultNextState;
        }

        #endregion
    }
}
