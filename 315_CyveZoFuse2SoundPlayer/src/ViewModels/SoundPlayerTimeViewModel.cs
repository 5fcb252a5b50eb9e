/*
 * Exposes the current sound's duration and playback position as ticks and as DateTime values for
 * display. It follows a SoundPlayerViewModel region context through PropertyChanged, recomputing
 * duration, progress or both when Duration, Progress or CurrentMedia change. It also recomputes
 * both on SoundSelectedEvent. Changing the context moves the handler from the old view model to
 * the new one. Initialize and Dispose add and remove the handler and the event subscription,
 * guarded by IsInitialized.
 */
using Prism.Events;
using CyveZo.Fuse2.SoundPlayer.Player.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using System;
using System.ComponentModel;

namespace CyveZo.Fuse2.SoundPlayer.ViewModels
{
    public class SoundPlayerTimeViewModel : BaseViewModel, IRegionContextAware<SoundPlayerViewModel>
    {
        #region Fields

        private readonly IEventAggregator _EventAggregator;

        #endregion

        #region IRegionContextAware<SoundPlayerViewModel> implementation

        private SoundPlayerViewModel _RegionContext;
        public SoundPlayerViewModel RegionContext
        {
            get => _RegionContext;
            // Unhooks the old context before storing the new one and hooks the new one after, so
            // only the current context triggers updates.
            set
            {
                UnsubscribeFromRegionContextEvents();
                SetProperty(ref _RegionContext, value);
                SubscribeToRegionContextEvents();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Duration as a DateTime built from DurationTicks, so only its time-of-day part carries
        /// meaning; 90 seconds reads as 00:01:30.
        /// </summary>
        private DateTime _DurationDate;
        public DateTime DurationDate
        {
            get => _DurationDate;
            private set => SetProperty(ref _DurationDate, value);
        }

        private DateTime _ProgressDate;
        public DateTime ProgressDate
        {
            get => _ProgressDate;
            private set => SetProperty(ref _ProgressDate, value);
        }

        long _DurationTicks;
        public long DurationTicks
        {
            get => _DurationTicks;
            private set => SetProperty(ref _DurationTicks, value);
        }

        long _ProgressTicks;
        public long ProgressTicks
        {
            get => _ProgressTicks;
            private set => SetProperty(ref _ProgressTicks, value);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Takes no string or dialog service; the region context arrives later through
        /// RegionContext.
        /// </summary>
        public SoundPlayerTimeViewModel(IEventAggregator eventAggregator)
            : base(null, null)
        {
            _EventAggregator = eventAggregator;
        }

        #endregion

        #region BaseViewModel implementation

        public override void Initialize()
        {
            // Repeated calls are ignored until Dispose clears IsInitialized, so the handler and
            // subscription are not added twice.
            if (!IsInitialized)
            {
                SubscribeToRegionContextEvents();
                _EventAggregator?.GetEvent<SoundSelectedEvent>()?.Subscribe(OnSoundSelected);

                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            UnsubscribeFromRegionContextEvents();
            _EventAggregator?.GetEvent<SoundSelectedEvent>()?.Unsubscribe(OnSoundSelected);
            IsInitialized = false;
        }

        #endregion

        #region RegionContext

        private void SubscribeToRegionContextEvents()
        {
            // Removing first keeps a single handler attached even when both the setter and
            // Initialize call this.
            UnsubscribeFromRegionContextEvents();

            if (RegionContext != null)
            {
                RegionContext.PropertyChanged += RegionContext_PropertyChanged;
            }
        }

        private void UnsubscribeFromRegionContextEvents()
        {
            if (RegionContext != null)
            {
                RegionContext.PropertyChanged -= RegionContext_PropertyChanged;
            }
        }

        #endregion   

        #region Event handlers

        private void RegionContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(RegionContext.Duration), StringComparison.Ordinal)) { DurationChanged(); }
            if (e.PropertyName.Equals(nameof(RegionContext.Progress), StringComparison.Ordinal)) { ProgressChanged(); }
            // A new CurrentMedia refreshes both values, the same as a SoundSelectedEvent does.
            if (e.PropertyName.Equals(nameof(RegionContext.CurrentMedia), StringComparison.Ordinal)) { OnSoundSelected(); }
        }

        void OnSoundSelected()
        {
            DurationChanged();
            ProgressChanged();
        }

        void DurationChanged()
        {
            // With no context or no duration the value becomes 1 tick rather than 0; otherwise it
            // takes the TimeSpan's ticks, so 90 seconds gives 900,000,000.
            DurationTicks = (RegionContext == null || !RegionContext.Duration.HasValue) ? 1 : RegionContext.Duration.Value.Ticks;
            DurationDate = new DateTime(DurationTicks);
        }

        void ProgressChanged()
        {
            // With no context or no progress the position is 0 ticks; 2.5 seconds gives 25,000,000
            // ticks and a ProgressDate reading 00:00:02.5.
            ProgressTicks = (RegionContext == null || !RegionContext.Progress.HasValue) ? 0 : RegionContext.Progress.Value.Ticks;
            ProgressDate = new DateTime(ProgressTicks);
        }

        #endregion
    }
}
