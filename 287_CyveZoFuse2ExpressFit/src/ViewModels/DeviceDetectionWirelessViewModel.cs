/*
 * Handles the wireless device-discovery step of ExpressFit on top of the shared wireless detection
 * base. On Continue, it gathers discovery errors and, for each ear, the selected product and
 * device information into one parameter collection. It registers those devices for connection and
 * reports the collection to the state machine context. Receiver data is accepted only when no
 * discovery error was recorded. Cancel and the region's exit action stop detection and request
 * termination. Both use the context captured in OnNavigatedTo, so navigation must happen before
 * they run.
 */
using CyveZo.Fuse2.ExpressFit.Common;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    /// <summary>
    /// A state machine view model for the DeviceDetectionWireless View.
    /// </summary>
    public class DeviceDetectionWirelessViewModel : 
        WirelessDetectionBaseViewModel,
        IDeviceDetectionWirelessViewModel, 
        IRegionContextAware<IExpressFitRegionContext>
    {
        #region Members

        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        /// <summary>
        /// This is set in OnNavigatedTo and stays null if the "Context" parameter is missing or is
        /// not an IFuseContext. The handlers below use it directly.
        /// </summary>
        private IFuseContext _Context;

        #endregion Members

        #region IFullScreenViewModel Implementation

        /// <summary>
        /// The header is hidden for this full-content screen.
        /// </summary>
        public override bool IncludeHeader => false;

        #endregion IFullScreenViewModel Implementation

        public IExpressFitRegionContext RegionContext { get; set; }

        #region Constructors

        /// <summary>
        /// Main Constructor.
        /// </summary>
        public DeviceDetectionWirelessViewModel(IStringServiceManager stringServiceManager,
            ICyveZoDialogService cyvezoDialogService,
            IFullContentScreenLayout screenLayout,
            IEventAggregator eventAggregator,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIHostHandler hostHandler,
            IDiscoveredDevicesViewModel discoveredDevicesViewModel,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPISessionPropertiesHandler sessionHandler,
            ISystemStateService systemStateService)
            : base(stringServiceManager, cyvezoDialogService, screenLayout, eventAggregator, connectionHandler, 
                  hostHandler, discoveredDevicesViewModel, presentationFactory, sessionHandler, systemStateService)
        {
            _ConnectionHandler = connectionHandler;
        }

        #endregion Constructors

        #region Lazy Initialization

        /// <summary>
        /// BackCommand not enable in ExpressFit; any clicks will exit
        /// </summary>
        public override void Initialize()
        {
            // Base initialization runs first, then the footer is set to a single Cancel item, and
            // an exit from outside ExpressFit is routed to HandleExit.
            base.Initialize();

            ScreenLayout.InitializeSecondaryFooter(GetSecondaryFooterItems());
            RegionContext.ExitExpressFitAction = HandleExit;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // The state machine context is passed through the navigation parameters under the
            // "Context" key.
            _Context = navigationContext?.Parameters["Context"] as IFuseContext;
	    }


        #endregion Lazy Initialization

        #region Handle CONTINUE event

        protected override Task HandleContinue()
        {
            // A new collection is built on every Continue, so repeated presses do not carry
            // parameters over from earlier attempts.
            ParameterCollection paramCollection = new ParameterCollection();

            // Errors are added before the sides are processed, so HandleReceiverData can see them
            // when deciding whether to accept receiver data.
            AddAnyDiscoveredItemErrors(paramCollection);

            // Left is processed before right. DetectedSide is added even when neither side has a
            // selection.
            ProcessSelectedDeviceForSide(EarSide.Left, paramCollection);
            ProcessSelectedDeviceForSide(EarSide.Right, paramCollection);
            paramCollection.Add(ExpressFitParameter.DetectedSide, _ConnectionHandler.DetectedSide);

            return _Context.RaiseActionPerformed(paramCollection);
        }

        protected override async Task HandleExit()
        {
            // The base exit runs first, then detection is stopped, and only then is the context
            // terminated.
            await base.HandleExit();            
            await ConnectionHandler.StopDetectionAsync();      
            await _Context.RequestTermination();
        }

        private void ProcessSelectedDeviceForSide(EarSide side, ParameterCollection parameters)
        {
            // Any side other than Left maps to the Right keys, so this is only called with Left or
            // Right.
            string deviceInformationParameterName = (side == EarSide.Left) ? ExpressFitParameter.LeftDeviceInformation : ExpressFitParameter.RightDeviceInformation;
            string productParameterName = (side == EarSide.Left) ? ExpressFitParameter.LeftProduct : ExpressFitParameter.RightProduct;

            var product = DiscoveredDevicesViewModel.GetSelectedProductForSide(side);
            var deviceInformation = DiscoveredDevicesViewModel.GetDeviceInformationForSide(side);

            // A side missing either the product or the device information adds no parameters and
            // is not registered for connection.
            if (product != null && deviceInformation != null)
            {
                ConnectionHandler.SetSelectedDeviceForConnection(deviceInformation, side);
                parameters.Add(productParameterName, product);
                parameters.Add(deviceInformationParameterName, deviceInformation);

                // A side acting as CROS transmitter is recorded under the CrosTxSide key, in
                // addition to its product and device entries.
                bool crosTx = DiscoveredDevicesViewModel.IsCrosTxSide(side);
                if (crosTx)
                {
                    parameters.Add(ExpressFitParameter.CrosTxSide, side);
                }
                HostHandler.SetHiTimeStamp(side);

                // Receiver handling applies only to products that support detectable receivers.
                if (product != null && product.IsDetectableReceiverSupported)
                {
                    HandleReceiverData(deviceInformation, parameters);
                }
            }
        }

        private void HandleReceiverData(IDeviceInformation? deviceInformation, ParameterCollection parameters)
        {
            DetectableReceiverData? receiverData = deviceInformation?.ReceiverData;

            // Any recorded error blocks acceptance. For example, a left-side discovery error stops
            // the right side's receiver data from being accepted too, since the check covers both
            // ears and the no-receiver error.
            if (deviceInformation?.ReceiverData != null && !HasDiscoveredItemErrors(parameters))
            {
                receiverData.AcceptReceiverData();
                // After acceptance, a receiver of type MaRIE is additionally flagged as requiring
                // calibration.
                if (receiverData.CurrentReceiverData.ReceiverType == ReceiverType.MaRIE)
                {
                    receiverData.CalibrationRequiredForMaRIE = true;
                }
            }
        }

        private bool HasDiscoveredItemErrors(ParameterCollection parameters)
        {
            // Returns true when at least one of the two per-ear error keys or the no-receiver key
            // is present.
            return parameters.HasAnyOfTheseParameters([ExpressFitParameter.LeftDiscoveredItemError, 
                ExpressFitParameter.RightDiscoveredItemError, ExpressFitParameter.NoReceiverError]);
        }

        private void AddAnyDiscoveredItemErrors(ParameterCollection parameters)
        {
            var errorLeft = DiscoveredDevicesViewModel.GetDiscoveredItemErrorForSide(EarSide.Left);
            var errorRight = DiscoveredDevicesViewModel.GetDiscoveredItemErrorForSide(EarSide.Right);
            // Querying EarSide.None returns the no-receiver error rather than a per-ear error.
            var noReceivers = DiscoveredDevicesViewModel.GetDiscoveredItemErrorForSide(EarSide.None);

            if (errorLeft != null)
            {
                parameters.Add(ExpressFitParameter.LeftDiscoveredItemError, errorLeft);
            }

            if (errorRight != null)
            {
                parameters.Add(ExpressFitParameter.RightDiscoveredItemError, errorRight);
            }

            if (noReceivers != null)
            {
                parameters.Add(ExpressFitParameter.NoReceiverError, noReceivers);
            }
        }
        
        #endregion Handle CONTINUE event

        #region Handle FOOTER events
        private IList<IBindableUIElementViewModel> GetSecondaryFooterItems()
        {
            IList<IBindableUIElementViewModel> footerItems = new List<IBindableUIElementViewModel>();

            // The footer command runs OnCancel, which stops detection and terminates like
            // HandleExit but does not call the base exit handler.
            ICommand onCancelCommand = new DelegateCommand(() => { OnCancel().Await(); });
            footerItems.Add(PresentationFactory.CreateFooterItem(onCancelCommand, 
                GetString(RuntimeStrings.Cancel), null, null, "", FooterButtonType.Secondary));

            return footerItems;
        }

        private async Task OnCancel()
        {
            await ConnectionHandler.StopDetectionAsync();      
            await _Context.RequestTermination();
        }
        #endregion Handle FOOTER events

        #region Runtime-Strings

        /// <summary>
        ///  All strings displayed in the UI.
        /// </summary> 
        private static class RuntimeStrings
        {
            /// <summary>
            /// This key is resolved through GetString when the footer is built.
            /// </summary>
            public const string Cancel = "2190";
        }

        #endregion Runtime-Strings
    }
}
