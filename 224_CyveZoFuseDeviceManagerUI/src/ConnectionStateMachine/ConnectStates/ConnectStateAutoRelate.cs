using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    /// <summary>
    /// Defines the Auto Relate state of the State Machine.
    /// </summary>
    public class ConnectStateAutoRelate : IConnectState
    {
        /// <summary>
        /// Kept separately from the base Session after the null check, so ShowAutoRelate never sees
        /// a null session.
        /// </summary>
        private ISession _Session;

        /// <summary>
        /// Overrides the State property of the parent class and returns AutoRelate.
        /// </summary>
        public override ConnectionStates State
        {
            get
            {
                return ConnectionStates.AutoRelate;
            }
        }

        /// <summary>
        /// Initialize the state
        /// </summary>
        public ConnectStateAutoRelate(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
            // The base constructor has already run, so a null session is only caught here after
            // the base has stored it.
            new ArgumentValidator().VerifyNonNull(session);            
            _Session = session;
        }

        #region IConnectState Implementation

        /// <summary>
        /// Determine if the autorelate should be run
        /// </summary>
        /// <returns>true if it should be shown, false otherwise.</returns>
        public override bool ShouldExecute()
        {
            return ShowAutoRelate();
        }

        /// <summary>
        /// Executes the action associated with the state.
        /// </summary>
        public override void ExecuteAction()
        {
            // Adds nothing beyond marking the state executed; the prompt itself is driven by the
            // view model state.
            base.ExecuteAction();
        }

        /// <summary>
        /// Gets the View State for this connection state.
        /// </summary>
        /// <returns>Connection view model state, AutoRelate.</returns>
        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.AutoRelate;
        }

        /// <summary>
        /// This state should not handle any transitions.
        /// </summary>
        /// <param name="defaultNextState">The default next state to return</param>
        /// <param name="connectionStateEvent">Unused</param>
        /// <returns>The defaultNextState</returns>
        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            // Every event, including a failure, follows the caller's default transition.
            return defaultNextState; 
        }
        #endregion

        /// <summary>
        /// Determines whether ot show prompt base on autorelate state.
        /// </summary>
        /// <returns>
        /// Returns <see cref="bool"/> indicating whether or not we should the autorelate.
        /// </returns>
        private bool ShowAutoRelate()
        {
            // The prompt runs only when the manager asks for it and the saved option is "Yes" or
            // "Prompt"; a null option or any other ID skips this state.
            return AutoRelateManager.Instance.DoPromptForAutoRelate(0) &&
                   _Session.AutorelateSaveOption != null &&
                  (_Session.AutorelateSaveOption.ID == "Yes" ||
                  _Session.AutorelateSaveOption.ID == "Prompt");
        }
    }
}
