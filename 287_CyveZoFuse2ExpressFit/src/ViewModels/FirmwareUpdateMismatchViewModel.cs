/*
 * Shows the ExpressFit screen for a firmware update mismatch. It has no footer buttons and one
 * vertical content block, registered for both ears, that holds a title with an error thumbnail and
 * a supporting text. Cancelling disconnects both sides and then asks the state machine context to
 * terminate.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    /// <summary>
    /// ViewModel of the uppdate mismatch view.
    /// </summary>
    public class FirmwareUpdateMismatchViewModel : ExpressFitBaseViewModel, IFirmwareUpdateMismatchViewModel
    {
        #region privates

        /// <summary>
        /// Kept for OnCancel; the same handler is also passed to the base class.
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        #endregion

        #region constructor

        public FirmwareUpdateMismatchViewModel(IStringServiceManager stringService,
                                              ICyveZoDialogService cyvezoDialogService,
                                              IStateMachineScreenLayout screenLayout,
                                              IFirmwareUpdateInfoAndInstrumentContentProvider sideContentProvider,
                                              IStatemachinePresentationFactory presentationFactory,
                                              IFittingAPIConnectionHandler connectionHandler)
                                              : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, connectionHandler)
        {
            _ConnectionHandler = connectionHandler;
        }
        #endregion

        #region public methods

        /// <summary>
        /// Get the button items that will be part of the navigation footer in WizardScreenLayout.
        /// </summary>
        /// <returns>A list of button items.</returns>
        protected override IList<IBindableUIElementViewModel> GetFooterItems()
        {
            // An empty list means the footer shows no buttons.
            return new List<IBindableUIElementViewModel>();
        }

        /// <summary>
        /// Add interaction contents for concerned sides.
        /// </summary>
        /// <param name="mainContentsPerSide">The interaction contents per concerned side.</param>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide mainContentsPerSide)
        {
            // The content is built synchronously, which is why a completed task is returned.
            var contents = PresentationFactory.CreateObjectItemsViewModel();
            contents.Orientation = ItemOrientation.Vertical;
            AddInteractionContents(contents);
            // If mainContentsPerSide is null, the content is built but not registered for any
            // side.
            mainContentsPerSide?.Add(XPlatform.Common.EarSide.Both, contents);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Cancel the running process.
        /// </summary>
        protected override async Task OnCancel()
        {
            // The disconnect is awaited first, so termination is requested only after both sides
            // have been disconnected.
            await _ConnectionHandler.DisconnectAsync(EarSide.Both);
            await Context.RequestTermination();
        }
        #endregion

        #region privates

        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            // A null container leaves the screen without content.
            if (itemsViewModel != null)
            {
                var header = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Title);

                header.Title.Text = GetString(RuntimeStrings.Title);
                // The Error progress state in the thumbnail marks the header as an error.
                header.Thumbnail.Content = ProgressStates.Error;

                ITextViewModel each = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                each.Text = GetString(RuntimeStrings.SupportingText);
                // The information text is nested inside the title layout, and the whole header is
                // then wrapped in a bindable content control before being added.
                header.Content = each;

                var headerViewModel = PresentationFactory.CreateBindableContentControlViewModel(header);
                
                itemsViewModel.AddContent(headerViewModel);
            }
        }
        #endregion

        /// <summary>
        /// Localized strings to be used by the view model.
        /// </summary>
        private static class RuntimeStrings
        {
            /// <summary>
            /// String identifiers resolved through GetString into the localized title and body
            /// text.
            /// </summary>
            public const string Title = "10668";
            public const string SupportingText = "10675";
        }
    }
}
