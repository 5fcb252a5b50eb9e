/*
 * Drives an automatic screen of the simulation state machine that brings simulated devices in line
 * with the session. InitializeAsync reads two sides from the shared context parameters and runs
 * binaural reconciliation, UI calibration writing and the DFS clear, reuse and processing steps in
 * a fixed order. It then raises the context's action itself. While it runs, the interaction
 * content shows an Initializing progress item, plus an information note when the connection
 * validator reports that the products exceed the maximum MPO.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse2.Connection.ViewModels;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI;
using CyveZo.Fuse3.Controls.Extended;
using CyveZo.Fuse2.Simulation.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Simulation.ViewModels
{
    public class CompleteFittingViewModel : ConnectionBaseViewModel, ICompleteFittingViewModel
    {
        #region fields
        private IFittingAPISimulationHandler _SimulationHandler;
        private IFittingAPIConnectionValidation _ConnectionValidation;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private IFittingAPIDfsCalibrationHandler _DFSHandler;
        private IFittingAPIReconfigurationHandler _ReconfigurationHandler;
        private IFittingAPIProgramsHandler _ProgramsHandler;
        #endregion

        #region ClassConstructor
        public CompleteFittingViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIConnectionValidation connectionValidation,
            IFittingAPISimulationHandler simulationHandler,
            IFittingAPIDfsCalibrationHandler dfsHandler,
            IFittingAPIReconfigurationHandler reconfigurationHandler,
            IFittingAPIProgramsHandler programsHandler,
            ISystemStateService systemStateService)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _ConnectionValidation = connectionValidation;
            _SimulationHandler = simulationHandler;
            _SessionHandler = sessionHandler;
            _DFSHandler = dfsHandler;
            _ReconfigurationHandler = reconfigurationHandler;
            _ProgramsHandler = programsHandler;
        }
        #endregion

        #region IStateMachineScreen
        /// <summary>
        /// The base initialization runs first, so Context is ready before its parameters are read.
        /// The two sides read here steer every step: the new side's DFS is cleared before the
        /// session side's DFS is reused, and both sides feed the final processing step.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            var newActiveProductSide = Context.Parameters["NewActiveProductSide"].GetValueAs<EarSide>();
            var initializeFittingFromSessionSide = Context.Parameters["InitializeFittingFromSessionSide"].GetValueAs<EarSide>();
           
            //Reconcile Binaural
            await _SimulationHandler.ReconcileBinauralData(newActiveProductSide, true);
            //Write previous UI to device
            await _ReconfigurationHandler.WriteUICalibrationFromActiveProductToSimulatedDevices(initializeFittingFromSessionSide);
            //Clear DFS for new side
            await _DFSHandler.ClearDFS(newActiveProductSide);
            // EarSide.None is passed as the second side argument, so only
            // initializeFittingFromSessionSide is named in this call.
            await _DFSHandler.UseDFSFromSession(initializeFittingFromSessionSide, EarSide.None);
            // Process DFS for New side
            await _ProgramsHandler.ProcessDFSFeatures(newActiveProductSide.ReturnIncluding(initializeFittingFromSessionSide), true);

            // Raised with null only after every awaited step has completed, which moves the state
            // machine on.
            await Context.RaiseActionPerformed(null);
        }

        /// <summary>
        /// Returning false for both continue and exit leaves the action raised at the end of
        /// InitializeAsync as the only way off this screen.
        /// </summary>
        protected override bool CanContinue()
        {
            return false;
        }

        protected override bool CanExit()
        {
            return false;
        }

        /// <summary>
        /// Builds one vertical list shared by both ears and adds it under EarSide.Both: first a
        /// progress item, then the MPO note when needed. Missing product information passes null
        /// calibrations to the validator, and a null container makes the final add a no-op.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;

            var progressControl = PresentationFactory.CreateProgressViewModelContentViewModel();
            progressControl.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.Initializing), true, 100, "");
            itemsViewModel.AddContent(progressControl);

            if (_ConnectionValidation.ProductExceedsMaxMPO(LeftProductInformation?.DeviceCalibration, RightProductInformation?.DeviceCalibration))
            {
                AddMPOInteractionContents(itemsViewModel);
            }

            interactionContentsPerSide?.Add(EarSide.Both, itemsViewModel);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Wraps a title and a footnote-styled supporting text in an information layout with an
        /// information thumbnail. It then adds this to the list inside a bindable content control.
        /// A null list adds nothing.
        /// </summary>
        private void AddMPOInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var textViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);
                textViewModel.Title.Text = GetString(RuntimeStrings.DbSplTitle);
                textViewModel.Thumbnail.Content = ProgressStates.Information;

                ITextViewModel supportingTextViewModel = PresentationFactory.CreateTextViewModel(LayoutTypes.Footnote);
                supportingTextViewModel.Text = GetString(RuntimeStrings.DbSplSupportingText);
                textViewModel.Content = supportingTextViewModel;
                IBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>> layoutContentViewModel = PresentationFactory.CreateBindableContentControlViewModel(textViewModel);

                itemsViewModel.AddContent(layoutContentViewModel);

            }
        }

        #endregion

        #region RuntimeStrings
        /// <summary>
        /// String ids passed to GetString to look up display text. They are keys, not the text
        /// itself.
        /// </summary>
        private class RuntimeStrings
        {
            public const string RightInstrument = "7560";
            public const string LeftInstrument = "7561";
            public const string Initializing = "2174";
            public const string DbSplTitle = "7602";
            public const string DbSplSupportingText = "11412";
            public const string Title = "2960";
        }
        #endregion
    }
} // namespace
