using System;
using Prism.Events;
using CyveZo.Fuse2.SoundPlayer.Player;
using CyveZo.Fuse2.SoundPlayer.Player.Support;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.SoundPlayer.ViewModels
{
    /// <summary>
    /// The player the sound player's controls, time and progress act on (their region context):
    /// it opens the sound chosen in its sounds list and keeps the play state, position, selection,
    /// mute and loop of that sound.
    /// </summary>
    public class SoundPlayerViewModel : BaseViewModel
    {
        private readonly IEventAggregator _EventAggregator;

        public SoundsViewModel SoundsViewModel { get; }

        private MediaWrapper _CurrentMedia;
        public MediaWrapper CurrentMedia
        {
            get => _CurrentMedia;
            private set => SetProperty(ref _CurrentMedia, value);
        }

        private PlayerStates _State = PlayerStates.Stopped;
        public PlayerStates State
        {
            get => _State;
            private set => SetProperty(ref _State, value);
        }

        private TimeSpan? _Duration;
        public TimeSpan? Duration
        {
            get => _Duration;
            set => SetProperty(ref _Duration, value);
        }

        private TimeSpan? _Progress;
        public TimeSpan? Progress
        {
            get => _Progress;
            private set => SetProperty(ref _Progress, value);
        }

        /// <summary>
        /// Where playing starts and a stop returns to: the start of the selection, as a share of
        /// the duration.
        /// </summary>
        public TimeSpan CurrentMediaStart => TimeSpan.FromTicks((long)((Duration?.Ticks ?? 0) * SelectionStartPoint));

        private double _SelectionStartPoint;
        public double SelectionStartPoint
        {
            get => _SelectionStartPoint;
            set => SetProperty(ref _SelectionStartPoint, value);
        }

        private double _SelectionEndPoint;
        public double SelectionEndPoint
        {
            get => _SelectionEndPoint;
            set => SetProperty(ref _SelectionEndPoint, value);
        }

        private bool _IsMuted;
        public bool IsMuted
        {
            get => _IsMuted;
            set => SetProperty(ref _IsMuted, value);
        }

        private bool _IsSoundLooped;
        public bool IsSoundLooped
        {
            get => _IsSoundLooped;
            set => SetProperty(ref _IsSoundLooped, value);
        }

        public SoundPlayerViewModel(IEventAggregator eventAggregator, SoundsViewModel soundsViewModel) : base(null, null)
        {
            _EventAggregator = eventAggregator;
            SoundsViewModel = soundsViewModel;
        }

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                _EventAggregator?.GetEvent<MediaChangedEvent>().Subscribe(Open);
                SoundsViewModel?.Initialize();
                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            _EventAggregator?.GetEvent<MediaChangedEvent>().Unsubscribe(Open);
            SoundsViewModel?.Dispose();
            Stop();
            IsInitialized = false;
        }

        /// <summary>
        /// A sound chosen in the list is opened stopped, at its start.
        /// </summary>
        private void Open(MediaWrapper media)
        {
            State = PlayerStates.Stopped;
            CurrentMedia = media;
            Progress = TimeSpan.Zero;
            _EventAggregator?.GetEvent<MediaOpenedEvent>().Publish(media);
        }

        public void PlayPause()
        {
            if (CurrentMedia != null)
            {
                State = State == PlayerStates.Play ? PlayerStates.Paused : PlayerStates.Play;
            }
        }

        public void Stop()
        {
            State = PlayerStates.Stopped;
            Seek(CurrentMediaStart);
        }

        public void Seek(TimeSpan position)
        {
            Progress = position;
        }
    }
}
