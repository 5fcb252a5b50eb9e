/*
 * Runs the one-time initialization of an initial fit without user input. It first simulates the
 * right and left products and applies the prescribed first fit to both ears. It then reconciles
 * the session fitting type between CROS and Bilateral against the connected instruments. Next it
 * prepares the detected side: connected product info, program index, calibration data, DFS
 * clearing and DFS feature processing, and program start. Finally it raises an action with no
 * parameters so the state machine moves on. Continue, Cancel and Exit are all disabled. The screen
 * only shows a progress indicator, plus an important-information block when a device exceeds the
 * maximum MPO.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Theme;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class InitialFitViewModel : ExpressFitBaseViewModel, IInitialFitViewModel
    {
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPISimulationHandler _SimulationHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidation;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIDfsCalibrationHandler _DfsHandler;
        private readonly IFittingAPIReconfigurationHandler _ReconfigurationHandler;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;

        public InitialFitViewModel(IStringServiceManager stringService,
                                   ICyveZoDialogService cyvezoDialogService,
                                   IStateMachineScreenLayout screenLayout,
                                   IInstrumentSideContentProvider sideContentProvider,
                                   IStatemachinePresentationFactory presentationFactory,
                                   IFittingAPIConnectionValidation connectionValidation,
                                   IFittingAPISimulationHandler simulationHandler,
                                   IFittingAPISessionPropertiesHandler sessionHandler,
                                   IFittingAPIConnectionHandler connectionHandler,
                                   IFittingAPIDfsCalibrationHandler dfsHandler,
                                   IFittingAPIReconfigurationHandler reconfigurationHandler,
                                   IFittingAPIProgramsHandler programsHandler,
                                   IFittingAPICrosBiCrosHandler crosBiCrosHandler)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, connectionHandler)
        {
            {
                _ConnectionValidation = connectionValidation;
                _SimulationHandler = simulationHandler;
                _SessionHandler = sessionHandler;
                _ConnectionHandler = connectionHandler;
                _DfsHandler = dfsHandler;
                _ReconfigurationHandler = reconfigurationHandler;
                _ProgramsHandler = programsHandler;
                _CrosBiCrosHandler = crosBiCrosHandler;
            }
        }

        public async override Task InitializeAsync()
        {
            // The flag is set once base initialization finishes, so later calls skip the whole
            // sequence.
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync();
                IsInitializedAsync = true;
                var mainContentsPerSide = SideContentProvider.GetSideViewModel(EarSide.Right);
                // The simulation task is stored on the simulation handler before being awaited
                // here, so it can also be awaited through that handler. A missing product
                // information on either side passes null for that side.
                _SimulationHandler.ActiveProductsInitialized = Task.Run(async () => await _SimulationHandler.Simulate(RightProductInformation?.Product, LeftProductInformation?.Product));

                await _SimulationHandler.ActiveProductsInitialized;

                // The prescribed first fit is applied to both ears regardless of which side was
                // detected.
                await _SessionHandler.ApplyPrescribedFirstFitOnInitialFit(EarSide.Both);

                // Reconciliation runs after the first fit and before any per-side connection work.
                await ReconcileFittingTypeWithInstruments();

                // Every step below works only on this detected side.
                var initialFitSide = Context.Parameters["DetectedSide"].GetValueAs<EarSide>();

                await _ConnectionHandler.SetConnectedProductInformation(initialFitSide, initialFitSide, EarSide.None);

                _ConnectionHandler.SetCurrentProgramIndexPostConnect(initialFitSide);

                await _ReconfigurationHandler.ReadUICalibrationDataAndUpdateRelatedValues(initialFitSide);

                await _DfsHandler.ClearDFS(initialFitSide);

                await _ProgramsHandler.ProcessDFSFeatures(initialFitSide);

                await _ConnectionHandler.StartProgramsPostConnect(initialFitSide);

                // Passing null means the state machine gets no result parameters; this call is the
                // only thing that moves the flow forward from this screen.
                await Context.RaiseActionPerformed(null);
            }
        }

        /// <summary>
        /// Chooses CROS when the transmitter side is monaural, otherwise Bilateral. For example, a
        /// single transmitter ear gives CROS, while EarSide.Both gives Bilateral. A full reconcile
        /// needs both product informations present and a move to or from CROS. Otherwise a session
        /// still in CROS is just set back to Bilateral.
        /// </summary>
        private async Task ReconcileFittingTypeWithInstruments()
        {
            var txSide = _CrosBiCrosHandler.DetermineTxSide();

            var targetFittingType = txSide.IsMonaural() ? FittingTypes.CROS : FittingTypes.Bilateral;

            var targetRightProduct = RightProductInformation?.Product;
            var targetLeftProduct = LeftProductInformation?.Product;

            if (targetRightProduct != null && targetLeftProduct != null && IsToFromCrosFitting(targetFittingType))
            {
                // Before reconciling, a CROS session without a forced transmitter side is reset to
                // Bilateral; one with a forced side keeps CROS.
                if (_SessionHandler.FittingType == FittingTypes.CROS &&
                    !_CrosBiCrosHandler.IsCrosWithForcedTxSide())
                {
                    await _SessionHandler.SetSessionFittingType(FittingTypes.Bilateral);
                }

                await _CrosBiCrosHandler.Reconcile(targetRightProduct, targetLeftProduct, targetFittingType, txSide);
            }
            else if (_SessionHandler.FittingType == FittingTypes.CROS)
            {
                await _SessionHandler.SetSessionFittingType(FittingTypes.Bilateral);
            }
        }

        /// <summary>
        /// Returns true whenever either the target or the current session type is CROS. With both
        /// Bilateral, it checks the two active products from the session handler, not the product
        /// informations. In that case the result is true only if both exist and the CROS handler
        /// accepts them as a CROS-capable pair.
        /// </summary>
        private bool IsToFromCrosFitting(FittingTypes targetFittingType)
        {
            if (targetFittingType == FittingTypes.CROS || _SessionHandler.FittingType == FittingTypes.CROS)
            {
                return true;
            }
            else
            {
                IProduct leftProduct = _SessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore;
                IProduct rightProduct = _SessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore;

                // We do not need to reconcile Cros in the case that only one product is connected, hence we are asserting that
                // both products must be detected before attempting.
                if (leftProduct != null && rightProduct != null)
                {
                    return _CrosBiCrosHandler.AreCrosSupportedDevices(leftProduct, rightProduct);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds an important-information block with an error thumbnail, a title and supporting
        /// text. The block is wrapped in a content control and appended to the given items; a null
        /// items view model is ignored.
        /// </summary>
        private void AddMPOInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var customLayoutContentViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(CyveZo.Fuse2.StatemachinePresentation.LayoutTypes.ImportantInformation);
                customLayoutContentViewModel.Title.Text = GetString(RuntimeStrings.DbSplTitle);
                customLayoutContentViewModel.Thumbnail.Content = ProgressStates.Error;

                var customTextViewModel = PresentationFactory.CreateTextViewModel();
                customTextViewModel.Text = GetString(RuntimeStrings.DbSplSupportingText);
                customLayoutContentViewModel.Content = customTextViewModel;

                var content = PresentationFactory.CreateBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>>(customLayoutContentViewModel);
                itemsViewModel.AddContent(content);
            }
        }

        /// <summary>
        /// All three navigation actions are disabled, so the user cannot leave the screen while
        /// initialization runs.
        /// </summary>
        protected override bool CanContinue()
        {
            return false;
        }

        protected override bool CanCancel()
        {
            return false;
        }

        protected override bool CanExit()
        {
            return false;
        }

        /// <summary>
        /// Does nothing, since cancelling is disabled.
        /// </summary>
        protected override Task OnCancel() => Task.CompletedTask;

        /// <summary>
        /// Stacks a progress indicator and, only when either device calibration exceeds the maximum
        /// MPO, the MPO warning. They are stacked vertically.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide mainContentsPerSide)
        {
            var interactionContents = PresentationFactory.CreateObjectItemsViewModel();
            interactionContents.Orientation = ItemOrientation.Vertical;

            //Add the progress bar introduction.
            var progressObjectItemsViewModelLayoutContent = PresentationFactory.CreateProgressViewModelContentViewModel();
            progressObjectItemsViewModelLayoutContent.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.Initializing), true);
            interactionContents.AddContent(progressObjectItemsViewModelLayoutContent);

            // Missing product information on either side is passed as null calibration.
            if (_ConnectionValidation.ProductExceedsMaxMPO(LeftProductInformation?.DeviceCalibration, RightProductInformation?.DeviceCalibration))
            {
                AddMPOInteractionContents(interactionContents);
            }

            if (mainContentsPerSide != null)
            {
                // Content is always registered under EarSide.Both, whatever the concerned side. If
                // the container is null, the built content is discarded.
                mainContentsPerSide.Add(EarSide.Both, interactionContents);
            }

            return Task.CompletedTask;
        }

        private static class RuntimeStrings
        {
            #region Main Content

            /// <summary>
            /// "Initializing"
            /// </summary>
            public const string Initializing = "2174";

            /// <summary>
            /// Resource keys for the MPO warning title and its supporting text.
            /// </summary>
            public const string DbSplTitle = "7602";
            public const string DbSplSupportingText = "11412";
            #endregion
        }
    }
}
