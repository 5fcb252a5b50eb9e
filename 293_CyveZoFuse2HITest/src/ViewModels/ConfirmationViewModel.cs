using Prism.Commands;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HITest.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Automation.TestDevice;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.HITest.ViewModels
{
    /// <summary>
    /// Concrete screen of the shared base. The base supplies the per-side content collection,
    /// region context wiring and navigation item handling, and this class fills in the content,
    /// footer and navigation ID.
    /// </summary>
    public class ConfirmationViewModel : HITestBaseViewModel, IConfirmationViewModel
    {
        /// <summary>
        /// Handler whose DFS calibration recommendation flag is reset when the screen initializes.
        /// </summary>
        private readonly IFittingAPIDfsCalibrationHandler _DfsCalibrationHandler;
        /// <summary>
        /// Asked to cache the session settings when the user confirms.
        /// </summary>
        private readonly IFittingAPITestDeviceHandler _TestDeviceHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;

        public ConfirmationViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, IStatemachinePresentationFactory presentationFactory, IFittingAPIDfsCalibrationHandler dfsCalibrationHandler, IFittingAPITestDeviceHandler testDeviceHandler, IFittingAPISessionPropertiesHandler sessionProperties)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, true)
        {
            _DfsCalibrationHandler = dfsCalibrationHandler;
            _TestDeviceHandler = testDeviceHandler;
            _SessionProperties = sessionProperties;
        }

        /// <summary>
        /// The base call runs first, so the cleanup action is registered and the "HITestStart"
        /// navigation item is enabled before this screen's footer is rebuilt.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            SetUpFooter();
            // Clearing the flag here means the recommendation is reset every time this screen
            // initializes, whether or not the user goes on to confirm.
            _DfsCalibrationHandler.IsDFSCalibrationRecommended = false;
        }

        #region Overrides

        /// <summary>
        /// A null container adds nothing. Otherwise exactly one left-to-right items container is
        /// registered under EarSide.Both. The base class adds other-side content only when its
        /// single key is monaural.
        /// </summary>
        protected override void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                IObjectItemsViewModel itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.LeftRight;

                AddInteractionContents(itemsViewModel);

                interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
            }
        }
                
        /// <summary>
        /// Caching comes before the base continuation because the base raises the context action,
        /// which can move the state machine to its next state.
        /// </summary>
        protected override Task OnContinue()
        {
            _TestDeviceHandler.CacheSessionSettings();
            return base.OnContinue();
        }

        /// <summary>
        /// The base enables this navigation item on initialization and disables it on navigating
        /// away, so it is only usable while this screen is active.
        /// </summary>
        protected override string GetNavigationItemID()
        {
            return "HITestStart";
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Builds an Information layout with the caution title, the attention thumbnail and the
        /// caution message as content. It wraps the layout in a bindable content control so the
        /// items container can hold it. A null container is ignored.
        /// </summary>
        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                ILayoutContentViewModel<ITextViewModel> layoutViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);

                layoutViewModel.Title.Text = GetString(RuntimeStrings.Caution);
                layoutViewModel.Thumbnail.Content = ProgressStates.Attention;

                ITextViewModel messageViewModel = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                messageViewModel.Text =  GetString(RuntimeStrings.CautionMessage);
                layoutViewModel.Content = messageViewModel;

                IBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>> templateStepContentControl = PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel);
                itemsViewModel.AddContent(templateStepContentControl);
            }
        }

        private void SetUpFooter()
        {
            ScreenLayout.FooterViewModel.RemoveFooterItem("Continue");

            // Back Cancelled
            IBindableUIElementViewModel backItem = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnCancel().Await()), GetString(RuntimeStrings.Back), null, RuntimeStrings.Back, TestDeviceAutomationIds.BackAction, FooterButtonType.Secondary);
            ScreenLayout.FooterViewModel.AddFooterItem(backItem);

            // I understand Accept
            IBindableUIElementViewModel understand = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnContinue().Await()), GetString(RuntimeStrings.IUnderstand), null, RuntimeStrings.IUnderstand, TestDeviceAutomationIds.IUnderstandAction, FooterButtonType.Primary);
            // Both commands call the virtual OnCancel and OnContinue, so the overrides in this
            // class are what the buttons run.
            ScreenLayout.FooterViewModel.AddFooterItem(understand, false);
        }
        #endregion

        #region RuntimeStrings

        /// <summary>
        /// String service keys resolved through GetString. They are also passed as the footer item
        /// names.
        /// </summary>
        private class RuntimeStrings
        {
            public const string Back = "7617";
            public const string Caution = "8267";
            public const string CautionMessage = "8266";
            public const string IUnderstand = "11287";
        }
        #endregion
    }
}
