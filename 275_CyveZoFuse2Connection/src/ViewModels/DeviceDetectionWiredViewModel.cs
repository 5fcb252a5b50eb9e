/*
 * Runs wired hearing-instrument detection and turns its outcome into parameters for the next
 * state-machine step. InitializeAsync subscribes OnDeviceDetected to DeviceDetectedEvent and then
 * awaits detection. Each event handled during that time records a product and device information
 * for one side in _Parameters, and updates the side content and the connection selection. If
 * detection ends with no parameters collected, a DetectionFailedSide entry may be derived instead,
 * and the collection is raised on the context in either case. The screen shows only a progress
 * indicator and cannot be continued or exited; on disposal it unsubscribes and stops detection
 * before the base disposal.
 */
using CyveZo.Fuse2.Connection.Common;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class DeviceDetectionWiredViewModel : ConnectionBaseViewModel, IDeviceDetectionWiredViewModel
    {
        #region Private Fields
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPISessionPropertiesHandler _Session;
        private readonly ISystemStateService _SystemStateService;
        private IFittingAPIHostHandler _HostHandler;
        private IEventAggregator _EventAggregator;
        /// <summary>
        /// Shared state: OnDeviceDetected fills it, and InitializeAsync checks it and raises it. It
        /// starts empty for each instance.
        /// </summary>
        private ParameterCollection _Parameters;

        #endregion        
        #region Constructor
        public DeviceDetectionWiredViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, IFittingAPIConnectionHandler connectionHandler, IFittingAPISessionPropertiesHandler session, ISystemStateService systemStateService, IInstrumentSideContentProvider sideContentProvider, IStatemachinePresentationFactory presentationFactory, IEventAggregator eventAggregator, IFittingAPIHostHandler hostHandler) : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            // Only these two dependencies are checked for null; the others are stored as passed.
            ArgumentValidator.VerifyParamsNonNull(connectionHandler, eventAggregator);
            _ConnectionHandler = connectionHandler;
            _Session = session;
            _SystemStateService = systemStateService;
            _HostHandler = hostHandler;
            _EventAggregator = eventAggregator;
            _Parameters = new ParameterCollection();
        }
        #endregion

        #region Public Methods
        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync();

                // Subscribing before detection starts lets devices reported during the awaited
                // detection reach _Parameters. The null-conditional skips subscribing if GetEvent
                // returns null.
                _EventAggregator.GetEvent<DeviceDetectedEvent>()?.Subscribe(OnDeviceDetected);
                CyveZoLogger.Instance.Log("Workflow:: Wired detection screen", Category.Information);

                // ConfigureAwait(true) resumes on the captured context, so the parameter check and
                // RaiseActionPerformed run there.
                await _ConnectionHandler.DetectHearingInstrumentsAsync().ConfigureAwait(true);
                // An empty collection means no DeviceDetectedEvent was handled during detection.
                if (!_Parameters.Any())
                {
                    // The failed side is taken as the side opposite the detected one, with the
                    // connected side excluded. For example, a detected Left with nothing connected
                    // leaves Right as the candidate failed side.
                    EarSide detectFailedSide = _ConnectionHandler.DetectedSide.ReturnOppositeSide().ReturnExcluding(_ConnectionHandler.ConnectedSide);
                    if (_HostHandler.GetFittedSide() != EarSide.None)
                    {
                        detectFailedSide.Exclude(_HostHandler.GetFittedSide().ReturnOppositeSide());
                    }
                    // If no side is left, no failure entry is added and the raised collection
                    // stays empty.
                    if (detectFailedSide != EarSide.None)
                    {
                        _Parameters.Add(ConnectionParameter.DetectionFailedSide, detectFailedSide);
                    }
                }

                // Raised in every case: the collection holds per-side product entries, a
                // DetectionFailedSide entry, or nothing.
                await Context.RaiseActionPerformed(_Parameters);
            }

        }

        #endregion

        #region Protected Methods
        protected override void Dispose(bool disposing)
        {
            // Unsubscribing and stopping detection happen only for an initialized instance.
            if (IsInitialized)
            {
                // Unsubscribing first keeps later DeviceDetectedEvent publications from reaching
                // this instance. base.Dispose then runs in the callback after StopDetectionAsync
                // completes, not straight away.
                _EventAggregator.GetEvent<DeviceDetectedEvent>().Unsubscribe(OnDeviceDetected);

                // Calling _ConnectionHandler.StopDetection() because hardware connection may persist.
                _ConnectionHandler.StopDetectionAsync().Await(() => { base.Dispose(disposing); });
            }
        }

        protected override bool CanContinue()
        {
            // Neither continue nor exit is offered here; the flow moves on through the action
            // raised at the end of InitializeAsync.
            return false;
        }

        #region OnExit method

        protected override bool CanExit()
        {
            return false;
        }
        #endregion
        #endregion

        #region

        /// <summary>
        /// Adds the interaction contents for the concerned side.
        /// </summary>
        /// <param name="interactionContentsPerSide">The interaction contents per side.</param>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {

                IObjectItemsViewModel controlVertical = PresentationFactory.CreateObjectItemsViewModel();
                controlVertical.Orientation = ItemOrientation.Vertical;

                // A single progress indicator with the detecting text is built and later
                // registered under EarSide.Both, so it spans both sides regardless of
                // ConcernedSide.
                IBindableContentControlViewModel<CyveZo.Fuse3.Component.Interfaces.IProgressViewModel> plw = PresentationFactory.CreateProgressViewModelContentViewModel();
                plw.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.Detecting), true);

                controlVertical.AddContent(plw);                

                interactionContentsPerSide.Add(EarSide.Both, controlVertical);
            }
            return Task.CompletedTask;
        }

        private EarSide GetSessionFittedSide()
        {
            EarSide earSide = EarSide.None;

            if (_Session.LeftActiveProduct != null)
            {
                earSide.Include(EarSide.Left);
            }

            if (_Session.RightActiveProduct != null)
            {
                earSide.Include(EarSide.Right);
            }

            return earSide;
        }

        private void OnDeviceDetected(EventArgs<IDeviceInformation> args)
        {
            // If the connected side contains the right ear, only the right side is processed; the
            // left branch runs only otherwise. So a device reported for Both is recorded as Right,
            // and a device that reports neither side is ignored.
            if(args.Value.ConnectedSide.ContainsSide(EarSide.Right))
            {
                ProcessDetectedDevicesForSide(EarSide.Right, args.Value);
            }
            else if(args.Value.ConnectedSide.ContainsSide(EarSide.Left))
            {
                ProcessDetectedDevicesForSide(EarSide.Left, args.Value);
            }
        }

        private void ProcessDetectedDevicesForSide(EarSide side, IDeviceInformation deviceInformation)
        {
            // Precondition: side must be exactly one ear, as checked by VerifySingleEarSide.
            ArgumentValidator.VerifySingleEarSide(side);

            Product product = GetProductFromDeviceInformation(deviceInformation) as Product;

            // Keys are chosen per side; for example, Right yields RightProduct and
            // RightDeviceInformation. These entries make _Parameters non-empty, which stops
            // InitializeAsync from adding a detection-failed entry.
            AddParameter(side == EarSide.Right ? ConnectionParameter.RightProduct : ConnectionParameter.LeftProduct, product);
            AddParameter(side == EarSide.Right ? ConnectionParameter.RightDeviceInformation : ConnectionParameter.LeftDeviceInformation, deviceInformation);

            // The side's ProductInformation receives the same device and product, and is handed
            // back to the side content provider.
            ProductInformation productInformation = GetProductInformation(side);
            productInformation.DeviceInformation = deviceInformation;
            productInformation.Product = product;

            SideContentProvider.SetProductInformation(side, productInformation);

            // The device is then marked for connection on this side, and the host timestamp is set
            // for that side.
            _ConnectionHandler.SetSelectedDeviceForConnection(deviceInformation, side);

            // This is for Hi Time Stamp
            _HostHandler.SetHiTimeStamp(side);
        }

        private void AddParameter(string parameterName, object value)
        {
            _Parameters.Add(parameterName, value);
        }

        /// <summary>
        /// Gets the product from the connection handler and copies the device's current
        /// configuration and options onto it, so the product matches what is on the device.
        /// </summary>
        private IProduct GetProductFromDeviceInformation(IDeviceInformation deviceInformation)
        {
            var product =  _ConnectionHandler!.GetProductFromDeviceInformation(deviceInformation, false);
            product!.CurrentDeviceConfig = deviceInformation.CurrentConfiguration;
            product.OptionsOnDevice = deviceInformation.OptionsForDevice;
            return product;
        }

        private static class RuntimeStrings
        {
            public const string Detecting = "9741";
        }

        #endregion







    }
}
