using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    /// <summary>
    /// This state checks to see if there are active fittings (and their corresponding product types) that
    /// would conflict with the device(s) being connected. 
    /// </summary>
    public class ConnectStateFactoryClearSession : ConnectStateClearSession
    {
        /// <summary>
        /// Factory clear session state
        /// </summary>
        protected override ConnectionStates ConnectionState
        {
            // Used by the base State property, so the machine knows this state as
            // FactoryClearSession.
            get { return ConnectionStates.FactoryClearSession; }
        }

        /// <summary>
        /// Warning message for the state.
        /// </summary>
        protected override string WarningMessage
        {
            // String service key for the factory reset warning text, resolved when the message box
            // is shown.
            get { return FactoryResetWarning; }
        }

        /// <summary>
        /// Warning caption for the state.
        /// </summary>
        protected override string WarningCaption
        {
            get { return FactoryResetWarningCaption; }
        }

        /// <summary>
        /// Connection ViewModel state for this state.
        /// </summary>
        protected override ConnectionViewModelStates ViewModelState
        {
            get
            {
                // Shares the clear session logic with the firmware state and differs only in the
                // view shown and the warning strings.
                return ConnectionViewModelStates.FactoryReset;
            }
        }

        /// <summary>
        /// Keys passed to the string service, not display text; the text comes from the string
        /// service lookup.
        /// </summary>
        private readonly string FactoryResetWarning = "4050";
        private readonly string FactoryResetWarningCaption = "4049";

        /// <summary>
        /// Initializes the state.
        /// </summary>
        public ConnectStateFactoryClearSession(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) 
            : base(connectionDialogViewModel, session, frameworkController) 
        {
        }
    }
}
