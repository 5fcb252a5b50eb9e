/*
 * Runs the receiver-connection-lost flow as a state-machine context. Starting it stops the shared
 * receiver monitor, gathers per-side product, device and receiver data into Parameters, limits the
 * exit options, pauses view model updates and transitions into
 * InitiateReceiverConnectionLostSuperState. Ending it adds Exit to the exit options, runs the base
 * termination, publishes ConnectionTerminatedEvent, restarts monitoring and finally synchronizes
 * the session with the device. Monitoring therefore stays off for the whole time the flow is
 * running.
 */
using System.Threading.Tasks;
using Prism.Events;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ReceiverConnectionLost.States;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;

namespace CyveZo.Fuse2.ReceiverConnectionLost
{
    public class ReceiverConnectionLostContext : FuseContext, IReceiverConnectionLostContext
    {
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IReceiverConnectionMonitor _ReceiverConnectionMonitor;
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;
        private readonly ISystemStateService _SystemStateService;
        private readonly IEventAggregator _EventAggregator;

        public ReceiverConnectionLostContext(ICyveZoLogger logger, IAnalyticsLogger analyticsLogger,
           IReceiverConnectionMonitor receiverConnectionMonitor, IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIConnectionHandler connectionHandler, IFittingAPIConnectionValidation connectionValidator,
            ISystemStateService systemStateService, IEventAggregator eventAggregator)
            : base(logger, analyticsLogger)
        {
            _ReceiverConnectionMonitor = receiverConnectionMonitor;
            _SessionHandler = sessionHandler;
            _ConnectionHandler = connectionHandler;
            _SystemStateService = systemStateService;
            _ConnectionValidator = connectionValidator;
            _EventAggregator = eventAggregator;
        }

        /// <summary>
        /// Entry point called by the invoker. Initialize runs first, which stops monitoring so that
        /// further connection-status events are ignored while the flow starts. The returned task is
        /// the transition into the super state.
        /// </summary>
        public Task InitiateReceiverConnectionLoss()
        {
            Initialize();
            SetParameters();

            // Only the Ribbon and SystemTop exits are offered while the flow is active; Exit is
            // added back in RequestTermination.
            _SystemStateService.SetExitOptions(ExitOptions.Ribbon | ExitOptions.SystemTop);
            _EventAggregator.GetEvent<PauseViewModelUpdatesEvent>().Publish(true);

            var transition = new Transition();
            transition.State = typeof(InitiateReceiverConnectionLostSuperState);
            transition.TrailLog = "Begin Receiver Connection Lost flow";
            return TransitionToState(transition);
        }

        public override void Initialize()
        {
            base.Initialize();
            _ReceiverConnectionMonitor.StopMonitoringReceiverConnectionLoss();

        }

        /// <summary>
        /// Monitoring restarts only after the base termination has completed, so a
        /// connection-status event raised while the flow is ending cannot start it again. The
        /// device sync runs last.
        /// </summary>
        public override async Task RequestTermination()
        {
            _SystemStateService.SetExitOptions(ExitOptions.Ribbon | ExitOptions.SystemTop | ExitOptions.Exit);
            await base.RequestTermination();
            // Resumes the view model updates paused at the flow's start.
            _EventAggregator.GetEvent<ConnectionTerminatedEvent>().Publish();
            _ReceiverConnectionMonitor.MonitorReceiverConnectionLoss();
            await _SessionHandler.SynchronizeWithDevice();
        }

        /// <summary>
        /// "MainRegionName" names the region that ReceiverConnectionLostMainView exposes and that
        /// the module fills with the connection views.
        /// </summary>
        private void SetParameters()
        {
            AddProductParametersForSide(EarSide.Left);
            AddProductParametersForSide(EarSide.Right);
            AddPreviousReceiverType();
            Parameters.Add("MainRegionName", "ReceiverConnectionLostMainContent");
        }

        /// <summary>
        /// For either side, leftKey holds the product key and rightKey the device-information key;
        /// for example, EarSide.Right gives "RightProduct" and "RightDeviceInformation". Both
        /// entries are added only when the active product's ProductStore and the device information
        /// are both non-null, so a side with no active product adds neither entry.
        /// </summary>
        private void AddProductParametersForSide(EarSide side)
        {
            var leftKey = side == EarSide.Left ? "LeftProduct" : "RightProduct";
            var rightKey = side == EarSide.Left ? "LeftDeviceInformation" : "RightDeviceInformation";

            var leftPayload = _SessionHandler.GetActiveProduct(side)?.ProductStore;
            var rightPayload = _ConnectionHandler.GetDeviceInformation(side);
            if (leftPayload != null && rightPayload != null)
            {
                Parameters.Add(leftKey, leftPayload);
                Parameters.Add(rightKey, rightPayload);
            }
        }

        /// <summary>
        /// Unlike the product entries, these two entries are always added. They hold null when
        /// GetReceiverData or its InitialReceiverData is null.
        /// </summary>
        private void AddPreviousReceiverType()
        {
            Parameters.Add("LeftInitialReceiverData", _SessionHandler.GetReceiverData(EarSide.Left)?.InitialReceiverData);
            Parameters.Add("RightInitialReceiverData", _SessionHandler.GetReceiverData(EarSide.Right)?.InitialReceiverData);
        }
    }
}
