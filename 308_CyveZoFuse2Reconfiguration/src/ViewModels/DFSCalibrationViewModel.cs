/*
 * Drives a calibration screen that runs either inside a state-machine flow or, when Context is
 * null, on its own and then returns to the main fitting session. InitializeParametersAsync fills
 * the inherited left and right product information from the session's active products and the
 * connection handler's device information. Continue and exit both clear the handler's
 * recommendation flag first. They then either hand control to the context or activate the fitting
 * session, and only after that run the base handler. When the satisfy handler reports any side
 * other than None, a warning card is inserted into the Both-side interaction content.
 */
using System;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using Prism.Events;
using CyveZo.Fuse2.StateMachineCore;
using System.Threading.Tasks;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using Prism.Regions;

namespace CyveZo.Fuse2.Reconfiguration.ViewModels
{
    public class DFSCalibrationViewModel : BaseCalibrationViewModel, IDFSCalibrationViewModel, INavigationAware
    {
        /// <summary>
        /// Keys passed to GetString; the values are lookup keys, not display text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Calibration = "7816";
            public const string SatisfyWarning = "8025";
        }

        /// <summary>
        /// Used only to decide whether the satisfy warning card is added.
        /// </summary>
        private readonly IFittingAPISatisfyHandler _SatisfyHandler;
        private readonly IRegionManager _RegionManager;
        /// <summary>
        /// Supplies each side's device information when parameters are initialized.
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        /// <summary>
        /// Activates the fitting session when the screen has no state-machine context.
        /// </summary>
        private readonly ISystemStateService _SystemStateService;

        public DFSCalibrationViewModel(IStringServiceManager stringService, IStateMachineScreenLayout fullscreenLayout, ICyveZoDialogService cyvezoDialogService,
           IMSGChartSideContentProvider sideContentProvider, IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIFeaturesHandler featuresHandler, IStatemachinePresentationFactory presentationFactory,
           IFittingAPIDfsCalibrationHandler dfsCalibrationHandler, IEventAggregator eventAggregator, IDFSControlsViewModel controlsViewModel, IDFSUpdateDomesViewModel updateDomesViewModel, IFittingAPISatisfyHandler satisfyHandler,
           IRegionManager regionManager, IFittingAPIConnectionValidation connectionValidator, IFittingAPIConnectionHandler connectionHandler,
           IFittingAPIProgramsHandler programsHandler, ISystemStateService systemStateService, ICyveZoLogger logger)
           : base(stringService, cyvezoDialogService, fullscreenLayout, sideContentProvider, sessionHandler, featuresHandler, presentationFactory, dfsCalibrationHandler, programsHandler, eventAggregator, controlsViewModel, updateDomesViewModel, logger)
        {
            _SatisfyHandler = satisfyHandler;
            _RegionManager = regionManager;
            _ConnectionHandler = connectionHandler;
            _SystemStateService = systemStateService;
        }

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.Calibration);
        }

        protected override async Task OnContinue()
        {
            // Cleared before either branch, so the recommendation is dropped whether the flow
            // advances or the main screens are shown.
            CalibrationHandler.IsDFSCalibrationRecommended = false;

            // With no context there is no action to raise, so the main fitting session is
            // activated instead.
            if (Context != null)
            {
                await Context.RaiseActionPerformed(null);
            }
            else
            {
                await NavigateToMainScreens();
            }

            // The base continue handler runs last, after the action or the navigation has
            // completed.
            await base.OnContinue();
        }

        protected override async Task OnExit()
        {
            CalibrationHandler.IsDFSCalibrationRecommended = false;

            if (Context != null)
            {
                // Termination of the flow takes the place of raising an action; without a context
                // the fitting session is activated, just as on continue.
                await Context.RequestTermination();
            }
            else
            {
                await NavigateToMainScreens();
            }

            await base.OnExit();
        }

        protected override void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            base.AddInteractionContentsForConcernedSide(interactionContentsPerSide);

            // Whichever side has satisfy enabled, the warning goes into the Both entry, whose
            // items are set to vertical stacking before the card is inserted.
            if (_SatisfyHandler.GetSatisfyEnabledSide() != EarSide.None)
            {
                IObjectItemsViewModel itemsViewModel = interactionContentsPerSide?[EarSide.Both];
                itemsViewModel.Orientation = CyveZo.Fuse3.Component.Interfaces.ItemOrientation.Vertical;
                AddSatisfyInteractionContents(itemsViewModel);
            }
        }

        protected override Task InitializeParametersAsync()
        {
            // The as-cast leaves a side's product null when that side has no active product or its
            // store is of another type.
            var leftProduct = SessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore as CyveZo.Fuse3.DomainSupport.Product;
            var rightProduct = SessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore as CyveZo.Fuse3.DomainSupport.Product;

            // Each side's calibration and device information are set even when its product is
            // null; the calibration is then null too.
            RightProductInformation.Product = rightProduct;
            RightProductInformation.DeviceCalibration = rightProduct?.CurrentDeviceCalibration;
            RightProductInformation.DeviceInformation = _ConnectionHandler.GetDeviceInformation(EarSide.Right);

            LeftProductInformation.Product = leftProduct;
            LeftProductInformation.DeviceCalibration = leftProduct?.CurrentDeviceCalibration;
            LeftProductInformation.DeviceInformation = _ConnectionHandler.GetDeviceInformation(EarSide.Left);

            // Only the case with no product on either side is rejected; one missing side is
            // allowed.
            if (RightProductInformation.Product == null && LeftProductInformation.Product == null)
            {
                throw new InvalidOperationException("Somehow there are no products!!!!!");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Fixed answers to base class hooks: this screen never changes mute state and always
        /// reports calibration as recommended.
        /// </summary>
        protected override bool ShouldChangeMuteState()
        {
            return false;
        }

        protected override bool IsCalibrationRecommended()
        {
            return true;
        }

        /// <summary>
        /// Builds a title card with a warning thumbnail and the satisfy text, wraps it in a
        /// bindable content control and inserts it at index 1, so it becomes the second item. Does
        /// nothing when given null.
        /// </summary>
        private void AddSatisfyInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                ILayoutViewModel layoutViewModel = PresentationFactory.CreateLayoutViewModel(CyveZo.Fuse2.StatemachinePresentation.LayoutTypes.Title);
                layoutViewModel.Title.Text = GetString(RuntimeStrings.SatisfyWarning);
                layoutViewModel.Thumbnail.Content = CyveZo.Fuse3.Theme.ProgressStates.Warning;
                var bindableContentControlViewModel = PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel, true);
                itemsViewModel.InsertContent(1, bindableContentControlViewModel);
            }
        }

        /// <summary>
        /// Shared by continue and exit for the case without a context.
        /// </summary>
        private Task NavigateToMainScreens()
        {
            // navigate to the Main Fitting screens
            return _SystemStateService.ActivateFittingSession();
        }
    }
}
