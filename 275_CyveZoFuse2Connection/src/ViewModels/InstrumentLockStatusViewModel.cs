/*
 * Tracks the lock state of one ear side's instrument for the user interface. After construction,
 * Initialize sets the side, registers the RunTimeStrings ids, subscribes to connection,
 * product-cleared and save events, and runs one update; each event that passes its filter reruns
 * that same update. The update decides whether lock/unlock is displayed, derives the first-fit,
 * trial and locked flags from a preference and the lock handler, then publishes the locked and
 * displayed flags. Dispose removes the subscriptions.
 */
using System;
using Prism.Events;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class InstrumentLockStatusViewModel : CyveZo.Fuse3.Presentation.BaseViewModel, IInstrumentLockStatusViewModel
    {
        /// <summary>
        /// Ids passed as a type to AddStrings in Initialize.
        /// </summary>
        private static class RunTimeStrings
        {
            public const string Locked = "10189";
            public const string Unlocked = "10190";
            public const string HiInFirstFit = "10191";
            public const string HiInTrialMode = "10192";
            public const string HiTrialModeExpired = "10193";
        }

        #region members

        private readonly IEventAggregator _EventAggregator;
        private readonly IConfigMan _ConfigMan;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPILockUnlockHandler _LockUnlockHandler;

        private readonly IPreferenceService _PreferenceService;
        /// <summary>
        /// Set once in Initialize; event handlers compare incoming sides against it.
        /// </summary>
        private EarSide _Side;
        private bool _IsLocked;
        private bool _IsFirstFit;
        private bool _IsTrialPeriodExist;

        private bool _IsLockUnlockDisplayed;
        #endregion

        #region properties
        public EarSide Side
        {
            get
            {
                return _Side;
            }
            private set
            {
                this.SetProperty(ref _Side, value);
            }
        }

        public bool IsLocked
        {
            get
            {

                return _IsLocked;
            }
            set
            {
                this.SetProperty(ref _IsLocked, value);
            }
        }

        public bool IsFirstFit
        {
            get { return _IsFirstFit; }
            set
            {
                this.SetProperty(ref _IsFirstFit, value);
            }
        }

        public bool IsTrialPeriodExist
        {
            get { return _IsTrialPeriodExist; }
            set
            {
                this.SetProperty(ref _IsTrialPeriodExist, value);
            }
        }

        public bool IsLockUnlockDisplayed
        {
            get { return _IsLockUnlockDisplayed; }
            set
            {
                this.SetProperty(ref _IsLockUnlockDisplayed, value);
            }
        }

        /// <summary>
        /// Read from the connection handler on every access rather than stored, so it raises no
        /// change notification of its own.
        /// </summary>
        public bool IsConnected
        {
            get { return _ConnectionHandler.ConnectedSide.ContainsSide(Side); }
        }
        #endregion


        /// <summary>
        /// Only stores dependencies and passes a null dialog service to the base; no event is
        /// handled until Initialize subscribes.
        /// </summary>
        public InstrumentLockStatusViewModel(
            IStringServiceManager stringService,
             IEventAggregator eventAggregator,
             IConfigMan configMan,
             IFittingAPIConnectionHandler connectionHandler,
             IFittingAPILockUnlockHandler lockUnlockHandler,
             IPreferenceService preferenceService)
             : base(stringService, (ICyveZoDialogService)null)
        {
            _EventAggregator = eventAggregator;
            _ConfigMan = configMan;
            _ConnectionHandler = connectionHandler;
            _LockUnlockHandler = lockUnlockHandler;
            _PreferenceService = preferenceService;
        }

        public void Initialize(EarSide side)
        {
            // Side is set before subscribing so that the handlers filter on the correct side from
            // the first event.
            Side = side;
            AddStrings(typeof(RunTimeStrings));
            SubscribeToEvents();
            UpdateLockUnLock();
        }
        #region EventAggregator

        private void SubscribeToEvents()
        {
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(HandleConnectionStatusChanged);
            _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(HandleProductCleared);
            _EventAggregator.GetEvent<SaveToInstrumentEvent>().Subscribe(HandleSaveToInstrumentEvent);
        }

        private void UnsubscribeFromEvents()
        {
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(HandleConnectionStatusChanged);
            _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(HandleProductCleared);
            _EventAggregator.GetEvent<SaveToInstrumentEvent>().Unsubscribe(HandleSaveToInstrumentEvent);
        }

        private void HandleConnectionStatusChanged(EarSide side)
        {
            // Ignores changes whose side does not include this view model's side.
            if (!side.ContainsSide(_Side))
                return;
            UpdateLockUnLock();
        }

        private void HandleProductCleared(EventArgs<EarSide> side)
        {
            if (!side.Value.ContainsSide(_Side))
                return;

            UpdateLockUnLock();
        }

        private void HandleSaveToInstrumentEvent(EventArgs<object> obj)
        {
            // Reacts only to a payload that unboxes to ActionInfoType.SaveSucceeded. A null event, a null
            // value or any other action type is ignored.
            if (obj?.Value as XPlatform.OpenTok.Signals.ActionInfoType? != XPlatform.OpenTok.Signals.ActionInfoType.SaveSucceeded)
                return;

            UpdateLockUnLock();
        }
        #endregion

        #region private

        private void UpdateLockUnLock()
        {
            // Must run first, because CheckPinCodeLockUnLock returns early when lock/unlock is not
            // displayed.
            UpdateIsLockUnlockDisplayed();
            CheckPinCodeLockUnLock();
            // Published after every update, even when lock/unlock is unsupported, carrying
            // whatever flag values are currently held.
            _EventAggregator?.GetEvent<InstrumentLockUnlockUpdatedEvent>().Publish(new EventArgs<bool, bool>(IsLocked, IsLockUnlockDisplayed));
        }

        private void CheckPinCodeLockUnLock()
        {
            // When lock/unlock is unsupported or not displayed, the three flags keep their earlier
            // values instead of being reset.
            if (!_LockUnlockHandler.IsLockUnlockSupported)
                return;

            if (!IsLockUnlockDisplayed)
                return;

            // From here on, every flag starts at false and is set only by the checks below.
            IsLocked = false;
            IsFirstFit = false;
            IsTrialPeriodExist = false;

            var preference = _PreferenceService.GetPreference("PinCodeTrialDays");

            // The trial path needs a value that parses as a short. For example, "30" sets
            // IsTrialPeriodExist and continues, while "abc" or a missing preference leaves all
            // three flags false.
            if (preference != null && short.TryParse(preference.Value, out _))
            {
                IsTrialPeriodExist = true;
                var pincode = _LockUnlockHandler.GetPinCode(_Side);
                // The first-fit check runs only when the stored PIN code is a short. Any other
                // value goes straight to the locked query.
                if (pincode != null && pincode is short)
                {
                    IsFirstFit = _LockUnlockHandler.IsInstrumentFreshForLockUnlock(_Side);
                    if (IsFirstFit)
                    {
                        // A fresh instrument with a PIN code reports first fit and leaves IsLocked
                        // false.
                        return;
                    }
                }
                IsLocked = _LockUnlockHandler.IsInstrumentLocked(_Side);
            }

        }
        private bool IsInstrumentFreshForLockUnlock(EarSide side)
        {
            // Comparing with true makes a null handler count as not fresh.
            return _LockUnlockHandler?.IsInstrumentFreshForLockUnlock(side) == true;
        }

        private bool IsInstrumentNative(EarSide side)
        {
            // Comparing with true makes a null handler count as not native.
            return _LockUnlockHandler?.IsInstrumentNative(side) == true;
        }
        private void UpdateIsLockUnlockDisplayed()
        {
            if (!_LockUnlockHandler.IsLockUnlockSupported)
                return;

            // For example, a connected native instrument shows lock/unlock, while a disconnected
            // one never does, whatever its state.
            IsLockUnlockDisplayed = IsConnected && (IsInstrumentFreshForLockUnlock(_Side) || IsInstrumentNative(_Side));
        }
        #endregion private

        protected override void Dispose(bool disposing)
        {
            // Subscriptions are removed before base disposal so that events no longer reach this
            // instance.
            UnsubscribeFromEvents();
            base.Dispose(disposing);
        }
    }
}
