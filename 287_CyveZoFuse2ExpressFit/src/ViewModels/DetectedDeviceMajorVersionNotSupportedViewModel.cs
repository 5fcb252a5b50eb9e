/*
 * Tells the user that a detected device's major version is not supported, with different wording
 * for one ear or both. Continue is disabled, so the user leaves through exit. OnExit clears the
 * stored detection information for the concerned side before the base exit runs.
 */
using System.Threading.Tasks;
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
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class DetectedDeviceMajorVersionNotSupportedViewModel : ExpressFitBaseViewModel, IDetectedDeviceMajorVersionNotSupportedViewModel
    {
        /// <summary>
        /// Kept so OnExit can clear detection data; the same handler is also passed to the base.
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        public DetectedDeviceMajorVersionNotSupportedViewModel(IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPIConnectionHandler connectionHandler)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, connectionHandler)
        {
            _ConnectionHandler = connectionHandler;
        }

        /// <summary>
        /// Does nothing when the collection is null. Otherwise the list is registered under
        /// ConcernedSide, not EarSide.None.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                IObjectItemsViewModel itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;

                AddInteractionContents(itemsViewModel);

                interactionContentsPerSide.Add(ConcernedSide, itemsViewModel);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Always false, so this screen has no forward path.
        /// </summary>
        protected override bool CanContinue()
        {
            return false;
        }

        /// <summary>
        /// Clearing comes first, so the detected device information for ConcernedSide is already
        /// gone when base.OnExit runs.
        /// </summary>
        protected override Task OnExit()
        {
            _ConnectionHandler.ClearDetectedDeviceInformation(ConcernedSide);

            return base.OnExit();
        }

        protected override string GetConcernedSideParameter()
        {
            return "DetectedDeviceMajorVersionNotSupportedSide";
        }

        /// <summary>
        /// A null list is ignored. The body text depends on ConcernedSide: the monaural key when
        /// IsMonaural holds, otherwise the binaural key.
        /// </summary>
        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                ILayoutContentViewModel<ITextViewModel> item1 = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);
                item1.Title.Text = GetString(RuntimeStrings.Title);
                item1.Thumbnail.Content = ProgressStates.Error;

                ITextViewModel item1Content = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                item1Content.Text = ConcernedSide.IsMonaural() ? GetString(RuntimeStrings.SupportingTextMonaural) : GetString(RuntimeStrings.SupportingTextBinaural);
                item1.Content = item1Content;
                var item1ParentContent = PresentationFactory.CreateBindableContentControlViewModel(item1);

                itemsViewModel.AddContent(item1ParentContent);
            }
        }

        #region Legacy runtime strings

        /// <summary>
        /// Keys passed to GetString; the two supporting-text keys cover the one-ear and two-ear
        /// cases.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Title = "10567";
            public const string SupportingTextMonaural = "10568";
            public const string SupportingTextBinaural = "10572";
        }
        #endregion
    }
}
