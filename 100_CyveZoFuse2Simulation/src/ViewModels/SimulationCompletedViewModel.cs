/*
 * Builds the final simulation-completed screen. For each ear of the active product, it lists
 * progress entries for the instrument, its product details, the audiogram and the fitting data,
 * all marked good. The constructor hooks each instrument shell's LoadedAction so that image loads
 * are counted. After one load for a monaural product, or two for a binaural one, ImageLoaded waits
 * briefly and raises the context action itself. Initialization removes the Back footer item, and
 * CanContinue reports false.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Connection.ViewModels;
using CyveZo.Fuse2.Simulation.ViewModels.Interfaces;
using CyveZo.Fuse2.Simulation.ViewModels;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Simulation.ViewModels
{
    public class SimulationCompletedViewModel : ConnectionBaseViewModel, ISimulationCompletedViewModel
    {
        /// <summary>
        /// This handler is the source of the active product side that SetConcernedSide stores in
        /// ConcernedSide.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        /// <summary>
        /// These are title ids passed to GetString; each progress entry shows the text looked up
        /// for one of them.
        /// </summary>
        private class RuntimeStrings
        {
            public const string RightInstrument = "7560";
            public const string LeftInstrument = "7561";
            public const string FittingData = "7784";
            public const string Audiogram = "2148";
        }

        public SimulationCompletedViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            ISystemStateService systemStateService,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPISessionPropertiesHandler sessionHandler) : base(
                stringService,
                cyvezoDialogService,
                screenLayout,
                sideContentProvider,
                presentationFactory,
                systemStateService)
        {
            _SessionHandler = sessionHandler;
            // The hook is installed only when that side's shell view model exists; otherwise loads
            // on that side are never counted.
            if (sideContentProvider?.RightInstrumentViewModel?.ShellViewModel is not null)
            {
                // The old LoadedAction is captured before it is replaced, so ImageLoaded can still
                // run it and any earlier handler keeps working.
                var previousLoadedAction = sideContentProvider.RightInstrumentViewModel.ShellViewModel.LoadedAction;
                sideContentProvider.RightInstrumentViewModel.ShellViewModel.LoadedAction = () => ImageLoaded(previousLoadedAction).Await();
            }
            if (sideContentProvider?.LeftInstrumentViewModel?.ShellViewModel is not null)
            {
                var previousLoadedAction = sideContentProvider.LeftInstrumentViewModel.ShellViewModel.LoadedAction;
                sideContentProvider.LeftInstrumentViewModel.ShellViewModel.LoadedAction = () => ImageLoaded(previousLoadedAction).Await();
            }
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // The secondary Back item is removed only after base initialization has finished.
            ScreenLayout.FooterViewModel.RemoveFooterItem("Back", isSecondary: true);
        }

        /// <summary>
        /// This reports that continuing is not allowed; this class calls OnContinue itself from
        /// ImageLoaded.
        /// </summary>
        protected override bool CanContinue()
        {
            return false;
        }

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // A null collection adds nothing, and each ear contained in ConcernedSide gets its own
            // set of entries.
            if (interactionContentsPerSide != null)
            {
                if (ConcernedSide.ContainsSide(EarSide.Right))
                {
                    AddInteractionContentForSide(EarSide.Right, interactionContentsPerSide);
                }

                if (ConcernedSide.ContainsSide(EarSide.Left))
                {
                    AddInteractionContentForSide(EarSide.Left, interactionContentsPerSide);
                }
            }

            return Task.CompletedTask;
        }

        protected override Task OnContinue()
        {
            // The context action is raised with null as its parameters.
            return Context.RaiseActionPerformed(null);
        }

        protected override void SetConcernedSide()
        {
            // ImageLoaded and AddInteractionContentForConcernedSide both read the ConcernedSide
            // set here.
            ConcernedSide = this._SessionHandler.GetActiveProductSide();
        }

        /// <summary>
        /// This counts image loads from both shells together, and nothing in this class resets it.
        /// </summary>
        private int ImageLoadCount = 0;
        private async Task ImageLoaded(Action action)
        {
            // The wrapped earlier LoadedAction runs before the load is counted.
            action?.Invoke();
            ImageLoadCount++;
            // For a binaural product, the first load leaves the count at 1 and does nothing, and
            // the second raises it to 2 and continues. A monaural product continues on its first
            // load. The 250 ms delay comes before OnContinue.
            if ((ImageLoadCount >= 2 &&
                ConcernedSide.IsBinaural()) ||
                ConcernedSide.IsMonaural())
            {
                await Task.Delay(250).ConfigureAwait(false);
                await OnContinue();
            }
        }

        private void AddInteractionContentForSide(EarSide side, IInteractionContentPerSide interactionContentsPerSide)
        {
            IObjectItemsViewModel itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Horizontal;
            itemsViewModel.Items.HorizontalAlignment = HorizontalAlignment.Center;
            itemsViewModel.Items.VerticalAlignment = VerticalAlignment.Center;
            // Only EarSide.Left selects the left title; any other side uses the right instrument
            // title.
            var instrumentString = side == EarSide.Left ?
                RuntimeStrings.LeftInstrument :
                RuntimeStrings.RightInstrument;

            // Entries are added in this order: instrument title, product details, audiogram,
            // fitting data.
            itemsViewModel.AddContent(GetProgressInformation(instrumentString));
            itemsViewModel.AddContent(GetInstrumentDetails(side));
            itemsViewModel.AddContent(GetProgressInformation(RuntimeStrings.Audiogram));
            itemsViewModel.AddContent(GetProgressInformation(RuntimeStrings.FittingData));
            interactionContentsPerSide.Add(side, itemsViewModel);
        }

        /// <summary>
        /// This returns null when there is no product information or no product, so AddContent then
        /// receives null for the details entry.
        /// </summary>
        private InstrumentDetailsProgressViewModel? GetInstrumentDetails(EarSide side)
        {
            InstrumentDetailsProgressViewModel? detailsProgressViewModel = null;
            ProductInformation? productInformation = GetProductInformation(side);
            if (productInformation?.Product != null)
            {
                detailsProgressViewModel = new()
                {
                    Thumbnail = ProgressStates.Good,
                    Formfactor = productInformation.Product.FormFactorName,
                    ModelName = ((SimpleProduct)productInformation.Product).ModelName,
                    Receiver = productInformation.DeviceCalibration?.DeviceConfigName
                };
            }

            return detailsProgressViewModel;
        }

        private IBindableContentControlViewModel<ILayoutViewModel> GetProgressInformation(string titleId)
        {
            // Every entry uses the Information layout with its thumbnail set to
            // ProgressStates.Good; only the title text differs.
            ILayoutViewModel layoutViewModel = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
            layoutViewModel.Title.Text = GetString(titleId);
            layoutViewModel.Thumbnail.Content = ProgressStates.Good;

            IBindableContentControlViewModel<ILayoutViewModel> informationViewModel = PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel);
            return informationViewModel;
        }
    }
}
