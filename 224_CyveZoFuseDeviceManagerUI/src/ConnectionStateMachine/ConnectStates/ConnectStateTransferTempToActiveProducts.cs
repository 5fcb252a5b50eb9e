/*
 * Transfers temporary product data onto the instruments and then updates the products the view
 * model shows. ShouldExecute combines TempProductsNeededSide and TempProductsNeededToSide into
 * _TransferSide and runs only when that is not NO_EARS. ExecuteAction opens a progress view and
 * calls SynchronizeTempToInstrument for that side. HandleStateEvent clears progress and then
 * handles each ear that is both activated in the session and in _TransferSide. For such an ear it
 * may copy the detected device's serial number onto the active product and swaps in that product's
 * ProductStore. Finally it passes both products to the view model.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateTransferTempToActiveProducts : IConnectState
    {        
		/// <summary>
		/// Public field written by ShouldExecute and read by ExecuteAction and HandleStateEvent, so
		/// it reflects the latest ShouldExecute call.
		/// </summary>
		public EarSide _TransferSide;
		public override ConnectionStates State => ConnectionStates.TransferTempToActiveProducts;

        public ConnectStateTransferTempToActiveProducts(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController) {
        }

        public override bool ShouldExecute()
        {
            // Both temp sides are merged through GetCombinedSide, so a side present in either one
            // joins the transfer.
            _TransferSide = EarSideExtensions.GetCombinedSide(StateMachine.TempProductsNeededSide, StateMachine.TempProductsNeededToSide);
            return _TransferSide != EarSide.NO_EARS;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {            
            base.ExecuteAction();
            ConnectionViewModel.PrepareProgress(true);
            ConnectionViewModel.ProgressViewModel.SynchronizeTempToInstrument(_TransferSide);
		}

        /// <summary>
        /// connectionStateEvent is not consulted: every event, Failed included, leads to the same
        /// product update and defaultNextState.
        /// </summary>
        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            ConnectionViewModel.ClearProgressData();
            // Starts from the state machine's products; an ear whose checks below do not pass
            // keeps this product in the final SetProducts call.
            var right = StateMachine.RightProduct;
            var left = StateMachine.LeftProduct;
            // The ear must be both activated in the session and included in _TransferSide; for
            // example, a right-only transfer leaves the left product untouched.
            if (Session.RightProductActivated && _TransferSide.ContainsSide(EarSide.RIGHT_EAR))
            {
                //Gets instrumet serial
                if (FrameworkController.DeviceManager.RightFullDetectedDevice != null) {
                    // The serial is copied only when the product looked up from the detected
                    // device's name has the same ProductID as the state machine's right product; a
                    // device of another model leaves the serial unchanged.
                    if (Product.GetProductByDeviceName((DetectedDeviceInformation)FrameworkController.DeviceManager.RightFullDetectedDevice, true).ProductID == right.ProductID){                                                 
						Session.ActiveProductRight.SerialNumber = ((CyveZo.Fuse.Common.DetectedDeviceInformation)FrameworkController.DeviceManager.RightFullDetectedDevice).SerialNumber;
					}
				}
                // Swapped in whenever the outer condition holds, even if no device was detected or
                // the IDs differ; only the serial copy depends on those inner checks.
                right = Session.ActiveProductRight.ProductStore;
            }
            if (Session.LeftProductActivated && _TransferSide.ContainsSide(EarSide.LEFT_EAR))
            {
                //Gets instrumet serial
                if (FrameworkController.DeviceManager.LeftFullDetectedDevice != null)
                {
                    // Mirrors the right-ear check: matching ProductID against the state machine's
                    // left product gates the serial copy.
                    if (Product.GetProductByDeviceName((DetectedDeviceInformation)FrameworkController.DeviceManager.LeftFullDetectedDevice, true).ProductID == left.ProductID)
                    {
                        Session.ActiveProductLeft.SerialNumber = ((CyveZo.Fuse.Common.DetectedDeviceInformation)FrameworkController.DeviceManager.LeftFullDetectedDevice).SerialNumber;
                    }
                }
                left = Session.ActiveProductLeft.ProductStore;

            }
            // Both products are always set together, with true as the third argument, whether one,
            // both or neither ear was updated above.
            ConnectionViewModel.SetProducts(right, left, true);
            return defaultNextState;
        }
    }
}
