/*
 * Shows a single error panel reporting that detection failed, shared by both ears under
 * EarSide.None. Continue is disabled, and no other navigation override is made here, so cancel and
 * exit behave as the base class defines.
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
    public class DetectionFailedViewModel : ExpressFitBaseViewModel, IDetectionFailedViewModel
    {
        public DetectionFailedViewModel(IStringServiceManager stringService,
           ICyveZoDialogService cyvezoDialogService,
           IStateMachineScreenLayout screenLayout,
           IInstrumentSideContentProvider sideContentProvider,
           IStatemachinePresentationFactory presentationFactory,
           IFittingAPIConnectionHandler connectionHandler)
           : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, connectionHandler){}

        #region Legacy runtime strings

        /// <summary>
        /// Keys passed to GetString for the error title and supporting text.
        /// </summary>
        private class RuntimeStrings
        {
            public const string Title = "8896";
            public const string SupportingText = "8897";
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
        /// Always false, so this screen never offers a forward path.
        /// </summary>
        protected override bool CanContinue()
        {
            return false;
        }
        
        /// <summary>
        /// The list is filled before the null check on mainContentsPerSide, so it is built even
        /// when it cannot be registered. When registered, it is keyed by EarSide.None rather than
        /// the concerned side.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide mainContentsPerSide)
        {
            // main content 1
            IObjectItemsViewModel itemsViewModel1 = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel1.Orientation = ItemOrientation.Vertical;


            AddInteractionContents(itemsViewModel1);
   
            if (mainContentsPerSide != null)
            {
                mainContentsPerSide.Add(EarSide.None, itemsViewModel1);
            }
            return Task.CompletedTask;
        }
    }
}
