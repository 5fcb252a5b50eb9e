/*
 * Tracks the battery state and signal strength of one ear side for display, and warns the user
 * when the battery runs low. Initialize fixes the side, reads a first level and subscribes to
 * aggregator events and to this object's own PropertyChanged. A change of IsConnected or an
 * accepted BatteryLevelChangedEvent refreshes BatteryLevelState from the session handler. It then
 * starts a delayed check that, if the session still reports the battery not OK, forces the state
 * to One and opens a warning dialog. A static flag lets only one such dialog be open across all
 * instances, and Dispose removes every subscription.
 */
using System;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Connection.Extensions;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using System.ComponentModel;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class DeviceEnergyViewModel
        : CyveZo.Fuse3.Presentation.BaseViewModel, IDeviceEnergyViewModel
    {
        #region Fields

        /// <summary>
        /// Delay in milliseconds before the follow-up battery check; 10000 fits the short range
        /// (maximum 32767) and is widened to int for Task.Delay.
        /// </summary>
        public const short CheckForLowBatteryDelay = 10000; // ms;
        /// <summary>
        /// Static, so one flag is shared by every instance, for example a left and a right view
        /// model. It is set before a warning dialog is shown and cleared in DialogClosed, so at
        /// most one dialog is open at a time; volatile makes each write visible across threads.
        /// </summary>
        private volatile static bool _BateryLowDialogVisible = false;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IEventAggregator _EventAggregator;
        private EarSide _Side;
        private Action<int, EarSide> _SignalStrengthChanged;
        private readonly ICyveZoLogger _Logger;
        private bool _IsRechargeable;
        private bool _IsConnected;
        /// <summary>
        /// Null until a state has been derived; CheckForLowBatteryAfterConnect treats null as a
        /// sign to read the level again.
        /// </summary>
        private BatteryLevelStates? _BatteryLevelState;

        #endregion Fields

        #region Properties

        public bool IsRechargeable
        {
            get { return _IsRechargeable; }
            set { SetProperty(ref _IsRechargeable, value); }
        }

        public bool IsConnected
        {
            get { return _IsConnected; }
            set { SetProperty(ref _IsConnected, value); }
        }

        public BatteryLevelStates? BatteryLevelState
        {
            get
            {
                return _BatteryLevelState;
            }

            set
            {
                // The log line is written only when SetProperty reports that the stored value
                // changed, so assigning the same state again logs nothing.
                if (SetProperty(ref _BatteryLevelState, value)) // Key for logging conditions
                {
                    CyveZoLogger.Instance.Log($"ShowBatteryLevelAndState: IsConnected={IsConnected}, Side={_Side}, BatteryLevelState={(BatteryLevelState.HasValue ? BatteryLevelState.ToString() : "NULL")}", CyveZo.XPlatform.Logging.Interfaces.Category.INFO);
                }
            }
        }

        #endregion Properties

        public DeviceEnergyViewModel(IEventAggregator eventAggregator, IFittingAPISessionPropertiesHandler sessionHandler
            , ICyveZoDialogService cyvezoDialogService, IStringServiceManager stringService, ICyveZoLogger logger) : base(stringService, cyvezoDialogService)
        {
            _SessionHandler = sessionHandler;
            _EventAggregator = eventAggregator;
            _Logger = logger;
        }

        /// <summary>
        /// Must run before the handlers are useful: it fixes the side that every later check
        /// compares against and stores the callback used by HandleSignalStrengthChanged. It takes
        /// an initial reading before subscribing.
        /// </summary>
        public void Initialize(EarSide side, Action<int, EarSide> signalStrengthChanged)
        {
            _Side = side;
            _SignalStrengthChanged = signalStrengthChanged;
            UpdateBatteryLevel(side);
            SubscribeToEvents();
        }

        public void UpdateBatteryLevel(EarSide side)
        {
            var batteryLevel = _SessionHandler.GetBatteryLevel(side);
            BatteryLevelState = BatteryLevelConverter.GetBatteryLevelState(batteryLevel);
        }

        #region Non-Public Methods

        /// <summary>
        /// The aggregator subscriptions are skipped when no aggregator was injected, but the
        /// PropertyChanged hook is added in every case, so IsConnected changes still reach
        /// OnConnected.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<SignalStrengthChangedEvent>().Subscribe(HandleSignalStrengthChanged);
                _EventAggregator.GetEvent<BatteryLevelChangedEvent>().Subscribe(HandleBatteryLevelChanged);
                _EventAggregator.GetEvent<LowBatteryEvent>().Subscribe(OnBatteryLowDetected);
            }
            PropertyChanged += DeviceEnergyViewModel_PropertyChanged;
        }

        /// <summary>
        /// Mirrors SubscribeToEvents handler by handler; called from Dispose.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<SignalStrengthChangedEvent>().Unsubscribe(HandleSignalStrengthChanged);
                _EventAggregator.GetEvent<BatteryLevelChangedEvent>().Unsubscribe(HandleBatteryLevelChanged);
                _EventAggregator.GetEvent<LowBatteryEvent>().Unsubscribe(OnBatteryLowDetected);
            }
            PropertyChanged -= DeviceEnergyViewModel_PropertyChanged;
        }

        /// <summary>
        /// Runs OnConnected on every raised change of IsConnected, whether it became true or false;
        /// while disconnected, the follow-up check in OnConnected does nothing further.
        /// </summary>
        private void DeviceEnergyViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e != null && e.PropertyName == nameof(IsConnected))
            {
                OnConnected();
            }
        }

        /// <summary>
        /// Marks the state low through OnBatteryLowDetected first, then shows the dialog unless one
        /// is open. The flag is set before the await, so a second caller arriving while the dialog
        /// is shown skips it.
        /// </summary>
        private async Task OnBatteryLowDetectedAfterConnection(EarSide earSide)
        {
            OnBatteryLowDetected(earSide);

            //only one Dialog is allowed to be open.
            if (_BateryLowDialogVisible is false)
            {
                _BateryLowDialogVisible = true;
                var parameters = new DialogParameters();
                parameters.Add("Title", GetString(RunTimeStringIDs.LowBatteryDetected));
                parameters.Add("DialogContext", earSide);
                // Without a dialog service the fallback ButtonResult.None result still flows into
                // DialogClosed, so the flag is reset instead of staying set.
                var dialogResult = await (CyveZoDialogService?.ShowDialogAsync("LowBatteryWarningView", parameters, true)
                    ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));
                await DialogClosed(dialogResult);
            }
        }

        /// <summary>
        /// Acts only when the event side covers this instance's side and the session reports the
        /// battery not OK, then forces the state to One. It serves both as the LowBatteryEvent
        /// handler and as the first step of the delayed warning.
        /// </summary>
        private void OnBatteryLowDetected(EarSide side)
        {
            if (side.ContainsSide(_Side) && _SessionHandler.IsBatteryOK(_Side) is false)
            {
                BatteryLevelState = BatteryLevelStates.One;
            }
        }

        /// <summary>
        /// Ids passed to GetString to fetch the localized text.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string LowBatteryDetected = "4024"; // "Low battery detected|Asking the user to insert a new battery|Title";
            public const string OK = "2197"; //"OK|Button on dialog";
        }

        /// <summary>
        /// Updates from another ear or arriving while disconnected are ignored. Every accepted
        /// update starts its own delayed low-battery check, so three quick updates schedule three
        /// checks.
        /// </summary>
        private void HandleBatteryLevelChanged(BatteryLevelEventArgs e)
        {
            if (e != null && IsConnected && e.Side == _Side)
            {
                BatteryLevelState = BatteryLevelConverter.GetBatteryLevelState(e.BatteryLevel);
                CyveZoLogger.Instance.Log($"ShowBatteryLevelAndState: Side={_Side}, BatteryLevel={(e.BatteryLevel.HasValue ? e.BatteryLevel.ToString() : "NULL")}", CyveZo.XPlatform.Logging.Interfaces.Category.INFO);
                CheckForLowBatteryAfterConnect().Await();
            }
        }

        /// <summary>
        /// The left test comes first, so whenever _Side.ContainsSide(EarSide.Left) holds, only the
        /// left strength is forwarded; each event produces at most one callback.
        /// </summary>
        private void HandleSignalStrengthChanged(SignalStrengthEventArgs e)
        {
            if (e != null && IsConnected)
            {
                if (_Side.ContainsSide(EarSide.Left))
                {
                    CyveZoLogger.Instance.Log($"ShowBatteryLevelAndState: Side=LEFT_EAR, SignalStrength={e.LeftSignalStrength}", CyveZo.XPlatform.Logging.Interfaces.Category.INFO);
                    _SignalStrengthChanged?.Invoke(arg1: e.LeftSignalStrength, arg2: EarSide.Left);
                }
                else if (_Side.ContainsSide(EarSide.Right))
                {
                    CyveZoLogger.Instance.Log($"ShowBatteryLevelAndState: Side=RIGHT_EAR, SignalStrength={e.RightSignalStrength}", CyveZo.XPlatform.Logging.Interfaces.Category.INFO);
                    _SignalStrengthChanged?.Invoke(arg1: e.RightSignalStrength, arg2: EarSide.Right);
                }
            }
        }

        /// <summary>
        /// Does nothing while disconnected. If no state exists yet, for example because the level
        /// was unavailable at connect time, the level is read once more before the delayed check.
        /// </summary>
        private async Task CheckForLowBatteryAfterConnect()
        {
            if (IsConnected)
            {
                if (BatteryLevelState.HasValue is false)
                {
                    var batteryLevel = _SessionHandler.GetBatteryLevel(_Side);
                    CyveZoLogger.Instance.Log($"ShowBatteryLevelAndState: IsConnected={IsConnected}, Side={_Side}, BatteryLevel={(batteryLevel.HasValue ? batteryLevel.ToString() : "NULL")}", CyveZo.XPlatform.Logging.Interfaces.Category.INFO);
                    BatteryLevelState = BatteryLevelConverter.GetBatteryLevelState(batteryLevel);
                }
                await CheckForLowBatteryAfterConnectAsync();
            }
        }

        private async Task CheckForLowBatteryAfterConnectAsync()
        {
            // This provides a delayed check for low battery level after connecting, since not all sessions may provide battery level immediately after connecting
            await Task.Delay(CheckForLowBatteryDelay).ConfigureAwait(true);
            // Queries the session after the delay instead of reusing BatteryLevelState, since the
            // session value is the one that may arrive late.
            if (_SessionHandler.IsBatteryOK(_Side) is false)
            {
                await OnBatteryLowDetectedAfterConnection(_Side);
            }
        }

        /// <summary>
        /// The result is not inspected; any close, including the fallback None result, just clears
        /// the flag for the next dialog.
        /// </summary>
        private Task DialogClosed(IDialogResult dialogResult)
        {
            _BateryLowDialogVisible = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Order matters: read the level, log it, update the state, then start the delayed check,
        /// which itself requires IsConnected.
        /// </summary>
        private void OnConnected()
        {
            // When connecting the new _Session may not have a value yet.
            var batteryLevel = _SessionHandler.GetBatteryLevel(_Side);
            CyveZoLogger.Instance.Log($"ShowBatteryLevelAndState: IsConnected={IsConnected}, Side={_Side}, BatteryLevel={(batteryLevel.HasValue ? batteryLevel.ToString() : "NULL")}", CyveZo.XPlatform.Logging.Interfaces.Category.INFO);
            BatteryLevelState = BatteryLevelConverter.GetBatteryLevelState(batteryLevel);
            CheckForLowBatteryAfterConnect().Await();
        }

        #endregion Non-Public Methods

        /// <summary>
        /// Unsubscribes before base disposal so aggregator and PropertyChanged callbacks no longer
        /// reach this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            UnsubscribeFromEvents();
            base.Dispose(disposing);
        }
    }
}
