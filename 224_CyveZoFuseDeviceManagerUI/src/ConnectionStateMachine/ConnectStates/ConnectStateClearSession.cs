using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI;
using CyveZo.Fuse.UI.CustomControls;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    /// <summary>
    /// This state checks to see if there are active fittings (and their corresponding product types) that
    /// would conflict with the device(s) being connected. 
    /// </summary>
    public abstract class ConnectStateClearSession : IConnectState
    {
        /// <summary>
        /// Packaged warning message.
        /// </summary>
        protected abstract string WarningMessage { get; }

        /// <summary>
        /// Packaged warning caption. Used as a heading in the warning dialog.
        /// </summary>
        protected abstract string WarningCaption { get; }

        /// <summary>
        /// Connection viewmodel view state.
        /// </summary>
        protected abstract ConnectionViewModelStates ViewModelState { get; }

        /// <summary>
        /// State Machine state.
        /// </summary>
        protected abstract ConnectionStates ConnectionState { get; }
        
        /// <summary>
        /// Overrides the State property of the parent class and returns a derived type.
        /// </summary>
        public override ConnectionStates State
        {
            // Each derived type supplies its own state value, so one base class serves both the
            // factory reset and the firmware flows.
            get { return ConnectionState; }
        }
        
        /// <summary>
        /// Taken from the dialog view model at construction; warning keys are resolved through it
        /// only when ExecuteAction runs.
        /// </summary>
        IStringServiceManager _StringService;

        /// <summary>
        /// Initializes the state.
        /// </summary>
        public ConnectStateClearSession(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
            _StringService = connectionDialogViewModel.StringService;
        }
        
        #region IConnectState Implementation

        /// <summary>
        /// Determine if the clear session state should run.
        /// </summary>
        /// <returns>true if it should be shown, false otherwise.</returns>
        public override bool ShouldExecute()
        {
            // Runs only while any active product exists; with none there is nothing to clear and
            // the warning is skipped.
            return !Session.HasNoActiveProducts();
        }

        /// <summary>
        /// Gets the View State for this connection state.
        /// </summary>
        /// <returns>Connection view model state for clear session.</returns>
        public override ConnectionViewModelStates GetViewModelState()
        {
            return ViewModelState;
        }

        /// <summary>
        /// Executes the detection of active fittings in clearing the active sessions.
        /// </summary>
        public override void ExecuteAction()
        {
            base.ExecuteAction();
            // The modal warning blocks until the user answers; any result other than OK, including
            // closing the box, counts as cancel.
            if (MessageBoxDialog.ShowGeneralMessage(_StringService.GetString(WarningMessage),
                                                    _StringService.GetString(WarningCaption),
                                                    MessageBoxButtonOptions.OKCancel,
                                                    DialogImages.Warning) == MessageBoxButtonOptions.OK)
            {
                // Clear the fittings out
                FrameworkController.RemoveFittingForSide(EarSide.BOTH_EARS, true);
                // Fittings are removed before the active products are cleared, so the next state
                // sees an empty session.
                Session.ClearActiveProducts();

                // The next state is requested from inside the action, so the transition happens
                // only after the user has answered.
                StateMachine.SetNextState(ConnectionStateEvents.Continue);
            }
            else
            {
                // A cancel is raised as Failed, which HandleStateEvent turns into closing the
                // dialog.
                StateMachine.SetNextState(ConnectionStateEvents.Failed);
            }
        }

        /// <summary>
        /// Handle the FrameWorkController HA State events and transition state appropriately
        /// </summary>
        /// <param name="defaultNextState">The default next state to transition</param>
        /// <param name="connectionStateEvent">The event signal to transition on</param>
        /// <returns>The next connection state.</returns>
        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            ConnectionStates nextState = defaultNextState;

            switch (connectionStateEvent)
            {
                case ConnectionStateEvents.Failed:
                    // Declining the warning ends the connection flow instead of continuing with
                    // fittings still active.
                    nextState = ConnectionStates.CloseDialog; ;
                    break;
                // Continue and any other event follow the caller's default transition.
                default:
                    nextState = defaultNextState;
                    break;
            }

            return nextState;
        }
        #endregion
    }
}
