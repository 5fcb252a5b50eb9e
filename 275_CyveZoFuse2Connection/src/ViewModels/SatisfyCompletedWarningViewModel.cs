/*
 * Shows a side-specific information message, picked from the concerned side, and lets the workflow
 * continue. Initialization removes the "Back" footer item. For content, one vertical panel under
 * EarSide.None holds an information layout whose title is the chosen runtime string. The screen
 * overrides the concerned-side parameter name with its own key, and continuing logs the step and
 * raises an action on the base context.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;

namespace CyveZo.Fuse2.Connection.ViewModels
{

    public class SatisfyCompletedWarningViewModel : ConnectionBaseViewModel, ISatisfyCompletedWarningViewModel
    {
        #region "Constructor"
        public SatisfyCompletedWarningViewModel( IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            ISystemStateService systemStateService,
            IStatemachinePresentationFactory presentationFactory) : base(stringService, cyvezoDialogService, screenLayout,sideContentProvider, presentationFactory, systemStateService) 
        {

        }
        #endregion

        #region "Public methods"

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Base initialization is awaited before the "Back" footer item is removed, so the
            // footer offers no back step here.
            base.ScreenLayout.FooterViewModel.RemoveFooterItem("Back", false);
        }
        
        #endregion

        #region "Private methods"

        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var layout = base.PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
                // The title comes straight from the string service with no formatting.
                layout.Title.Text = GetSatisfyCompletedMessage();
                layout.Thumbnail.Content= ProgressStates.Information;

                var control = base.PresentationFactory.CreateBindableContentControlViewModel(layout);
                itemsViewModel.AddContent(control);
            }
        }

        /// <summary>
        /// Binaural is tested before Left and Right, so a binaural side always gets the Both
        /// string. A side that is neither binaural, Left nor Right leaves message null, and the
        /// layout title is then set to null.
        /// </summary>
        private ObjectName GetSatisfyCompletedMessage()
        {
            ObjectName message = null;
            if (ConcernedSide.IsBinaural())
            {
                message = base.GetString(RuntimeStrings.TitleBoth);
            }
            else if (ConcernedSide == EarSide.Left)
            {
                message = base.GetString(RuntimeStrings.TitleLeft);
            }
            else if (ConcernedSide == EarSide.Right)
            {
                message = base.GetString(RuntimeStrings.TitleRight);
            }

            return message;
        }
        #endregion

        #region "Override"
        /// <summary>
        /// Overrides the base class's concerned-side parameter name with this screen's own key.
        /// </summary>
        protected override string GetConcernedSideParameter()
        {
            return "SatisfyCompletedSide";
        }
        /// <summary>
        /// Content goes under EarSide.None, since the side is already expressed in the message
        /// text.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;
                AddInteractionContents(itemsViewModel);
                interactionContentsPerSide.Add(EarSide.None, itemsViewModel);
            }
            return Task.CompletedTask;
        }

        protected override Task OnContinue()
        {
            CyveZoLogger.Instance.Log("Workflow:: Continue from Satisfy completed warning screen");
            // Logs the step and returns the task from raising a performed action with no argument
            // on the base context.
            return base.Context.RaiseActionPerformed(null);
        }
        
        #endregion

        /// <summary>
        /// String IDs for the three side-specific messages, resolved through base.GetString.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string TitleBoth = "8019";

            public const string TitleLeft = "8023";

            public const string TitleRight = "8024";
        }
    }
}
