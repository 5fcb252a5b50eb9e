/*
 * Drives the stand-alone variant of initializing a fitting from a stored session by extending the
 * shared session-initialization view model and supplying its fitting step. Two ear sides read from
 * the context parameters steer a fixed, awaited sequence of calls on the simulation,
 * reconfiguration, DFS calibration and programs handlers. The constructor stores these handlers in
 * fields for that step. InitializeAsync logs the workflow entry and defers to the base only while
 * not yet initialized.
 */
using Prism.Events;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Connection.ViewModels;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Simulation.ViewModels.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Simulation.ViewModels
{
    public class InitializeFittingFromSessionAllViewModel : InitializeFittingFromSessionViewModel, IInitializeFittingFromSessionAllViewModel
    {
        private IFittingAPIDfsCalibrationHandler _DFSHandler;
        private IFittingAPIReconfigurationHandler _ReconfigurationHandler;
        private IFittingAPISimulationHandler _SimulationHandler;
        private IFittingAPIProgramsHandler _ProgramsHandler;

        public InitializeFittingFromSessionAllViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPITransferSettingsHandler transferSettingHandler,
            IFittingAPIHostHandler hostHandler,
            IFittingAPIConnectionValidation connectionValidation,
            IFittingAPISimulationHandler simulationHandler,
            IFittingAPIProgramsHandler programsHandler,
            IFittingAPIDfsCalibrationHandler DFSHandler,
            IFittingAPIReconfigurationHandler reconfigurationHandler,
            IFittingAPICrosBiCrosHandler crosHandler,
            IFittingAPIConnectionHandler connectionHandler,
            ISystemStateService systemStateService,
            IEventAggregator eventAggregator) : base(
        stringService,
        cyvezoDialogService,
        screenLayout,
        sideContentProvider,
        presentationFactory,
        sessionHandler,
        transferSettingHandler,
        hostHandler,
        connectionValidation,
        simulationHandler,
        programsHandler,
        crosHandler,
        connectionHandler,
        systemStateService,
        eventAggregator)
        {
            this._DFSHandler = DFSHandler;
            this._ReconfigurationHandler = reconfigurationHandler;
            // These are the same simulation and programs handler instances that were also handed
            // to the base constructor; the fields keep them for
            // InitializedFittingFromSessionInternal.
            this._SimulationHandler = simulationHandler;
            this._ProgramsHandler = programsHandler;
        }

        public override async Task InitializeAsync()
        {
            // While IsInitializedAsync is true, a repeated call neither logs again nor reruns base
            // initialization.
            if (!IsInitializedAsync)
            {
                CyveZoLogger.Instance.Log("Workflow:: Initialize fitting from session screen, from StandAlone timeline", Category.Workflow);
                await base.InitializeAsync().ConfigureAwait(false);
            }
        }

        protected override async Task InitializedFittingFromSessionInternal()
        {
            // Both sides are read by key from the context parameters. The new active product side
            // drives reconciliation, DFS clearing and feature processing, while the session side
            // selects where calibration and DFS data are taken from.
            var newActiveProductSide = Context.Parameters["NewActiveProductSide"].GetValueAs<EarSide>();
            var initializeFittingFromSessionSide = Context.Parameters["InitializeFittingFromSessionSide"].GetValueAs<EarSide>();
            // Each call is awaited before the next begins, so the order is fixed: reconcile
            // binaural data, write calibration, clear DFS, load DFS from the session, then process
            // features.
            await this._SimulationHandler.ReconcileBinauralData(newActiveProductSide, true);

            await this._ReconfigurationHandler.WriteUICalibrationFromActiveProductToSimulatedDevices(initializeFittingFromSessionSide);
            await this._DFSHandler.ClearDFS(newActiveProductSide);
            // This runs after ClearDFS, so when both sides are the same, DFS loaded from the
            // session is not removed by the clear; EarSide.None is passed as the second side.
            await this._DFSHandler.UseDFSFromSession(initializeFittingFromSessionSide, EarSide.None);
            // Features are processed for the side value that ReturnIncluding builds from the new
            // active side and the session side.
            await this._ProgramsHandler.ProcessDFSFeatures(newActiveProductSide.ReturnIncluding(initializeFittingFromSessionSide), true);
        }
    }
}
