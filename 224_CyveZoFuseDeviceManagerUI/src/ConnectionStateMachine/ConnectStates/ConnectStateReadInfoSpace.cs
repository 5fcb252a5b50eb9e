/*
 * Decides whether ear-side information still has to be read from the instruments during
 * connection, asks the connection view model to read it, and routes a failure to the connect-error
 * state. ShouldExecute records the side that needs the read in a field. ExecuteAction then passes
 * that recorded side on, so ShouldExecute must run before ExecuteAction.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateReadInfoSpace : IConnectState
    {
        #region Properties
        public override ConnectionStates State
        {
            get
            {
                return ConnectionStates.ReadInfoSpace;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Side chosen by the latest ShouldExecute call and read again by ExecuteAction. NO_EARS
        /// means nothing needs reading.
        /// </summary>
        private EarSide _InfoSpaceReadNeededSide;
        #endregion

        #region Constructors
        public ConnectStateReadInfoSpace(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : 
            base(connectionDialogViewModel, session, frameworkController)
        {
        }
        #endregion

        #region Methods
        public override bool ShouldExecute()
        {
            // Starts from NO_EARS so that simulation mode never asks the validator and the state
            // is skipped.
            _InfoSpaceReadNeededSide = EarSide.NO_EARS;
            if (!StateMachine.IsSimulationMode)
            {
                _InfoSpaceReadNeededSide = Validator.InfoSpaceReadNeeded();
            }
            return (_InfoSpaceReadNeededSide != EarSide.NO_EARS);
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            // Reads only the side recorded by ShouldExecute, for example LEFT_EAR when the
            // validator reported only the left ear.
            ConnectionViewModel.ReadInfoSpace(_InfoSpaceReadNeededSide);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // Progress data is cleared on every event, whether it is success, failure or anything
            // else.
            ConnectionViewModel.ClearProgressData();
            ConnectionStates returnState = defaultNextState;
            // Only Failed changes the route. Every other event keeps the default next state.
            if ( connectionStateEvent == ConnectionStateEvents.Failed)
            {
                returnState = ConnectionStates.ErrorConnect;
            }
            return returnState;
        }
        #endregion
    }
}
