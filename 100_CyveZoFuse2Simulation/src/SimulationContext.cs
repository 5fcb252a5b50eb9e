/*
 * Drives the entry points of the simulation flow on a state-machine context. InitiateSimulation
 * and BeginChangeFittingType each call Initialize, publish PauseViewModelUpdatesEvent with true,
 * fill the inherited Parameters collection and then transition into a super state.
 * RequestTermination winds the flow down. The fitting session handler is shared by all three
 * paths: simulation first removes fittings for sides the incoming parameters no longer carry, the
 * change-fitting-type path copies the session's current products and fitting type into Parameters,
 * and termination synchronizes the session with the device before announcing the end of the
 * connection.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Simulation.States;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using System.Threading.Tasks;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using Prism.Events;
using Prism.Regions;

namespace CyveZo.Fuse2.Simulation
{
    public class SimulationContext : FuseContext, ISimulationContext
    {
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly ISystemStateService _SystemStateService;
        private readonly IRegionManager _RegionManager;

        public SimulationContext(ICyveZoLogger logger, IAnalyticsLogger analyticsLogger, IFittingAPISessionPropertiesHandler sessionHandler, IEventAggregator eventAggregator, ISystemStateService systemStateService, IRegionManager regionManager) : base(logger, analyticsLogger) 
        {
            _SessionHandler = sessionHandler;
            _EventAggregator = eventAggregator;
            _SystemStateService = systemStateService;
            _RegionManager = regionManager;
        }

        /// <summary>
        /// Initialize runs before anything is written to Parameters. Unneeded sides are removed
        /// before the transition, so the super state starts with the session already reduced to the
        /// requested sides.
        /// </summary>
        public async Task InitiateSimulation(ParameterCollection parameters)
        {
            Initialize();
            _EventAggregator.GetEvent<PauseViewModelUpdatesEvent>().Publish(true);

            if (parameters != null)
            {
                EarSide hearingInstrumentSideToRemove = GetHearingInstrumentSideToRemove(parameters);
                // Removal happens only when at least one side must go. ConfigureAwait(true) on the
                // awaited removal resumes on the captured context, so the Parameters updates and
                // the transition below start there.
                if (hearingInstrumentSideToRemove != EarSide.None) 
                {
                    //Remove every sides needed.
                    await _SessionHandler.RemoveFittingForSideAsync(hearingInstrumentSideToRemove).ConfigureAwait(true);
                }
            }
            // Names MainConnectionContent as the main region, the same region where
            // SimulationModule registers the connection views.
            Parameters.Add("MainRegionName", "MainConnectionContent");
            Parameters.AddRange(parameters);

            await TransitionToState(new Transition(1)
            {
                State = typeof(InitiateSimulationSuperState),
                TrailLog = "Begin Simulation"
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The order matters: the base termination completes, then the session is synchronized with
        /// the device, and only then is ConnectionTerminatedEvent published. Subscribers therefore
        /// never see the event before synchronization has finished.
        /// </summary>
        public override async Task RequestTermination()
        {
            await base.RequestTermination();
            await _SessionHandler.SynchronizeWithDevice();
            _EventAggregator.GetEvent<ConnectionTerminatedEvent>().Publish();
        }
        
        /// <summary>
        /// Picks the side whose fitting must go: a side counts when the session has an active
        /// product on it but the parameters carry none for it. Example: with a left active product
        /// and no LeftProduct entry, the result is Left; with no active products the result stays
        /// None. The ?. tolerates a null parameter entry.
        /// </summary>
        private EarSide GetHearingInstrumentSideToRemove(ParameterCollection parameters)
        {
            EarSide toRet = EarSide.None;

            IProduct leftProduct = parameters["LeftProduct"]?.GetValueAs<IProduct>();
            IProduct rightProduct = parameters["RightProduct"]?.GetValueAs<IProduct>();

            if(_SessionHandler.LeftActiveProduct != null && leftProduct == null) 
            {
                toRet = EarSide.Left;
            }

            if (_SessionHandler.RightActiveProduct != null && rightProduct == null)
            {
                toRet.Include(EarSide.Right);
            }

            return toRet;
        }

        public async Task BeginChangeFittingType(bool isRequestedFromMenu)
        {
            Initialize();
            await _SystemStateService.ActivateVoidState();
            _EventAggregator.GetEvent<PauseViewModelUpdatesEvent>().Publish(true);

            Parameters.Add("IsChangeFittingTypeRequested", isRequestedFromMenu);
            Parameters.Add("MainRegionName", "MainConnectionContent");

            if (isRequestedFromMenu)
            {
                EarSide initialCrosTxSide = _SessionHandler.GetCrosTxSide();
                Parameters.Add("InitialCrosTxSide", initialCrosTxSide);
                Parameters.Add("FittingType", _SessionHandler.FittingType);
                Parameters.Add("SimulateSide", EarSide.Both);
                Parameters.Add("RightProduct", _SessionHandler.RightActiveProduct?.ProductStore);
                Parameters.Add("LeftProduct", _SessionHandler.LeftActiveProduct?.ProductStore);
            }

            _RegionManager.NavigateTo("MainConnectionView").In("ShellContent", null);

            await TransitionToState(new Transition(1)
            {
                State = typeof(PreFittingSuperState),
                TrailLog = "Begin Change Fitting Type through simulation flow"
            }).ConfigureAwait(false);
        }
    }
} // namespace
