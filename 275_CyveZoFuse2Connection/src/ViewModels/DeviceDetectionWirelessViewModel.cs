/*
 * Drives the wireless hearing-instrument discovery screen and turns the user's choices into a
 * parameter collection for the surrounding workflow context. Navigation supplies the context and
 * initialization works out which ear side has lost its connection. Initialization also subscribes
 * to communication-device changes, which toggle the auto-fit button. Continue gathers receiver
 * data, per-side products and device information, discovery errors and, when it applies, a CROS
 * fitting type. It then either ends the context and starts an express fit, or raises the
 * collection as the screen's result. Exit sends back a Back result after handling remote-session
 * or one-side-simulation state.
 */
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class DeviceDetectionWirelessViewModel : WirelessDetectionBaseViewModel, IDeviceDetectionWirelessViewModel
    {
        /// <summary>
        /// Filled from the "Context" navigation parameter in OnNavigatedTo; HandleContinue and
        /// HandleExit dereference it, so navigation must happen before either runs.
        /// </summary>
        private IFuseContext _Context;
        /// <summary>
        /// Computed in InitializeAsync and used only by HandleExit to choose the side for
        /// session-mismatch simulation; EarSide.None means nothing to simulate.
        /// </summary>
        private EarSide _LostConnectionSide;
        private readonly IExpressFitInvoker _ExpressFitInvoker;
        public DeviceDetectionWirelessViewModel(
            IStringServiceManager stringService,
            IFullContentScreenLayout screenLayout,
            ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIHostHandler hostHandler,
            IDiscoveredDevicesViewModel discoveredDevicesViewModel,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IExpressFitInvoker expressFitInvoker,
            ISystemStateService systemStateService)
            : base(stringService,
                    cyvezoDialogService,
                    screenLayout,
                    eventAggregator,
                    connectionHandler,
                    hostHandler,
                    discoveredDevicesViewModel,
                    presentationFactory,
                    sessionHandler,
                    systemStateService)
        {
            _ExpressFitInvoker = expressFitInvoker;
        }

        #region Overrides
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            CyveZoLogger.Instance.Log("Workflow:: Navigate to wireless discovery screen", Category.Info);
            // The as-cast leaves _Context null when the parameter is absent or not an
            // IFuseContext.
            _Context = navigationContext?.Parameters["Context"] as IFuseContext;
        }

        public override Task InitializeAsync()
        {
            // When still connected, the lost side is derived from the connected side via
            // ReturnOppositeSide; otherwise the connection handler's recorded LostConnectionSide
            // is used as is.
            _LostConnectionSide = (ConnectionHandler.IsConnected) ? SessionHandler.GetConnectedSide().ReturnOppositeSide() : ConnectionHandler.LostConnectionSide;
            // Paired with the Unsubscribe in Dispose so the handler stops receiving device-change
            // events once this view model is disposed.
            EventAggregator
                .GetEvent<CommunicationDeviceChangedEvent>()
                .Subscribe(OnCommunicationDeviceChanged);
            return base.InitializeAsync();
        }

        protected override void Dispose(bool disposing)
        {
            EventAggregator
                .GetEvent<CommunicationDeviceChangedEvent>()
                .Unsubscribe(OnCommunicationDeviceChanged);
            base.Dispose(disposing);
        }
        #endregion

        #region Private methods

        protected override async Task HandleContinue()
        {
            CyveZoLogger.Instance.Log("Workflow:: Wireless instrument discovery screen - Continue", Category.Info);
            var parameters = new ParameterCollection();
            AddPreviousReceiverType(parameters);
            // Each side contributes LeftProduct/RightProduct and device information only when both
            // a product and device information were selected, so AddFittingTypeIfNeeded can find a
            // side missing.
            ProcessSelectedDeviceForSide(EarSide.Left, parameters);
            ProcessSelectedDeviceForSide(EarSide.Right, parameters);
            // The CROS fitting type is decided here only for the normal path; auto-fit never gets
            // FittingType or CrosTxSide.
            if (!PerformAutoFit)
            {
                AddFittingTypeIfNeeded(parameters);
            }
            AddAnyDiscoveredItemErrors(parameters);

            // Order matters: the new values are merged into the context first, then the context is
            // terminated, then express fit receives the merged context parameters including
            // IsAutoFitFromConnection.
            if (PerformAutoFit)
            {
                parameters.Add("IsAutoFitFromConnection", true);
                _Context.Parameters.Merge(parameters);
                await _Context.RequestTermination();
                await _ExpressFitInvoker.BeginExpressFit(_Context.Parameters);
            }
            else
            {
                await _Context.RaiseActionPerformed(parameters);
            }
        }

        /// <summary>
        /// Detects a CROS pair: both products support CROS/BiCROS and exactly one supports CROS
        /// transmit (the XOR). Example: left Tx true and right false gives CROS with CrosTxSide
        /// Left. Both true or both false adds nothing. The method returns early when either side
        /// has no product.
        /// </summary>
        private void AddFittingTypeIfNeeded(ParameterCollection parameters)
        {
            var leftProduct = parameters["LeftProduct"]?.GetValueAs<IProduct>();
            var rightProduct = parameters["RightProduct"]?.GetValueAs<IProduct>();
            if (leftProduct == null || rightProduct == null)
                return;

            if (leftProduct.IsCrosBiCrosSupported && rightProduct.IsCrosBiCrosSupported && leftProduct.IsCrosTxSupported ^ rightProduct.IsCrosTxSupported)
            {
                var crosTxSide = leftProduct.IsCrosTxSupported ? EarSide.Left : EarSide.Right;
                parameters.Add("FittingType", FittingTypes.CROS);
                parameters.Add("CrosTxSide", crosTxSide);
            }
        }

        /// <summary>
        /// The base exit runs first, then either the remote-channel event or the one-side
        /// simulation, and finally the Back result carrying IsRequestSmartLauncher.
        /// </summary>
        protected override async Task HandleExit()
        {
            await base.HandleExit();
            // A null SessionHandler counts as no TA session.
            var isTAInSession = SessionHandler?.IsTAInSession ?? false;

            if (isTAInSession)
                EventAggregator.GetEvent<RemoteChannelStatusChangedEvent>().Publish(RemoteChannelStatus.Initialized);
            else
                HandleOneSideSimulation(_LostConnectionSide);

            await _Context.RaiseActionPerformed(new ParameterCollection { { "Back", true }, { "IsRequestSmartLauncher", IsRequestSmartLauncher } });
        }

        private void OnCommunicationDeviceChanged(EventArgs<CommunicationDeviceTypes> args)
        {
            // The auto-fit button is hidden for FittingDongle and shown for every other
            // communication device type.
            ShowAutoFitButton = args.Value != CommunicationDeviceTypes.FittingDongle;
        }

        private void ProcessSelectedDeviceForSide(EarSide side, ParameterCollection parameters)
        {
            // These keys are the same ones AddFittingTypeIfNeeded reads back.
            string deviceInformationKey = side == EarSide.Left ? "LeftDeviceInformation" : "RightDeviceInformation";
            string productKey = side == EarSide.Left ? "LeftProduct" : "RightProduct";

            // In auto-fit, the old per-side entries are removed from the context before the later
            // Merge, so a side with no current selection does not keep stale values.
            if (PerformAutoFit)
            {
                _Context.Parameters.RemoveThese(deviceInformationKey, productKey);
            }

            var selectedProduct = DiscoveredDevicesViewModel.GetSelectedProductForSide(side);
            var deviceInformation = DiscoveredDevicesViewModel.GetDeviceInformationForSide(side);

            if (selectedProduct != null && deviceInformation != null)
            {
                parameters.Add(productKey, selectedProduct);
                parameters.Add(deviceInformationKey, deviceInformation);
                // Besides filling the parameters, this registers the device with the connection
                // handler for that side and timestamps the side on the host handler.
                ConnectionHandler.SetSelectedDeviceForConnection(deviceInformation, side);
                HostHandler.SetHiTimeStamp(side);
            }
        }

        private void AddPreviousReceiverType(ParameterCollection parameters)
        {
            // The null-conditional chain makes each entry null when no device information or
            // receiver data exists; both keys are still added.
            parameters.Add("LeftInitialReceiverData", ConnectionHandler.GetDeviceInformation(EarSide.Left)?.ReceiverData?.InitialReceiverData);
            parameters.Add("RightInitialReceiverData", ConnectionHandler.GetDeviceInformation(EarSide.Right)?.ReceiverData?.InitialReceiverData);
        }

        private void AddAnyDiscoveredItemErrors(ParameterCollection parameters)
        {
            var discoveredItemErrorForLeft = DiscoveredDevicesViewModel.GetDiscoveredItemErrorForSide(EarSide.Left);
            var discoveredItemErrorForRight = DiscoveredDevicesViewModel.GetDiscoveredItemErrorForSide(EarSide.Right);
            // An error queried for EarSide.None is not tied to a side and is passed on as
            // NoReceiverError.
            var discoveredItemError = DiscoveredDevicesViewModel.GetDiscoveredItemErrorForSide(EarSide.None);

            if (discoveredItemErrorForLeft != null) parameters.Add("LeftDiscoveredItemError", discoveredItemErrorForLeft);
            if (discoveredItemErrorForRight != null) parameters.Add("RightDiscoveredItemError", discoveredItemErrorForRight);
            if (discoveredItemError != null) parameters.Add("NoReceiverError", discoveredItemError);
        }

        private void HandleOneSideSimulation(EarSide simulateSide)
        {
            // None means no side was lost, so no mismatch state is set.
            if (simulateSide != EarSide.None)
                SessionHandler.SetActiveProductsStateForSessionMisMatch(simulateSide);
        }
        #endregion
    }
}
