using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    /// <summary>
    /// View model for Reconfiguration Failed screen
    /// </summary>
    public class ReconfigurationFailedViewModel : ConnectionBaseViewModel, IReconfigurationFailedViewModel
    {
        /// <summary>
        /// Runtime Strings for resource usage
        /// </summary>
        private static class RuntimeStrings
        {
            /// <summary>
            /// Main title for Reconfiguration failed page
            /// </summary>
            public const string Title = "3370";

            /// <summary>
            /// Support text for Reconfiguration failed page
            /// </summary>
            public const string SupportingText = "4131";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReconfigurationFailedViewModel" /> class
        /// </summary>
        /// <param name="stringService">The StringService to get the text</param>
        /// <param name="cyvezoDialogService">The CyveZo specific interaction service</param>
        /// <param name="screenLayout">The base screen layout</param>
        /// <param name="sideContentProvider">The provider of side content such as instrument and audiogram</param>
        /// <param name="systemStateService">The state service</param>
        public ReconfigurationFailedViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
                                              IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, ISystemStateService systemStateService,IStatemachinePresentationFactory presentationFactory)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
        }

        /// <summary>
        /// Screen shown when reconfiguring the instruments failed; it offers no Back, only
        /// Continue.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Back is removed after base initialisation, which presumably adds the footer items,
            // so the only way out of this screen is Continue.
            this.ScreenLayout.FooterViewModel.RemoveFooterItem("Back", false);
        }

        /// <summary>
        /// Adds interaction contents for the concerned side.
        /// This method is called from the OnEnter() method.
        /// </summary>
        /// <param name="interactionContentsPerSide">The interaction contents per side.</param>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // With no container, nothing is added and the method still completes.
            if (interactionContentsPerSide != null)
            {
                var itemsViewModel = this.PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;
                this.AddInteractionContents(itemsViewModel);

                // The message is not side specific, so it is added once under Binaural rather than
                // per ear.
                interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Method to be executed on Continue action
        /// </summary>
        protected override Task OnContinue()
        {
            // Uses the shared logger instance, since no logger is injected into this screen.
            CyveZoLogger.Instance.Log("Workflow:: Continue from Reconfiguration failed screen", CyveZo.XPlatform.Logging.Interfaces.Category.Workflow);

            // Navigating to the next screen in workflow
            return this.Context.RaiseActionPerformed(null);
        }

        /// <summary>
        /// Adds the interaction contents to the items view model. These are contents common for both sides.
        /// </summary>
        /// <param name="itemsViewModel">The items view model.</param>
        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                // Title
                var layout = this.PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);
                layout.Title.Text = this.GetString(RuntimeStrings.Title);
                // The error thumbnail marks the title as a failure state.
                layout.Thumbnail.Content = ProgressStates.Error;
                var text = this.PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                text.Text = this.GetString(RuntimeStrings.SupportingText);

                layout.Content = text;

                // BindableContentControl
                var bccVm = this.PresentationFactory.CreateBindableContentControlViewModel(layout, true);
                itemsViewModel.AddContent(bccVm);
            }
        }
    }
}
