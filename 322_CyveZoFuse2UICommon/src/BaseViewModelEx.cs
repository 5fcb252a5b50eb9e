/*
 * Collects requests to refresh a view model into a bit mask of update areas and runs one abstract
 * DoUpdate for all of them, deferred through a one-millisecond DispatcherTimer. The numeric
 * ScheduleUpdate ORs bits into _UpdateLevel under a lock and starts the timer only when
 * UpdateEnabled is true and the page is visible. The timer tick, or the page becoming visible,
 * hands the mask to FinishScheduledUpdate, which clears it and calls DoUpdate. Domain loading
 * events, tracked per ear side in DataLoadingSide, drive IsDataLoading; scheduled levels are
 * dropped while loading, and a full update is scheduled when loading ends. Aggregator messages
 * pause and resume updates by unsubscribing from and resubscribing to those loading events, and
 * the timer exists only after InitializeAsync.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Prism.Events;
using Prism.Mvvm;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.XPlatform.BleIdentifier;

using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.UICommon
{
    public abstract class BaseViewModelEx : BaseViewModel
    {
        #region Property Methods

        public event EventHandler IsActiveChanged;
        private readonly IEventAggregator _EventAggregator;

        protected IEventAggregator EventAggregator => _EventAggregator;
        #endregion
        #region Properties

        /// <summary>
        /// Created in InitializeAsync and set back to null in Dispose; each use checks for null, so
        /// before initialization or after disposal no tick is started.
        /// </summary>
        private DispatcherTimer _UpdateTimer;
        private bool _IsVisible;
        private bool _IsDataLoading;
        /// <summary>
        /// Flags of the ears whose domain data is loading; None means nothing is loading.
        /// </summary>
        private EarSide _DataLoadingSide = EarSide.None;

        public bool IsVisible
        {
            get => _IsVisible;
            set => SetProperty(ref _IsVisible, value);
        }

        /// <summary>
        /// Must be true for the numeric ScheduleUpdate overload to record or start anything; the
        /// EarSide overload does not check it.
        /// </summary>
        protected bool UpdateEnabled { get; set; }

        /// <summary>
        /// Set all high bit areas to mark what needs to be updated.  It will allow
        /// us to coalesce update requests.  Alleviates performance issues when updates
        /// are requested in rapid succession but not used immediately.
        /// </summary>
        protected uint _UpdateLevel { get; set; }
        public bool IsDataLoading { get => _IsDataLoading; private set => SetProperty(ref _IsDataLoading, value); }
        public bool IsRightDataLoading { get => DataLoadingSide.ContainsSide(EarSide.Right); }
        public bool IsLeftDataLoading { get => DataLoadingSide.ContainsSide(EarSide.Left); }
        /// <summary>
        /// Set by OnPauseUpdates and cleared only by OnResumeUpdates, which does nothing unless it
        /// is set.
        /// </summary>
        protected bool AreUpdatesPaused { get; set; }

        protected EarSide DataLoadingSide
        {
            get => _DataLoadingSide;
            private set
            {
                // Equal values return early, so no loading flag or notification is touched.
                if (_DataLoadingSide != value)
                {
                    // The comparison with Left excluded gates the IsRightDataLoading notification
                    // below, and the one with Right excluded gates IsLeftDataLoading.
                    bool leftSideChanged = _DataLoadingSide.ReturnExcluding(EarSide.Left) != value.ReturnExcluding(EarSide.Left);
                    bool rightSideChanged = _DataLoadingSide.ReturnExcluding(EarSide.Right) != value.ReturnExcluding(EarSide.Right);
                    SetProperty(ref _DataLoadingSide, value);
                    // IsDataLoading and the base loading flags stay true until DataLoadingSide
                    // returns to None.
                    IsDataLoading = _DataLoadingSide != EarSide.None;
                    IsLoading = IsLoadingAsync = IsDataLoading;

                    if (leftSideChanged)
                    {
                        RaisePropertyChanged(nameof(IsRightDataLoading));
                    }

                    if (rightSideChanged)
                    {
                        RaisePropertyChanged(nameof(IsLeftDataLoading));
                    }
                }
            }
        }

        /// <summary>
        /// When set and the page is visible, the UI is blocked when updates are resumed until the page is updated.
        /// Leave it unset in child classes if updating the page should not block the UI. For example:
        /// It is already blocked by other overlays.
        /// </summary>
        protected bool ShouldBlockUIOnResumeUpdates { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// With a null aggregator no pause, resume or domain loading event is ever subscribed.
        /// </summary>
        protected BaseViewModelEx() : this(null, null, null)
        {
        }

        protected BaseViewModelEx(IStringServiceManager stringServiceManager, IEventAggregator eventAggregator) : this(stringServiceManager, null, eventAggregator)
        {
        }

        /// <summary>
        /// Guards _UpdateLevel and the timer's start and stop between the scheduling methods and
        /// the tick handler.
        /// </summary>
        private object _LockObject = new object();
        /// <summary>
        /// Recorded at pause time and read by both SubscribeToEvents and UnsubscribeFromEvents;
        /// when false, neither touches the domain loading events.
        /// </summary>
        private bool _ShouldPauseDomainRefreshEvent = true;

        protected BaseViewModelEx(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator) : base(stringServiceManager, cyvezoDialogService)
        {
            _EventAggregator = eventAggregator;
        }
        #endregion

        #region Initialization

        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                // ConfigureAwait(true) keeps the rest on the caller's context, so the
                // DispatcherTimer below is created on, and bound to, the UI thread's dispatcher.
                await base.InitializeAsync().ConfigureAwait(true);

                _EventAggregator?.GetEvent<PauseViewModelUpdatesEvent>().Subscribe(OnPauseUpdates);
                // A terminated connection resumes updates just as an explicit resume would.
                _EventAggregator?.GetEvent<ConnectionTerminatedEvent>().Subscribe(OnResumeUpdates);

                // Send priority and a 1 ms interval make the tick follow the current work closely,
                // so several ScheduleUpdate calls in one pass share a single DoUpdate.
                _UpdateTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(1.0D)
                };
                _UpdateTimer.Tick += OnUpdateTimer;
            }
        }

        #endregion

        #region Event Handlers

        protected virtual void OnResumeUpdates()
        {
            if (AreUpdatesPaused)
            {
                // Only a visible page that sets ShouldBlockUIOnResumeUpdates publishes true on
                // UIStatusChangedEvent before resubscribing.
                if (IsVisible && ShouldBlockUIOnResumeUpdates)
                {
                    EventAggregator.GetEvent<UIStatusChangedEvent>().Publish(true);
                }

                AreUpdatesPaused = false;
                SubscribeToEvents();
                // Uses the default level uint.MaxValue, so every update area is requested.
                ScheduleUpdate();
            }
        }

        /// <summary>
        /// Suppress updates to the UI.  It unsubscribes from the domain data loading events so the
        /// BaseViewModelEx stops changing the IsDataLoading* properties.
        /// It sets a flag to remember that the UI should resume updates later.
        /// </summary>
        private void OnPauseUpdates(bool shouldPauseDomainRefresh)
        {
            // The flag is stored before unsubscribing, so this unsubscribe and the later
            // SubscribeToEvents both follow this call's choice.
            _ShouldPauseDomainRefreshEvent = shouldPauseDomainRefresh;
            AreUpdatesPaused = true;
            UnsubscribeFromEvents();
        }

        protected virtual void SubscribeToEvents()
        {
            if (_ShouldPauseDomainRefreshEvent && this.EventAggregator != null)
            {
                EventAggregator.GetEvent<DomainDataLoadingEventStarted>().Subscribe(OnDomainRefreshStartedEvent);
                EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Subscribe(OnDomainRefreshCompletedEvent);
            }
        }

        protected virtual void UnsubscribeFromEvents()
        {
            if (_ShouldPauseDomainRefreshEvent && this.EventAggregator != null)
            {
                EventAggregator.GetEvent<DomainDataLoadingEventStarted>().Unsubscribe(OnDomainRefreshStartedEvent);
                EventAggregator.GetEvent<DomainDataLoadingEventCompleted>().Unsubscribe(OnDomainRefreshCompletedEvent);
            }
        }

        private void OnDomainRefreshStartedEvent(EventArgs<EarSide> side)
        {
            // Null event arguments are ignored; otherwise the side is added to the loading set.
            if(side != null)
            {
                DataLoadingSide = DataLoadingSide.GetCombinedSide(side.Value);
            }            
        }

        private void OnDomainRefreshCompletedEvent(EventArgs<EarSide> side)
        {
            if(side != null)
            {
                // Removes only the completed side, so a side still loading keeps IsDataLoading
                // true.
                DataLoadingSide = DataLoadingSide.ReturnExcluding(side.Value);
            }                
        }

        protected override async void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName == nameof(IsVisible))
            {
                if (IsVisible)
                {
                    // A pending level of exactly 32 is replaced by 16 before the update runs;
                    // other values are kept as they are.
                    if (_UpdateLevel == 32u)
                    {
                        _UpdateLevel = 16u;
                    }
                    // Runs what accumulated while hidden, since the tick handler skips hidden
                    // pages and leaves their level pending.
                    await FinishScheduledUpdate();
                }
                else if(_UpdateTimer?.IsEnabled == true)
                {
                    // Hiding stops a pending tick; the level stays in _UpdateLevel until the page
                    // is shown again.
                    _UpdateTimer.Stop();
                }
            }
            if (args.PropertyName == nameof(IsDataLoading) && !_IsDataLoading)
            {
                // Loading end schedules the full default level, since requests made during loading
                // were reset to zero.
                this.ScheduleUpdate();
            }
        }

        protected void ScheduleUpdate(uint level = uint.MaxValue, [CallerMemberName] string caller = "")
        {
            if (UpdateEnabled)
            {
                lock (_LockObject)
                {
                    // While data loads, or for level 0, the pending mask is cleared; otherwise
                    // bits are ORed in, e.g. pending 0b0101 with level 0b0010 gives 0b0111, and
                    // the default uint.MaxValue sets every bit.
                    _UpdateLevel = IsDataLoading == false && level > 0 ? _UpdateLevel | level : 0;
                    // A hidden page only accumulates bits; showing it later runs them through
                    // OnPropertyChanged.
                    if (IsVisible && _UpdateTimer != null)
                    {
                        // Stopping and restarting pushes the tick back by a full interval, so a
                        // burst of calls ends in one DoUpdate.
                        if (_UpdateTimer.IsEnabled)
                        {
                            _UpdateTimer.Stop();
                        }

                        if (_UpdateLevel > 0)
                        {
                            _UpdateTimer.Start();
                        }
                    }
                }
            }
        }

        protected void StopTimer()
        {
            if (_UpdateTimer != null && _UpdateTimer.IsEnabled)
            {
                _UpdateTimer.Stop();
            }
        }

        /// <summary>
        /// Stops the current timer and reevaluates the update level
        /// Can be used for things like which ear is included in the update. 
        /// For example - if we only want to include Left in the update instead of Both.
        /// </summary>
        protected void ScheduleUpdate(EarSide side, [CallerMemberName] string caller = "")
        {
            // Unlike the numeric overload, this one checks neither UpdateEnabled nor IsVisible; a
            // tick on a hidden page just stops the timer and keeps the level.
            lock (_LockObject)
            {
                if (_UpdateTimer?.IsEnabled == true)
                {
                    _UpdateTimer.Stop();
                }

                // The pending level is read as an EarSide, combined with side and stored back as a
                // number; during loading, or for EarSide.None, it is reset to 0 instead.
                _UpdateLevel = IsDataLoading == false && side != EarSide.None ? (uint)side.GetCombinedSide((EarSide)_UpdateLevel) : 0;

                if (_UpdateLevel > 0)
                {
                    _UpdateTimer?.Start();
                }
            }
        }

        private async void OnUpdateTimer(object o, System.EventArgs sender)
        {
            lock (_LockObject)
            {
                // A DispatcherTimer repeats until stopped, so each tick stops it first; for a
                // hidden page the level is left pending.
                _UpdateTimer?.Stop();

                if (!IsVisible)
                {
                    return;
                }
            }

            await FinishScheduledUpdate();
        }

        private async Task FinishScheduledUpdate()
        {
            uint level = 0;
            lock (_LockObject)
            {
                // The mask is taken and cleared under the lock while DoUpdate runs outside it, so
                // requests made during DoUpdate build a new mask for a later run.
                level = _UpdateLevel;
                _UpdateLevel = 0;
            }

            if (level > 0)
            {
                // The logged side is the BaseSideViewModel side, or Both for any other view model.
                CyveZoLogger.Instance.Log($"ScheduledUpdate:: DoUpdate started at {DateTime.Now.ToString("hh:mm:ss.fff tt")} : {this.GetType()}[{(this as BaseSideViewModel)?.Side ?? EarSide.Both}]: level={level} ***");
                await DoUpdate(level);
                CyveZoLogger.Instance.Log($"ScheduledUpdate:: DoUpdate ended at {DateTime.Now.ToString("hh:mm:ss.fff tt")} : {this.GetType()}[{(this as BaseSideViewModel)?.Side ?? EarSide.Both}]: level={level} ***");
            }
        }
        #endregion

        /// <remarks>
        /// This Method is called when a UI update is required by any derived class.
        /// The <paramref name="level"/> include all of the required UpdateAreas levels
        /// in one param.<br/>
        /// The derived class should perform the specified UpdateAreas as needed. <br/>
        /// </remarks>

        protected abstract Task<bool> DoUpdate(uint level);

        #region IDisposable Interface

        public override void Dispose()
        {
            if (_UpdateTimer != null)
            {
                // Detaching Tick and nulling the field make later ScheduleUpdate and StopTimer
                // calls skip the timer through their null checks.
                _UpdateTimer.Tick -= OnUpdateTimer;
                _UpdateTimer.Stop();
                _UpdateTimer = null;
            }

            UnsubscribeFromEvents();
            base.Dispose();
        }
        #endregion
    }
}
