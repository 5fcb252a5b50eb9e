/*
 * Shows a fixed information message about a programs mismatch and lets the workflow continue.
 * Initialization removes the "Back" footer item. The base class's content request gets one
 * vertical panel under EarSide.None, holding an information layout titled by a single runtime
 * string. Continuing logs the step and raises an action on the base context with a null argument.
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
    public class ProgramsMismatchViewModel : ConnectionBaseViewModel, IProgramsMismatchViewModel
    {
        #region "Constructor"
        public ProgramsMismatchViewModel(IStringServiceManager stringService,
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
            // Base initialization is awaited first; removing the "Back" footer item leaves the
            // continue action as the way forward.
            base.ScreenLayout.FooterViewModel.RemoveFooterItem("Back", false);
        }
        
        #endregion

        #region "Private methods"

        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var layout = base.PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
                // Unlike the other mismatch screens, the title is one unformatted runtime string
                // with no side or item details.
                layout.Title.Text = base.GetString(RuntimeStrings.Title);
                layout.Thumbnail.Content= ProgressStates.Information;

                var control = base.PresentationFactory.CreateBindableContentControlViewModel(layout);
                itemsViewModel.AddContent(control);
            }
        }

        #endregion

        #region "Override"
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // The panel is built and filled before the null check, so it is created even when
            // there is no target to register it with.
            var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;
            AddInteractionContents(itemsViewModel);
            if (interactionContentsPerSide != null)
            {
                // Single shared panel under EarSide.None, matching the other mismatch screens.
                interactionContentsPerSide.Add(EarSide.None, itemsViewModel);
            }
            return Task.CompletedTask;
        }

        protected override Task OnContinue()
        {
            CyveZoLogger.Instance.Log("Workflow:: Continue from program mismatch screen");
            // Returns the base context's raise task so the caller awaits it.
            return base.Context.RaiseActionPerformed(null);
        }
        
        #endregion
        /// <summary>
        /// String ID looked up through base.GetString.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Title = "5119";
        }
    }
}
