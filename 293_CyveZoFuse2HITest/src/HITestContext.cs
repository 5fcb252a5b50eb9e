/*
 * Runs the HI test as a state-machine context that shares its Parameters with the states.
 * InitiateHITest clears the super-state history, stops the injected connection monitors and
 * subscribes this context's own loss handlers, fills Parameters, and then enters the initiating
 * super state. Every SetCurrentState call pushes attributed state types onto a stack. GoBack pops
 * that stack to return to the previous super state, or ends the test when the stack is empty.
 * Connection-loss events record the current transition order and jump to loss-handling states.
 * RequestTermination either shows an exit warning, or hands monitoring back to the injected
 * monitors and then shuts down or reactivates the fitting session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HITest.Views;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using EarSideExtentions = CyveZo.XPlatform.Common.EarSideExtentions;

namespace CyveZo.Fuse2.HITest
{
    public class HITestContext : FuseContext, IHITestContext
    {
        #region Fields and Consts

        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly IConnectionMonitor _ConnectionMonitor;
        private readonly IReceiverConnectionMonitor _ReceiverConnectionMonitor;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly ISystemStateService _SystemStateService;
        private readonly IRegionManager _RegionManager;
        private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// History of super-state types that were entered, with the current one on top; an entry
        /// equal to the current top is never pushed twice in a row.
        /// </summary>
        private readonly Stack<Type> _NavigatedSuperStates;
        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;

        /// <summary>
        /// These flags keep the event handlers from being subscribed twice, and keep Unsubscribe
        /// from running when nothing was subscribed.
        /// </summary>
        private bool _IsMonitoringConnectionLoss;
        private bool _IsMonitoringReceiverConnectionLoss;

        #endregion Fields and Consts

        #region Constructors

        public HITestContext(ICyveZoLogger logger, IAnalyticsLogger analyticsLogger, IRegionManager regionManager,
            ISystemStateService systemStateService, IEventAggregator eventAggregator, IConnectionMonitor connectionMonitor,
            IReceiverConnectionMonitor receiverConnectionMonitor, IFittingAPISessionPropertiesHandler sessionProperties,
            IFittingAPIHostHandler hostHandler,  IFittingAPIConnectionHandler connectionHandler, IFittingAPICrosBiCrosHandler crosHandler)
            : base(logger, analyticsLogger)
        {
            _SessionProperties = sessionProperties;
            _HostHandler = hostHandler;
            _ConnectionHandler = connectionHandler;
            _ConnectionMonitor = connectionMonitor;
            _ReceiverConnectionMonitor = receiverConnectionMonitor;
            _RegionManager = regionManager;
            _SystemStateService = systemStateService;
            _EventAggregator = eventAggregator;

            _NavigatedSuperStates = new Stack<Type>();
            _CrosHandler = crosHandler;
        }

        #endregion Constructors

        #region Methods,  Private

        /// <summary>
        /// The order of steps matters: the injected monitors are stopped before this context
        /// subscribes its own handlers, and Parameters are filled before the first transition so
        /// that the initiating states can read them.
        /// </summary>
        public Task InitiateHITest()
        {
            Initialize();
            // Clearing prevents GoBack from returning into super states left over from an earlier
            // run.
            _NavigatedSuperStates.Clear();

            _ConnectionMonitor.StopMonitoringConnectionLoss();
            _ReceiverConnectionMonitor.StopMonitoringReceiverConnectionLoss();

            MonitorConnectionLoss();
            MonitorReceiverConnectionLoss();

            SetParameters();

            Transition transition = new Transition()
            {
                State = typeof(States.InitiateHITestSuperState),
                TrailLog = "Begin HI Test"
            };

            return TransitionToState(transition);
        }

        /// <summary>
        /// Calling this again while already subscribed does nothing, because of
        /// _IsMonitoringConnectionLoss.
        /// </summary>
        public void MonitorConnectionLoss()
        {
            
            if (_IsMonitoringConnectionLoss == false)
            {
                _EventAggregator.GetEvent<ConnectionLostEvent>().Subscribe(HandleConnectionLost);
                _IsMonitoringConnectionLoss = true;
            }
        }

        public void MonitorReceiverConnectionLoss()
        {
            if (_IsMonitoringReceiverConnectionLoss == false)
            {
                Logger.Log("ConnectionMonitor:: Start Monitoring ConnectionLoss");
                _EventAggregator.GetEvent<ReceiverConnectionStatusChangedEvent>().Subscribe(HandleReceiverConnectionLost);
                _IsMonitoringReceiverConnectionLoss = true;
            }
        }

        public void StopMonitoringConnectionLoss()
        {
            if (_IsMonitoringConnectionLoss == true)
            {
                Logger.Log("ConnectionMonitor:: Stop Monitoring ConnectionLoss");
                _EventAggregator.GetEvent<ConnectionLostEvent>().Unsubscribe(HandleConnectionLost);
                _IsMonitoringConnectionLoss = false;
            }
        }

        public void StopMonitoringReceiverConnectionLoss()
        {
            if (_IsMonitoringReceiverConnectionLoss == true)
            {
                _EventAggregator.GetEvent<ReceiverConnectionStatusChangedEvent>().Unsubscribe(HandleReceiverConnectionLost);
                _IsMonitoringReceiverConnectionLoss = false;
            }
        }

        /// <summary>
        /// When "WarningRequired" is present, the warning screen is the only action and monitoring
        /// stays with this context; "TestDeviceInitiated" is removed in both branches.
        /// </summary>
        public override async Task RequestTermination()
        {
            if (this.Parameters?.Has("WarningRequired") == true)
            {
                this.RequestWarningScreen();
            }
            else
            {
                await base.RequestTermination();

                // Monitoring is handed back: this context's handlers are unsubscribed and the
                // injected monitors resume their own loss monitoring.
                this.StopMonitoringConnectionLoss();
                this.StopMonitoringReceiverConnectionLoss();

                _ConnectionMonitor.MonitorConnectionLoss();
                _ReceiverConnectionMonitor.MonitorReceiverConnectionLoss();

                // These side keys are cleared so that a later run does not reuse them.
                Parameters.Remove("ConnectedSide");
                Parameters.Remove("SimulatedSide");

                // "ShutdownRequested" changes the exit: shutdown is enabled and requested instead
                // of reactivating the fitting session.
                if (Parameters.Has("ShutdownRequested"))
                {
                    this._SystemStateService.EnableShutdown();
                    await this._SystemStateService.RequestShutDown(false, false);
                }
                else
                {
                    await this._SystemStateService.ActivateFittingSession();
                }
            }

            Parameters.Remove("TestDeviceInitiated");
        }

        /// <summary>
        /// Reactivates each transition of the previous state whose Order is at least one less than
        /// the current state's activating order. For example, an activating order of 3 enables
        /// transitions with order 2 or higher.
        /// </summary>
        public void EnablePreviousTransition()
        {
            foreach (var transition in PreviousState.Transitions)
            {
                if (transition.Order + 1 >= CurrentState.ActivatingTransition.Order)
                {
                    transition.IsActive = true;
                }
            }
        }

        /// <summary>
        /// With an empty history there is no super state to return to, so going back ends the test.
        /// </summary>
        public async Task GoBack()
        {
            if (_NavigatedSuperStates.Any())
            {
                await GoBackToPreviousSuperState();
            }
            else
            {
                await RequestTermination();
            }   
        }

        /// <summary>
        /// A null transition skips the stack but is still passed to the base implementation.
        /// </summary>
        protected override Task SetCurrentState(Transition transition)
        {
            if (transition != null)
            {
                PushOnStackIfSuperState(transition.State);
            }

            return base.SetCurrentState(transition);
        }

        private void PushOnStackIfSuperState(Type state)
        {
            if (CanPushStateToNavigatedSuperStateStack(state))
            {
                _NavigatedSuperStates.Push(state);
            }
        }

        private bool CanPushStateToNavigatedSuperStateStack(Type state)
        {
            // Re-entering the super state already on top adds nothing, so one pop always leaves a
            // different type on top.
            return IsSuperState(state) && !IsCurrentTopItemOnNavigatedStack(state);
        }

        private bool IsCurrentTopItemOnNavigatedStack(Type state)
        {
            if (_NavigatedSuperStates.Any())
            {
                return _NavigatedSuperStates.Peek()?.Equals(state) ?? false;
            }

            return false;
        }

        private bool IsSuperState(Type type)
        {
            // Any type with at least one custom attribute, inherited ones included, counts as a
            // super state; a null type does not.
            return type?.GetCustomAttributes(true)?.Any() ?? false;
        }

        /// <summary>
        /// The first Pop discards the current super state, and the Peek that follows needs at least
        /// one more entry, because Stack.Peek throws InvalidOperationException on an empty stack.
        /// </summary>
        private async Task GoBackToPreviousSuperState()
        {
            // Pop the details of the super state that was navigated to after completion.
            _NavigatedSuperStates.Pop();
            // Get the top item in the stack
            Type stateToNavigateTo = _NavigatedSuperStates.Peek();

            // The stack holds Types while InitialState is an instance, so the instance's type is
            // compared.
            if (stateToNavigateTo.Equals(InitialState?.GetType()))
            {
                // InitialState is instance of State class unlike other Super state which is Type. So navigate using RequestTermination
                await RequestTermination();
                return;
            }

            //When navigating back, need to check if we were currently monitoring connection loss to other side
            if(Parameters?.Has("ReceiversConnected") == true)
            {
                //Pop again as we navigate to previous state which added by sidesconnectioncheck state.
                _NavigatedSuperStates.Pop();
                //Get again the top item of the stack
                stateToNavigateTo = _NavigatedSuperStates.Peek();

                // The receiver handler unsubscribes itself when it fires, so it is subscribed
                // again here.
                this.MonitorReceiverConnectionLoss();
            }

            var transition = new Transition()
            {
                State = stateToNavigateTo, TrailLog = $"Back to {stateToNavigateTo.Name}"
            };

            // The target is already the stack's top, so the push check in SetCurrentState does not
            // add it again.
            await SetCurrentState(transition);
        }
        /// <summary>
        /// Handle what to do in case we lose connection to the device during the test. Which is navigate to the dialog "CheckProgrammerConnection"
        /// </summary>
        private void HandleConnectionLost(EarSide e)
        {
            // The handler unsubscribes itself, so later loss events are ignored until
            // MonitorConnectionLoss runs again. The current transition order is stored so the loss
            // states can refer back to it.
            Logger.Log($"ConnectionMonitor:: Handle Lost Connection {e}");
            _EventAggregator.GetEvent<ConnectionLostEvent>().Unsubscribe(HandleConnectionLost);
            _IsMonitoringConnectionLoss = false;
            Parameters.Add("OrderOfCurrentState", CurrentState.ActivatingTransition.Order);

            var transition = new Transition() { State = typeof(States.LostConnectionSuperState), TrailLog = "Lost Connection" };
            TransitionToState(transition).Await();
        }

        /// <summary>
        /// Handle what to do in case we lose connection to the other side during the test
        /// If we lose connection, we clear paramters and show the state for initating test again for connected device
        /// </summary>
        private void HandleReceiverConnectionLost(EarSide e)
        {
            //1. Pause monitoring for receiver connection lost.
            this.StopMonitoringReceiverConnectionLoss();

            //2. Check current state 
            Parameters.Add("OrderOfCurrentState", this.CurrentState.ActivatingTransition.Order);
            // The product entries are null when no active product is set for that side.
            Parameters.Add("LeftProduct", _SessionProperties.LeftActiveProduct?.ProductStore);
            Parameters.Add("LeftDeviceInformation", _ConnectionHandler.GetDeviceInformation(EarSide.Left));
            Parameters.Add("RightProduct", _SessionProperties.RightActiveProduct?.ProductStore);
            Parameters.Add("RightDeviceInformation", _ConnectionHandler.GetDeviceInformation(EarSide.Right));
            Parameters.Add("DetectedSide",GetTestHISides());

            var transition = new Transition()
            {
                State = typeof(States.InitiateReceiverConnectionLostSuperState),
                TrailLog = "Lost Receiver Connection"
            };

            TransitionToState(transition).Await();
        }

        /// <summary>
        /// Starts from the connected side of the session; only a binaural CROS fitting is adjusted.
        /// The left side is checked first, then the right, falling back to None, and Exclude is
        /// called only when a single transmitter side was found.
        /// </summary>
        private object GetTestHISides()
        {
            EarSide connectedSide = _SessionProperties.GetConnectedSide();
            
            if (connectedSide.IsBinaural() &&  _SessionProperties.FittingType == FittingTypes.CROS)
            {
                var txSide = _CrosHandler.IsTxSide(EarSide.Left) ? EarSide.Left : (_CrosHandler.IsTxSide(EarSide.Right) ? EarSide.Right : EarSide.None);

                if (txSide.IsMonaural())
                {
                    connectedSide.Exclude(txSide);
                }
            }
            return connectedSide;
        }

        /// <summary>
        /// Navigate to the dialog "Close Without Restoring"
        /// </summary>
        private void RequestWarningScreen()
        {
            // The order is recorded unless the current state's exact runtime type is
            // LostConnectionState; subclasses of that state still record it.
            if (this.CurrentState.GetType().Equals(typeof(States.LostConnectionState)) == false)
            {
                this.Parameters.Add("OrderOfCurrentState", this.CurrentState.ActivatingTransition.Order);
            }

            Transition transition = new Transition()
            {
                State = typeof(States.TestExitWithoutRestoreWarningState),
                TrailLog = "TestExitWithoutRestoreWarningState",
            };

            TransitionToState(transition).Await();
        }

        /// <summary>
        /// Set parameters for hi test.
        /// We always need set LeftProduct, RightProduct, LeftDeviceInformation, RightDeviceInformation
        /// </summary>
        private void SetParameters()
        {
            Parameters.Add("LeftProduct", _SessionProperties.LeftActiveProduct?.ProductStore);
            Parameters.Add("LeftDeviceInformation", _ConnectionHandler.GetDeviceInformation(EarSide.Left));
            Parameters.Add("RightProduct", _SessionProperties.RightActiveProduct?.ProductStore);
            Parameters.Add("RightDeviceInformation", _ConnectionHandler.GetDeviceInformation(EarSide.Right));
            Parameters.Add("DetectedSide", GetTestHISides());
            // This name matches the single region that HITestMainView declares.
            Parameters.Add("MainRegionName", "HITestMainContent");
            // RequestTermination removes this flag whichever branch it takes.
            Parameters.Add("TestDeviceInitiated", true);

        }

        /// <summary>
        /// Returns an already completed task when there is no simulated side, so the result can be
        /// awaited either way.
        /// </summary>
        private Task RemoveSimulatedSide()
        {
            Task removeFittingTask = Task.CompletedTask;
            EarSide simulatedSide = _SessionProperties.GetSimulatedSide();
            if (simulatedSide != EarSide.None)
            {
                removeFittingTask = _SessionProperties.RemoveFittingForSideAsync(simulatedSide, true, true, true);
            }
            return removeFittingTask;
        }

        #endregion Methods,  Private
    }
}
