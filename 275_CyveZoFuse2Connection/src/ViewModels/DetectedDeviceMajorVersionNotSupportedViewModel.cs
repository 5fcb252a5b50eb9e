/*
 * Builds the error screen shown for one ear side when a detected device's major version is
 * rejected, and clears that side's detected-device data when the screen is left.
 * AddInteractionContentsForConcernedSide creates a vertical container, AddInteractionContents
 * fills it with a title marked as an error and a supporting text, and the container is registered
 * under ConcernedSide only. Continuing is disabled, so the screen has no forward path. OnExit asks
 * the connection handler to forget the detected device for ConcernedSide and then hands over to
 * the base exit logic.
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
using CyveZo.Fuse3.Domain;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class DetectedDeviceMajorVersionNotSupportedViewModel : ConnectionBaseViewModel, IDetectedDeviceMajorVersionNotSupportedViewModel
    {
        #region Private Members
        /// <summary>
        /// Used only on exit, to drop the detected-device data for the concerned side.
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler; 
        #endregion
        #region Constructor
        public DetectedDeviceMajorVersionNotSupportedViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, ISystemStateService systemStateService, IStatemachinePresentationFactory presentationFactory, IFittingAPIConnectionHandler connectionHandler) : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _ConnectionHandler = connectionHandler;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Adds the interaction contents for the concerned side.
        /// </summary>
        /// <param name="interactionContentsPerSide">The interaction contents per side.</param>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // A null collection is tolerated: nothing is built and the method still returns a
            // completed task.
            if (interactionContentsPerSide != null)
            {
                IObjectItemsViewModel controlVertical = PresentationFactory.CreateObjectItemsViewModel();
                controlVertical.Orientation = ItemOrientation.Vertical;

                AddInteractionContents(controlVertical);
                // Registered under ConcernedSide, so the error content appears only for the side
                // whose device was rejected.
                interactionContentsPerSide.Add(ConcernedSide, controlVertical);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Determines whether this instance [can continue].
        /// </summary>
        protected override bool CanContinue()
        {
            // Always false: this screen offers no way forward, only exit.
            return false;
        }

        #region OnExit method

        /// <summary>
        /// Called when [exit].
        /// </summary>
        protected override Task OnExit()
        {
            //clear detected device information
            _ConnectionHandler.ClearDetectedDeviceInformation(ConcernedSide);
            // The detected data is cleared before base.OnExit runs, so the base exit handling
            // already sees it removed.
            return base.OnExit();
        }
        #endregion
        #region OnEntry method 
        /// <summary>
        /// Gets the concerned side parameter.
        /// </summary>
        protected override string GetConcernedSideParameter()
        {
            // Names the ConnectionParameter entry tied to this screen, which is a different key
            // from the one the detection-failed screen uses.
            return ConnectionParameter.DetectedDeviceMajorVersionNotSupportedSide;
        }
        #endregion
        #endregion
        #region Private Methods
        /// <summary>
        /// Adds the interaction contents.
        /// </summary>
        /// <param name="itemsViewModel">The items view model.</param>
        private void AddInteractionContents(IObjectItemsViewModel? itemsViewModel)
        {
            // A null container is skipped without error.
            if (itemsViewModel != null)
            {
                ILayoutContentViewModel<ITextViewModel> textLayout = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(CyveZo.Fuse2.StatemachinePresentation.LayoutTypes.Title);
                textLayout.Title.Text = GetString(RuntimeStrings.Title);
                // The Error progress state marks the title as a failure indication.
                textLayout.Thumbnail.Content = ProgressStates.Error;

                ITextViewModel supportingText = PresentationFactory.CreateTextViewModel();

                // One screen serves both cases. Only the supporting text differs between a
                // monaural and a binaural side; the title and thumbnail stay the same.
                supportingText.Text = GetString(ConcernedSide.IsMonaural()
                    ? RuntimeStrings.SupportingTextMonaural
                    : RuntimeStrings.SupportingTextBinaural);

                textLayout.Content = supportingText;
                IBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>> contentControlText
                    = PresentationFactory.CreateBindableContentControlViewModel(textLayout, true);
                // The title, thumbnail and supporting text are added to the container as one
                // wrapped item.
                itemsViewModel.AddContent(contentControlText);
            }
        }
        #endregion
        /// <summary>
        /// String-service ids passed to GetString; they are looked up at runtime, not shown as they
        /// are.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Title = "10567";

            public const string SupportingTextMonaural = "10568";

            public const string SupportingTextBinaural = "10572";
        }
    }
}
