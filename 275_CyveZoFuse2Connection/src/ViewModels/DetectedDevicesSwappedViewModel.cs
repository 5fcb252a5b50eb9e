/*
 * Shows a warning that the detected devices are swapped, and replaces the footer's Continue button
 * with a Try Again button. Try Again asks the validator about each side separately. For a swapped
 * side it drops that side's product and device information from the context and clears what the
 * connection handler detected. Then it raises RetryRequested. The content is one vertical items
 * view registered under Both.
 */
using System.Threading.Tasks;
using Prism.Commands;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class DetectedDevicesSwappedViewModel : ConnectionBaseViewModel, IDetectedDevicesSwappedViewModel
    {
        private class RuntimeStrings
        {
            public const string Title = "7607";
            public const string SupportingText = "7608";
            public const string TryAgain = "7610";
        }

        private IFittingAPIConnectionHandler _ConnectionHandler;
        private IFittingAPIConnectionValidation _ConnectionValidator;

        public DetectedDevicesSwappedViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
           IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, IStatemachinePresentationFactory presentationFactory,
           ISystemStateService systemStateService, IFittingAPIConnectionValidation connectionValidator,
           IFittingAPIConnectionHandler connectionHandler) :
           base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _ConnectionHandler = connectionHandler;
            _ConnectionValidator = connectionValidator;
        }

        /// <summary>
        /// The base initialization is awaited before the footer is changed.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            AddTryAgainButtonToFooter();
        }

        private void AddTryAgainButtonToFooter()
        {
            // Continue is removed, so Try Again is the screen's way forward here.
            ScreenLayout.FooterViewModel.RemoveFooterItem("Continue", false);
            // Try Again is built as a secondary footer button bound to OnTryAgainRequested.
            var tryAgainButton = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnTryAgainRequested()), GetString(RuntimeStrings.TryAgain), null, null, string.Empty, FooterButtonType.Secondary);
            ScreenLayout.FooterViewModel.AddFooterItem(tryAgainButton, false);
        }

        /// <summary>
        /// The two sides are checked independently, so one, both or neither may be cleared.
        /// RetryRequested is raised in every case.
        /// </summary>
        private Task OnTryAgainRequested()
        {
            CyveZoLogger.Instance.Log($"Workflow:: Try Again on Devices Swapped screen", Category.Workflow);
            if (_ConnectionValidator.IsDeviceSwapped(EarSide.Left))
            {
                // The context keys are fixed per side, and right-side removal mirrors these lines.
                Context.Parameters.Remove("LeftProduct");
                Context.Parameters.Remove("LeftDeviceInformation");
                _ConnectionHandler.ClearDetectedDeviceInformation(EarSide.Left);
            }
            if (_ConnectionValidator.IsDeviceSwapped(EarSide.Right))
            {
                Context.Parameters.Remove("RightProduct");
                Context.Parameters.Remove("RightDeviceInformation");
                _ConnectionHandler.ClearDetectedDeviceInformation(EarSide.Right);
            }
            return Context.RaiseActionPerformed(new ParameterCollection { { "RetryRequested", true } });
        }

        /// <summary>
        /// A null items view adds nothing. Otherwise a warning layout holding the title and
        /// supporting text is wrapped in a bindable container.
        /// </summary>
        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var supportingText = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);
                supportingText.Title.Text = GetString(RuntimeStrings.Title);
                supportingText.Thumbnail.Content = ProgressStates.Warning;
                supportingText.Content = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                supportingText.Content.Text = GetString(RuntimeStrings.SupportingText);
                var supportingTextContainer = PresentationFactory.CreateBindableContentControlViewModel(supportingText);
                itemsViewModel.AddContent(supportingTextContainer);
            }
        }

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            IObjectItemsViewModel objectItemsViewModel;

            if (interactionContentsPerSide != null)
            {
                objectItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                objectItemsViewModel.Orientation = ItemOrientation.Vertical;
                AddInteractionContents(objectItemsViewModel);
                // Registered under Both whatever ConcernedSide is, so a single message covers both
                // sides.
                interactionContentsPerSide.Add(EarSide.Both, objectItemsViewModel);
            }

            return Task.CompletedTask;
        }
    }
}
