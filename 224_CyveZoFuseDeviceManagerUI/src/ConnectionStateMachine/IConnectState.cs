using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine
{
    /// <summary>
    /// State machine interface to allow several states to execute logic based on the event publisher triggerring the connection state machine.
    /// </summary>
    public abstract class IConnectState
    {
        protected ConnectionDialogViewModel ConnectionDialogViewModel { get; private set; }
        protected ISession Session { get; private set; }
        protected IFrameWorkController FrameworkController { get; private set; }
        protected IConnectionValidation Validator { get; private set; }
        protected StateMachine StateMachine { get; private set; }

        #region View Model Properties
        protected ConnectionDFSViewModel ConnectionDFSViewModel { get; private set; }
        protected ConnectionDirectionalityViewModel ConnectionDirectionalityViewModel { get; private set; }
        protected ConnectionTypeViewModel ConnectionTypeViewModel { get; private set; }
        protected ConnectionViewModel ConnectionViewModel { get; private set; }
        protected ConnectionWarningViewModel ConnectionWarningViewModel { get; private set; }
        protected ConnectionWirelessViewModel ConnectionWirelessViewModel { get; private set; }
        protected ConnectionCompressionSelectionViewModel ConnectionCompressionSelectionViewModel { get; private set; }
        protected DisconnectViewModel DisconnectViewModel { get; private set; }
        protected SaveViewModel SaveViewModel { get; private set; }
        #endregion View Model Properties


        /// <summary>
        /// True if the action has been executed.
        /// </summary>
        public bool IsExecuted { get; protected set; }

        /// <summary>
        /// Gets a value indicating the device connection state that is associated with the derived type.
        /// </summary>
        public abstract ConnectionStates State { get; }

        /// <summary>
        /// Intialization to create the connection states.
        /// </summary>
        protected IConnectState(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
        {
            this.ConnectionDialogViewModel = connectionDialogViewModel;
            this.Session = session;
            this.FrameworkController = frameworkController;
            // The connection validator is fetched once here, so a null frameworkController fails
            // at construction rather than later.
            this.Validator = this.FrameworkController.GetConnectionValidation();

            // The state machine and every view model are copied from the dialog view model at
            // construction; a state built before the dialog has set them keeps nulls and does not
            // pick up later values.
            this.StateMachine = this.ConnectionDialogViewModel.StateMachine;
            this.ConnectionDFSViewModel = this.ConnectionDialogViewModel.ConnectionDFSViewModel;
            this.ConnectionDirectionalityViewModel = this.ConnectionDialogViewModel.ConnectionDirectionalityViewModel;
            this.ConnectionTypeViewModel = this.ConnectionDialogViewModel.ConnectionTypeViewModel;
            this.ConnectionViewModel = this.ConnectionDialogViewModel.ConnectionViewModel;
            this.ConnectionWarningViewModel = this.ConnectionDialogViewModel.ConnectionWarningViewModel;
            this.ConnectionWirelessViewModel = this.ConnectionDialogViewModel.ConnectionWirelessViewModel;
            this.ConnectionCompressionSelectionViewModel = this.ConnectionDialogViewModel.ConnectionCompressionSelectionViewModel;
            this.DisconnectViewModel = this.ConnectionDialogViewModel.DisconnectViewModel;
            this.SaveViewModel = this.ConnectionDialogViewModel.SaveViewModel;

            // A new state starts unexecuted; only ExecuteAction sets this, and nothing here resets
            // it.
            this.IsExecuted = false;
        }

        /// <summary>
        /// Executes the action associated with the state.
        /// </summary>
        public virtual void ExecuteAction()
        {
            // Derived states call this first so the flag is set even if their own work then throws
            // or shows a dialog.
            this.IsExecuted = true;
        }

        /// <summary>
        /// Determine if the executing.
        /// </summary>
        /// <returns>true if it should be run, false otherwise.</returns>
        public abstract bool ShouldExecute();

        /// <summary>
        /// Gets the View State for this connection state.
        /// </summary>
        /// <returns>Connection view model state.</returns>
        public abstract ConnectionViewModelStates GetViewModelState();

        /// <summary>
        /// Handles the state event triggered by the view model.
        /// </summary>
        /// <param name="defaultNextState">The default next state based on the current state</param>
        /// <param name="connectionStateEvent">the state</param>
        /// <returns>The next connection state request event.</returns>
        public abstract ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent);

        /// <summary>
        /// Intialize the connection warning state
        /// </summary>
        protected virtual void InitializeWarning(WarningStates connectionState, CyveZo.Fuse.Common.EarSide side = CyveZo.Fuse.Common.EarSide.NO_EARS)
        {
            // Without a warning view model or state machine the warning is silently not set up, so
            // the caller still switches view but shows stale values.
            if (ConnectionWarningViewModel != null && this.StateMachine != null)
            {
                ConnectionWarningViewModel.Side = side;
                ConnectionWarningViewModel.RightProductPicturePath = this.StateMachine.GetProductImage(CyveZo.Fuse.Common.EarSide.RIGHT_EAR);
                ConnectionWarningViewModel.LeftProductPicturePath = this.StateMachine.GetProductImage(CyveZo.Fuse.Common.EarSide.LEFT_EAR);
                ConnectionWarningViewModel.RightProductName = this.StateMachine.GetProductName(CyveZo.Fuse.Common.EarSide.RIGHT_EAR);
                ConnectionWarningViewModel.LeftProductName = this.StateMachine.GetProductName(CyveZo.Fuse.Common.EarSide.LEFT_EAR);
                // WarningState is set last, after both sides' images and names, so anything
                // reacting to it sees complete product data.
                ConnectionWarningViewModel.WarningState = connectionState;
            }
        }

        /// <summary>
        /// Handle the error state transition and permit fitting to resume for the other side if required.
        /// </summary>
        /// <returns>Default state CloseDialog</returns>
        protected virtual ConnectionStates HandleErrorStateEvent()
        {
            // Closing the dialog is the default; only a single lost side of a binaural fitting
            // changes it to DeviceMissing.
            ConnectionStates defaultNextState = ConnectionStates.CloseDialog;
            if (FrameworkController != null)
            {
                if (this.StateMachine != null && this.StateMachine.IsInExpressFitMode)
                {
                    // In express fit mode both sides are removed, whichever side failed.
                    FrameworkController.RemoveFittingForSide(CyveZo.Fuse.Common.EarSide.BOTH_EARS, true);
                }
                else
                {
                    CyveZo.Fuse.Common.EarSide disconnectedSide = this.Session.GetDisconnectedSide();
                    // Only a binaural session that lost exactly one side, not already recorded as
                    // lost, keeps the dialog open; a Both or Undefined side falls through to
                    // closing.
                    if (this.Session.IsBinaural && disconnectedSide.IsMonaural() && (this.StateMachine == null || !this.StateMachine.LostConnectionSide.ContainsSide(disconnectedSide)))
                    {
                        // The device is cleared in the manager and in the view model so the dialog
                        // no longer shows the lost side as connected.
                        FrameworkController.DeviceManager.ClearDevice(disconnectedSide);
                        if(disconnectedSide == CyveZo.Fuse.Common.EarSide.RIGHT_EAR)
                        {
                            ConnectionViewModel.RightDevice = null;
                        }
                        else if (disconnectedSide == CyveZo.Fuse.Common.EarSide.LEFT_EAR)
                        {
                            ConnectionViewModel.LeftDevice = null;
                        }
                        defaultNextState = ConnectionStates.DeviceMissing;
                    }
                }
                // Connecting is only re-enabled when the dialog closes; on DeviceMissing the
                // dialog stays open to handle the missing side.
                if (defaultNextState == ConnectionStates.CloseDialog)
                {
                    FrameworkController.UpdateCanConnect(CyveZo.Fuse.Common.EarSide.BOTH_EARS);
                }
            }
            return defaultNextState;
        }
    }
}
