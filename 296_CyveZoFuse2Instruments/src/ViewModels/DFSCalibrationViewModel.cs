/*
 * Runs a two-ear calibration screen on top of the base calibration view model. It loads right and
 * left product and device information from the active session and the connection handler, restyles
 * the footer, and adds a warning footnote to the both-sides interaction panel. After base
 * initialization it subscribes to four aggregator events. Satisfy, host-load and read-complete
 * events recompute whether the warning shows; read-complete and connection events also rebuild the
 * controls, and a connection reloads product data and pushes it to the side content provider.
 * Dispose removes the same four subscriptions.
 */
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.Instruments.ViewModels.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Events;

namespace CyveZo.Fuse2.Instruments.ViewModels
{
    public class DFSCalibrationViewModel : BaseCalibrationViewModel, IDFSCalibrationViewModel
    {
        /// <summary>
        /// Footer item key that SetupFooterItems removes, so no update-domes button stays on this
        /// screen.
        /// </summary>
        private const string UpdateDomesFooterItem = "UpdateDomesFooterItem";
        private const string DFSCalibrationView = "DFSCalibrationView";
        /// <summary>
        /// Asked which ear side has satisfy enabled; this alone decides whether the warning
        /// footnote is visible.
        /// </summary>
        private IFittingAPISatisfyHandler _SatisfyHandler;
        private IRegionManager _RegionManager;
        /// <summary>
        /// Supplies per-side device information each time InitializeParametersAsync runs.
        /// </summary>
        private IFittingAPIConnectionHandler _ConnectionHandler;
        private ISystemStateService _SystemStateService;
        private IEventAggregator _EventAggregator;
        private ISyneNia _SyneNia;
        /// <summary>
        /// Wrapper around the warning footnote; it is null until AddSatisfyInteractionContents
        /// creates it and is read on every visibility update.
        /// </summary>
        private IBindableContentControlViewModel<ILayoutViewModel> _SatisfyWarningViewModel;


        public DFSCalibrationViewModel(IStringServiceManager stringService, IStateMachineScreenLayout fullscreenLayout,
           ICyveZoDialogService cyvezoDialogService, IMSGChartSideContentProvider sideContentProvider, IFittingAPISessionPropertiesHandler sessionHandler,
           IFittingAPIFeaturesHandler featuresHandler, IStatemachinePresentationFactory presentationFactory, IFittingAPIDfsCalibrationHandler dfsCalibrationHandler,
           IFittingAPIProgramsHandler programsHandler, IEventAggregator eventAggregator, IDFSControlsViewModel controlsViewModel, IDFSUpdateDomesViewModel updateDomesViewModel,
           IFittingAPISatisfyHandler satisfyHandler, IRegionManager regionManager,
           IFittingAPIConnectionValidation connectionValidator,
           IFittingAPIConnectionHandler connectionHandler, ISystemStateService systemStateService,
           ICyveZoLogger logger, ISyneNia syneNia)
          : base(stringService, cyvezoDialogService,
               fullscreenLayout, sideContentProvider, sessionHandler,
               featuresHandler, presentationFactory,
               dfsCalibrationHandler, programsHandler, eventAggregator, controlsViewModel,
               updateDomesViewModel, logger)
        {
            // The event aggregator is passed to the base class and also kept here for subscribing
            // and unsubscribing.
            _SatisfyHandler = satisfyHandler;
            _RegionManager = regionManager;
            _ConnectionHandler = connectionHandler;
            _SystemStateService = systemStateService;
            _EventAggregator = eventAggregator;
            _SyneNia = syneNia;
        }

        public override bool IncludeHeader => false;

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.Calibration);
        }

        public override async Task InitializeAsync()
        {
            // Subscribing only after the base has initialized means no handler runs before the
            // base setup is complete.
            await base.InitializeAsync();
            SubscribeToEvents();
        }


        /// <summary>
        /// Base contents are added first, so inserting the warning at position 1 places it after
        /// the first existing item.
        /// </summary>
        protected override void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            base.AddInteractionContentsForConcernedSide(interactionContentsPerSide);
            // Only the shared both-sides list gets the warning, and it is laid out horizontally.
            var itemsViewModel = interactionContentsPerSide?[EarSide.Both];

            itemsViewModel.Orientation = ItemOrientation.Horizontal;
            AddSatisfyInteractionContents(itemsViewModel);
        }

        /// <summary>
        /// Each side takes the active product whose store is a Product, or null otherwise. Its
        /// calibration follows that product, and device information is fetched from the connection
        /// handler whether or not a product exists.
        /// </summary>
        protected override Task InitializeParametersAsync()
        {
            Product rightProduct = SessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore as Product;
            Product leftProduct = SessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore as Product;

            RightProductInformation.Product = rightProduct;
            RightProductInformation.DeviceCalibration = rightProduct?.CurrentDeviceCalibration;
            RightProductInformation.DeviceInformation = _ConnectionHandler.GetDeviceInformation(EarSide.Right);

            LeftProductInformation.Product = leftProduct;
            LeftProductInformation.DeviceCalibration = leftProduct?.CurrentDeviceCalibration;
            LeftProductInformation.DeviceInformation = _ConnectionHandler.GetDeviceInformation(EarSide.Left);

            // Only a session with no product on either side throws. For example, a right product
            // with no left product leaves the left fields null and returns normally.
            if (RightProductInformation.Product == null && LeftProductInformation.Product == null)
            {
                throw new InvalidOperationException("Somehow there are no products!!!!!");
            }

            return Task.CompletedTask;

        }

        /// <summary>
        /// This and GeSecondaryItems return empty lists, so the screen adds no footer or secondary
        /// items of its own.
        /// </summary>
        protected override IList<IBindableUIElementViewModel> GetFooterItems()
        {
            return new List<IBindableUIElementViewModel>();
        }

        protected override IList<IBindableUIElementViewModel> GeSecondaryItems()
        {
            return new List<IBindableUIElementViewModel>();
        }

        protected override void SetupFooterItems()
        {
            base.SetupFooterItems();

            // The lookup can miss, or the item may not be a footer button; the as-cast then yields
            // null and the restyling is skipped.
            var satisfyFooterItem = ScreenLayout.FooterViewModel.GetFooterItem("CalibrateFooterItem", false) as IFooterButtonViewModel;
            if (satisfyFooterItem != null)
            {
                satisfyFooterItem.FooterButtonType = FooterButtonType.Primary;
            }

            var footerItem = ScreenLayout.FooterViewModel.GetFooterItem("StopCalibrationFooterItem", false) as IFooterButtonViewModel;
            if (footerItem != null)
            {
                footerItem.FooterButtonType = FooterButtonType.Primary;
            }

            // Runs after base.SetupFooterItems so that the update-domes item is removed after the
            // base setup has run.
            ScreenLayout.FooterViewModel.RemoveFooterItem(UpdateDomesFooterItem, false);
        }

        protected override bool ShouldChangeMuteState()
        {
            // Returning false tells the base calibration flow not to alter the mute state on this
            // screen.
            return false;
        }

        private void AddSatisfyInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var dfsOffView = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Footnote);
                dfsOffView.Title.Text = GetString(RuntimeStrings.SatisfyWarning);
                dfsOffView.Thumbnail.Content = Fuse3.Theme.ProgressStates.Information;
                _SatisfyWarningViewModel = PresentationFactory.CreateBindableContentControlViewModel(dfsOffView, true);

                itemsViewModel.InsertContent(1, _SatisfyWarningViewModel);
                // Sets the initial visibility right away instead of waiting for the first event;
                // the handler ignores its argument, so null is fine.
                HandleSatisfyEnabledChanged(null);
            }
        }

        /// <summary>
        /// The event's side is ignored; any change triggers a full recheck against the satisfy
        /// handler.
        /// </summary>
        private void HandleSatisfyEnabledChanged(Fuse3.Shared.Common.EventArgs<EarSide> obj)
        {
            SetVisibilityOfSatisfyWarningMessage();
        }

        private async void HandleInstrumentReadCompleted(System.EventArgs obj)
        {
            // Rebuilds the controls from the freshly read instrument before refreshing the
            // warning.
            await ReinitializeDFSControlsViewModel();
            SetVisibilityOfSatisfyWarningMessage();
        }

        private void HandleHostLoadCompleted(System.EventArgs obj)
        {
            SetVisibilityOfSatisfyWarningMessage();
        }

        /// <summary>
        /// The subscription takes a synchronous delegate, so the async handler is run through the
        /// Await extension.
        /// </summary>
        private void HandleConnectionEstablished(XPlatform.Common.EarSide side)
        {
            HandleConnectionEstablishedAsync(side).Await();
        }

        /// <summary>
        /// The order matters: set the concerned side, rebuild the controls, reload product
        /// information, then push it. Only the sides contained in the connected side value are
        /// pushed. For Both, both panels update; for Right, only the right one does.
        /// </summary>
        private async Task HandleConnectionEstablishedAsync(XPlatform.Common.EarSide side)
        {
            SetConcernedSide();
            await ReinitializeDFSControlsViewModel();

            await InitializeParametersAsync();

            if (side.ContainsSide(EarSide.Right))
            {
                SideContentProvider.SetProductInformation(EarSide.Right, RightProductInformation);
            }
            if (side.ContainsSide(EarSide.Left))
            {
                SideContentProvider.SetProductInformation(EarSide.Left, LeftProductInformation);
            }
        }


        private void SetVisibilityOfSatisfyWarningMessage()
        {


            // Right, Left or Both shows the warning; only EarSide.None hides it.
            if (_SatisfyHandler.GetSatisfyEnabledSide() != EarSide.None)
            {
                _SatisfyWarningViewModel.IsVisible = true;
            }
            else
            {
                _SatisfyWarningViewModel.IsVisible = false;
            }
        }


        /// <summary>
        /// Keep this list matched with UnsubscribeFromEvents so that disposing removes every
        /// handler added here.
        /// </summary>
        private void SubscribeToEvents()
        {
            _EventAggregator.GetEvent<SatisfyEnabledChangedEvent>().Subscribe(HandleSatisfyEnabledChanged);
            _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(HandleInstrumentReadCompleted);
            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(HandleHostLoadCompleted);
            _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Subscribe(HandleConnectionEstablished);
        }

        private void UnsubscribeFromEvents()
        {
            _EventAggregator.GetEvent<SatisfyEnabledChangedEvent>().Unsubscribe(HandleSatisfyEnabledChanged);
            _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(HandleInstrumentReadCompleted);
            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(HandleHostLoadCompleted);
            _EventAggregator.GetEvent<ConnectionEstablishedEvent>().Unsubscribe(HandleConnectionEstablished);
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing before base disposal stops aggregator events from reaching a screen
            // being torn down.
            UnsubscribeFromEvents();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lookup keys passed to GetString, not display text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Calibration = "7816";
            public const string SatisfyWarning = "8025";
            public const string RightInstrument = "3760";
            public const string LeftInstrument = "3761";
        }
    }
}
