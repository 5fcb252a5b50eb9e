/*
 * Runs the connection flow as a state machine context. Each public entry point calls Initialize,
 * fills the inherited Parameters with product, device and session values, then enters a super
 * state through a single order-1 Transition. Initialize subscribes this context to
 * ConnectionLostEvent and switches off the connection monitor's and the optional receiver
 * monitor's own loss monitoring, so a loss during the flow moves the machine to
 * ConnectionLostSuperState. RequestTermination undoes this: unless the flow is auto-fitting or
 * reached ConnectionCompletedState, it disconnects and restores simulated devices, then
 * unsubscribes and hands loss monitoring back to the monitors.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.StatemachinePresentation.Interfaces;
using Unity;
using CyveZo.Fuse2.Connection.Models;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse2.Connection.ConnectionStateMachine.States;
using Prism.Ioc;
using CyveZo.Fuse3.DomainSupport.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine
{
    public class ConnectionContext : FuseContext, IConnectionContext
    {
        private readonly IRegionManager _RegionManager;
        /// <summary>
        /// Last milestone state type seen when another milestone is entered; written only in
        /// SetCurrentState, where a milestone is any state type carrying a custom attribute.
        /// </summary>
        private Type _PreviousMilestone;
        private readonly IEventAggregator _EventAggregator;
        private readonly IConnectionMonitor _ConnectionMonitor;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;
        private readonly IReceiverConnectionMonitor _ReceiverConnectionMonitor;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPISimulationHandler _SimulationHandler;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly ISystemStateService _SystemStateService;
        /// <summary>
        /// True while HandleConnectionLost is subscribed to ConnectionLostEvent; it keeps
        /// StartMonitoringConnectionLoss from subscribing a second time.
        /// </summary>
        private bool _IsMonitoringConnectionLoss;

        /// <summary>
        /// receiverConnectionMonitor is an optional dependency and may be null, which is why every
        /// call on it uses the null-conditional operator.
        /// </summary>
        public ConnectionContext(IRegionManager regionManager, ICyveZoLogger logger, IAnalyticsLogger analyticsLogger,
            IEventAggregator eventAggregator, IConnectionMonitor connectionMonitor, IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIConnectionValidation connectionValidator, [OptionalDependency] IReceiverConnectionMonitor receiverConnectionMonitor, 
            IFittingAPIConnectionHandler connectionHandler, IFittingAPISimulationHandler simulationHandler, 
            IFittingAPIHostHandler hostHandler, ISystemStateService stateService) :
            base(logger, analyticsLogger)
        {
            _RegionManager = regionManager;
            _EventAggregator = eventAggregator;
            _ConnectionMonitor = connectionMonitor;
            _SessionHandler = sessionHandler;
            _ConnectionValidator = connectionValidator;
            _ReceiverConnectionMonitor = receiverConnectionMonitor;
            _ConnectionHandler = connectionHandler;
            _SimulationHandler = simulationHandler;
            _SystemStateService = stateService;
            _HostHandler = hostHandler;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Order matters: the context subscribes itself first and then silences both monitors,
            // so during a flow only this context reacts to a lost connection; RequestTermination
            // turns the monitors back on.
            StartMonitoringConnectionLoss();
            _ConnectionMonitor.StopMonitoringConnectionLoss();
            _ReceiverConnectionMonitor?.StopMonitoringReceiverConnectionLoss();
        }

        public Task InitiateConnection()
        {
            Initialize();
            // Default arguments mean not docked and not a technology level change, so product
            // parameters come from AddProductParametersForSide with its host and simulation
            // fallbacks.
            SetParameters();
            // View model updates are paused before the first transition fires and stay paused for
            // the flow.
            _EventAggregator.GetEvent<PauseViewModelUpdatesEvent>().Publish(true);

            Transition activationTransition = new(1)
            {
                State = typeof(InitiateConnectionSuperState),
                TrailLog = "Begin Connection"
            };

            return TransitionToState(activationTransition);
        }

        public Task InitiateLiveAssistanceConnection()
        {
            Initialize();
            // Live assistance passes true as isSessionDocked, so IsSessionDocked is true in
            // Parameters for this flow.
            bool isTAInSession = true;
            SetParameters(isTAInSession);
            _EventAggregator.GetEvent<PauseViewModelUpdatesEvent>().Publish(true);

            Transition activationTransition = new(1)
            {
                State = typeof(InitiateLiveAssistanceSuperState),
                TrailLog = "Begin Live Assistance Connection"
            };

            return TransitionToState(activationTransition);
        }

        public async Task BeginChangeFittingType(bool isRequestedFromMenu)
        {
            Initialize();
            // The void state is activated and awaited before updates are paused and navigation
            // starts.
            await _SystemStateService.ActivateVoidState();
            _EventAggregator.GetEvent<PauseViewModelUpdatesEvent>().Publish(true);

            Parameters.Add("IsChangeFittingTypeRequested", isRequestedFromMenu);
            // This flow skips SetParameters, so it adds MainRegionName itself; SetParameters would
            // otherwise add the same key.
            Parameters.Add("MainRegionName", "MainConnectionContent");

            string mainViewName;
            EarSide sessionCrosTxSide;

            // Only a menu request captures the session's CROS transmitter side, fitting type and
            // per-side product stores; otherwise those keys are absent. A missing active product
            // stores null under its key rather than leaving the key out.
            if (isRequestedFromMenu)
            {
                sessionCrosTxSide = _SessionHandler.GetCrosTxSide();
                Parameters.Add("InitialCrosTxSide", sessionCrosTxSide);
                Parameters.Add("FittingType", _SessionHandler.FittingType);
                Parameters.Add("RightProduct", _SessionHandler.RightActiveProduct?.ProductStore);
                Parameters.Add("LeftProduct", _SessionHandler.LeftActiveProduct?.ProductStore);
            }

            // The host region depends on whether a TA session is active, not on
            // isRequestedFromMenu.
            mainViewName = _SessionHandler.IsTAInSession ? RegionNames.MainSystemContent : RegionNames.ShellContent;
            _RegionManager.NavigateTo("MainConnectionView").In(mainViewName);

            Transition activationTransition = new(1)
            {
                State = typeof(ClientDataEvaluationSuperState),
                TrailLog = "Begin Change Fitting Type through connection flow"
            };

            // Nothing follows the await, so no code here depends on resuming on the calling
            // context.
            await TransitionToState(activationTransition).ConfigureAwait(false);
        }

        public Task BeginChangeTechnologyLevel()
        {
            Initialize();
            // The TA-session flag doubles as isSessionDocked, and isChangeTechLevel switches
            // SetParameters to the session-product path that has no host fallback.
            bool isTASession = _SessionHandler.IsTAInSession;
            bool isChangeTechLevel = true;

            SetParameters(isTASession, isChangeTechLevel);
            Parameters.Add("UseSessionSide", _SessionHandler.GetSessionOrHostProductSide());
            Parameters.Add("IsChangeFittingTypeRequested", false);
            Parameters.Add("ConnectSide", _ConnectionHandler.ConnectedSide);
            Parameters.Add("TechnologyLevelChangedFromFitting", true);

            // Reads back the value SetParameters stored from isTASession, so it equals
            // IsTAInSession at the time of the call.
            bool isSessionDocked = Parameters["IsSessionDocked"].GetValueAs<bool>();
            string mainViewName = isSessionDocked ? RegionNames.MainSystemContent : RegionNames.ShellContent;

            _RegionManager.NavigateTo("MainConnectionView").In(mainViewName);
            
            Transition activationTransition = new(1)
            {
                State = typeof(TechnologyLevelSuperState),
                TrailLog = "Technology level selection"
            };
            
            return TransitionToState(activationTransition);
        }

        public override async Task RequestTermination()
        {
            await base.RequestTermination();

            // IsAutoFitFromConnection is not written by this class; it is read from Parameters as
            // filled during the flow.
            bool isAutoFitFromConnection = Parameters["IsAutoFitFromConnection"].GetValueAs<bool>();

            // Cleanup runs only when the flow is not auto-fitting and is not in
            // ConnectionCompletedState. If CurrentState is null the comparison yields null, null
            // == false is false, and the block is skipped.
            if (isAutoFitFromConnection == false && CurrentState?.GetType().Equals(typeof(ConnectionCompletedState)) == false)
            {
                EarSide connectedSide = _ConnectionHandler.ConnectedSide;
                // Sides that were detected but are not the connected side; they are included again
                // when simulation is restored below.
                EarSide detectedSide = _ConnectionHandler.DetectedSide.ReturnExcluding(_ConnectionHandler.ConnectedSide);

                connectedSide.Exclude(_SessionHandler.GetActiveProductSide());

                // We need to disconnect from whatever we are connected to
                await _ConnectionHandler.DisconnectAsync(connectedSide, true, true, true);
                // We need to set back the simulated device
                _SimulationHandler.SimulateDeviceInformation(connectedSide.ReturnIncluding(detectedSide));

                // Inform Main context so it does not change state machine.
                _EventAggregator.GetEvent<ConnectionCancelled>().Publish(null);
            }

            // Unsubscribing happens on every termination, auto-fit included, so a lost connection
            // afterwards no longer drives this context.
            StopMonitoringConnectionLoss();

            // For auto-fit the monitors stay off, instrument status is kept and no
            // ConnectionTerminatedEvent is published.
            if (isAutoFitFromConnection == false)
            {
                _ConnectionMonitor.MonitorConnectionLoss();
                _ReceiverConnectionMonitor?.MonitorReceiverConnectionLoss();
                ClearInstrumentConnectionStatus();
                _EventAggregator.GetEvent<ConnectionTerminatedEvent>().Publish();
            }
        }

        /// <summary>
        /// Reactivates every transition of PreviousState; requires PreviousState and its
        /// Transitions to be non-null.
        /// </summary>
        public void ResetCurrentSuperState()
        {
            foreach (Transition transition in PreviousState.Transitions)
            {
                transition.IsActive = true;
            }
        }

        /// <summary>
        /// Reactivates PreviousState transitions whose order is at most one below the current
        /// activating transition. Example: with ActivatingTransition.Order 3, transitions of order
        /// 2, 3 and higher become active, while order 1 keeps its current IsActive value.
        /// </summary>
        public void EnablePreviousTransition()
        {
            foreach (Transition transition in PreviousState.Transitions)
            {
                if (transition.Order + 1 >= CurrentState.ActivatingTransition.Order)
                {
                    transition.IsActive = true;
                }
            }
        }
        /// <summary>
        /// PreviousState is read before base.SetCurrentState updates it. _PreviousMilestone changes
        /// only when both the incoming state type and that previous state type are milestones; a
        /// null transition skips this and still goes to the base.
        /// </summary>
        protected override Task SetCurrentState(Transition transition)
        {
            if (transition != null)
            {
                Type previousState = PreviousState?.GetType();
                bool isMilestoneState = IsMilestoneState(transition.State);

                if (isMilestoneState && IsMilestoneState(previousState))
                {
                    _PreviousMilestone = previousState;
                }
            }
            return base.SetCurrentState(transition);
        }

        public void StartMonitoringConnectionLoss()
        {
            // Guards against a second subscription, which would make HandleConnectionLost run
            // twice for each event.
            if (!_IsMonitoringConnectionLoss)
            {
                CyveZoLogger.Instance.Log("ConnectionMonitor:: Start Monitoring ConnectionLoss",
                    XPlatform.Logging.Interfaces.Category.Debug);

                //prevent nullreference exceptions - unit tests
                _EventAggregator.GetEvent<ConnectionLostEvent>()?.Subscribe(HandleConnectionLost);
                _IsMonitoringConnectionLoss = true;
            }
        }

        public void StopMonitoringConnectionLoss()
        {
            CyveZoLogger.Instance.Log("ConnectionMonitor:: Stop Monitoring ConnectionLoss",
                XPlatform.Logging.Interfaces.Category.Debug);

            // The flag is cleared on every call, so the next StartMonitoringConnectionLoss
            // subscribes again.
            _IsMonitoringConnectionLoss = false;
            //prevent nullreference exceptions - unit tests
            _EventAggregator.GetEvent<ConnectionLostEvent>()?.Unsubscribe(HandleConnectionLost);
        }

        /// <summary>
        /// The side argument is only logged; the reaction is the same for every side.
        /// </summary>
        private void HandleConnectionLost(EarSide e)
        {
            CyveZoLogger.Instance.Log($"ConnectionMonitor:: Handle Lost Connection {e}",
                XPlatform.Logging.Interfaces.Category.Debug);

            // While already in LostConnectionState, further loss events are ignored so the
            // lost-connection flow is not restarted.
            if (CurrentState is not LostConnectionState)
            {
                Transition activationTransition = new(1)
                {
                    State = typeof(ConnectionLostSuperState),
                    TrailLog = "Handle Lost Connection"
                };
                TransitionToState(activationTransition)
                    .Await();
            }
        }

        /// <summary>
        /// A milestone is any state type with at least one custom attribute, inherited ones
        /// included; a null type is never a milestone.
        /// </summary>
        private bool IsMilestoneState(Type type)
        {
            return type?.GetCustomAttributes(true)?.Any() ?? false;
        }

        /// <summary>
        /// Both ears are filled, Left then Right; a side without a product gets no product keys at
        /// all, so readers must handle their absence.
        /// </summary>
        private void SetParameters(bool isSessionDocked = false, bool isChangeTechnologyLevel = false)
        {
            if (isChangeTechnologyLevel)
            {
                AddConnectedProductParametersForSide(EarSide.Left);
                AddConnectedProductParametersForSide(EarSide.Right);
            }
            else
            {
                AddProductParametersForSide(EarSide.Left);
                AddProductParametersForSide(EarSide.Right);                
            }
            Parameters.Add("LiveAssistanceSide", _SessionHandler.GetActiveProductSide());
            Parameters.Add("IsSessionDocked", isSessionDocked);
            Parameters.Add("IsSideSwappingAllowed", true);
            Parameters.Add("MainRegionName", "MainConnectionContent");
        }

        /// <summary>
        /// Device information comes from the live connection, else the host's fitted device, else a
        /// simulated record built from the product. Because the simulated record is non-null
        /// whenever the product is, all four keys are added exactly when GetProduct returns a
        /// product. The same product is stored as both current and initial session product.
        /// </summary>
        private void AddProductParametersForSide(EarSide side)
        {
            string productParameterName = side == EarSide.Left ? "LeftProduct" : "RightProduct";
            string deviceInformationParameterName = side == EarSide.Left ? "LeftDeviceInformation" : "RightDeviceInformation";
            string initialSessionProductParameterName = side == EarSide.Left ? "LeftInitialSessionProduct" : "RightInitialSessionProduct";
            string deviceSessionCalibrationParameterName = side == EarSide.Left ? "LeftDeviceSessionCalibration" : "RightDeviceSessionCalibration";
            IProduct product = _SessionHandler.GetProduct(side);
            IDeviceInformation deviceInformation = _ConnectionHandler.GetDeviceInformation(side) ?? _HostHandler.GetFittedDeviceInformation(side);
            
            if (product != null && deviceInformation == null)
            {
                deviceInformation = GetSimulatedDeviceInformation(side, product);
            }

            if (product != null && deviceInformation != null)
            {
                Parameters.Add(productParameterName, product);
                Parameters.Add(deviceInformationParameterName, deviceInformation);
                Parameters.Add(initialSessionProductParameterName, product);
                Parameters.Add(deviceSessionCalibrationParameterName, product.CurrentDeviceCalibration);
            }
        }

        /// <summary>
        /// Same keys as AddProductParametersForSide, but the product comes from GetSessionProduct
        /// and there is no host fallback: a side without live device information gets a simulated
        /// record when a session product exists.
        /// </summary>
        private void AddConnectedProductParametersForSide(EarSide side)
        {
            string productParameterName = side == EarSide.Left ? "LeftProduct" : "RightProduct";
            string deviceInformationParameterName = side == EarSide.Left ? "LeftDeviceInformation" : "RightDeviceInformation";
            string initialSessionProductParameterName = side == EarSide.Left ? "LeftInitialSessionProduct" : "RightInitialSessionProduct";
            string deviceSessionCalibrationParameterName = side == EarSide.Left ? "LeftDeviceSessionCalibration" : "RightDeviceSessionCalibration";
            IProduct product = _SessionHandler.GetSessionProduct(side);
            IDeviceInformation deviceInformation = _ConnectionHandler.GetDeviceInformation(side);
            
            if (product != null && deviceInformation == null)
            {
                deviceInformation = GetSimulatedDeviceInformation(side, product);
            }

            if (product != null && deviceInformation != null)
            {
                Parameters.Add(productParameterName, product);
                Parameters.Add(deviceInformationParameterName, deviceInformation);
                Parameters.Add(initialSessionProductParameterName, product);
                Parameters.Add(deviceSessionCalibrationParameterName, product.CurrentDeviceCalibration);
            }
        }

        private void ClearInstrumentConnectionStatus()
        {
            // Clears the Connected status on both ears; called only when termination is not an
            // auto-fit.
            _SessionHandler.ClearInstrumentConnectionStatus(EarSide.Both, InstrumentConnectionStatus.Connected);
        }

        /// <summary>
        /// Public alias for StartMonitoringConnectionLoss; StopMonitorConnectionLoss below mirrors
        /// it for stopping.
        /// </summary>
        public void StartMonitorConnectionLoss()
        {
            StartMonitoringConnectionLoss();
        }

        public void StopMonitorConnectionLoss()
        {
            StopMonitoringConnectionLoss();
        }

        /// <summary>
        /// Returns null only for a null product; otherwise builds device information from the
        /// product's ID, customer code and current configuration, the requested side and the
        /// session's serial number for that side.
        /// </summary>
        private SimulatedDeviceInformation GetSimulatedDeviceInformation(EarSide side, IProduct product)
        {
            SimulatedDeviceInformation simulatedDeviceInformation = null;

            if (product != null)
            {
                simulatedDeviceInformation = new SimulatedDeviceInformation();
                simulatedDeviceInformation.DeviceName = new StringVersion(product.ProductID);
                simulatedDeviceInformation.PrivateLabel = product.CustomerCode;
                simulatedDeviceInformation.ConnectedSide = side;
                simulatedDeviceInformation.CurrentConfiguration = product.CurrentDeviceConfig;
                simulatedDeviceInformation.SerialNumber = _SessionHandler.GetSerialNumber(side);
            }

            return simulatedDeviceInformation;
        }

        private void OnContinueRequested()
        {
            RaiseActionPerformed(null);
        }
    }
}
