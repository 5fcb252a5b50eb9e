/*
 * Code-behind for a dialog that plays a user-guide video chosen through its DataContext. When the
 * DataContext becomes a UserGuideVideo, the file path is built from the VideoPath app preference
 * combined with the video's title; any other value clears the player and the caption. The close
 * button stops playback before closing, and pressing the mouse on the window lets the user drag
 * it.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;

using CyveZo.Fuse.Config;

namespace CyveZo.Talrelio
{
	public partial class VideoPlayerWin : TalrelioDialogBase
	{
        public VideoPlayerWin()
		{
		    InitializeComponent();
		    Loaded += VideoPlayerWinLoaded;
            DataContextChanged += new DependencyPropertyChangedEventHandler(VideoPlayerWinDataContextChanged);
        }

        #region --============================ Events ============================--
        private void VideoPlayerWinLoaded(object sender, RoutedEventArgs e)
        {
            videoControl.Play();
            videoControl.Stop();
        }

        private void VideoPlayerWinDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UserGuideVideo video = e.NewValue as UserGuideVideo;
            if (video == null)
            {
                this.videoControl.Source = string.Empty;
                this.videoName.Content = null;
                return;
            }

            string videoFilePath = ConfigMan.Instance.GetAppPreference("VideoPath");
            // With no VideoPath configured, the previous source and caption stay as they were.
            if (videoFilePath != null)
            {
                this.videoControl.Source = Path.Combine(videoFilePath, video.VideoTitle);
                this.videoName.Content = video.Name;
            }
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.videoControl.Stop();
            Close();
        }

        private void DragWindow(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        #endregion
    }
}
