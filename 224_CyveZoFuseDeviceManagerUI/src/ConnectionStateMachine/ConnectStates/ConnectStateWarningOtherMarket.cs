/*
 * Shows a warning when products that are displayed only on connect are in use. The warning text
 * depends on which ear's product in the connection view model has the DisplayOnConnect mode.
 * ShouldExecute asks the validator, GetViewModelState initializes the warning and then sets its
 * first message. Routing always follows the default.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateWarningOtherMarket : IConnectState
    {
        #region Properties
        public override ConnectionStates State
        {
            get
            {
                return ConnectionStates.WarningOtherMarket;
            }
        }
        #endregion

        #region Constructors
        public ConnectStateWarningOtherMarket(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : 
            base(connectionDialogViewModel, session, frameworkController)
        {
        }
        #endregion
        #region Methods
        public override bool ShouldExecute()
        {
            return Validator.ProductsAreDisplayOnConnect();
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            InitializeWarning(WarningStates.DisplayOnConnect);
            // MessageOne is assigned after InitializeWarning has run, so it carries the
            // side-specific text chosen below.
            ConnectionWarningViewModel.MessageOne = GetDisplayOnConnectWarningMessage();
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

        /// <summary>
        /// Selects the both-ears, right-only or left text. A missing view model or a null product
        /// counts as Visible for that side.
        /// </summary>
        private ObjectName GetDisplayOnConnectWarningMessage()
        {
            ProductSelectionDisplayMode rightMode = ProductSelectionDisplayMode.Visible;
            ProductSelectionDisplayMode leftMode = ProductSelectionDisplayMode.Visible;

            // With a null view model both sides stay Visible, and selection falls through to the
            // left-ear text.
            if (ConnectionViewModel != null)
            {
                if ((ConnectionViewModel.RightProduct != null)&&(ConnectionViewModel.RightProduct.DisplayMode == ProductSelectionDisplayMode.DisplayOnConnect))
                {
                    rightMode = ProductSelectionDisplayMode.DisplayOnConnect;
                }
                if ((ConnectionViewModel.LeftProduct != null) && (ConnectionViewModel.LeftProduct.DisplayMode == ProductSelectionDisplayMode.DisplayOnConnect))
                {
                    leftMode = ProductSelectionDisplayMode.DisplayOnConnect;
                }
            }

            ObjectName warningMessage;
            // Example: right DisplayOnConnect with left Visible gives the right-only text, and
            // both DisplayOnConnect gives the both-ears text.
            if ((rightMode == ProductSelectionDisplayMode.DisplayOnConnect) && (leftMode == ProductSelectionDisplayMode.DisplayOnConnect))
            {
                warningMessage = ConnectionWarningViewModel.GetString(ConnectionWarningViewModel.RunTimeStringIDs.DisplayOnConnectInfoBoth);
            }
            else if (rightMode == ProductSelectionDisplayMode.DisplayOnConnect)
            {
                warningMessage = ConnectionWarningViewModel.GetString(ConnectionWarningViewModel.RunTimeStringIDs.DisplayOnConnectInfoRight);
            }
            else
            {
                // Reached when only the left product is DisplayOnConnect, and also when neither
                // product is.
                warningMessage = ConnectionWarningViewModel.GetString(ConnectionWarningViewModel.RunTimeStringIDs.DisplayOnConnectInfoLeft);
            }
            return warningMessage;
        }
        #endregion
    }
}
