/*
 * Runs wired hearing-instrument detection as one step of the state machine. It shows a "Detecting"
 * progress view for both ears, subscribes to device-detected events and starts detection. Each
 * detected device's results are collected into a shared parameter collection. Each accepted device
 * is registered for connection, time-stamped through the host handler and pushed to the side
 * content provider. When detection returns, the step reports either a failure flag or the detected
 * side. Dispose unsubscribes and stops detection.
 */
using CyveZo.Fuse2.ExpressFit.Common;
using Prism.Events;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class DeviceDetectionWiredViewModel : 
        ExpressFitBaseViewModel, 
        IDeviceDetectionWiredViewModel
    {
        #region Fields
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// OnDeviceDetected fills this during detection, and it is then raised as the step's
        /// result. If it is still empty once detection returns, nothing usable was found.
        /// </summary>
        private readonly ParameterCollection _Parameters;


        #endregion Fields

        #region Constructor        

        public DeviceDetectionWiredViewModel(IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IFittingAPIConnectionHandler connectionHandler,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            IEventAggregator eventAggregator,
            IFittingAPIHostHandler hostHandler)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, connectionHandler)
        {
            // Both are used unconditionally later, in InitializeAsync and Dispose, so they are
            // checked up front.
            ArgumentValidator.VerifyParamsNonNull(connectionHandler, eventAggregator);
            _ConnectionHandler = connectionHandler;
            _HostHandler = hostHandler;
            _EventAggregator = eventAggregator;

            _Parameters = new ParameterCollection();
        }

        #endregion Constructor               

        #region On Initialize Async

        public override async Task InitializeAsync()
        {
            // The flag is set only at the very end, after the action is raised, so a call while
            // initialization is still running is not blocked by it.
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync();
                // The subscription is made before detection starts, so devices reported while
                // DetectHearingInstrumentsAsync runs reach OnDeviceDetected.
                _EventAggregator.GetEvent<DeviceDetectedEvent>()?.Subscribe(OnDeviceDetected);

                // ConfigureAwait(true) resumes on the captured context, so the parameter checks
                // and the RaiseActionPerformed call that follow run there.
                await _ConnectionHandler.DetectHearingInstrumentsAsync().ConfigureAwait(true);

                // For example, if one right device was accepted, the collection holds RightProduct
                // and RightDeviceInformation, so DetectedSide is added. If none was accepted, only
                // DetectionFailed = true is sent.
                if (!_Parameters.Any())
                {
                    _Parameters.Add(ExpressFitParameter.DetectionFailed, true);
                }
                else
                {
                    _Parameters.Add(ExpressFitParameter.DetectedSide, _ConnectionHandler.DetectedSide);
                }

                await Context.RaiseActionPerformed(_Parameters);

                IsInitializedAsync = true;
            }
        }

        #endregion On Initialize Async

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _EventAggregator.GetEvent<DeviceDetectedEvent>().Unsubscribe(OnDeviceDetected);
            // Stopping detection is asynchronous, and IsInitialized is reset in the completion
            // callback once it finishes.
            _ConnectionHandler.StopDetectionAsync().Await(() => { IsInitialized = false; });
        }
        #endregion Dispose

        #region Add Interactive Content For Concerned Side

        /// <summary>
        /// One vertical container holding the Detecting progress view is registered under
        /// EarSide.Both, so both ears show the same indicator. A null argument adds nothing.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide mainContentsPerSide)
        {
            if (mainContentsPerSide != null)
            {
                IObjectItemsViewModel scrollViewContainersVM = PresentationFactory.CreateObjectItemsViewModel();
                scrollViewContainersVM.Orientation = ItemOrientation.Vertical;

                IBindableContentControlViewModel<CyveZo.Fuse3.Component.Interfaces.IProgressViewModel> pvm = PresentationFactory.CreateProgressViewModelContentViewModel();
                pvm.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.Detecting), true, 100);

                scrollViewContainersVM.AddContent(pvm);

                mainContentsPerSide.Add(EarSide.Both, scrollViewContainersVM);
            }

            return Task.CompletedTask;
        }

        #endregion Add Interactive Content For Concerned Side

        #region On Device Detected

        private void OnDeviceDetected(EventArgs<IDeviceInformation> args)
        {
            // Right is checked first, so a device whose connected side includes both ears is
            // processed as right only.
            if (args.Value.ConnectedSide.ContainsSide(EarSide.Right))
            {
                ProcessDetectedDevicesForSide(EarSide.Right, args.Value);
            }
            else if (args.Value.ConnectedSide.ContainsSide(EarSide.Left))
            {
                ProcessDetectedDevicesForSide(EarSide.Left, args.Value);
            }
        }

        #endregion On Device Detected

        #region Process Detected Devices For Side

        private void ProcessDetectedDevicesForSide(EarSide side, IDeviceInformation deviceInformation)
        {
            // The side must be a single ear, because it selects the left or right parameter keys
            // below.
            ArgumentValidator.VerifySingleEarSide(side);

            var product = GetProductFromDeviceInformation(deviceInformation);
            // The side's product information is fetched before the null check but only updated and
            // stored when both the product and the device information are present.
            ProductInformation productInformation = GetProductInformation(side);

            if (product != null && deviceInformation != null)
            {
                _ConnectionHandler.SetSelectedDeviceForConnection(deviceInformation, side);
                // Parameter keys are chosen by side, so a right device fills RightProduct and
                // RightDeviceInformation.
                AddParameter(side == EarSide.Right ? ExpressFitParameter.RightProduct : ExpressFitParameter.LeftProduct, product);
                AddParameter(side == EarSide.Right ? ExpressFitParameter.RightDeviceInformation : ExpressFitParameter.LeftDeviceInformation, deviceInformation);

                _HostHandler.SetHiTimeStamp(side);

                productInformation.DeviceInformation = deviceInformation;
                productInformation.Product = product;

                SideContentProvider.SetProductInformation(side, productInformation);
            }
        }

        #endregion Process Detected Devices For Side

        #region Add Parameter

        private void AddParameter(string parameterName, object value)
        {
            _Parameters.Add(parameterName, value);
        }

        #endregion Add Parameter

        #region Helper Methods

        private Product? GetProductFromDeviceInformation(IDeviceInformation deviceInformation)
        {
            // The `as` cast yields null when the handler returns anything other than a Product,
            // and ProcessDetectedDevicesForSide then skips the device.
            return _ConnectionHandler.GetProductFromDeviceInformation(deviceInformation, false) as Product;
        }

        #endregion Helper Methods

        #region Runtime Strings
        private static class RuntimeStrings
        {
            public const string Detecting = "9741";
        }

        #endregion Runtime Strings
    }
}
