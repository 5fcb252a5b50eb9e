using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    /// <summary>
    /// Fitting step that shows why the selected wireless device failed to pair. Try Again re-enters
    /// discovery, and Continue moves on; both remove the stored error parameters first.
    /// </summary>
    public class SelectedWirelessDeviceErrorViewModel : ExpressFitBaseViewModel, ISelectedWirelessDeviceErrorViewModel
    {
        #region Private Members

        /// <summary>
        /// The left headset discovery error
        /// </summary>
        private DiscoveredItemError _LeftDiscoveredItemError;

        /// <summary>
        /// The right headset discovery error
        /// </summary>
        private DiscoveredItemError _RightDiscoveredItemError;

        /// <summary>
        /// The No Receiver error
        /// </summary>
        private DiscoveredItemError _NoReceiverError;

        #endregion

        #region Constructor

        /// <summary> 
        /// Initializes a new instance of the <see cref="SelectedWirelessDeviceErrorViewModel"/> class.
        /// </summary>
        public SelectedWirelessDeviceErrorViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPIConnectionHandler connectionHandler) : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, connectionHandler)
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds the interaction content for the instrument side
        /// </summary>
        /// <param name="side">The ear side</param>
        /// <param name="interactionContentsPerSide">Content per side</param>
        private void AddInteractionContentForSide(EarSide side, IInteractionContentPerSide interactionContentsPerSide)
        {
            IObjectItemsViewModel itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Horizontal;

            AddUserActionOptionsForSide(side, itemsViewModel);

            interactionContentsPerSide.Add(side, itemsViewModel);
        }

        /// <summary>
        /// Adds the user action options for the specified ear side
        /// </summary>
        /// <param name="side">The ear side</param>
        /// <param name="itemsViewModel">The items View model</param>
        private void AddUserActionOptionsForSide(EarSide side, IObjectItemsViewModel itemsViewModel)
        {
            // A monaural side reads the left error whenever one was stored and falls back to the
            // right error only when the left is null. With no errors at all, nothing is added.
            bool isLeftEarSide = side == EarSide.Left || side == EarSide.Both && null != _LeftDiscoveredItemError;
            // When a no-receiver error is present it overrides both per-side errors, so every side
            // shows the same message.
            DiscoveredItemError discoveredItem = _NoReceiverError ?? (isLeftEarSide ? _LeftDiscoveredItemError : _RightDiscoveredItemError);
            if (discoveredItem != null)
            {
                var layoutViewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Information);
                layoutViewModel.Content.Title.Text = discoveredItem.ErrorMessage;
                layoutViewModel.Content.Thumbnail.Content = ProgressStates.Error;
                layoutViewModel.ToolTip = discoveredItem.ErrorToolTip;
                itemsViewModel.AddContent(layoutViewModel);
            }
        }

        /// <summary>
        /// Clear the headset discovery error parameters
        /// </summary>
        private void ClearDiscoveryErrors()
        {
            // Each key is checked before removal, so clearing works whether or not a given error
            // was ever stored.
            if (Context.Parameters.Has("LeftDiscoveredItemError"))
            {
                Context.Parameters.Remove("LeftDiscoveredItemError");
            }

            if (Context.Parameters.Has("RightDiscoveredItemError"))
            {
                Context.Parameters.Remove("RightDiscoveredItemError");
            }

            if (Context.Parameters.Has("NoReceiverError"))
            {
                Context.Parameters.Remove("NoReceiverError");
            }
        }

        #endregion

        #region Method Overrides

        /// <summary>
        /// Initializes instrument specific object items
        /// </summary>
        /// <param name="interactionContentsPerSide">Interaction content to add instrument specific details to</param>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                // Only a single monaural column is built. Left versus right is chosen inside the
                // side handler from whichever errors are present.
                AddInteractionContentForSide(EarSide.Both, interactionContentsPerSide);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when continuing; clears the discovery errors and raises the action performed.
        /// </summary>
        protected override async Task OnContinue()
        {
            await base.OnContinue();
            // The errors are cleared from the shared context so that a later visit to this step
            // does not show stale failures.
            ClearDiscoveryErrors();

            // Null parameters mean the action carries no RetryRequested flag, which separates
            // Continue from Try Again.
            await Context.RaiseActionPerformed(null);
        }

        /// <summary>
        /// Sets up the footer with a Try Again button
        /// </summary>
        private void AddTryAgainButtonToFooter()
        {
            // Removing Continue without a property-changed notification avoids a footer refresh
            // between the removal and the add below, so both changes surface together.
            ScreenLayout.FooterViewModel.RemoveFooterItem("Continue");
            var tryAgainFooterItem = PresentationFactory.CreateFooterItem(
                new DelegateCommand(async () => await OnTryAgainRequested()), 
                GetString(RuntimeStrings.TryAgain), 
                commandParameter: null, 
                id: null,
                automationId: "",
                footerButtonType: FooterButtonType.Secondary);

            ScreenLayout.FooterViewModel.AddFooterItem(tryAgainFooterItem);
        }

        /// <summary>
        /// Called when Try Again button is clicked
        /// </summary>
        private Task OnTryAgainRequested()
        {
            // The errors are cleared before raising the action, so the retried discovery starts
            // without the previous failure still stored.
            ClearDiscoveryErrors();
            ParameterCollection retryParameters = new ParameterCollection();
            // This flag is what tells the retry path apart from a plain Continue, which raises the
            // action with null parameters.
            retryParameters.Add("RetryRequested", true);
            return Context.RaiseActionPerformed(retryParameters);
        }

        /// <summary>
        /// Gets the concerned side parameter name
        /// </summary>
        /// <returns>The parameter name</returns>
        protected override string GetConcernedSideParameter()
        {
            // This is the context parameter from which the base class reads the side the error
            // concerns.
            return "DiscoveredItemErrorSide";
        }

        /// <summary>
        /// Called to initialize the parameters
        /// </summary>
        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();

            // These are read once per initialization and any of them may be null. The side handler
            // relies on those nulls to decide what to show.
            _LeftDiscoveredItemError = Context.Parameters["LeftDiscoveredItemError"].GetValueAs<DiscoveredItemError>();
            _RightDiscoveredItemError = Context.Parameters["RightDiscoveredItemError"].GetValueAs<DiscoveredItemError>();
            _NoReceiverError = Context.Parameters["NoReceiverError"].GetValueAs<DiscoveredItemError>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Called before the view is showed and initializes the view model.
        /// </summary>
        public async override Task InitializeAsync()
        {
            await base.InitializeAsync();
            // The base call has to run first because it builds the footer with Continue, which
            // this step then swaps for Try Again.
            AddTryAgainButtonToFooter(); // Added after the base initialization has set up the footer content, so the continue button can be replaced
        }

        #endregion

        /// <summary>
        /// Runtime Strings Applicable for this View Model
        /// </summary>
        private class RuntimeStrings
        {
            /// <summary>
            /// String ID for the Try Again Button
            /// Replacement String: 'Try Again'
            /// </summary>
            public const string TryAgain = "7610";
        }
    }
}
