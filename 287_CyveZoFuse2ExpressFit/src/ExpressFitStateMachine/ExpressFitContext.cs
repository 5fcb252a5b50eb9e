/*
 * Runs the express-fit state machine. It resets the session and the shared Parameters, then starts
 * at InitiateExpressFitSuperState. Each milestone state type it enters goes on a stack, so GoBack
 * can return to the previous milestone or end the flow. While the flow is active, the context's
 * own event subscriptions replace the shared connection monitors: a lost device or receiver
 * connection becomes a transition to a recovery super state. RequestTermination undoes this setup,
 * and SetTransitionRequestedAction lets an outside party see each target state type before the
 * base switches to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.ExpressFit.Common;
using CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine
{

    public class ExpressFitContext : FuseContext, IExpressFitContext
    {
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        /// <summary>
        /// Milestone state types already entered, newest on top, so the top is the milestone now in
        /// use; going back pops it and peeks at the one below, and one type is never pushed twice
        /// in a row.
        /// </summary>
        private readonly Stack<Type> _NavigatedSuperStates;
        /// <summary>
        /// Milestone types that are never pushed, so GoBack skips them; the Mark methods keep it
        /// free of duplicates.
        /// </summary>
        private readonly List<Type> _UnavailableSuperStates;
        private readonly IEventAggregator _EventAggregator;

        private readonly IConnectionMonitor _ConnectionMonitor;
        private readonly IReceiverConnectionMonitor _ReceiverConnectionMonitor;
        private readonly ISystemStateService _SystemStateService;

        /// <summary>
        /// Optional observer. It is called with the target state type on every SetCurrentState with
        /// a non-null transition, including back navigation.
        /// </summary>
        private Action<Type> _OnStateTransitionRequested;
        /// <summary>
        /// True while HandleReceiverConnectionLost is subscribed; it stops a second Subscribe from
        /// delivering each event twice.
        /// </summary>
        private bool _IsMonitoringReceiverConnectionLoss;


        public ExpressFitContext(ICyveZoLogger logger, IAnalyticsLogger analyticsLogger,
            IFittingAPISessionPropertiesHandler sessionHandler, ISystemStateService systemStateService,
            IEventAggregator eventAggregator, IConnectionMonitor connectionMonitor, IReceiverConnectionMonitor receiverConnectionMonitor, IFittingAPIConnectionHandler connectionHandler) : base(logger, analyticsLogger)
        {
            _SessionHandler = sessionHandler;
            _EventAggregator = eventAggregator;
            _ConnectionMonitor = connectionMonitor;
            _ReceiverConnectionMonitor = receiverConnectionMonitor;
            _SystemStateService = systemStateService;
            _ConnectionHandler = connectionHandler;
            _NavigatedSuperStates = new Stack<Type>();
            _UnavailableSuperStates = new List<Type>();
        }

        public override void Initialize()
        {
            base.Initialize();
            // Clearing the stack means a restarted flow has no back history from an earlier run.
            _NavigatedSuperStates.Clear();
            Parameters.Add("IsExpressFit", true);
            Parameters.Add("MainRegionName", ExpressFitRegionNames.ExpressFitContent);
            // The context subscribes its own connection-loss handler and stops the shared monitors
            // for the length of the flow; RequestTermination starts them again.
            StartMonitoringConnectionLoss();
            _ConnectionMonitor.StopMonitoringConnectionLoss();
            _ReceiverConnectionMonitor.StopMonitoringReceiverConnectionLoss();
            MonitorReceiverConnectionLoss();
        }

        public async Task BeginExpressFit (bool isRequestedFromInsitu)
        {
            // Initialize runs first so the stack, parameters and subscriptions are reset before
            // the first await; any existing fitting on both sides is then removed before new
            // devices are chosen.
            Initialize();
            await _SessionHandler.RemoveFittingForSideAsync(EarSide.Both, true, true, true);
            // Device details from Parameters go to the connection handler only when the caller
            // flagged an auto fit from connection.
            if (Parameters["IsAutoFitFromConnection"].GetValueAs<bool>())
            {
                SetConnectionDevicesFromParameters();
            }
            await _SystemStateService.ActivateVoidState();
            Parameters.Add("IsAutoFitFromInsitu", isRequestedFromInsitu);
            Transition transition = new Transition(0)
            {
                State = typeof(InitiateExpressFitSuperState),
                TrailLog = "Begin ExpressFit"
            };

            await base.TransitionToState(transition).ConfigureAwait(false);
        }

        private void SetConnectionDevicesFromParameters()
        {
            // Each side is handled on its own, and a side whose device info is null is skipped;
            // with only a left device present, only the left device is selected for connection.
            IDeviceInformation left = Parameters["LeftDeviceInformation"].GetValueAs<IDeviceInformation>();
            EarSide connectedSides = EarSide.None;
            if (left != null)
            {
                _ConnectionHandler.SetSelectedDeviceForConnection(left,EarSide.Left);
                connectedSides.Include(EarSide.Left);
            }
            IDeviceInformation right = Parameters["RightDeviceInformation"].GetValueAs<IDeviceInformation>();
            if (right != null)
            {
                _ConnectionHandler.SetSelectedDeviceForConnection(right, EarSide.Right);
                connectedSides.Include(EarSide.Right);
            }
            Parameters.Add("DetectedSide", connectedSides);
        }

        public void SetTransitionRequestedAction(Action<Type> transitionRequestedAction)
        {
            _OnStateTransitionRequested = transitionRequestedAction;
        }


        /// <summary>
        /// Runs the base termination first, then picks the exit by the state that is current.
        /// ExpressFitCompletedState opens the fitting session and syncs with the device.
        /// LegacyExpressFitState does neither. Any other state removes the fitting, disconnects
        /// both sides and returns to the launch pad.
        /// </summary>
        public override async Task RequestTermination()
        {
            await base.RequestTermination();

            if (CurrentState.GetType().Equals(typeof(ExpressFitCompletedState)))
            {
                await NavigateToPrefferedViewInFitting();
                await _SessionHandler.SynchronizeWithDevice();
            }
            else if (!CurrentState.GetType().Equals(typeof(LegacyExpressFitState)))
            {
                await NavigateToInstrumentSelection().ConfigureAwait(true);
            }
            // Whichever branch ran, auto-fit mode is cleared, and both context subscriptions are
            // dropped before the shared monitors resume.
            _SessionHandler.IsInAutoFit = false;
            StopMonitoringConnectionLoss();
            _EventAggregator.GetEvent<ReceiverConnectionStatusChangedEvent>().Unsubscribe(HandleReceiverConnectionLost);
            _IsMonitoringReceiverConnectionLoss = false;
            _ConnectionMonitor.MonitorConnectionLoss();
            _ReceiverConnectionMonitor.MonitorReceiverConnectionLoss();
        }

        /// <summary>
        /// Availability is checked only when a type is about to be pushed, so marking a type that
        /// is already on the stack does not remove it.
        /// </summary>
        public void MarkSuperStateAsUnavailable(Type superState)
        {
            if (!_UnavailableSuperStates.Contains(superState))
            {
                _UnavailableSuperStates.Add(superState);
            }
        }

        public void MarkSuperStateAsAvailable(Type superState)
        {
            if (_UnavailableSuperStates.Contains(superState))
            {
                _UnavailableSuperStates.Remove(superState);
            }
        }

        public async Task GoBack()
        {
            // With an empty stack there is nothing to go back to, and the flow ends.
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
        /// Repeated calls subscribe only once. HandleReceiverConnectionLost drops the subscription
        /// after the first loss, so this must be called again to watch for the next one.
        /// </summary>
        public void MonitorReceiverConnectionLoss()
        {
            if (!_IsMonitoringReceiverConnectionLoss)
            {
                _EventAggregator.GetEvent<ReceiverConnectionStatusChangedEvent>()
                    .Subscribe(HandleReceiverConnectionLost);
                _IsMonitoringReceiverConnectionLoss = true;
            }
        }

        protected override Task SetCurrentState(Transition transition)
        {
            // The observer is notified and the milestone is recorded before the call goes to the
            // base.
            if (transition != null)
            {
                _OnStateTransitionRequested?.Invoke(transition.State);
                PushOnStackIfSuperState(transition.State);
            }
            return base.SetCurrentState(transition);
        }

        private void StartMonitoringConnectionLoss()
        {
            Logger.Log("ConnectionMonitor:: Start Monitoring ConnectionLoss", Category.Debug);
            _EventAggregator.GetEvent<ConnectionLostEvent>()?.Subscribe(HandleConnectionLost);
        }

        private void StopMonitoringConnectionLoss()
        {
            Logger.Log("ConnectionMonitor:: Stop Monitoring ConnectionLoss", Category.Debug);
            _EventAggregator.GetEvent<ConnectionLostEvent>()?.Unsubscribe(HandleConnectionLost);
        }

        private void HandleConnectionLost(EarSide e)
        {
            Logger.Log($"ConnectionMonitor:: Handle Lost Connection {e}", Category.Debug);
            // Ignored while LostConnectionState is current. Otherwise the handler unsubscribes
            // before transitioning, so further loss events during the transition start no more
            // transitions; the continuation given to Await subscribes it again.
            if ((CurrentState as LostConnectionState) == null)
            {
                StopMonitoringConnectionLoss();
                Transition transition = new Transition(1)
                {
                    State = typeof(ConnectionLostSuperState),
                    TrailLog = "Handle Lost Connection"
                };
                TransitionToState(transition).Await(() => StartMonitoringConnectionLoss());
            }
        }

        private void HandleReceiverConnectionLost(EarSide e)
        {
            // The handler unsubscribes and clears the flag first, so a burst of receiver events
            // leads to one transition to ReceiverReconnectSuperState.
            _EventAggregator.GetEvent<ReceiverConnectionStatusChangedEvent>().Unsubscribe(HandleReceiverConnectionLost);
            _IsMonitoringReceiverConnectionLoss = false;
            Transition transition = new Transition(1)
            {
                State = typeof(ReceiverReconnectSuperState),
                TrailLog = "Handle Lost Receiver Connection"
            };
            TransitionToState(transition).Await();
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
            // A state is pushed only if it carries MilestoneAttribute, is not marked unavailable
            // and is not already on top. Example: entering milestone A twice in a row leaves one
            // entry; A, then B, then A again leaves three.
            return IsSuperState(state) && IsAvailableSuperState(state) && !IsCurrentTopItemOnNavigatedStack(state);
        }

        private bool IsCurrentTopItemOnNavigatedStack(Type state)
        {
            return _NavigatedSuperStates.Any() && (_NavigatedSuperStates.Peek()?.Equals(state) ?? false);
        }

        private bool IsAvailableSuperState(Type state)
        {
            return !_UnavailableSuperStates.Contains(state);
        }

        private bool IsSuperState(Type type)
        {
            // A null type, or one without MilestoneAttribute, counts as not a super state;
            // inherited attributes are included in the check.
            return type?.GetCustomAttributes(true)?.Any(x => x is MilestoneAttribute) ?? false;
        }

        private Task NavigateToPrefferedViewInFitting()
        {
            return _SystemStateService.ActivateFittingSession();
        }

        private async Task NavigateToInstrumentSelection()
        {
            // The fitting is removed for the active product side before both sides are
            // disconnected, and the launch pad is requested last.
            await _SessionHandler.RemoveFittingForSideAsync(_SessionHandler.GetActiveProductSide(), true, true, true).ConfigureAwait(false);
            await _ConnectionHandler.DisconnectAsync(EarSide.Both, true, true, true, false).ConfigureAwait(false);
            await _SystemStateService.RequestLaunchPad().ConfigureAwait(false);
        }

        private async Task GoBackToPreviousSuperState()
        {
            // Pops the current milestone and looks at the one below. Example: with stack A, B, C
            // and C on top, GoBack pops C and moves to B, and B is not pushed again because it is
            // already on top. If nothing is left below, or the milestone below is the initial
            // state's type, the flow terminates instead.
            _NavigatedSuperStates.Pop();
            if (!_NavigatedSuperStates.Any())
            {
                await RequestTermination();
                return;
            }
            Type previousSuperState = _NavigatedSuperStates.Peek();
            if (previousSuperState.Equals(InitialState?.GetType()))
            {
                await RequestTermination();
            }
            else
            {
                Transition transition = new Transition(0)
                {
                    State = previousSuperState,
                    TrailLog = $"Back to {previousSuperState.Name}"
                };
                // Calls SetCurrentState directly, not TransitionToState, so the observer still
                // receives the state type and the push check runs.
                await SetCurrentState(transition);
            }
        }

        public Task BeginExpressFit(ParameterCollection parameters)
        {
            // Caller parameters are merged before Initialize adds its own entries, so
            // IsAutoFitFromConnection and the device infos come from this collection; the in-situ
            // flag is always false on this path.
            Parameters.Merge(parameters);
            return BeginExpressFit(false);
        }
    }
}
