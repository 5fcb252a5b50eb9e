/*
 * Drives a two-item lock/unlock segmented control and a trial-expiry message for the left and
 * right instruments, using state read from the lock/unlock and session-properties handlers.
 * Initialize runs only when the lock/unlock handler reports support; it then registers strings,
 * subscribes to connection, product-clear, save, read, host-load and initial-fit events, and calls
 * Refresh. Each of those events runs Refresh again, which recomputes the per-side trial state,
 * builds or reselects the control, and then derives the shown day count, lock state, visibility
 * and enablement. A user selection goes through FlipLockUnlockToggle, which writes the chosen
 * state and a manually-changed flag back to the lock/unlock handler. A successful save clears that
 * flag.
 */
using Prism.Commands;
using Prism.Events;

using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.OpenTok.Signals;

using System;
using System.Globalization;


namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class InstrumentLockViewModel
        : CyveZo.Fuse3.Presentation.BaseViewModel, IInstrumentLockViewModel
    {
        /// <summary>
        /// String-service IDs registered by AddStrings in Initialize and later fetched with
        /// GetString.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string Lock = "10468";
            public const string Unlock = "10469";
            public const string Locked = "10189";
            public const string Unlocked = "10190";
            public const string UnlockWhenSold = "10321";
            public const string LockToRestart = "10467";
            public const string HiInFirstFit = "10191";
            public const string HiInTrialMode = "10192";
            public const string HiTrialModeExpired = "10193";
            public const string HiTrialModeExpiredNoLock = "10462";
            public const string TrialExpiresInDays = "10463";
            public const string InfoIconToolTip = "10483";
        }

        private readonly IStringServiceManager _StringServiceMgr;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        private readonly IFittingAPILockUnlockHandler _LockUnlockHandler;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;

        /// <summary>
        /// Per-side trial flags, set at the start of each Refresh by SetIsInTrialPeriodValues and
        /// read through IsInTrialPeriod.
        /// </summary>
        private bool _IsInTrialPeriodLeft;
        private bool _IsInTrialPeriodRight;
        /// <summary>
        /// Day count formatted into TrialExpires. UpdateIsInTrialPeriod leaves it untouched when no
        /// trial days are configured, so it can keep a value from an earlier refresh.
        /// </summary>
        private short _TrialPeriodEndsInDays;
        private bool _IsTrialPeriodDisplayed;
        private IObjectSegmentedControlViewModel _LockUnlockStates;
        /// <summary>
        /// Per-side counts are written only when CheckIsInTrialPeriod gets past its early returns.
        /// A side that returns early keeps its previous value.
        /// </summary>
        private short _TrialPeriodEndsInDaysLeft;
        private short _TrialPeriodEndsInDaysRight;
        private string _TrialExpires;

        public bool IsTrialPeriodDisplayed
        {
            get => _IsTrialPeriodDisplayed;
            private set => SetProperty(ref _IsTrialPeriodDisplayed, value);
        }

        public IObjectSegmentedControlViewModel LockUnlockStates
        {
            get => _LockUnlockStates;
            private set => SetProperty(ref _LockUnlockStates, value);
        }

        public short TrialPeriodEndsInDaysLeft
        {
            get => _TrialPeriodEndsInDaysLeft;
            private set => SetProperty(ref _TrialPeriodEndsInDaysLeft, value);
        }

        public short TrialPeriodEndsInDaysRight
        {
            get => _TrialPeriodEndsInDaysRight;
            private set => SetProperty(ref _TrialPeriodEndsInDaysRight, value);
        }

        public string TrialExpires
        {
            get => _TrialExpires;
            private set => SetProperty(ref _TrialExpires, value);
        }

        #region IInstrumentLockViewModel

        /// <summary>
        /// All dependencies are null here. IsLockUnlockSupported is therefore false, so Initialize
        /// returns at once and no events are subscribed.
        /// </summary>
        public InstrumentLockViewModel()
            : this(null, null, null, null, null)
        {
        }

        public InstrumentLockViewModel(IStringServiceManager stringServiceManager, IEventAggregator eventAggregator, IFittingAPISessionPropertiesHandler sessionPropertiesHandler, IFittingAPILockUnlockHandler lockUnlockHandler, IControlsExtendedFactory controlsExtendedFactory)
            : base(stringServiceManager)
        {
            _StringServiceMgr = stringServiceManager;
            _EventAggregator = eventAggregator;
            _SessionPropertiesHandler = sessionPropertiesHandler;
            _LockUnlockHandler = lockUnlockHandler;
            _ControlsExtendedFactory = controlsExtendedFactory;
        }

        public override void Initialize()
        {
            // Support is checked before IsInitialized, so an unsupported handler leaves the model
            // uninitialized, and Dispose then does nothing.
            if (!IsLockUnlockSupported())
                return;

            if (IsInitialized)
                return;

            base.Initialize();

            // Strings must be registered before Refresh, because Refresh builds item captions and
            // the expiry text through GetString.
            AddStrings(typeof(RunTimeStringIDs));
            SubscribeToEvents();
            Refresh();

            IsInitialized = true;
        }

        protected override void Dispose(bool disposing)
        {
            // Base disposal and unsubscription happen only for a model whose Initialize completed,
            // which keeps them paired with SubscribeToEvents.
            if (!IsInitialized)
                return;

            base.Dispose(disposing);
            UnsubscribeToEvents();

            IsInitialized = false;
        }

        private void FlipLockUnlockToggle(ISegmentedItemViewModel<bool> c)
        {
            if (!IsInitialized || c == null)
                return;

            // When neither side is native the selection is ignored, and nothing is written to the
            // handler.
            if (!IsInstrumentNative(EarSide.Left) && !IsInstrumentNative(EarSide.Right))
                return;
                
            var leftConnected = IsConnected(EarSide.Left);
            var rightConnected = IsConnected(EarSide.Right);
                
            //c.Content = true: The clicked item is lock
            //c.Content = false: The clicked item is unlock
            if (leftConnected && rightConnected)
            {
                // Both connected: the flag is true only when the clicked value differs from both
                // sides. With both unlocked, clicking Lock (true) gives true. With left locked and
                // right unlocked, either click gives false, because one side already matches.
                _LockUnlockHandler.IsLockUnlockToggleManuallyChanged = _LockUnlockHandler.IsInstrumentLocked(EarSide.Left) != c.Content 
                                                                       && !(_LockUnlockHandler.IsInstrumentLocked(EarSide.Right) == c.Content); 
            }
            else if(leftConnected)
            {              
                _LockUnlockHandler.IsLockUnlockToggleManuallyChanged = !(_LockUnlockHandler.IsInstrumentLocked(EarSide.Left) == c.Content);
            }
            else if (rightConnected)
            {
                // With a single connected side, the flag is true when the click differs from that
                // side's lock state. With no side connected, the flag keeps its prior value.
                _LockUnlockHandler.IsLockUnlockToggleManuallyChanged = !(_LockUnlockHandler.IsInstrumentLocked(EarSide.Right) == c.Content);
            }

            // The clicked state is stored locally and in the handler whatever the connection
            // state.
            IsLockUnlockToggleLocked = c.Content;
            _LockUnlockHandler.IsLockUnlockToggleLocked = c.Content;
        }

        #endregion

        #region Event handling

        private void SubscribeToEvents()
        {
            // The language-change handler is attached only when an event aggregator exists.
            if (_EventAggregator == null)
                return;

            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(HandleConnectionStatusChanged);
            _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(HandleProductClearedEvent);
            _EventAggregator.GetEvent<SaveToInstrumentEvent>().Subscribe(HandleSaveToInstrumentEvent);
            _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(HandleReadCompletedEvent);
            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(HandleHostLoadCompletedEvent);

            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(HandleInitialFitCompletedEvent);

            _StringServiceMgr.AfterLanguageChange += OnAfterLanguageChange;
        }

        private void UnsubscribeToEvents()
        {
            if (_EventAggregator == null)
                return;

            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(HandleConnectionStatusChanged);
            _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(HandleProductClearedEvent);
            _EventAggregator.GetEvent<SaveToInstrumentEvent>().Unsubscribe(HandleSaveToInstrumentEvent);
            _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(HandleHostLoadCompletedEvent);
            _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(HandleReadCompletedEvent);

            _EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(HandleInitialFitCompletedEvent);

            // The language handler is detached only when a string manager is present.
            if (_StringServiceMgr != null)
            {
                _StringServiceMgr.AfterLanguageChange -= OnAfterLanguageChange;
            }
        }

        private void HandleInitialFitCompletedEvent(EventArgs<EarSide> obj)
        {
            Refresh();
        }

        private void HandleReadCompletedEvent(EventArgs obj)
        {
            Refresh();
        }

        private void HandleSaveToInstrumentEvent(EventArgs<object> obj)
        {
            // The handler acts only on an ActionInfoType payload equal to SaveSucceeded; other
            // payloads and a null payload are ignored.
            if (!(obj?.Value is ActionInfoType))
                return;

            if ((ActionInfoType) obj.Value != ActionInfoType.SaveSucceeded)
                return;

            Refresh();
            // Refresh first pushes the instrument's real lock state to the handler through
            // UpdateIsLocked. The pending manual-change flag is then cleared.
            _LockUnlockHandler.IsLockUnlockToggleManuallyChanged = false;
        }

        private void HandleConnectionStatusChanged(EarSide side)
        {
            Refresh();
        }

        private void HandleProductClearedEvent(EventArgs<EarSide> obj)
        {
            Refresh();
        }

        private void OnAfterLanguageChange(object sender, EventArgs e)
        {
            // Update translated strings
            UpdateTrialPeriodExpirationText();
        }

        private void HandleHostLoadCompletedEvent(EventArgs obj)
        {
            Refresh();
        }
        #endregion

        #region Methods
        private void BuildLockedStates()
        {
            bool isLocked;
            // With one side connected and the other simulated, only the connected side's lock
            // state counts. Otherwise the control reads as locked if either side is locked.
            if (_SessionPropertiesHandler.IsOneSideConnectedOneSideSimulated())
            {
                isLocked = _LockUnlockHandler.IsInstrumentLocked(_SessionPropertiesHandler.GetConnectedSide());
            }
            else
                isLocked = _LockUnlockHandler.IsInstrumentLocked(EarSide.Right) || _LockUnlockHandler.IsInstrumentLocked(EarSide.Left);


            //Create the view model
            if (LockUnlockStates == null && (IsToggleDisplayed(EarSide.Left) || IsToggleDisplayed(EarSide.Right)))
            {
                // The control is created once, while it is still null and at least one side shows
                // a toggle. Later refreshes only reselect its items.
                LockUnlockStates = _ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();
                
                //First: lock
                var viewItemLock = _ControlsExtendedFactory.CreateSegmentedItemViewModel<bool>();
                viewItemLock.DisplayContent = GetString(RunTimeStringIDs.Lock);
                viewItemLock.Content = true;
                viewItemLock.IsSelected = isLocked;
                LockUnlockStates.AddItem(viewItemLock);

                //Second: unlock
                var viewItemUnlock = _ControlsExtendedFactory.CreateSegmentedItemViewModel<bool>();
                viewItemUnlock.DisplayContent = GetString(RunTimeStringIDs.Unlock);
                viewItemUnlock.Content = false;
                viewItemUnlock.IsSelected = !isLocked;
                LockUnlockStates.AddItem(viewItemUnlock);

                // The control's selections are sent to FlipLockUnlockToggle.
                LockUnlockStates.SelectionChangedCommand = new DelegateCommand<ISegmentedItemViewModel<bool>>(FlipLockUnlockToggle);
            }

            if (LockUnlockStates != null)
            {
                foreach (ISegmentedItemViewModel<bool> item in LockUnlockStates.ItemsSource)
                {
                    // Selects the item whose Content matches isLocked. For example, isLocked true
                    // selects the Lock item, whose Content is true.
                    if (item.Content == isLocked) //Select item
                        LockUnlockStates.SelectedItem = item;
                }
            }
        }

        private void Refresh()
        {
            CyveZoLogger.Instance.Log($"Start LockUnlockViewModel.Refresh", Category.Debug);

            // Order matters: the per-side trial flags and day counts must be set before
            // UpdateIsInTrialPeriod and UpdateIsTrialPeriodDisplayed read them. The control must
            // also exist before UpdateIsLockUnlockToggleDisplayed sets its visibility.
            SetIsInTrialPeriodValues(); //Determine if instr is still in trial period 
            BuildLockedStates();
            UpdateIsInTrialPeriod();
            UpdateIsLocked();
            UpdateIsLockUnlockToggleDisplayed();
            UpdateIsTrialPeriodDisplayed();

            CyveZoLogger.Instance.Log($"End LockUnlockViewModel.Refresh", Category.Debug);
        }

        private void UpdateIsInTrialPeriod()
        {
            // Nothing is done when the handler is null or reports zero trial days.
            if ((_LockUnlockHandler?.NumberOfTrialDays ?? 0) == 0)
                return;

            // The larger per-side count is used by default. When both sides are connected and both
            // counts are positive, the smaller one is used. For left 5 and right 12 with both
            // connected the result is 5; if the right side is disconnected it is 12.
            _TrialPeriodEndsInDays = Math.Max(TrialPeriodEndsInDaysLeft, TrialPeriodEndsInDaysRight);

            if (IsConnected(EarSide.Left) && IsConnected(EarSide.Right))
            {
                if (TrialPeriodEndsInDaysLeft > 0 && TrialPeriodEndsInDaysRight > 0)
                {
                    _TrialPeriodEndsInDays = Math.Min(TrialPeriodEndsInDaysLeft, TrialPeriodEndsInDaysRight);
                }
            }

            UpdateTrialPeriodExpirationText();
        }

        private void UpdateTrialPeriodExpirationText()
        {
            // Inserts _TrialPeriodEndsInDays into the translated format string for TrialExpires.
            this.TrialExpires = string.Format(GetString(RunTimeStringIDs.TrialExpiresInDays).StringValue, _TrialPeriodEndsInDays, CultureInfo.CurrentCulture);
        }

        private void UpdateIsLocked()
        {
            // The toggle reads as locked when any connected side is locked. Disconnected sides are
            // ignored, and the result is mirrored into the handler.
            IsLockUnlockToggleLocked = (IsConnected(EarSide.Left) && IsInstrumentLocked(EarSide.Left))
                                       || (IsConnected(EarSide.Right) && IsInstrumentLocked(EarSide.Right));
            _LockUnlockHandler.IsLockUnlockToggleLocked = IsLockUnlockToggleLocked;
            CyveZoLogger.Instance.Log($"IsLockUnlockToggleLocked=({IsLockUnlockToggleLocked})", Category.Debug);
        }

        private void UpdateIsLockUnlockToggleDisplayed()
        {
            if (LockUnlockStates != null)
            {
                // The control is visible if either side displays a toggle.
                LockUnlockStates.IsVisible = IsToggleDisplayed(EarSide.Left) || IsToggleDisplayed(EarSide.Right);
                // For a binaural session, either enabled side is enough. Otherwise only the
                // connected side is checked. In both cases the session must also allow
                // modification.
                if (_SessionPropertiesHandler.IsBinaural)
                    LockUnlockStates.IsEnabled = (IsToggleEnabled(EarSide.Left) ||
                                              IsToggleEnabled(EarSide.Right)) &&
                                              _SessionPropertiesHandler?.CanModifySession == true;
                else 
                    LockUnlockStates.IsEnabled = IsToggleEnabled(_SessionPropertiesHandler.GetConnectedSide()) &&
                                              _SessionPropertiesHandler?.CanModifySession == true;
            }
        }

        private void UpdateIsTrialPeriodDisplayed()
        {
            // The trial message shows if either side qualifies under IsSideTrialPeriodDisplayed.
            IsTrialPeriodDisplayed = IsSideTrialPeriodDisplayed(EarSide.Left) || IsSideTrialPeriodDisplayed(EarSide.Right);
        }

        private void SetIsInTrialPeriodValues()
        {
            // A null handler yields 0 trial days, so both sides come out not in trial.
            var numberOfTrialDays = _LockUnlockHandler?.NumberOfTrialDays ?? 0;
            _IsInTrialPeriodLeft = CheckIsInTrialPeriod(EarSide.Left, numberOfTrialDays);
            _IsInTrialPeriodRight = CheckIsInTrialPeriod( EarSide.Right, numberOfTrialDays);
            CyveZoLogger.Instance.Log($"_IsInTrialPeriodLeft=({_IsInTrialPeriodLeft}), _IsInTrialPeriodRight=({_IsInTrialPeriodRight})", Category.Debug);
        }

        private bool CheckIsInTrialPeriod(EarSide side, short numberOfTrialDays)
        {
            //Nothing to do
            if (numberOfTrialDays == 0)
                return false;

            // A pin-code trial period value of 2 means the side is not treated as in trial.
            if (PinCodePeriod(side) == 2)
                return false;

            if (IsInstrumentFreshForLockUnlock(side))
                return false;

            // The side's remaining days are stored before the range check, so a count outside the
            // range is still kept in the per-side property.
            var sideTrialPeriodEndsInDays = _LockUnlockHandler?.TrialPeriodEndsInDays(side) ?? 0;
            switch (side)
            {
                case EarSide.Left:
                    TrialPeriodEndsInDaysLeft = sideTrialPeriodEndsInDays;
                    break;
                case EarSide.Right:
                    TrialPeriodEndsInDaysRight = sideTrialPeriodEndsInDays;
                    break;
            }
            CyveZoLogger.Instance.Log($"sideTrialPeriodEndsInDays=({sideTrialPeriodEndsInDays})", Category.Debug);

            // A side is in trial only when its remaining days fall in 1..numberOfTrialDays. For
            // example, with 30 trial days, 30 remaining gives true, while 0 or 31 gives false.
            return sideTrialPeriodEndsInDays > 0 && sideTrialPeriodEndsInDays <= numberOfTrialDays;
        }

        private bool IsToggleDisplayed(EarSide side)
        {
            bool isToggleDisplayed = false;

            // A toggle is shown only for a connected, non-fresh instrument that is native or sold.
            if (IsConnected(side) && !IsInstrumentFreshForLockUnlock(side))
            {
                if (IsInstrumentNative(side) || IsInstrumentSold(side))
                {
                    isToggleDisplayed = true;
                }
            }

            CyveZoLogger.Instance.Log($"isToggleDisplayed=({isToggleDisplayed})", Category.Debug);
            return isToggleDisplayed;
        }

        private bool IsSideTrialPeriodDisplayed(EarSide side)
        {
            // The trial message is limited to connected native instruments whose trial flag was
            // set during this refresh.
            bool isSideTrialPeriodDisplayed = IsConnected(side) && IsInstrumentNative(side) && IsInTrialPeriod(side);
            CyveZoLogger.Instance.Log($"isSideTrialPeriodDisplayed=({isSideTrialPeriodDisplayed})", Category.Debug);
            return isSideTrialPeriodDisplayed;
        }

        private bool IsConnected(EarSide side)
        {
            // This and the following wrappers return false, or 0, when their handler is null, so a
            // missing dependency reads as disconnected or unsupported.
            return _SessionPropertiesHandler?.GetIsConnected(side) ?? false;
        }

        private bool IsInTrialPeriod(EarSide side)
        {
            return side == EarSide.Left ? _IsInTrialPeriodLeft : _IsInTrialPeriodRight;
        }

        private bool IsLockUnlockSupported()
        {
            return _LockUnlockHandler?.IsLockUnlockSupported ?? false;
        }

        private byte PinCodePeriod(EarSide side)
        {
            return _LockUnlockHandler?.GetPinCodeTrialPeriod(side) ?? 0;
        }

        private bool IsInstrumentFreshForLockUnlock(EarSide side)
        {
            return _LockUnlockHandler?.IsInstrumentFreshForLockUnlock(side) ?? false;
        }

        private bool IsInstrumentLocked(EarSide side)
        {
            return _LockUnlockHandler?.IsInstrumentLocked(side) ?? false;
        }

        private bool IsInstrumentSold(EarSide side)
        {
            return _LockUnlockHandler?.IsInstrumentSold(side) ?? false;
        }

        private bool IsInstrumentNative(EarSide side)
        {
            return _LockUnlockHandler?.IsInstrumentNative(side) ?? false;
        }

        private bool IsPermanentlyUnlocked(EarSide side)
        {
            return _LockUnlockHandler?.IsPermanentlyUnlocked(side) ?? false;
        }

        private bool IsToggleEnabled(EarSide side)
        {
            // Enabling is stricter than displaying: it also requires a native, not permanently
            // unlocked instrument. A sold but non-native instrument can therefore show a disabled
            // toggle.
            return IsConnected(side) && !IsInstrumentFreshForLockUnlock(side) && !IsPermanentlyUnlocked(side) && IsInstrumentNative(side); 
        }

        #endregion
        public bool KeepAlive { get; private set; }

        #region Private Properties

        /// <summary>
        /// Private mirror of the toggle state, written by UpdateIsLocked and FlipLockUnlockToggle
        /// and copied into the lock/unlock handler at each write.
        /// </summary>
        private bool IsLockUnlockToggleLocked
        {
            get => _IsLockUnlockToggleLocked;
            set => SetProperty(ref _IsLockUnlockToggleLocked, value);
        }

        private bool _IsLockUnlockToggleLocked;


        #endregion
    }
}
