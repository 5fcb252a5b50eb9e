using System;
using System.Diagnostics;
using System.Windows;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Evaluation.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

using Prism.Events;
using Prism.Mvvm;

using System.Windows.Threading;

namespace CyveZo.Fuse2.JALLERIX.ViewModels
{
    /// <summary>
    /// Represents the UI blocking behavior when the user perform operations that can affect the patient for a period of time.
    /// It blocks the user interface depending on the response time of the operation in three phases:
    /// Phase 1: During 1 sec, the user interface is totally blocked. Nothing happens.
    /// Phase 2: After 1 sec, the user interface is blurred for 9 sec and shows a visual feedback (in form of an animation) that a change is being applied.
    /// Phase 3: After 10 sec, if the application is still blocked, a textual message is shown. E.g.: "Operation is blocked".
    /// </summary>
    public sealed class UiBlockingViewModel : BindableBase, IDisposable
    {
        #region Constant

        /// <summary>
        /// The id of the message to be displyed when in the third phase.
        /// </summary>
        private const string _MesssageID = "9957";

        /// <summary>
        /// Sets opacity in phase 1.
        /// </summary>
        private const double _SimpleBlockingOpacity = 0.001;

        /// <summary>
        /// Sets the value for opacity in phase 2.
        /// </summary>
        private const double _WheelBlockingOpacity = 0.6;

        /// <summary>
        /// Sets the value for opacity in phase 3.
        /// </summary>
        private const double _MessageBlockingOpacity = 0.8;

        /// <summary>
        /// Sets the value for opacity in timeout.
        /// </summary>
        private const double _TimeoutOpacity = 0.9;

        /// <summary>
        /// Sets the interval for the first phase.
        /// </summary>
        private const double _SimpleBlockingInterval = 1;

        /// <summary>
        /// Sets the interval for the second phase.
        /// </summary>
        private const double _WheelBlockingInterval = 9;

        /// <summary>
        /// Sets the value for the third phase interval.
        /// </summary>
        private const double _MessageBlockingInterval = 10;

        #endregion

        #region Private fields

        /// <summary>
        /// Guards only the read of Phase and the update of _Counter; the UI update that follows
        /// runs outside the lock.
        /// </summary>
        private readonly object _LockObject = new object();

        private readonly IStringServiceManager _StringService;

        private readonly IEventAggregator _EventAggregator;

        private readonly ICyveZoLogger _Logger;

        private DispatcherTimer _Timer;

        private Stopwatch _StopWatch;

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

        private readonly ICyveZoDialogService _CyveZoDialogService;

        /// <summary>
        /// Count of unlock requests still pending from OnUIStatusChanged; the UI stays blocked
        /// while it is above zero.
        /// </summary>
        private int _Counter;

        /// <summary>
        /// While true, OnUIStatusChanged is ignored, so the wrapped action alone decides blocking.
        /// </summary>
        private bool _IsTAWrappedAction;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets message to be displayed in the third phase.
        /// </summary>
        public ObjectName Message
        {
            get => _Message;
            set => SetProperty(ref _Message, value);
        }

        /// <summary>
        /// Gets or sets whether view should become blur and invisible.
        /// </summary>
        public bool IsVisible
        {
            get => _IsVisible;
            set
            {
                if (SetProperty(ref _IsVisible, value))
                {
                    var isTA = (_SessionHandler?.IsTAInSession ?? false) ? "TA Measuring: " : string.Empty;
                    if (_IsVisible)
                    {
                        _Logger.Log($"{isTA}UI blocked...", Category.Debug);
                        // The stopwatch is restarted on every block, so the logged duration covers
                        // only the latest blocked period.
                        _StopWatch.Restart();
                    }
                    else
                    {
                        _StopWatch.Stop();
                        // Milliseconds are divided by 1000.0 to log seconds with a fraction, e.g.
                        // 2350 ms is logged as 2.35 sec.
                        _Logger.Log($"{isTA}UI unblocked, it was locked for {_StopWatch.ElapsedMilliseconds / 1000.0} sec.", Category.Debug);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether a progress dialog is currently open.
        /// </summary>
        public bool IsProgressDialogOpen
        {
            get => _IsProgressDialogOpen;
            set => SetProperty(ref _IsProgressDialogOpen, value);
        }

        /// <summary>
        /// Gets or sets value of opacity for next phase or when state is reset.
        /// </summary>
        public double Opacity
        {
            get => _Opacity;
            set => SetProperty(ref _Opacity, value);
        }

        /// <summary>
        /// Gets or sets the current phase.
        /// </summary>
        public Phase Phase
        {
            get => _Phase;
            set => SetProperty(ref _Phase, value);
        }
        private ObjectName _Message;

        private bool _IsVisible;

        private bool _IsProgressDialogOpen;

        private Phase _Phase;

        /// <summary>
        /// Starts at the phase 1 value, so the first block is almost transparent even before
        /// UpdateTimer sets it.
        /// </summary>
        private double _Opacity = _SimpleBlockingOpacity;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the class: timer is initiated. 
        /// </summary>
        /// <param name="stringService">Injected string service for localization.</param>
        /// <param name="sessionHandler">Holds and supplies information about current tasks in progress by fitter.</param>
        /// <param name="eventAggregator">Injected PRISM EventAggregator for event subscriptions.</param>
        /// <param name="logger">Injected CyvezoLogger for logging.</param>
        public UiBlockingViewModel(
            IStringServiceManager stringService,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IEventAggregator eventAggregator,
            ICyveZoLogger logger,
            ICyveZoDialogService cyvezoDialogService)
        {
            // A DispatcherTimer raises Tick on the dispatcher thread that created it, so
            // OnTimerTick can set bound properties directly.
            _Timer = new DispatcherTimer();
            _Timer.Tick += OnTimerTick;

            // Started here so that the Stop and ElapsedMilliseconds calls in IsVisible always have
            // an instance.
            _StopWatch = Stopwatch.StartNew();

            _StringService = stringService;

            // Set message to be displayed in case of long period blocking of UI (third phase)
            Message = _StringService?.GetString(_MesssageID);

            _SessionHandler = sessionHandler;
            _EventAggregator = eventAggregator;
            _Logger = logger;
            _CyveZoDialogService = cyvezoDialogService;

            // Subscribe to domain events (unsubscribe in Dispose).
            SubscribeToDomainEvents();
        }

        #endregion
        /// <summary>
        /// Updates phase, visibility and opacity of the blocking UI. It slarts the timer if the time span is nonzero
        /// </summary>
        private void UpdateUI(bool isVisible, Phase phase, double opacity, double interval)
        {
            // Any running phase timer is stopped first, so a Tick left over from an earlier phase
            // cannot advance the new one.
            if (_Timer?.IsEnabled ?? false)
            {
                _Timer.Stop();
            }
            Phase = phase;
            Opacity = opacity;
            // IsVisible is set last; its setter logs and times the block, and by then Phase and
            // Opacity already hold the new values.
            IsVisible = isVisible;

            // Start a new timer unless timeout.
            if (Phase != Phase.Timeout && Phase != Phase.NotActive && interval > 0)
            {
                _Timer.Interval = TimeSpan.FromSeconds(interval);
                _Timer.Start();
            }
        }

        /// <summary>
        /// Updates phase, visibility and opacity of the blocking UI.
        /// </summary>
        /// <param name="phase">Type of phase to enable.</param>
        private void UpdateTimer(Phase phase)
        {
            // Every phase except NotActive shows the overlay; Timeout turns this back off further
            // down.
            bool isVisible = (phase != Phase.NotActive);
            double opacity = 0f;
            double interval = 0;

            switch (phase)
            {
                case Phase.SimpleBlocking:
                    interval = _SimpleBlockingInterval;
                    opacity = _SimpleBlockingOpacity;
                    break;
                case Phase.WheelBlocking:
                    interval = _WheelBlockingInterval;
                    opacity = _WheelBlockingOpacity;
                    break;
                case Phase.MessageBlocking:
                    interval = _MessageBlockingInterval;
                    opacity = _MessageBlockingOpacity;
                    break;
                // OnTimerTick never passes Timeout here, so this branch only runs when a caller
                // asks for it directly; it unblocks and clears the counter.
                case Phase.Timeout:
                    // reset and end timer
                    opacity = 0;
                    interval = 0;
                    phase = Phase.NotActive;
                    _Counter = 0;
                    isVisible = false;
                    break;
            }
            // Bound properties have to change on the UI thread; other callers are marshalled with
            // BeginInvoke and do not wait for the update.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                UpdateUI(isVisible, phase, opacity, interval);
                // The empty Invoke at Loaded priority lets pending layout and render work run, so
                // the overlay is drawn before this call returns.
                Application.Current.Dispatcher.Invoke(() => { }, DispatcherPriority.Loaded);
                return;
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    UpdateUI(isVisible, phase, opacity, interval);
                }), DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Subscribes to domain events.
        /// </summary>
        private void SubscribeToDomainEvents()
        {
            if (_EventAggregator is null)
            {
                return;
            }

            _EventAggregator.GetEvent<UIStatusChangedEvent>().Subscribe(OnUIStatusChanged);
            _EventAggregator.GetEvent<TAWrappedActionEvent>().Subscribe(OnTAWrappedAction);
            _EventAggregator.GetEvent<DialogOpenedEvent>().Subscribe(OnDialogOpenedClosed);
            _EventAggregator.GetEvent<DialogClosedEvent>().Subscribe(OnDialogOpenedClosed);
        }

        /// <summary>
        /// Handles the event when a task is started or ends.
        /// </summary>
        /// <remarks>Sent on entry in the event subscribers.</remarks>
        /// <param name="isLocked">if true, shows that a task is pending.</param>
        private void OnTAWrappedAction(bool isLocked)
        {
            // Repeated events with the same state are ignored, so only real start or end
            // transitions reset the counter.
            if (_IsTAWrappedAction == isLocked)
            {
                return;
            }

            _IsTAWrappedAction = isLocked;

            _Counter = 0;
            // Cleared here; OnUIStatusChanged reloads it the next time it handles an event.
            Message = null;

            var wasLocked = false;
            lock (_LockObject)
            {
                wasLocked = Phase != Phase.NotActive;
                _Logger.Log($"GUI Counter set from TA Wrapped Action to {_Counter}", Category.Debug);
            }

            // If we were locked, remain locked, otherwise, if isLocked, lock
            if (wasLocked != isLocked)
            {
                UpdateTimer(isLocked ? Phase.SimpleBlocking : Phase.NotActive);
            }
        }

        /// <summary>
        /// Unsubscribes from domain events.
        /// </summary>
        private void UnsubscribeFromDomainEvents()
        {
            if (_EventAggregator is null)
            {
                return;
            }

            _EventAggregator.GetEvent<UIStatusChangedEvent>().Unsubscribe(OnUIStatusChanged);
            _EventAggregator.GetEvent<TAWrappedActionEvent>().Unsubscribe(OnTAWrappedAction);
            _EventAggregator.GetEvent<DialogOpenedEvent>().Unsubscribe(OnDialogOpenedClosed);
            _EventAggregator.GetEvent<DialogClosedEvent>().Unsubscribe(OnDialogOpenedClosed);
        }

        /// <summary>
        /// Handles the event when a task is started or ends.
        /// </summary>
        /// <remarks>Sent on entry in the event subscribers.</remarks>
        /// <param name="isLocked">if true, shows that a task is pending.</param>
        private void OnUIStatusChanged(bool isLocked)
        {
            // Forget everything if TA wrapped action
            if (_IsTAWrappedAction)
            { 
                return; 
            }

            var wasLocked = false;

            // The message may have been cleared by OnTAWrappedAction and is reloaded before the
            // next block.
            if (Message is null)
            {
                Message = _StringService?.GetString(_MesssageID);
            }

            lock (_LockObject)
            {
                wasLocked = Phase != Phase.NotActive;

                if (isLocked)
                {
                    // Each lock request increments and each unlock decrements, so overlapping
                    // operations keep the UI blocked until the last one ends.
                    _Counter++;
                }
                else
                {
                    // A pending lock request counts as locked even if its queued UI update has not
                    // yet changed Phase.
                    wasLocked = wasLocked || _Counter > 0;

                    // Clamped at zero so an extra unlock cannot push the counter below zero and
                    // swallow a later lock request.
                    _Counter = Math.Max(0, _Counter - 1);

                    // Set flag to _Counter > 0, so that we don't unlock if _Counter > 0
                    isLocked = _Counter > 0;
                }

                _Logger.Log($"GUI Counter = {_Counter}", Category.Debug);
            }

            // If we were locked, remain locked, otherwise, if isLocked, lock
            if (wasLocked != isLocked)
            {
                UpdateTimer(isLocked ? Phase.SimpleBlocking : Phase.NotActive);
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // Phases advance in order: SimpleBlocking after 1 s, WheelBlocking after another 9 s,
            // then MessageBlocking, after which the message stays up.
            var nextPhase = Phase == Phase.SimpleBlocking ? Phase.WheelBlocking :
                Phase == Phase.WheelBlocking ? Phase.MessageBlocking :
                Phase == Phase.MessageBlocking ? Phase.Timeout : Phase.NotActive;

            switch (nextPhase)
            {
                case Phase.NotActive:
                    break;
                // Timeout is never applied, so after MessageBlocking the overlay and message stay
                // until an unlock arrives.
                case Phase.Timeout:
                    break;
                default:
                    UpdateTimer(nextPhase);
                    break;
            }
        }

        private void OnDialogOpenedClosed(IDialogEventArgs e)
        {
            var previousValue = IsProgressDialogOpen;
            // Null event args or a null list count as no progress dialog open.
            IsProgressDialogOpen = e?.DialogsOpened?.Contains("ProgressView") ?? false;
            // Reset Phase state if progress dialog was previously open and now closed.
            // This flag is blocking for the scenario where MC Update dialog is blocked during previous SW session and it gets unblocked on its next opening in current session.
            if (previousValue && !IsProgressDialogOpen)
            {
                // Only Phase is reset; the visibility, opacity, counter and timer are left as they
                // were.
                Phase = Phase.NotActive;
            }
        }

        /// <summary>
        /// Releases all resources used the blocking UI.
        /// </summary>
        public void Dispose()
        {
            if (!(_Timer is null))
            {
                if (_Timer.IsEnabled)
                {
                    _Timer.Stop();
                }

                // The handler is removed and the field cleared, so a later UpdateUI with a
                // positive interval would hit a null timer.
                _Timer.Tick -= OnTimerTick;
                _Timer = null;
            }

            UnsubscribeFromDomainEvents();
        }
    }
}
