/*
 * Shows an informational screen when no communication device is available: a titled text block
 * with an information thumbnail, shown for both ear sides. CanContinue always returns false, so
 * the base class's continue path is never offered from this screen. The header, footer and exit
 * behaviour come from ExpressFitBaseViewModel.
 */
namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    using CyveZo.Fuse3.Presentation.Interfaces;
    using CyveZo.Fuse2.StatemachinePresentation;
    using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
    using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.Fuse3.Component;
    using CyveZo.Fuse3.Component.Interfaces;
    using CyveZo.Fuse3.Dialogs.Interfaces;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse3.Domain.Interfaces;
    using CyveZo.Fuse3.Theme;
    using System.Threading.Tasks;
    using XPlatform.Common;

    public class MissingCommunicationDeviceViewModel : ExpressFitBaseViewModel, IMissingCommunicationDeviceViewModel
    {
        #region Constructors

        public MissingCommunicationDeviceViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPIConnectionHandler connectionHandler)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, connectionHandler)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Numeric keys that GetString resolves into the title and the supporting text.
        /// </summary>
        private static class RuntimeStrings
        {
            #region Constants

            public const string Title = "2172";
            public const string SupportingText = "3781";

            #endregion Constants
        }
        /// <summary>
        /// When the container is null, nothing is added. Otherwise the supporting text becomes the
        /// content of a title layout, which is wrapped in a bindable content control and added to
        /// the container.
        /// </summary>
        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var textContentViewModel = this.PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Title);
                textContentViewModel.Title.Text = this.GetString(RuntimeStrings.Title);
                textContentViewModel.Thumbnail.Content = ProgressStates.Information;

                var itemViewModel = this.PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                itemViewModel.Text = this.GetString(RuntimeStrings.SupportingText);
                textContentViewModel.Content = itemViewModel;

                var contents = this.PresentationFactory.CreateBindableContentControlViewModel(textContentViewModel);
                itemsViewModel.AddContent(contents);
            }
        }

        /// <summary>
        /// Returns false whatever the state, so continuing is blocked for as long as this screen is
        /// shown.
        /// </summary>
        protected override bool CanContinue()
        {
            return false;
        }

        /// <summary>
        /// Creates one vertical container and registers it under EarSide.Both. No asynchronous work
        /// is needed, so it returns a completed task.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            var itemsViewModel = this.PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;
            this.AddInteractionContents(itemsViewModel);
            interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
            return Task.CompletedTask;
        }

        #endregion Methods
    }
}
