/*
 * Shows the start screen of the test: one caution notice spanning both sides and a footer with a
 * Cancel and a confirm button. InitializeAsync runs the base setup, rebuilds the footer and clears
 * the calibration-recommended flag on the DFS calibration handler. The footer commands run
 * OnCancel and OnContinue and block until each finishes.
 */
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HITest.ViewModels.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using Prism.Commands;
using System;
using System.Threading.Tasks;
namespace CyveZo.Fuse2.HITest.ViewModels
{
    public class StartViewModel : HITestBaseViewModel,
      IStartViewModel
        
    {
      
        #region Members     

        private readonly IFittingAPIDfsCalibrationHandler _DfsCalibrationHandler;

        #endregion

        #region Construction
        public StartViewModel(
              IStringServiceManager stringService
            , ICyveZoDialogService cyvezoDialogService
            , IStateMachineScreenLayout screenLayout
            , IInstrumentSideContentProvider sideContentProvider
            , IStatemachinePresentationFactory presentationFactory
            , IFittingAPIDfsCalibrationHandler dfsCalibrationHandler)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, true)
        {

            _DfsCalibrationHandler = dfsCalibrationHandler;
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            this.SetUpFooter();
            // The flag is reset on every initialization of this screen, after the footer is in
            // place.
            _DfsCalibrationHandler.IsDFSCalibrationRecommended = false;
        }

        /// <summary>
        /// A null collection is skipped. Otherwise a single horizontal list holding the caution
        /// notice is added under EarSide.Both, not once per side.
        /// </summary>
        protected override void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                var itemsViewModel = this.PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Horizontal;
                this.AddInteractionContents(itemsViewModel);
                interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
            }
        }

        /// <summary>
        /// Builds an Information layout with the caution title, an Information thumbnail and the
        /// caution message as its text content, then adds it to the list as one bindable item.
        /// </summary>
        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var contentViewModel = this.PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);
                contentViewModel.Title.Text = this.GetString(RuntimeStrings.Caution);
                contentViewModel.Thumbnail.Content = ProgressStates.Information;
                var contentText = this.PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                contentText.Text = this.GetString(RuntimeStrings.CautionMessage);
                contentViewModel.Content = contentText;
                var viewmodel = this.PresentationFactory.CreateBindableContentControlViewModel(contentViewModel, true);
                itemsViewModel.AddContent(viewmodel);
            }
        }

        /// <summary>
        /// Only the existing Continue item is removed; any other footer items stay. The cancel item
        /// is a Secondary button. Each literal key is used both for its text lookup and as its item
        /// key, and the two literals equal RuntimeStrings.Back and RuntimeStrings.IUnderstand.
        /// </summary>
        private void SetUpFooter()
        {
            base.ScreenLayout.FooterViewModel.RemoveFooterItem("Continue", false);

            IBindableUIElementViewModel cancelFooterItem = this.PresentationFactory.CreateFooterItem(new DelegateCommand(() => this.OnCancel().Await()), this.GetString("7617"), null, "7617", null, FooterButtonType.Secondary);
            base.ScreenLayout.FooterViewModel.AddFooterItem(cancelFooterItem, true);
            IBindableUIElementViewModel continueFooterItem = this.PresentationFactory.CreateFooterItem(new DelegateCommand(() => this.OnContinue().Await()), this.GetString("11287"), null, "11287", "");
            base.ScreenLayout.FooterViewModel.AddFooterItem(continueFooterItem, false);
        }

        protected override string GetNavigationItemID()
        {
            return "HITestStart";
        }

        /// <summary>
        /// String-service keys resolved through GetString. Back and IUnderstand hold the same
        /// values as the footer literals.
        /// </summary>
        private class RuntimeStrings
        {
            public const string Back = "7617";
            public const string Caution = "8267";
            public const string CautionMessage = "8266";
            public const string IUnderstand = "11287";
        }

        #endregion
    }
}
