/*
 * Shows the error screen for an ear side on which detection failed. When the screen is left, it
 * may flag the session's active products as mismatched. AddInteractionContentsForConcernedSide
 * builds a vertical container, and AddInteractionContents fills it with a title marked as an error
 * and a fixed supporting text; the container is placed under ConcernedSide. Continuing is allowed,
 * and OnContinue routes to OnExit, so both paths run the same mismatch check before the base exit
 * logic.
 */
using CyveZo.Fuse2.Connection.Common;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class DetectionFailedViewModel : ConnectionBaseViewModel, IDetectionFailedViewModel
    {
        #region Private Members
        /// <summary>
        /// Tells whether the session is binaural, and receives the mismatch flag on exit.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        /// <summary>
        /// Read on exit for the detected and disconnected sides; this screen does not change any
        /// connection state.
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        #endregion
        #region Constructor
        public DetectionFailedViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, ISystemStateService systemStateService, IStatemachinePresentationFactory presentationFactory, IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIConnectionHandler connectionHandler) : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)

        {
            _SessionHandler = sessionHandler;
            _ConnectionHandler = connectionHandler;
        }
        #endregion

        #region Protected Methods
        protected override bool CanContinue()
        {
            // Always true, so the user can move on from a failed detection.
            return true;
        }

        protected override Task OnContinue()
        {
            // Continue does the same as exit, including the mismatch check; base.OnContinue is not
            // called.
            return OnExit();
        }

        #region OnExit method
        /// <summary>
        /// Called when [exit].
        /// </summary>
        protected override Task OnExit()
        {
            // The products are flagged only when all three conditions hold: the session is
            // binaural, the device was found on the other side, and this side is the one reported
            // as disconnected. For example, a binaural session with ConcernedSide Left,
            // DetectedSide Right and DisconnectedSide Left leads to the call with Left; with
            // DisconnectedSide None, nothing is flagged. Because && short-circuits, a monaural
            // session never reads the connection handler.
            if(_SessionHandler.IsBinaural&&_ConnectionHandler.DetectedSide==ConcernedSide.ReturnOppositeSide() && _ConnectionHandler.DisconnectedSide==ConcernedSide)
            {
                _SessionHandler.SetActiveProductsStateForSessionMisMatch(ConcernedSide);
            }
            // The base exit runs in every case, after any mismatch flag has been set.
            return base.OnExit();
        } 
        #endregion

        #region OnEntry method  
        /// <summary>
        /// Gets the concerned side parameter.
        /// </summary>
        protected override string GetConcernedSideParameter()
        {
            // DeviceDetectionWiredViewModel stores the failed side under this same key when wired
            // detection finds nothing.
            return ConnectionParameter.DetectionFailedSide;
        }
        #region Adds the interaction contents for the concerned side.
        /// <summary>
        /// Adds the interaction contents for the concerned side.
        /// </summary>
        /// <param name="interactionContentsPerSide">The interaction contents per side.</param>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // Null input builds nothing; a completed task is still returned.
            if (interactionContentsPerSide != null)
            {
                IObjectItemsViewModel controlVertical = PresentationFactory.CreateObjectItemsViewModel();
                controlVertical.Orientation = ItemOrientation.Vertical;

                AddInteractionContents(controlVertical);
                interactionContentsPerSide.Add(ConcernedSide, controlVertical);
            }
            return Task.CompletedTask;
        }
        #endregion
        #endregion
        #endregion
        #region Private Methods
        /// <summary>
        /// Adds the interaction contents.
        /// </summary>
        /// <param name="itemsViewModel">The items view model.</param>
        private void AddInteractionContents(IObjectItemsViewModel? itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                ILayoutContentViewModel<ITextViewModel> textLayout = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(CyveZo.Fuse2.StatemachinePresentation.LayoutTypes.Title);
                textLayout.Title.Text = GetString(RuntimeStrings.Title);
                // The Error thumbnail marks the title as a failure.
                textLayout.Thumbnail.Content = ProgressStates.Error;

                ITextViewModel supportingText = PresentationFactory.CreateTextViewModel();
                // Unlike the version-mismatch screen, this supporting text is the same for
                // monaural and binaural sides.
                supportingText.Text = GetString(RuntimeStrings.SupportingText);
                textLayout.Content = supportingText;
                IBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>> contentControlText
                    = PresentationFactory.CreateBindableContentControlViewModel(textLayout, true);
                itemsViewModel.AddContent(contentControlText);
            }
        }

        /// <summary>
        /// Runtime string-service ids, resolved through GetString.
        /// </summary>
        private class RuntimeStrings
        {
            public const string Title = "8896";

            public const string SupportingText = "8897";
        }
        #endregion
    }
}
