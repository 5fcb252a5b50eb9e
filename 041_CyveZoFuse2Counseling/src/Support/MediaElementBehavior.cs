/*
 * Attaches to a WPF MediaElement to show its first frame and then drive bindable progress values.
 * When media opens, it copies the duration, mute state, audio presence and volume into dependency
 * properties. It plays for 800 ms and pauses so a frame is visible. It then polls every 100 ms to
 * update Position and an mm:ss/mm:ss TimeDetails string until the media ends or cleanup runs. The
 * _MediaIsNotEnded flag is shared by the polling loop, MediaEnded and CleanUp, and clearing it
 * stops the loop after its current delay.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace CyveZo.Fuse2.Counseling.Support
{
    public class MediaElementBehavior : Behavior<MediaElement>
    {
        /// <summary>
        /// Milliseconds of playback before the pause that leaves the first frame on screen.
        /// </summary>
        private const int FIRSTFRAMEINTERVAL = 800;
        private const int NORMALINTERVAL = 100;
        /// <summary>
        /// Mode codes for TaskTimer: 0 runs the polling loop, 1 runs the one-shot first-frame
        /// pause.
        /// </summary>
        private const int START_PLAYING = 0;
        private const int PAUSE_PLAYING = 1;

        public static readonly DependencyProperty MediaDurationProperty =
            DependencyProperty.Register("MediaDuration", typeof(Duration), typeof(MediaElementBehavior));
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(double), typeof(MediaElementBehavior));
        public static readonly DependencyProperty TimeDetailsProperty =
           DependencyProperty.Register("TimeDetails", typeof(string), typeof(MediaElementBehavior));
        public static readonly DependencyProperty MuteBtnVisibilityProperty =
           DependencyProperty.Register("MuteBtnVisibility", typeof(bool), typeof(MediaElementBehavior));
        public static readonly DependencyProperty VolumeSliderBtnVisibilityProperty =
           DependencyProperty.Register("VolumeSliderBtnVisibility", typeof(bool), typeof(MediaElementBehavior));
        public static readonly DependencyProperty MediaIsMuteProperty =
           DependencyProperty.Register("MediaIsMute", typeof(bool), typeof(MediaElementBehavior));
        public static readonly DependencyProperty MediaVolumeProperty =
           DependencyProperty.Register("MediaVolume", typeof(double), typeof(MediaElementBehavior));
        public Duration MediaDuration
        {
            get { return (Duration)GetValue(MediaDurationProperty); }
            set { SetValue(MediaDurationProperty, value); }
        }

        public double Position
        {
            get { return (double)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public string TimeDetails
        {
            get { return (string)GetValue(TimeDetailsProperty); }
            set { SetValue(TimeDetailsProperty, value); }
        }

        public bool MuteBtnVisibility
        {
            get { return (bool)GetValue(MuteBtnVisibilityProperty); }
            set { SetValue(MuteBtnVisibilityProperty, value); }
        }

        public bool VolumeSliderBtnVisibility
        {
            get { return (bool)GetValue(VolumeSliderBtnVisibilityProperty); }
            set { SetValue(VolumeSliderBtnVisibilityProperty, value); }
        }

        public bool MediaIsMute
        {
            get { return (bool)GetValue(MediaIsMuteProperty); }
            set { SetValue(MediaIsMuteProperty, value); }
        }

        public double MediaVolume
        {
            get { return (double)GetValue(MediaVolumeProperty); }
            set { SetValue(MediaVolumeProperty, value); }
        }
        /// <summary>
        /// Set just before the first-frame play; TaskTimer pauses only while it is still true, then
        /// clears it.
        /// </summary>
        private bool _IsPlayingFirstFrame;
        /// <summary>
        /// Keeps the polling loop running; cleared by MediaEnded and CleanUp.
        /// </summary>
        private bool _MediaIsNotEnded;
        private bool _IsCleanup;

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Loaded += AssociatedObject_Loaded;
            AssociatedObject.Unloaded += AssociatedObject_Unloaded;
            AssociatedObject.MediaOpened += AssociatedObject_MediaOpened;
            AssociatedObject.MediaEnded += AssociatedObject_MediaEnded;
        }

        private void AssociatedObject_MediaEnded(object sender, RoutedEventArgs e)
        {
            // The final time text is written here, because the loop may exit before it makes
            // another update.
            ShowMediaTime();
            _MediaIsNotEnded = false;
        }

        private async void AssociatedObject_MediaOpened(object sender, RoutedEventArgs e)
        {
            MediaDuration = AssociatedObject.NaturalDuration;
            MediaIsMute = AssociatedObject.IsMuted;
            MuteBtnVisibility = AssociatedObject.HasAudio;
            VolumeSliderBtnVisibility = AssociatedObject.HasAudio;
            MediaVolume = AssociatedObject.Volume;

            _IsPlayingFirstFrame = true;
            // Play is queued on the dispatcher and awaited, so playback has begun before the 800
            // ms first-frame timer starts.
            await Dispatcher.BeginInvoke(new Action(() => { AssociatedObject.Play(); }));
            await TaskTimer(FIRSTFRAMEINTERVAL, PAUSE_PLAYING).ConfigureAwait(true);

            // If cleanup ran during the first-frame wait, polling is not started; setting the flag
            // to true unconditionally would leave a loop nothing stops.
            _MediaIsNotEnded = !_IsCleanup;
            // The handler stays suspended here for the whole polling period, until the flag is
            // cleared.
            await TaskTimer(NORMALINTERVAL, START_PLAYING).ConfigureAwait(true);
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Pauses the element as soon as it loads; playback next starts in the MediaOpened
            // sequence.
            AssociatedObject.Pause();
        }

        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            CleanUp();
        }

        protected override void OnDetaching()
        {
            CleanUp();
            base.OnDetaching();
        }

        private void CleanUp()
        {
            // The guard makes an Unloaded followed by OnDetaching unhook the handlers only once.
            if (!_IsCleanup)
            {
                _IsCleanup = true;
                _MediaIsNotEnded = false;
                AssociatedObject.Loaded -= AssociatedObject_Loaded;
                AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
                AssociatedObject.MediaOpened -= AssociatedObject_MediaOpened;
                AssociatedObject.MediaEnded -= AssociatedObject_MediaEnded;
            }
        }

        private void ShowMediaTime()
        {
            var myPositionMinute = AssociatedObject.Position.Minutes.ToString("D2");
            var myPositionSecond = AssociatedObject.Position.Seconds.ToString("D2");
            // Minutes and Seconds are TimeSpan components, so an hour or more is dropped: 1:05:30
            // shows as 05:30. A duration without a TimeSpan shows 00:00.
            var myMediaMinute = MediaDuration.HasTimeSpan ? MediaDuration.TimeSpan.Minutes.ToString("D2") : "00";
            var myMediaSecond = MediaDuration.HasTimeSpan ? MediaDuration.TimeSpan.Seconds.ToString("D2") : "00";

            TimeDetails = string.Format("{0}:{1}/{2}:{3}", myPositionMinute, myPositionSecond, myMediaMinute, myMediaSecond);
        }

        private async Task TaskTimer(int interval, int task)
        {
            switch (task)
            {
                //playing
                case 0:
                    // The flag is checked before each delay, so one more update can run after it
                    // is cleared mid-delay.
                    while (_MediaIsNotEnded)
                    {
                        await Task.Delay(interval).ConfigureAwait(true);
                        Position = AssociatedObject.Position.TotalSeconds;
                        ShowMediaTime();
                    }
                    break;
                //first frame playing
                case 1:
                    await Task.Delay(interval).ConfigureAwait(true);
                    if (_IsPlayingFirstFrame)
                    {
                        AssociatedObject.Pause();
                        _IsPlayingFirstFrame = false;
                    }
                    break;
            }
        }
    }
}
