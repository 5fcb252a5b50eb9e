/*
 * Drives the progress display for the sound player, reacting to a SoundPlayerViewModel received as
 * region context and to application-wide events. Initialize subscribes to the media-opened, player
 * opened/closed and access-changed events, hooks the context's PropertyChanged and zeroes
 * progress. Dispose reverses every subscription and clears IsInitialized, so a later Initialize
 * subscribes again. When the context's Progress changes, the base class's ProgressUpdated
 * refreshes the display. When new media opens, the player seeks to its start and the bar width is
 * recomputed.
 */
using Prism.Events;
using CyveZo.Fuse2.SoundPlayer.Player;
using CyveZo.Fuse2.SoundPlayer.Player.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using System;
using System.ComponentModel;

namespace CyveZo.Fuse2.SoundPlayer.ViewModels
{
    public class SoundPlayerProgressViewModel : ProgressBaseViewModel
    {
        #region Properties

        /// <summary>
        /// Starts true, so bound controls are enabled until a
        /// NavigationAndControlsAccessChangedEvent says otherwise.
        /// </summary>
        bool _IsEnabled = true;
        public bool IsEnabled
        {
            get => _IsEnabled;
            set => SetProperty(ref _IsEnabled, value);
        }

        #endregion

        #region Constructors

        public SoundPlayerProgressViewModel() : this(null, null) { }

        public SoundPlayerProgressViewModel(IStringServiceManager stringService,
                                            IEventAggregator eventAggregator) : base(stringService, eventAggregator)
        { }

        #endregion

        #region BaseViewModel implementation

        public override void Initialize()
        {
            base.Initialize();

            // The subscriptions below run only while IsInitialized is false, which Dispose resets
            // at the end.
            if (!IsInitialized)
            {
                if (EventAggregator != null)
                {
                    EventAggregator.GetEvent<MediaOpenedEvent>().Subscribe(OnMediaOpened);
                    EventAggregator.GetEvent<SoundPlayerClosedEvent>().Subscribe(OnPlayerClosed);
                    // Both the opened and the closed event feed OnPlayerClosed. That handler
                    // resets progress only when the payload is true, which is what the dialog
                    // publishes on opening.
                    EventAggregator.GetEvent<SoundPlayerOpenedEvent>().Subscribe(OnPlayerClosed);
                    EventAggregator.GetEvent<NavigationAndControlsAccessChangedEvent>().Subscribe(OnNavigationAndControlsAccessChanged);
                }

                SubscribeToRegionContextEvents();
                ResetProgress();
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            UnsubscribeFromRegionContextEvents();

            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<MediaOpenedEvent>().Unsubscribe(OnMediaOpened);
                EventAggregator.GetEvent<SoundPlayerClosedEvent>().Unsubscribe(OnPlayerClosed);
                EventAggregator.GetEvent<SoundPlayerOpenedEvent>().Unsubscribe(OnPlayerClosed);
                EventAggregator.GetEvent<NavigationAndControlsAccessChangedEvent>().Unsubscribe(OnNavigationAndControlsAccessChanged);

            }

            ResetProgress();
            IsInitialized = false;
        }

        #endregion

        #region RegionContext

        /// <summary>
        /// Detaches from the old context before the base class swaps it, so the old view model no
        /// longer drives this bar.
        /// </summary>
        protected override void OnRegionContextChanging()
        {
            base.OnRegionContextChanging();
            UnsubscribeFromRegionContextEvents();
        }


        protected override void OnRegionContextChanged()
        {
            base.OnRegionContextChanged();
            // Hooks the new context, then clears its selection range by setting both start and end
            // points to 0.0.
            SubscribeToRegionContextEvents();

            if(RegionContext!= null)
            {
                RegionContext.SelectionStartPoint = 0.0;
                RegionContext.SelectionEndPoint = 0.0;
            }
        }

        private void SubscribeToRegionContextEvents()
        {
            // Removing first makes this repeatable: calling it twice still leaves one handler
            // attached.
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
            // Ordinal comparison against the name of Progress; every other property change is
            // ignored.
            if (e.PropertyName.Equals(nameof(SoundPlayerViewModel.Progress), StringComparison.Ordinal))
            {
                ProgressUpdated();
            }
        }

        private void ResetProgress()
        {
            // Set both progress and width to 0. If this is not done, a StackOverflow exception is thrown in bound converter.
            FFTProgress = 0.0;
            FFTProgressWidth = 0.0;
        }

        void OnPlayerClosed(bool isClosedOrOpened)
        {
            if (isClosedOrOpened)
                ResetProgress();
        }

        /// <summary>
        /// On new media, seeks the player to CurrentMediaStart and sets SinusoidStart to 0, so the
        /// width equals FFTProgress itself; for example, an FFTProgress of 0.4 gives an
        /// FFTProgressWidth of 0.4.
        /// </summary>
        void OnMediaOpened(MediaWrapper obj)
        {
            if (RegionContext != null)
            {
                RegionContext.Seek(RegionContext.CurrentMediaStart);
                SinusoidStart = 0.0;
                FFTProgressWidth = FFTProgress - SinusoidStart;
            }
        }

        void OnNavigationAndControlsAccessChanged(bool access)
        {
            IsEnabled = access;
        }


        #endregion
    }
}
