/*
 * Base view model for a reconfiguration screen. On first initialization it copies each side's
 * calibration device config onto its product. It then chooses between a full reconfiguration and a
 * save that keeps fresh instruments, awaits the handler, and hands the resulting status to the
 * subclass through OnReconfigurationCompleted. The screen content is one vertical list keyed by
 * EarSide.Both, holding a progress indicator and, when the validator reports the calibration
 * exceeds maximum MPO, a warning panel. Continue is always disabled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using IProgressViewModel = CyveZo.Fuse3.Component.Interfaces.IProgressViewModel;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    /// <summary>
    /// Base class for Reconfigure Hearing aids view
    /// </summary>
    public abstract class ReconfigureBaseViewModel : StateMachineBaseViewModel
    {
        #region Private fields
        /// <summary>
        /// Runs either the full Reconfigure or SaveToInstrumentsKeepFresh; whichever status it
        /// returns is the one passed to OnReconfigurationCompleted.
        /// </summary>
        private readonly IFittingAPIReconfigurationHandler _ReconfigureHandler;

        /// <summary>
        /// Used twice: to decide whether targeted sides hold fresh instruments, and to decide
        /// whether the MPO warning is shown.
        /// </summary>
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;
        #endregion Private fields
        /// <summary>
        /// Keys resolved through GetString; Title serves both as the header and as the progress
        /// caption.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Title = "4020";
            public const string DbSplTitle = "7602";
            public const string DbSplSupportingText = "11412";

        }

        #region Constructor
        /// <summary>
        /// Stores the validator and handler without null checks, so a missing one fails only once
        /// InitializeAsync or content creation uses it.
        /// </summary>
        protected ReconfigureBaseViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, IFittingAPIConnectionValidation connectionValidator, IFittingAPIReconfigurationHandler reconfigureHandler, IStatemachinePresentationFactory presentationFactory)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory)
        {
            _ConnectionValidator = connectionValidator;
            _ReconfigureHandler = reconfigureHandler;
        }
        #endregion Constructor

        /// <summary>
        /// Invoked after the reconfigure or save task completes; because of ConfigureAwait(false)
        /// it may not run on the caller's synchronization context.
        /// </summary>
        protected abstract void OnReconfigurationCompleted(CommunicationStatusMessage reconfigurationResult);

        #region Overrides
        public override async Task InitializeAsync()
        {
            // When IsInitializedAsync already reports true, nothing below runs, including the
            // reconfiguration.
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync().ConfigureAwait(false);

                // Done before the handler call so the products carry their
                // ReconfigureDeviceConfig; a null product or calibration is skipped by
                // SetProductCalibration.
                SetProductCalibration(LeftProductInformation.Product, LeftProductInformation.DeviceCalibration);

                SetProductCalibration(RightProductInformation.Product, RightProductInformation.DeviceCalibration);

                CommunicationStatusMessage reconfigurationResult = CommunicationStatusMessage.Success;
                bool isBilateralReconfigure = false;
                // Without detectable-receiver support the full reconfiguration is chosen
                // regardless of which sides changed.
                if (!IsDetectableReceiverSupported(LeftProductInformation.Product, RightProductInformation.Product))
                {
                    isBilateralReconfigure = true;
                }
                else
                {
                    //Check for any incompatible receivers for recofigure
                    EarSide receiverChangedSide = Context.Parameters["ReceiverChangedSide"].GetValueAs<EarSide>();
                    // A side is examined if either the receiver changed on it or it is the
                    // reconfigure target; e.g. ReceiverChangedSide Left and ReconfigureSide Right
                    // means both sides are candidates.
                    EarSide reconfigureSide = Context.Parameters["ReconfigureSide"].GetValueAs<EarSide>();
                    if (receiverChangedSide.ContainsSide(EarSide.Left) || reconfigureSide.ContainsSide(EarSide.Left))
                    {
                        // A non-fresh instrument on an examined side forces the full
                        // reconfiguration.
                        isBilateralReconfigure = !_ConnectionValidator.IsFreshInstrumentOnSide(EarSide.Left);
                    }

                    // The right side is only examined when the left has not already forced a full
                    // reconfiguration.
                    if (!isBilateralReconfigure)
                    {
                        if (receiverChangedSide.ContainsSide(EarSide.Right) || reconfigureSide.ContainsSide(EarSide.Right))
                        {
                            isBilateralReconfigure = !_ConnectionValidator.IsFreshInstrumentOnSide(EarSide.Right);
                        }
                    }
                }

                CyveZoLogger.Instance.Log("Workflow:: Reconfiguration screen", Category.Workflow);
                if (isBilateralReconfigure)
                {
                    // The right product is passed before the left; ShouldUpdateCompression lets
                    // subclasses change the compression flag.
                    var configureResult = await _ReconfigureHandler.Reconfigure(RightProductInformation.Product, LeftProductInformation.Product, ShouldUpdateCompression(), ConcernedSide).ConfigureAwait(false);
                    reconfigurationResult = configureResult;
                }
                else
                {
                    // Reached when every examined side is fresh, or when no side was examined at
                    // all.
                    var configureResult = await _ReconfigureHandler.SaveToInstrumentsKeepFresh().ConfigureAwait(false);
                    reconfigurationResult = configureResult;
                }
                OnReconfigurationCompleted(reconfigurationResult);
            }
        }

        protected override void SetConcernedSide()
        {
            // ConcernedSide comes from the same context parameter that InitializeAsync reads for
            // side selection.
            ConcernedSide = Context.Parameters["ReconfigureSide"].GetValueAs<EarSide>();
        }
        protected override ObjectName GetHeaderTitle()
        {
            return GetString(ReconfigureBaseViewModel.RuntimeStrings.Title);
        }

        /// <summary>
        /// Default asks the full reconfiguration to update compression; subclasses may override to
        /// skip it.
        /// </summary>
        protected virtual bool ShouldUpdateCompression()
        {
            return true;
        }

        protected override bool CanContinue()
        {
            // Continuing from this screen is never allowed by this class.
            return false;
        }

        /// <summary>
        /// Builds a collection with one per-side entry, whose single key is EarSide.Both.
        /// </summary>
        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            IList<IInteractionContentPerSide> userIteractionContentsCollection = new List<IInteractionContentPerSide>();
            IInteractionContentPerSide interactionContentsPerSide = PresentationFactory.CreateInteractionContentsPerSide();
            AddInteractionContentsForConcernedSide(interactionContentsPerSide);
            userIteractionContentsCollection.Add(interactionContentsPerSide);

            // The other side's display is added only when the first entry holds exactly one key
            // and that key is monaural.
            if (userIteractionContentsCollection.Count >= 1
                && userIteractionContentsCollection[0].Count == 1
                 && userIteractionContentsCollection[0].Keys.Any(x => x.IsMonaural()))
            {
                await AddDisplayContentForOtherSide(userIteractionContentsCollection[0]);
            }

            return userIteractionContentsCollection;
        }

        #endregion Overrides

        #region Helper methods

        private bool IsDetectableReceiverSupported(IProduct leftProduct, IProduct rightProduct)
        {
            // The left product decides when present; the right product is consulted only if the
            // left is null, and both null yields false.
            return leftProduct != null ? leftProduct.IsDetectableReceiverSupported : rightProduct != null && rightProduct.IsDetectableReceiverSupported;
        }

        private void AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            IObjectItemsViewModel itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;
            IBindableContentControlViewModel<IProgressViewModel> progressViewModelContentViewModel = PresentationFactory.CreateProgressViewModelContentViewModel();
            // The progress caption reuses the Title string that also forms the header.
            progressViewModelContentViewModel.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.Title), true, 100, "");

            itemsViewModel.AddContent(progressViewModelContentViewModel);

            //Add the MPO Information layout, if the product exceeds the maximum MPO;
            if(_ConnectionValidator.ProductExceedsMaxMPO(LeftProductInformation?.DeviceCalibration, RightProductInformation?.DeviceCalibration))
            {
                // Added after the progress content, so the warning appears below it in the
                // vertical list.
                AddMPOInteractionContents(itemsViewModel);
            }
            // Keyed by EarSide.Both, the key that CreateUserIteractionContentsCollection later
            // inspects.
            interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
        }

        private async Task AddDisplayContentForOtherSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // E.g. ConcernedSide Left gives Right; display content is added only when this
            // opposite side is monaural.
            var otherSide = ConcernedSide.ReturnOppositeSide();
            if (otherSide.IsMonaural())
            {
                IObjectItemsViewModel itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;

                itemsViewModel.AddContent(await GetDisplayContentForOtherSide(otherSide));

                interactionContentsPerSide.Add(otherSide, itemsViewModel);
            }
        }

        private void SetProductCalibration(IProduct product, IDeviceCalibration calibration)
        {
            // If either argument is null, the product keeps whatever ReconfigureDeviceConfig it
            // already had.
            if(product != null && calibration != null)
            {
                product.ReconfigureDeviceConfig = calibration.DeviceConfig;
            }
        }

        private void AddMPOInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            // A null items view model results in no MPO panel and no error.
            if (itemsViewModel != null)
            {
                // Builds an important-information layout with a warning thumbnail, the DbSplTitle
                // heading and the DbSplSupportingText body.
                ILayoutContentViewModel<ITextViewModel> layoutContentViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.ImportantInformation);
                layoutContentViewModel.Title.Text = GetString(RuntimeStrings.DbSplTitle);
                layoutContentViewModel.Thumbnail.Content = ProgressStates.Warning;

                var textViewModel = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                textViewModel.Text = GetString(RuntimeStrings.DbSplSupportingText);
                layoutContentViewModel.Content = textViewModel;

                var mpoViewModel = PresentationFactory.CreateBindableContentControlViewModel(layoutContentViewModel, true);
                itemsViewModel.AddContent(mpoViewModel);
            }
        }
        #endregion Helper methods
    }
}
