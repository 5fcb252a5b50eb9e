/*
 * Shows an error panel reporting a failed connection, shared by both ears under EarSide.None.
 * Continue ends the whole state machine context through RequestTermination. Continue is blocked
 * while IsInDFUMode returns true.
 */
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class ConnectionFailedViewModel : ExpressFitBaseViewModel, IConnectionFailedViewModel
    {
        public ConnectionFailedViewModel(IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPIConnectionHandler connectionHandler)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, connectionHandler){}

        #region Legacy runtime strings

        /// <summary>
        /// Keys passed to GetString for the panel's title and supporting text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Title = "4158";
            public const string SupportingText = "2172";
        }

        #endregion

        /// <summary>
        /// A null list is ignored. Otherwise one information item with an error thumbnail, a title
        /// and a text body is wrapped in a bindable content control and appended.
        /// </summary>
        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                // item 1
                ILayoutContentViewModel<ITextViewModel> item1 = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);
                item1.Title.Text = GetString(RuntimeStrings.Title);
                item1.Thumbnail.Content = ProgressStates.Error;

                ITextViewModel item1Content = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                item1Content.Text = GetString(RuntimeStrings.SupportingText);
                item1.Content = item1Content;
                var item1ParentContent = PresentationFactory.CreateBindableContentControlViewModel(item1);

                itemsViewModel.AddContent(item1ParentContent);
            }
        }
         
        /// <summary>
        /// The list is always built and registered under EarSide.None, not per ear.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide mainContentsPerSide)
        {
            // item 1
            IObjectItemsViewModel itemsViewModel1 = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel1.Orientation = ItemOrientation.Vertical;

            AddInteractionContents(itemsViewModel1);

            mainContentsPerSide.Add(EarSide.None, itemsViewModel1);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Continue does not move to another screen; it requests termination of the context.
        /// </summary>
        protected override Task OnContinue()
        {
            return Context.RequestTermination();
        }

        /// <summary>
        /// A true result from the base becomes false when IsInDFUMode returns true; a false result
        /// from the base is kept as is.
        /// </summary>
        protected override bool CanContinue()
        {
            var result = base.CanContinue();
           
            if (IsInDFUMode())
            {
                result = false;
            }

            return result;
        }
    }
}
