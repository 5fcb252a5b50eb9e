/*
 * Plays an education video in a MediaElement and reports its progress to the view model, drawing
 * the canvas overlay and sub-navigation clip area from the displayed image. A DispatcherTimer,
 * built lazily on first play, adds up elapsed time on each tick and writes the "mm:ss/mm:ss" text
 * and a 0–100 progress value. The stop button, the end of the media, either selection change and
 * unloading all go through StopVideo, which also clears the accumulated time. After load and after
 * each sub selection, UpdateClipping measures the shown image and passes its rectangle and scale
 * to the view model.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.Counseling.ViewModels;
using CyveZo.Fuse2.Counseling.Models;
using CyveZo.Fuse3.Dialogs.WPF;

namespace CyveZo.Fuse2.Counseling.Views
{
    /// <summary>
    /// Interaction logic for PatientEducationDialog.xaml
    /// </summary>
    public partial class PatientEducationDialog : DialogContentControl
    {
        #region Fields

        /// <summary>
        /// Null until the first play calls InitializeTimer; _IsInitialized records that it and its
        /// Tick handler exist.
        /// </summary>
        private DispatcherTimer _EarTourTimer;
        private DateTime _ElapsedTime;
        private bool _IsInitialized;
        /// <summary>
        /// Running total that the timer adds to on each tick; StopVideo sets it to zero, PauseVideo
        /// keeps it so resuming continues counting.
        /// </summary>
        private double _TotalMilliSeconds;
        private double _IntervalInMilliseconds;

        #endregion

        #region Properties

        public PatientEducationDialogViewModel ViewModel { get; private set; }

        #endregion

        #region Constructor

        public PatientEducationDialog(PatientEducationDialogViewModel viewModel)
        {
            // DataContext must be set first because InitializeViewModel reads the view model back
            // from it.
            DataContext = viewModel;
            InitializeViewModel();
            InitializeComponent();
        }

        #endregion

        #region Methods

        [SuppressMessage(
            "Microsoft.Performance",
            "CA1823:AvoidUnusedPrivateFields",
            MessageId = nameof(_IsInitialized),
            Justification = "Is used in the Custom Events.")]
        private void InitializeViewModel()
        {
            ViewModel = DataContext as PatientEducationDialogViewModel;
            ViewModel.ProgressBarPosition = 0;
            // Every argument is zero, so the text starts as "00:00/00:00".
            ViewModel.TotalElapsedTime = $"{0:D2}:{0:D2}/{0:D2}:{0:D2}";
        }

        private void InitializeTimer()
        {
            // Guard so that only one timer and one Tick subscription are created.
            if (!_IsInitialized)
            {
                if (EducationVideoElement.NaturalDuration.HasTimeSpan)
                {
                    // Ticks equal TotalMinutes times 600,000,000, so the ratio is 600 ms for any
                    // nonzero length; for example, a 2-minute video gives 1,200,000,000 /
                    // 2,000,000 = 600.
                    _IntervalInMilliseconds = EducationVideoElement.NaturalDuration.TimeSpan.Ticks /
                                              (EducationVideoElement.NaturalDuration.TimeSpan.TotalMinutes * 1000000);
                }
                else
                {
                    // Used when the media length is not known yet.
                    _IntervalInMilliseconds = 500;
                }

                _EarTourTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 0, 0, (int)_IntervalInMilliseconds) };
                _EarTourTimer.Tick += EarTourTimerTick;
                _IsInitialized = true;
            }
        }

        private void EarTourTimerTick(object sender, EventArgs e)
        {
            // Each tick adds the interval plus 20 ms, so with a 600 ms interval ten ticks give
            // 6,200 ms, shown as "00:06"; hours are dropped from the text.
            _ElapsedTime = new DateTime().AddMilliseconds(_TotalMilliSeconds += _IntervalInMilliseconds + 20);
            TimeSpan totalDuration = EducationVideoElement.NaturalDuration.HasTimeSpan ? EducationVideoElement.NaturalDuration.TimeSpan : TimeSpan.Zero;
            ViewModel.TotalElapsedTime = $"{_ElapsedTime.TimeOfDay.Minutes:D2}:{_ElapsedTime.TimeOfDay.Seconds:D2}/{totalDuration.Minutes:D2}:{totalDuration.Seconds:D2}";
            // Progress comes from the player's real position rather than the tick count: 30 s into
            // a 120 s video gives 25.
            ViewModel.ProgressBarPosition = totalDuration > TimeSpan.Zero ? EducationVideoElement.Position.TotalMilliseconds * 100 / totalDuration.TotalMilliseconds : 0;
        }

        private void PlayPauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.IsPlaying)
            {
                PauseVideo();
            }
            else
            {
                PlayVideo();
            }
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            StopVideo();
        }

        private void EducationVideoElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            StopVideo();
            // StopVideo clears the running total but not _ElapsedTime, so the text keeps the last
            // ticked reading beside the full length.
            ViewModel.TotalElapsedTime = $"{_ElapsedTime.TimeOfDay.Minutes:D2}:{_ElapsedTime.TimeOfDay.Seconds:D2}/{EducationVideoElement.NaturalDuration.TimeSpan.Minutes:D2}:{EducationVideoElement.NaturalDuration.TimeSpan.Seconds:D2}";
        }
        
        private void PatientEducationDialog_ActuallyLoaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
            {
                throw new Exception("Patient Education View Model Not Found.");
            }

            ViewModel.DrawingCanvas = new EducationCanvasService(AssetDrawingCanvas);

            // Queued at ContextIdle so that layout has run and the image has its rendered size
            // before it is measured.
            Dispatcher.BeginInvoke(new Action(UpdateClipping), DispatcherPriority.ContextIdle, null);
        }

        private void PatientEducationDialog_ActuallyUnloaded(object sender, RoutedEventArgs e)
        {
            StopVideo();
            // The timer and its handler exist only after a first play.
            if (_IsInitialized)
            {
                _EarTourTimer.Tick -= EarTourTimerTick;
                EducationVideoElement.Source = null;
            }
        }

        private void Main_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            StopVideo();
            ViewModel.UpdateMain();
        }

        private void Sub_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            StopVideo();
            ViewModel.UpdateSub();
            // A new sub selection changes the displayed image, so the clip area is measured again.
            UpdateClipping();
        }

        private void StopVideo()
        {
            // Null-conditional because the timer is absent until the first play.
            _EarTourTimer?.Stop();
            EducationVideoElement?.Stop();
            ViewModel.IsPlaying = false;
            ViewModel.ProgressBarPosition = 0;
            _TotalMilliSeconds = 0;
        }

        private void PlayVideo()
        {
            if (EducationVideoElement != null)
            {
                if (!_IsInitialized)
                {
                    InitializeTimer();
                }
                _EarTourTimer?.Start();
                EducationVideoElement.Play();
                ViewModel.IsPlaying = true;
            }
        }

        private void PauseVideo()
        {
            _EarTourTimer?.Stop();
            if (EducationVideoElement != null && EducationVideoElement.CanPause)
            {
                EducationVideoElement.Pause();
                ViewModel.IsPlaying = false;
            }
        }

        private void UpdateClipping()
        {
            if (ViewModel == null)
            {
                return;
            }

            // Locates the element named PART_DisplayedAsset, then the Image inside it; the
            // position is taken relative to its nearest Grid ancestor.
            FrameworkElement presentedAsset = VisualTreeHelpers.FindChild<FrameworkElement>(this, "PART_DisplayedAsset");
            Image image = VisualTreeHelpers.FindChild<Image>(presentedAsset);
            if (image != null)
            {
                Grid parent = VisualTreeHelpers.FindAncestor<Grid>(presentedAsset);
                Point location = image.TranslatePoint(new Point(0, 0), parent);
                // Rendered size over source size: an image drawn 800 wide from a 400-wide source
                // gives scaleX 2; with no source the divisor is 1.
                double scaleX = image.ActualWidth / (image.Source?.Width ?? 1);
                double scaleY = image.ActualHeight / (image.Source?.Height ?? 1);
                ViewModel.UpdateSubNavigationClipArea(
                    new Rect(location, new Size(image.ActualWidth, image.ActualHeight)),
                    scaleX,
                    scaleY);
            }
        }
        #endregion
    }
}
