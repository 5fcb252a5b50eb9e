/*
 * Shows a full-screen warning with an attention icon and a centred message, plus Back and Accept
 * and exit footer buttons. While it is open, the window's close button is disabled, and so is the
 * main view's Exit through the shared region context's CanExitAction. Both buttons re-enable these
 * before raising the context action. Accept and exit passes an "AcceptAndExit" parameter set to
 * true, and Back passes no parameters. The context comes from the navigation parameters, and the
 * region context must be assigned before Initialize, because both are dereferenced there and in
 * the buttons.
 */
using Prism.Commands;
using Prism.Regions;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CyveZo.Fuse2.HITest.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.TestDevice;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;

namespace CyveZo.Fuse2.HITest.ViewModels
{
    /// <summary>
    /// Implements INavigationAware to receive the context and IRegionContextAware to receive the
    /// callbacks shared with the main view.
    /// </summary>
    public class ExitWithoutRestoreWarningViewModel : FullScreenViewModel, IExitWithoutRestoreWarningViewModel, INavigationAware, IRegionContextAware<IHITestRegionContext>
    {
        #region Private members

        private IStatemachinePresentationFactory _PresentationFactory;
        /// <summary>
        /// Set only in OnNavigatedTo. Both footer commands call into it.
        /// </summary>
        private IFuseContext _Context;
        /// <summary>
        /// Window whose close button is disabled while the warning is shown and re-enabled by
        /// either button.
        /// </summary>
        private ICyveZoWindow _CyvezoWindow;
        private IBindableContentControlViewModel<IObjectItemsViewModel> _ExitWarningInformation;

        #endregion

        #region Public members

        /// <summary>
        /// SetProperty raises change notification, so the view picks up the content assigned during
        /// initialization.
        /// </summary>
        public IBindableContentControlViewModel<IObjectItemsViewModel> ExitWarningInformation
        {
            get { return _ExitWarningInformation; }
            set { SetProperty(ref _ExitWarningInformation, value); }
        }

        /// <summary>
        /// Injected through IRegionContextAware. Initialize dereferences it without a null check.
        /// </summary>
        public IHITestRegionContext RegionContext { get; set; }

        #endregion

        #region Constructor

        public ExitWithoutRestoreWarningViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IFullScreenLayout screenLayout, IFittingAPISessionPropertiesHandler sessionHandler, IStatemachinePresentationFactory presentationFactory, ICyveZoWindow cyvezoWindow) : base(stringService, cyvezoDialogService, screenLayout)
        {
            _PresentationFactory = presentationFactory;
            _CyvezoWindow = cyvezoWindow;
        }
        #endregion

        public override void Initialize()
        {
            base.Initialize();

            // Close button should be disabled
            _CyvezoWindow.IsCloseEnabled = false;
            // The main view installs CanExitAction to update its CanExit property, which greys out
            // its header Exit command. If no handler has been installed, the null-conditional call
            // skips it.
            RegionContext.CanExitAction?.Invoke(false);

            InitializePackageWaringInformation();
            SetUpFooter();
        }

        #region Navigation Aware

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The as-cast leaves the context null if the "Context" parameter is of another type.
            _Context = navigationContext.Parameters["Context"] as IFuseContext;
        }

        /// <summary>
        /// Returning true lets the region reuse this instance instead of creating a new one on each
        /// navigation.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Adds the icon first and the message second, with medium spacing, so the icon comes
        /// before the text. Then it wraps the container in the bindable property the view binds to.
        /// </summary>
        private void InitializePackageWaringInformation()
        {
            IObjectItemsViewModel warningItemsViewModel = _PresentationFactory.CreateObjectItemsViewModel();
            warningItemsViewModel.Spacing = MaterialAllSizes.Medium;

            IBindableContentControlViewModel<ProgressStates> alertIconViewModel = _PresentationFactory.CreateBindableContentControlViewModel(ProgressStates.Attention);

            ITextViewModel warningMessage = _PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
            warningMessage.Text = GetString(RuntimeStrings.ExitWarningMessage);
            warningMessage.TextAlignment = TextAlignment.Center;

            warningItemsViewModel.AddContent(alertIconViewModel);
            warningItemsViewModel.AddContent(warningMessage);

            ExitWarningInformation = _PresentationFactory.CreateBindableContentControlViewModel(warningItemsViewModel);
        }

        /// <summary>
        /// Both buttons are Primary. Each command runs its async handler through the Await
        /// extension.
        /// </summary>
        private void SetUpFooter()
        {
            // Back
            IBindableUIElementViewModel backItem = _PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnBack().Await()), GetString(RuntimeStrings.Back), null, RuntimeStrings.Back, TestDeviceAutomationIds.BackAction, FooterButtonType.Primary);
            ScreenLayout.FooterViewModel.AddFooterItem(backItem);

            // Accept and exit
            IBindableUIElementViewModel exitIt = _PresentationFactory.CreateFooterItem(new DelegateCommand(() => AcceptAndExit().Await()), GetString(RuntimeStrings.AcceptAndExit), null, RuntimeStrings.AcceptAndExit, TestDeviceAutomationIds.FinishTestingAction, FooterButtonType.Primary);
            ScreenLayout.FooterViewModel.AddFooterItem(exitIt, false);
        }
        #endregion

        #region Commands

        /// <summary>
        /// Exit is re-enabled before the action is raised, so the user can close again from
        /// whatever state follows. The true "AcceptAndExit" parameter lets the state machine tell
        /// this choice apart from Back.
        /// </summary>
        private Task AcceptAndExit()
        {
            _CyvezoWindow.IsCloseEnabled = true;
            RegionContext.CanExitAction?.Invoke(true);

            return _Context.RaiseActionPerformed(new ParameterCollection { { "AcceptAndExit", true } });
        }

        /// <summary>
        /// Passing no parameters is what marks this as a return rather than an acceptance.
        /// </summary>
        private Task OnBack()
        {
            _CyvezoWindow.IsCloseEnabled = true;
            RegionContext.CanExitAction?.Invoke(true);

            return _Context.RaiseActionPerformed(null);
        }
        #endregion

        #region RuntimeStrings

        /// <summary>
        /// Keys resolved through the string service. They also serve as the footer item names.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Back = "7617";
            public const string AcceptAndExit = "10620";
            public const string ExitWarningMessage = "8297";
        }
        #endregion
    }
}
