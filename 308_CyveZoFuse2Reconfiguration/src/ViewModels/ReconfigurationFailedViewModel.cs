/*
 * Shows a failure card across both ears in a reconfiguration flow. The card is a title layout with
 * an error thumbnail, a title string and a supporting text, stacked vertically under the Both key.
 * Continue raises the context's action with no parameters. The concerned side, header title and
 * exit come from ReconfigurationBaseViewModel.
 */
using System.Threading.Tasks;

using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.Reconfiguration.ViewModels.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

namespace CyveZo.Fuse2.Reconfiguration.ViewModels
{
    public class ReconfigurationFailedViewModel : ReconfigurationBaseViewModel, IReconfigurationFailedViewModel
    {
        /// <summary>
        /// Keys passed to GetString; the values are lookup keys, not display text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Title = "3370";
            public const string SupportingText = "4131";
        }

        public ReconfigurationFailedViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, IStatemachinePresentationFactory presentationFactory, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, sessionHandler)
        {
        }

        protected override void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = CyveZo.Fuse3.Component.Interfaces.ItemOrientation.Vertical;

            AddInteractionContents(itemsViewModel);

            // All content sits under the Both key, which ReconfigurationLayout renders as one
            // full-width section.
            interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
        }

        protected override Task OnContinue()
        {
            // Returns the context's task directly, without running a base continue handler.
            return Context.RaiseActionPerformed(null);
        }

        private void AddInteractionContents(CyveZo.Fuse3.Component.Interfaces.IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                // A typed layout is used so that a text view can be set as the card's content
                // below the title.
                ILayoutContentViewModel<ITextViewModel> layoutViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(CyveZo.Fuse2.StatemachinePresentation.LayoutTypes.Title);
                layoutViewModel.Title.Text = GetString(RuntimeStrings.Title);
                layoutViewModel.Thumbnail.Content = ProgressStates.Error;

                ITextViewModel supportingTextViewModel = PresentationFactory.CreateTextViewModel();
                supportingTextViewModel.Text = GetString(RuntimeStrings.SupportingText);

                layoutViewModel.Content = supportingTextViewModel;

                // The wrapped card is appended after any existing items rather than inserted at a
                // fixed index.
                var bindableContentControlViewModel = PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel, true);
                itemsViewModel.AddContent(bindableContentControlViewModel);
            }
        }
    }
}
