/*
 * Shows an error screen for a missing communication device, as one vertical content block covering
 * both ears. The block holds a title, an error thumbnail and a body text. The body text depends on
 * MissingCommunicationDevice: PreWeblinkDevice selects the live-assist message and any other value
 * selects the regular one. Continue is always disabled.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class MissingCommunicationDeviceViewModel : ConnectionBaseViewModel, IMissingCommunicationDeviceViewModel
    {
        #region Private class Fields

        /// <summary>
        /// Identifiers passed to GetString to look up localized texts.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Title = "2172";
            public const string RegularDeviceMissingText = "3781";
            public const string LiveAssistDeviceMissingText = "10422";
        }
        #endregion

        #region Constructor and Overrides

        public MissingCommunicationDeviceViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            ISystemStateService systemStateService,
            IStatemachinePresentationFactory presentationFactory
            )
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            // Defaults to CurrentDevice. The body text is chosen when AddInteractionContents runs,
            // so any other value must be set before the content is built.
            MissingCommunicationDevice = CommunicationDeviceType.CurrentDevice;
        }
        public CommunicationDeviceType MissingCommunicationDevice { get; set; }

        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            // A null items view model leaves the screen without content instead of throwing.
            if (itemsViewModel != null)
            {
                ILayoutContentViewModel<ITextViewModel> interactionContent = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Title);
                interactionContent.Title.Text = GetString(RuntimeStrings.Title);
                interactionContent.Thumbnail.Content = ProgressStates.Error;

                ITextViewModel thumbnailBodyText = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                // Only PreWeblinkDevice selects the live-assist message; every other device type
                // gets the regular text.
                thumbnailBodyText.Text = (MissingCommunicationDevice == CommunicationDeviceType.PreWeblinkDevice) ? GetString(RuntimeStrings.LiveAssistDeviceMissingText) : GetString(RuntimeStrings.RegularDeviceMissingText);
                interactionContent.Content = thumbnailBodyText;
                var contentViewModel = PresentationFactory.CreateBindableContentControlViewModel(interactionContent, true);
                itemsViewModel.AddContent(contentViewModel);
            }
        }

        protected override bool CanContinue()
        {
            // Continue is never offered; this screen has no forward step.
            return false;
        }
        #endregion
        #region Protected Methods

        /// <summary>
        /// The single block is registered under EarSide.Both, so both ears share one display. A
        /// null collection adds nothing and still returns a completed task.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;

                AddInteractionContents(itemsViewModel);

                interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
            }

            return Task.CompletedTask;
        }
        #endregion
    }
}
