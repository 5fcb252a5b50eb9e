/*
 * Extends the WPF MediaElement so that playback rewinds to the start when the media ends while
 * IsLooping is true. The element also hides itself when the media ends if IsCollapsedOnEnded is
 * set, and whenever the media fails. The media handlers are attached in the Loaded handler and
 * removed in the Unloaded handler, so they are active only while the element is loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.Support
{
    public class LoopingMediaPlayer : MediaElement
    {
        #region method members

        private void UpdateIsLooping()
        {
            if (IsLooping)
            { // start if - IsLooping.
                // TimeSpan.Compare returns -1 when NaturalDuration is shorter than the current
                // Position, and only then is the position rewound to zero.
                if (TimeSpan.Compare(NaturalDuration.TimeSpan, Position) == -1)
                {
                    Position = TimeSpan.Zero;
                }
            } // end if - IsLooping.
        }

        #endregion method members

        #region properties

        /// <summary>
        /// Looping is on by default, so a player declared without this property restarts at the end
        /// of its media.
        /// </summary>
        public static readonly DependencyProperty IsLoopingProperty =
            DependencyProperty.Register("IsLooping", typeof(bool), typeof(LoopingMediaPlayer), new PropertyMetadata(true));

        public bool IsLooping
        {
            get { return (bool) GetValue(IsLoopingProperty); }
            set { SetValue(IsLoopingProperty, value); }
        }

        private static void OnSelectedConfigurationIndexChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is LoopingMediaPlayer)
            {
                ((LoopingMediaPlayer) d).UpdateIsLooping();
            }
        }

        /// <summary>
        /// Off by default, so an ended player stays visible unless this is set.
        /// </summary>
        public static readonly DependencyProperty IsCollapsedOnEndedProperty =
            DependencyProperty.Register("IsCollapsedOnEnded", typeof(bool), typeof(LoopingMediaPlayer), new PropertyMetadata(false));

        public bool IsCollapsedOnEnded
        {
            get { return (bool) GetValue(IsCollapsedOnEndedProperty); }
            set { SetValue(IsCollapsedOnEndedProperty, value); }
        }

        #endregion properties

        #region constructors

        public LoopingMediaPlayer()
        {
            Loaded += LoopingMediaPlayer_Loaded;
        }

        #endregion constructors

        #region events

        private void LoopingMediaPlayer_Loaded(object sender, RoutedEventArgs e)
        { // Start method - LoopingMediaPlayer_Loaded.
            // Loaded is detached here and reattached on Unloaded, so the element loops and
            // collapses again each time it is loaded.
            Loaded -= LoopingMediaPlayer_Loaded;
            Unloaded += LoopingMediaPlayer_Unloaded;

            // These are added only on Loaded, so a player that has never been loaded ignores end
            // and failure events.
            MediaEnded += LoopingMediaPlayer_MediaEnded;
            MediaFailed += LoopingMediaPlayer_MediaFailed;
        } // End method - LoopingMediaPlayer_Loaded.

        private void LoopingMediaPlayer_MediaEnded(object sender, RoutedEventArgs e)
        { // Start method - LoopingMediaPlayer_MediaEnded.
            if (IsLooping)
            {
                Position = TimeSpan.Zero;
            }
            // This check is separate from the looping one, so with both flags set the player
            // rewinds and is still collapsed.
            if (IsCollapsedOnEnded)
            {
                Visibility = Visibility.Collapsed;
            }
        } // End method - LoopingMediaPlayer_MediaEnded.

        private void LoopingMediaPlayer_Unloaded(object sender, RoutedEventArgs e)
        { // Start method - LoopingMediaPlayer_Unloaded.
            // Each Loaded adds these handlers again, so removing them here keeps a reloaded
            // element from running each handler twice.
            MediaEnded -= LoopingMediaPlayer_MediaEnded;
            MediaFailed -= LoopingMediaPlayer_MediaFailed;
            Unloaded -= LoopingMediaPlayer_Unloaded;
            Loaded += LoopingMediaPlayer_Loaded;
        } // End method - LoopingMediaPlayer_Unloaded.

        private void LoopingMediaPlayer_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        { // Start method - LoopingMediaPlayer_MediaFailed.
            // A failure collapses the player whatever IsCollapsedOnEnded says.
            Visibility = Visibility.Collapsed;
        } // End method - LoopingMediaPlayer_MediaFailed.

        #endregion events
    }
}
