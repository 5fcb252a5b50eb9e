/*
 * Holds the bindable state of a media player element: commands for play/pause, stop and close,
 * flags for playing and first-frame display, how the media loads and stretches, its source Uri,
 * and duration and position as seconds in doubles. Every property is a stored field passed through
 * SetProperty with no validator, so nothing here keeps PositionInSeconds within DurationInSeconds
 * or ties IsPlaying to the commands; the code that sets them must keep them consistent.
 */
using System;
using System.Windows.Input;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableMediaElementViewModel : BindableFrameworkElementViewModel, IBindableMediaElementViewModel
    {
        private ICommand _PlayPauseCommand;
        private ICommand _StopCommand;
        private ICommand _CloseCommand;
        private bool _IsPlayFirstFrame;
        private bool _IsPlaying;
        private MediaState _LoadedBehavior;
        private bool _ScrubbingEnabled;
        private Uri _Source;
        private Stretch _Stretch;
        private StretchDirection _StretchDirection;
        /// <summary>
        /// Time is kept as a double count of seconds rather than a TimeSpan, and duration and
        /// position are not checked against each other.
        /// </summary>
        private double _DurationInSeconds;
        private double _PositionInSeconds;

        public ICommand PlayPauseCommand
        {
            get { return _PlayPauseCommand; }
            set { SetProperty(ref _PlayPauseCommand, value); }
        }

        public ICommand StopCommand
        {
            get { return _StopCommand; }
            set { SetProperty(ref _StopCommand, value); }
        }

        public ICommand CloseCommand
        {
            get { return _CloseCommand; }
            set { SetProperty(ref _CloseCommand, value); }
        }

        public bool IsPlayFirstFrame
        {
            get { return _IsPlayFirstFrame; }
            set { SetProperty(ref _IsPlayFirstFrame, value); }
        }

        public bool IsPlaying
        {
            get { return _IsPlaying; }
            set { SetProperty(ref _IsPlaying, value); }
        }

        public MediaState LoadedBehavior
        {
            get { return _LoadedBehavior; }
            set { SetProperty(ref _LoadedBehavior, value); }
        }

        public bool ScrubbingEnabled
        {
            get { return _ScrubbingEnabled; }
            set { SetProperty(ref _ScrubbingEnabled, value); }
        }

        public Uri Source
        {
            get { return _Source; }
            set { SetProperty(ref _Source, value); }
        }

        public Stretch Stretch
        {
            get { return _Stretch; }
            set { SetProperty(ref _Stretch, value); }
        }

        public StretchDirection StretchDirection
        {
            get { return _StretchDirection; }
            set { SetProperty(ref _StretchDirection, value); }
        }

        public double DurationInSeconds
        {
            get { return _DurationInSeconds; }
            set { SetProperty(ref _DurationInSeconds, value); }
        }

        public double PositionInSeconds
        {
            get { return _PositionInSeconds; }
            set { SetProperty(ref _PositionInSeconds, value); }
        }

        /// <summary>
        /// Sets no defaults, so the commands and Source start null, the booleans false, the doubles
        /// 0 and the enums at their zero value.
        /// </summary>
        protected internal BindableMediaElementViewModel() { }
    }
}
