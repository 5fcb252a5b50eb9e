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
    public class ConnectStateFirmwareClearSession : ConnectStateClearSession
    {
        /// <summary>
        /// Firmware clear session state
        /// </summary>
        protected override ConnectionStates ConnectionState
        {
            // Used by the base State property, so the machine knows this state as
            // FirmwareClearSession.
            get { return ConnectionStates.FirmwareClearSession; }
        }

        /// <summary>
        /// Warning message for the state.
        /// </summary>
        protected override string WarningMessage
        {
            // String service key for the instrument update warning, resolved when the message box
            // is shown.
            get { return UpdateInstrumentWarning; }
        }

        /// <summary>
        /// Warning caption for the state.
        /// </summary>
        protected override string WarningCaption
        {
            get { return UpdateInstrumentWarningCaption; }
        }

        /// <summary>
        /// Connection ViewModel state for this state.
        /// </summary>
        protected override ConnectionViewModelStates ViewModelState
        {
            get
            {
                // Shares the clear session logic with the factory state and differs only in the
                // view shown and the warning strings.
                return ConnectionViewModelStates.FirmwareInfo;
            }
        }

        /// <summary>
        /// Keys passed to the string service, not display text; the text comes from the string
        /// service lookup.
        /// </summary>
        private readonly string UpdateInstrumentWarning = "8909";
        private readonly string UpdateInstrumentWarningCaption = "8910";

        /// <summary>
        /// Initializes the state.
        /// </summary>
        public ConnectStateFirmwareClearSession(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }
    }
}
