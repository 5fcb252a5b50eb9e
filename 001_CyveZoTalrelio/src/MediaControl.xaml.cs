/*
 * A WPF user control that plays sounds through a PlayerModel, draws playback progress and a
 * mouse-drawn time selection over a waveform canvas, and lists sounds in a sortable grid. It has a
 * compact and a full view. Switching from compact to full can open a modal dialog that holds a
 * second MediaControl sharing the same PlayerModel; when that dialog closes, its selection is
 * copied back and the second control is disposed. The control listens to
 * PlayerModel.PropertyChanged and re-raises its own PropertyChanged for the computed time and
 * progress properties, and it listens to WinSession for language and program changes. Dispose
 * detaches from WinSession, disposes child windows, and disposes the model only when this control
 * created it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.CustomControls;

using CyveZo.Fuse.UI.Support;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Interaction logic for MediaControl.xaml
    /// </summary>
    public partial class MediaControl : UserControl, INotifyPropertyChanged, System.IDisposable
    {
        /// <summary>
        /// Header text that marks the favorites (star) column. Header content is compared to it
        /// through ToString() when sorting, resizing and choosing the sort id.
        /// </summary>
        public const string FavoritesTitle = "*";
        /// <summary>
        /// Widths given to the first grid column by ResetRecomendedColumnWidth: 30 when the
        /// recommend filter is available, and 0 to hide the column.
        /// </summary>
        public const double nonZeroWidth = 30.0;
        public const double zeroWidth = 0.0;
        /// <summary>
        /// ChangeViewMode parses these from a sender's Tag with Enum.Parse, so each Tag must hold a
        /// member name or its numeric value.
        /// </summary>
        public enum ViewModes
        {
            Compact = 0,
            Full = 1
        }
        /// <summary>
        /// String ids that InitializeControl registers with WinSession under the key
        /// "MediaControl". OnLoaded reads the "SoundTitle" entry back to pick the default sort
        /// column.
        /// </summary>
        public static class LocalStrings
        {
            public const string RecommendedSoundTitle = "3287";
            public const string SoundTitle = "3288";
            public const string FrequencyTitle = "1263";
            public const string VolumeTitle = "1538";
            public const string SortViewTitle = "3289";
            public const string CategoryViewTitle = "3290";
            public const string SelectSoundTitle = "3301";
            public const string SpeakerCalibration = "3266";
        }

        #region Fields 

        /// <summary>
        /// Set only by RefreshRecomendedFilter. It gates ExecuteCheckBoxClick and decides whether
        /// the first grid column is shown.
        /// </summary>
        public static readonly DependencyProperty IsRecommendFilterAvailableProperty =
            DependencyProperty.Register("IsRecommendFilterAvailable", typeof(bool), typeof(MediaControl),
                new UIPropertyMetadata(false));

        /// <summary>
        /// True only when the filter is available and the model is already filtered by
        /// recommendation.
        /// </summary>
        public static readonly DependencyProperty IsRecommendFilterCheckedProperty =
            DependencyProperty.Register("IsRecommendFilterChecked", typeof(bool), typeof(MediaControl), 
                new UIPropertyMetadata(false));

        /// <summary>
        /// On each non-null assignment, the callback subscribes this control to the model's
        /// PropertyChanged, so derived properties refresh.
        /// </summary>
        public static DependencyProperty PlayerModelProperty =
            DependencyProperty.Register("PlayerModel", typeof(PlayerModel), typeof(MediaControl),
                new PropertyMetadata(OnPlayerModelChanged));

        /// <summary>
        /// Defaults to Compact. The callback rewires the header drag and Loaded handlers and raises
        /// the visibility notifications.
        /// </summary>
        public static DependencyProperty ViewModeProperty =
            DependencyProperty.Register("ViewMode", typeof(ViewModes), typeof(MediaControl),
                new PropertyMetadata(ViewModes.Compact, OnViewModePropertyChanged));

        #endregion Fields

        #region Properties

        /// <summary>
        /// Holds the last clicked header, the sort id and the direction across clicks. The same
        /// instance is passed to PlayerModel.Sort after every change.
        /// </summary>
        AlphabeticSorter _Sorter = new AlphabeticSorter();
        /// <summary>
        /// Modal dialog hosting the full-view copy of this control. CleanUpFullViewWindow disposes
        /// any previous one before a new one is made.
        /// </summary>
        TalrelioDialogBase _FullViewWindow = null;
        TalrelioDialogBase _SpeakerWindow = null;
        /// <summary>
        /// True from mouse-down on the timeline until mouse-up. It keeps OnTimelineSelectionStart
        /// from adding the MouseMove handler twice.
        /// </summary>
        bool _IsSelecting = false;

        /// <summary>
        /// _MediaOpenedStart is the position where we want audio to start playing when media is finished opening
        /// </summary>
        int _MediaOpenedStart = 0;
        /// <summary>
        /// Taken from the ConfigMan singleton in both constructors. The default constructor hands
        /// it to the PlayerModel it creates, and the speaker dialog uses it for its title.
        /// </summary>
        readonly CyveZo.Fuse.Library.StringService.IStringServiceManager _StringServiceManager;
        /// <summary>
        /// Canvas x coordinate, in pixels, where the current selection begins. FFTProgressWidth
        /// subtracts it from FFTProgress.
        /// </summary>
        double _sinusoidStart = 0;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// True only when the default constructor created the model. Dispose then disposes it, so a
        /// model passed in from outside, such as the shared one in the popup, is left alive.
        /// </summary>
        bool _isNewModel;        

        public bool IsRecommendFilterAvailable
        {
            get { return (bool) GetValue(IsRecommendFilterAvailableProperty); }
            set { SetValue(IsRecommendFilterAvailableProperty, value); }
        }

        public bool IsRecommendFilterChecked
        {
            get { return (bool) GetValue(IsRecommendFilterCheckedProperty); }
            set { SetValue(IsRecommendFilterCheckedProperty, value); }
        }

        public PlayerModel PlayerModel
        {
            get { return GetValue(PlayerModelProperty) as PlayerModel; }
            set { SetValue(PlayerModelProperty, value); }
        }

        /// <summary>
        /// Returns early when the new value is null; otherwise it attaches the model listener
        /// through TogglePlayerModelListeners.
        /// </summary>
        static void OnPlayerModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaControl mc = d as MediaControl;
            if (mc.PlayerModel == null)
            {
                return;
            }

            mc?.TogglePlayerModelListeners(true);
        }

        public ViewModes ViewMode
        {
            get { return (ViewModes)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        /// <summary>
        /// Both handlers are removed first, so compact mode ends with no drag and no Loaded
        /// handler. Full mode adds them back, and removing before adding keeps them from stacking.
        /// FullModeVisibility and CompactModeVisibility are plain properties computed from
        /// ViewMode, so their change has to be raised here by hand.
        /// </summary>
        static void OnViewModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            MediaControl mc = d as MediaControl;
            if (mc != null)
            {
                mc.HeaderPanel.MouseLeftButtonDown -= mc.OnPopupWindowDrag;
                mc.Loaded -= mc.OnLoaded;

                if (mc.ViewMode == ViewModes.Full)
                {
                    mc.HeaderPanel.MouseLeftButtonDown -= mc.OnPopupWindowDrag;
                    mc.HeaderPanel.MouseLeftButtonDown += mc.OnPopupWindowDrag;
                    mc.Loaded -= mc.OnLoaded;
                    mc.Loaded += mc.OnLoaded;
                }

                mc.NotifyChange("FullModeVisibility");
                mc.NotifyChange("CompactModeVisibility");
            }
        }

        #region MainViewModel
        #region Commands

        /// <summary>
        /// Built in InitializeControl and bound to the recommend filter checkbox. It runs
        /// ExecuteCheckBoxClick with the checkbox state as its parameter.
        /// </summary>
        public DelegateCommand CheckBoxClick { get; private set; }
        #endregion Commands

        #region Get/Set Properties
        /// <summary>
        /// Current Duration in time of day format. TimeSpan is not supported just yet in .Net 3.0
        /// </summary>
        public DateTime DurationDate
        {
            get
            {
                // The TimeSpan's ticks become a DateTime so a binding can format it as a time of
                // day; for example, 90 seconds shows as 00:01:30. With no duration, it becomes
                // midnight of DateTime.MinValue.
                DateTime value = new DateTime(PlayerModel.Duration.HasValue ? PlayerModel.Duration.Value.Ticks : 0);
                return value;
            }
        }


        /// <summary>
        /// Current Progress in time of day format. TimeSpan is not supported just yet in .Net 3.0
        /// </summary>
        public DateTime ProgressDate
        {
            get
            {
                DateTime value = new DateTime(PlayerModel.Progress.HasValue ? PlayerModel.Progress.Value.Ticks : 0);
                return value;
            }
        }

        /// <summary>
        /// Current Duration in ms
        /// </summary>
        public double Duration
        {
            // Returns 1 rather than 0 when no duration is known, so this maximum stays positive.
            get { return PlayerModel.Duration.HasValue == false ? 1 : PlayerModel.Duration.Value.TotalMilliseconds; }
        }

        /// <summary>
        /// Current Progress in ms
        /// </summary>
        public double Progress
        {
            get { return PlayerModel.Progress.HasValue == false ? 0 : PlayerModel.Progress.Value.TotalMilliseconds; }
            // The value is in milliseconds and is rounded to a whole millisecond before seeking;
            // for example, 1234.6 seeks to 1235 ms.
            set { this.PlayerModel.Seek(new TimeSpan(0, 0, 0, 0, (int)Math.Round(value))); }
        }

        public double FFTProgress
        {
            get
            {
                // Maps the playback fraction onto canvas pixels. For example, 30 s played of 120 s
                // on a 400 px canvas gives 0.25 × 400 = 100. The result is 0 if either duration or
                // progress is unknown.
                double maxValue = SinusoidCanvas.ActualWidth;
                double ratio = 0;

                if (PlayerModel.Duration.HasValue)
                {
                    if (PlayerModel.Progress.HasValue)
                    {
                        ratio = PlayerModel.Progress.Value.TotalMilliseconds / PlayerModel.Duration.Value.TotalMilliseconds;
                    }
                }

                return ratio * maxValue;
            }
        }

        public double FFTProgressWidth
        {
            get
            {
                // Pixel distance from the selection start to the playhead; for example, a playhead
                // at 100 with a start at 60 gives 40.
                return FFTProgress - SinusoidStart;
            }
        }

        public double SinusoidStart
        {
            get { return _sinusoidStart; }
            set
            {
                // Raises only SinusoidStart. Callers that also need FFTProgressWidth redrawn raise
                // it themselves, as OnPlayerCurrentMediaChanged does.
                _sinusoidStart = value;
                NotifyChange("SinusoidStart");
            }
        }

        















        /// <summary>
        /// Computed from ViewMode, with no backing field; OnViewModePropertyChanged raises its
        /// change notification.
        /// </summary>
        public Visibility FullModeVisibility
        {
            get
            {
                if (ViewMode == ViewModes.Full)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility CompactModeVisibility
        {
            get
            {
                if (ViewMode == ViewModes.Compact)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }
        #endregion Get/Set Properties
        #endregion MainViewModel

        /// <summary>
        /// When true, going from compact to full opens a modal popup with a new control instead of
        /// changing this control's own mode. ShowFullviewPopup also sets it on the popup control.
        /// </summary>
        public bool PopupOnFullView { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Default constructor just Creates default model.
        /// </summary>
        public MediaControl()
        {
            // The model is created and sorted before PlayerModel is assigned, so the change
            // callback subscribes to a model that is already sorted. _isNewModel marks this
            // control as the model's owner for Dispose.
            _StringServiceManager = CyveZo.Fuse.Config.ConfigMan.Instance.StrServiceManager;
            PlayerModel model = new PlayerModel(_StringServiceManager);
            model.Sort(_Sorter);
            PlayerModel = model;
            _isNewModel = true;

            InitializeControl();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="playerModel">
        /// Injected model from client.
        /// </param>          
        public MediaControl(PlayerModel playerModel)
        {
            _StringServiceManager = CyveZo.Fuse.Config.ConfigMan.Instance.StrServiceManager;
            // A model that is passed in is not owned: _isNewModel stays false, and the model is
            // not re-sorted here.
            PlayerModel = playerModel;
            InitializeControl();
        }

        void InitializeControl()
        {
            // The string table is registered once per session, so later instances skip it.
            if (!WinSession.Instance.Strings.ContainsKey("MediaControl"))
            {
                WinSession.Instance.AddStrings("MediaControl", typeof(LocalStrings));
            }
            InitializeComponent();
            // The template must be applied before GetAlphabeticalListView can find the list with
            // FindName. Without it, the lookup returns null and the drag clamp and column width
            // setup do nothing.
            SortedSelectionMenuItem.ApplyTemplate();

            var lv = GetAlphabeticalListView();
            // handledEventsToo is true, so Thumb drag deltas already handled by the column header
            // still reach the width clamp.
            lv?.AddHandler(System.Windows.Controls.Primitives.Thumb.DragDeltaEvent, new System.Windows.Controls.Primitives.DragDeltaEventHandler(OnAlphabeticalListThumbDragDelta),true);
            // This runs after the template is applied because it sets the first column's width on
            // the list found there.
            RefreshRecomendedFilter();
            CheckBoxClick = new DelegateCommand(ExecuteCheckBoxClick);

            // listen for language change
            WinSession.Instance.PropertyChanged -= OnWinSessionPropertyChanged;
            // Removing before adding keeps a single subscription. WinSession is a singleton, so
            // this handler stays attached until Dispose removes it.
            WinSession.Instance.PropertyChanged += OnWinSessionPropertyChanged;
        }
        #region EventHandlers
        private void OnMediaButtonClicked(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                if (this.PlayerModel != null)
                {
                    // Both names in each pair map to the same action. Stop also resets Progress to
                    // zero, and both loop buttons simply flip IsSoundLooped.
                    switch (button.Name)
                    {
                        case "PlayButton":
                        case "PlayButton2":
                            this.PlayerModel.Play();
                            break;
                        case "PauseButton":
                        case "PauseButton2":
                            this.PlayerModel.Pause();
                            break;
                        case "StopButton":
                        case "StopButton2":
                            this.PlayerModel.Stop();
                            this.PlayerModel.Progress = new TimeSpan(0);
                            break;
                        case "LoopButton":
                        case "NoLoopButton":
                            this.PlayerModel.IsSoundLooped = !this.PlayerModel.IsSoundLooped;
                            break;
                    }
                }
            }
        }

        void OnShowMessageClick(object sender, RoutedEventArgs e)
        {
            // Only the button named InfoButton opens the dialog; other senders are ignored.
            if ((sender as Control).Name == "InfoButton")
            {
                SoundInformation window = new SoundInformation();
                window.Sound = this.PlayerModel.CurrentMedia;
                window.SizeToContent = SizeToContent.WidthAndHeight;
                window.WindowStyle = WindowStyle.None;
                // PlayerModel.Duration must have a value here, because .Value throws otherwise.
                // Math.Round rounds halves to even, so 92.5 s shows as 92.
                window.TotalTimeSeconds = (int)Math.Round(this.PlayerModel.Duration.Value.TotalSeconds, 0);
                window.ShowDialog();
            }
        }

        void OnMuteToggle(object sender, RoutedEventArgs e)
        {
            this.PlayerModel.IsMuted = !this.PlayerModel.IsMuted;
        }

        void OnTimelineSelectionStart(object sender, MouseButtonEventArgs e)
        {
            if (_IsSelecting == false)
            {
                // Starts a fresh selection at the click's x on the canvas with zero width.
                // MouseMove is followed only while the button is down.
                TimeSelection.Width = 0;
                _IsSelecting = true;
                TimeSelection.SetValue(Canvas.LeftProperty, e.GetPosition(SinusoidCanvas).X);
                SinusoidCanvas.MouseMove += OnTimelineSelecting;
            }
        }

        void OnTimelineSelecting(object sender, MouseEventArgs e)
        {
            if (_IsSelecting)
            {
                Point ep = e.GetPosition(SinusoidCanvas);
                double cx = (double)TimeSelection.GetValue(Canvas.LeftProperty);

                // A selection counts only when dragged more than 5 px to the right of its start.
                // For example, with left at 100, the mouse at 104 collapses it (width 0, start 0),
                // and the mouse at 150 gives width 50 and start 100.
                if ((ep.X - cx) > 5)
                {
                    TimeSelection.Width = ep.X - cx;
                    SinusoidStart = cx;
                }
                else
                {
                    TimeSelection.Width = 0;
                    SinusoidStart = 0;
                }
            }
        }

        void OnTimelineSelectionEnd(object sender, MouseButtonEventArgs e)
        {
            if (_IsSelecting)
            {
                // Detaching here ends the drag, so further mouse moves leave the selection
                // unchanged.
                SinusoidCanvas.MouseMove -= OnTimelineSelecting;
                _IsSelecting = false;

                this.PlayerModel.Stop(); // Stop audio 
                                         // This part only relevant for media that do start playing from clicking at time line.
                double left = (double)TimeSelection.GetValue(Canvas.LeftProperty);
                // Pixel edges become fractions of the canvas and then milliseconds. For example, a
                // 400 px canvas with left 100, width 100 and an 8000 ms duration gives start 2000
                // and end 4000. A zero-width selection gives start equal to end, which clears the
                // model's selection.
                double leftfactor = left / SinusoidCanvas.ActualWidth;
                double rightfactor = (left + TimeSelection.Width) / SinusoidCanvas.ActualWidth;
                int start = (int)Math.Round(leftfactor * this.PlayerModel.Duration.Value.TotalMilliseconds, 0);
                int end = (int)Math.Round(rightfactor * this.PlayerModel.Duration.Value.TotalMilliseconds, 0);
                if (start != end)
                {
                    this.PlayerModel.TimeSelectionStart = start;
                    this.PlayerModel.TimeSelectionEnd = end;
                }
                else
                {
                    this.PlayerModel.TimeSelectionStart = null;
                    this.PlayerModel.TimeSelectionEnd = null;
                }

                // Prepare seek after media is opened. We can't seek before media is opened.
                this.PlayerModel.ClearClock();

                // Removing before adding keeps repeated selections from stacking handlers;
                // OnPlayerMediaOpened also removes itself after it runs once.
                this.PlayerModel.Player.MediaOpened -= OnPlayerMediaOpened;
                this.PlayerModel.Player.MediaOpened += OnPlayerMediaOpened;
                // With no selection, start is still the clicked position, so playback restarts
                // from the click point.
                this._MediaOpenedStart = start;
                // re apply stored mute setting                                    
                this.PlayerModel.Player.IsMuted = this.PlayerModel.IsMuted;
                this.PlayerModel.Player.Open(new Uri(this.PlayerModel.CurrentMedia.FilePath));
            }
        }

        /// <summary>
        /// One-shot handler: it unsubscribes first, then seeks to the millisecond start saved when
        /// the selection ended.
        /// </summary>
        private void OnPlayerMediaOpened(object sender, EventArgs e)
        {
            this.PlayerModel.Player.MediaOpened -= OnPlayerMediaOpened;
            this.PlayerModel.Seek(this._MediaOpenedStart);
        }
        /// <summary>
        /// One-shot, and attached only in full view. It passes the canvas size to the model so the
        /// current media's points can be recomputed to fit. It then sorts the list by the column
        /// whose header is the SoundTitle ObjectName.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoaded;
            this.PlayerModel.FitToHeight =  SinusoidCanvas.ActualHeight;
            this.PlayerModel.FitToWidth = SinusoidCanvas.ActualWidth;
            if (this.PlayerModel.CurrentMedia != null)
            {
                this.PlayerModel.CurrentMedia.UpdatePoints();
            }
            if (WinSession.Instance.Strings.ContainsKey("MediaControl"))
            {
                ObjectName itemToSortBy = WinSession.Instance.Strings["MediaControl"]["SoundTitle"];
                SortListViewByObjectName(GetAlphabeticalListView(), itemToSortBy);
            }
        }

        /// <summary>
        /// Runs on the owning compact control when the popup closes. It detaches the popup's
        /// control from the shared model so it stops reacting, and it copies the popup's selection
        /// back. Disposing the popup's control leaves the model alive, because that control did not
        /// create it.
        /// </summary>
        void OnFullViewClosed(object sender, EventArgs e)
        {
            TalrelioDialogBase dialog = sender as TalrelioDialogBase;
            if (dialog == null)
            {
                return;
            }

            MediaControl mc = dialog.Content as MediaControl;
            if (mc == null)
            {
                return;
            }

            mc.TogglePlayerModelListeners(false);

            if (mc.TimeSelection.Width > 0)
            {
                TimeSelection.SetValue(Canvas.LeftProperty, mc.TimeSelection.GetValue(Canvas.LeftProperty));
                TimeSelection.Width = mc.TimeSelection.Width;
            }
            else
            {
                TimeSelection.Width = 0;
            }

            mc.Dispose();
        }

        void OnViewModeChange(object sender, MouseButtonEventArgs e)
        {
            ChangeViewMode(sender);
        }

        void OnMinimizeBtnClick(object sender, RoutedEventArgs e)
        {
            ChangeViewMode(sender);
        }

        void OnCloseBtnClick(object sender, RoutedEventArgs e)
        {
            // Pauses before switching, so closing the full view stops audible playback.
            this.PlayerModel.Pause();
            ChangeViewMode(sender);
        }

        /// <summary>
        /// The two checks run in turn. After an in-place switch to Full, the second check sees
        /// newMode Full, not Compact, so it does nothing. Going from full to compact closes the
        /// hosting dialog when there is one, which fires OnFullViewClosed on the owner; otherwise
        /// it just switches mode.
        /// </summary>
        void ChangeViewMode(object sender)
        {
            FrameworkElement senderElement = sender as FrameworkElement;
            ViewModes newMode = (ViewModes)Enum.Parse(typeof(ViewModes), senderElement.Tag.ToString());

            if (this.ViewMode == ViewModes.Compact && newMode == ViewModes.Full)
            {
                if (PopupOnFullView)
                {
                    this.ShowFullviewPopup();
                }
                else
                {
                    this.ViewMode = newMode;
                }
            }
            if (this.ViewMode == ViewModes.Full && newMode == ViewModes.Compact)
            {
                TalrelioDialogBase dialog = this.Parent as TalrelioDialogBase;

                if (dialog != null)
                {
                    dialog.Close();
                }
                else
                {
                    this.ViewMode = newMode;
                }
            }
        }

        private void OnAlphabeticalSort(object sender, RoutedEventArgs e)
        {
            // Clicks whose source is not a header with content are ignored.
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

            if (headerClicked == null || headerClicked.Content == null || this.PlayerModel == null)
            {
                return;
            }

            if (headerClicked != null)
            {
                // The star column sorts only when the model's recommendations are not uniform, so
                // clicking it when all sounds share one recommendation does nothing. Other columns
                // always sort.
                if (headerClicked.Content.ToString() != FavoritesTitle || this.PlayerModel.IsRecommendedUniform() == false)
                {
                    this.AlphabeticalSort(headerClicked.Column, headerClicked);
                }
            }
        }

        private void OnPopupWindowDrag(object sender, MouseButtonEventArgs e)
        {
            // Only a control hosted in a dialog can be dragged. The handler is attached to
            // MouseLeftButtonDown, which DragMove needs.
            TalrelioDialogBase dialog = this.Parent as TalrelioDialogBase;
            if (dialog != null)
            {
                dialog.DragMove();
            }
        }

        private void OnWinSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // On a language change, the model is rebuilt and re-sorted with the current sorter,
            // and the template is re-applied so the list refreshes. A change of HasCurrentProgram
            // only refreshes the recommend filter.
            if (e.PropertyName == "Language")
            {
                this.PlayerModel.ReInitializePlayerModel();
                this.PlayerModel.Sort(_Sorter);
                this.SortedSelectionMenuItem.ApplyTemplate();
            }
            if (e.PropertyName == "HasCurrentProgram")
            {
                this.RefreshRecomendedFilter();
            }
        }

        void OnSpeakerConfigurationShow(object sender, RoutedEventArgs e)
        {
            // Pauses playback and disposes any earlier speaker dialog before opening a new modal
            // one centred on the main window.
            this.PlayerModel.Pause();
            CleanUpSpeakerWindow();
            _SpeakerWindow = new TalrelioDialogBase()
            {
                Owner = Application.Current.MainWindow,
                Title = _StringServiceManager.GetString("3266").ToString(),
                Content = new SpeakerConfiguration(),
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.ToolWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            _SpeakerWindow.ShowDialog();
        }

        void CleanUpSpeakerWindow()
        {
            // Content is detached before Dispose.
            if (_SpeakerWindow != null)
            {
                _SpeakerWindow.Content = null;
                _SpeakerWindow.Dispose();
            }
        }

        void OnAlphabeticalListThumbDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            System.Windows.Controls.Primitives.Thumb thumb = e.OriginalSource as System.Windows.Controls.Primitives.Thumb;

            if (thumb == null)
            {
                return;
            }

            GridViewColumnHeader columnHeader = thumb.TemplatedParent as GridViewColumnHeader;
            if (columnHeader == null)
            {
                return;
            }
            

            // The star column is kept at 20 px. Other columns are clamped to 20–200 px, so a drag
            // to 250 sets 200 and a drag to 10 sets 20.
            if (columnHeader.Column.Header.ToString() == FavoritesTitle)
            {
                columnHeader.Column.Width = 20;
            }
            else if (columnHeader.Column.ActualWidth < 20)
            {
                columnHeader.Column.Width = 20;
            }
            else if (columnHeader.Column.ActualWidth > 200)
            {
                columnHeader.Column.Width = 200;
            }
        }
        #endregion EventHandlers


        #region Recomended Filter
        /// <summary>
        /// Returns false for a null model or an empty sound list, and true as soon as one sound is
        /// recommended.
        /// </summary>
        bool AreRecomendedSoundsFound()
        {
            if (this.PlayerModel == null)
            {
                return false;
            }

            foreach (var soundModel in this.PlayerModel.Sounds)
            {
                if (soundModel.IsRecommended)
                {
                    return true;
                }
            }

            return false;
        }


        void RefreshRecomendedFilter()
        {
            if (this.PlayerModel == null)
            {
                return;
            }

            // Checked can only be true while the filter is available. After that, the star
            // column's width is updated to match.
            this.IsRecommendFilterAvailable = this.AreRecomendedSoundsFound();
            this.IsRecommendFilterChecked = this.IsRecommendFilterAvailable && this.PlayerModel.IsFilteredByRecommended;

            this.ResetRecomendedColumnWidth();
        }


        /// <summary>
        /// Use this for work aroung when disabling recommended filter.
        /// Need to disable it because the star column is disabled.
        /// </summary>
        void ResetRecomendedColumnWidth()
        {
            // The width is set to NaN first, so assigning the target width is always a real
            // property change, even when it equals the current value.
            double width = this.IsRecommendFilterAvailable ? MediaControl.nonZeroWidth : MediaControl.zeroWidth;
            ListView list = this.GetAlphabeticalListView();
            
            if (list != null)
            {
                var gridView = list.View as GridView;
                if (gridView != null && (gridView.Columns != null))
                {
                    var firstColumn = gridView.Columns[0];
                    if (firstColumn != null)
                    {
                        firstColumn.Width = Double.NaN;
                        firstColumn.Width = width;
                    }
                }
            }
        }
        #endregion Recomended Filter

        void ExecuteCheckBoxClick(object parameter)
        {
            // Ignored when there is no model or the filter is unavailable. A non-null parameter
            // must be a boxed bool, because the cast throws otherwise.
            if (this.PlayerModel == null || this.IsRecommendFilterAvailable == false)
            {
                return;
            }

            if (parameter != null)
            {
                this.PlayerModel.IsFilteredByRecommended = (bool)parameter;
            }
        }

        /// <summary>
        /// Searches the visual tree for the header row, so the list must already be rendered, as it
        /// is when OnLoaded calls this. Each header whose ObjectName compares equal to the one
        /// given is sorted through AlphabeticalSort.
        /// </summary>
        void SortListViewByObjectName(ListView listview, ObjectName column)
        {
            if (listview != null && column != null)
            {
                var gridHeader = UITreeHelper.FindVisualDescendant<GridViewHeaderRowPresenter>(listview);
                if (gridHeader != null && gridHeader.Columns != null)
                {
                    for (int i = 0; i < gridHeader.Columns.Count; i++)
                    {
                        GridViewColumnHeader columnHeader = gridHeader.Columns[i].Header as GridViewColumnHeader;
                        ObjectName content = columnHeader?.Content as ObjectName;
                        if (content != null && content == column)
                        {
                            AlphabeticalSort(gridHeader.Columns[i], columnHeader);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The direction is set before HeaderClicked is replaced, because SetColumnSortDirection
        /// compares against the previous header. The old header loses its arrow, and the new one
        /// gets an up or down arrow. The sort id is "*" for the star column and otherwise the
        /// header's StringID. For example, clicking the same column twice sorts ascending and then
        /// descending.
        /// </summary>
        void AlphabeticalSort(GridViewColumn gridViewColumn, GridViewColumnHeader gridViewColumnHeader)
        {
            if (gridViewColumnHeader != null && gridViewColumn != null)
            {
                this.SetColumnSortDirection(gridViewColumnHeader);

                if (_Sorter.HeaderClicked != null)
                {
                    _Sorter.HeaderClicked.Column.HeaderTemplate = null;
                }

                _Sorter.HeaderClicked = gridViewColumnHeader;

                if (gridViewColumnHeader.Content != null && gridViewColumnHeader.Content.ToString() == FavoritesTitle)
                {
                    _Sorter.SortId = FavoritesTitle;
                }
                else
                {
                    _Sorter.SortId = this.GetColumnHeaderTitleId(gridViewColumnHeader);
                }

                gridViewColumn.HeaderTemplate = (_Sorter.Direction == System.ComponentModel.ListSortDirection.Ascending
                   ? this.Resources["HeaderTemplateArrowUp"]
                   : this.Resources["HeaderTemplateArrowDown"]) as DataTemplate;

                this.PlayerModel.Sort(_Sorter);
                this.PlayerModel.Sounds.Refresh();
            }
        }

        /// <summary>
        /// Returns an empty string when the column is null or its header is not an ObjectName.
        /// </summary>
        string GetColumnHeaderTitleId(GridViewColumn column)
        {
            if (column == null)
            {
                return string.Empty;
            }

            ObjectName headerDetails = column.Header as ObjectName;
            if (headerDetails != null)
            {
                return headerDetails.StringID.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string when the header is null or its content is not an ObjectName; the
        /// sorter then gets an empty id.
        /// </summary>
        string GetColumnHeaderTitleId(GridViewColumnHeader columnHeader)
        {
            if (columnHeader == null)
            {
                return string.Empty;
            }

            ObjectName headerDetails = columnHeader.Content as ObjectName;
            if (headerDetails != null)
            {
                return headerDetails.StringID.ToString();
            }

            return string.Empty;
        }


        void SetColumnSortDirection(GridViewColumnHeader headerClicked)
        {
            // A new header always starts ascending; the same header flips between ascending and
            // descending.
            if (headerClicked != _Sorter.HeaderClicked)
            {
                _Sorter.Direction = System.ComponentModel.ListSortDirection.Ascending;
            }
            else if (_Sorter.Direction == System.ComponentModel.ListSortDirection.Ascending)
            {
                _Sorter.Direction = System.ComponentModel.ListSortDirection.Descending;
            }
            else
            {
                _Sorter.Direction = System.ComponentModel.ListSortDirection.Ascending;
            }
        }

        void NotifyChange(string propertyName)
        {
            // Raises change for the plain computed properties. Dependency properties notify WPF by
            // themselves.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        void TogglePlayerModelListeners(bool attach)
        {
            // The handler is always removed first, so attaching twice leaves one subscription, and
            // false only detaches. PlayerModel must be non-null.
            this.PlayerModel.PropertyChanged -= OnPlayerModelPropertyChanged;
            if (attach)
            {
                this.PlayerModel.PropertyChanged += OnPlayerModelPropertyChanged;
            }
        }

        void OnPlayerModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Routes model changes to the derived properties that depend on them. Other property
            // names are ignored.
            if (e.PropertyName == "Duration")
            {
                this.OnPlayerModelDurationChanged();
            }
            if (e.PropertyName == "Progress")
            {
                this.OnPlayerModelProgressChanged();
            }
            if (e.PropertyName == "CurrentMedia")
            {
                this.OnPlayerCurrentMediaChanged();
            }
        }

        void OnPlayerCurrentMediaChanged()
        {
            // A new media item clears the selection and its start pixel, and FFTProgressWidth is
            // raised because SinusoidStart's setter does not raise it.
            this.TimeSelection.Width = 0;
            this.SinusoidStart = 0;
            this.NotifyChange("FFTProgressWidth");
        }

        void OnPlayerModelDurationChanged()
        {
            this.NotifyChange("DurationDate");
            this.NotifyChange("Duration");
        }

        void OnPlayerModelProgressChanged()
        {
            // Progress feeds all four of these derived properties, so each one is raised.
            this.NotifyChange("ProgressDate");
            this.NotifyChange("Progress");
            this.NotifyChange("FFTProgress");
            this.NotifyChange("FFTProgressWidth");
        }


        private void ShowFullviewPopup()
        {
            // The popup control shares this model without owning it. Its constructor subscribes it
            // to the model, and setting Full wires its Loaded and drag handlers. The current
            // selection is copied in, so it appears in the popup.
            MediaControl fullView = new MediaControl(this.PlayerModel);
            fullView.ViewMode = ViewModes.Full;

            fullView.PopupOnFullView = true;

            if (TimeSelection.Width > 0)
            {
                fullView.TimeSelection.SetValue(Canvas.LeftProperty, TimeSelection.GetValue(Canvas.LeftProperty));
                fullView.TimeSelection.Width = TimeSelection.Width;
            }
            else
            {
                fullView.TimeSelection.Width = 0;
            }

            CleanUpFullViewWindow();
            // The width is fixed at 600 and the height follows the content. ShowDialog blocks
            // until the dialog closes, and then OnFullViewClosed copies the selection back.
            _FullViewWindow = new TalrelioDialogBase()
            {
                Owner = Application.Current.MainWindow,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.None,
                SizeToContent = SizeToContent.Height,
                Width = 600,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = fullView
            };

            _FullViewWindow.Closed += OnFullViewClosed;

            _FullViewWindow.ShowDialog();
        }

        void CleanUpFullViewWindow()
        {
            // Detaches Closed before disposing, so the handler on the old window cannot run later,
            // then clears the field.
            if (_FullViewWindow != null)
            {
                _FullViewWindow.Closed -= OnFullViewClosed;
                _FullViewWindow.Content = null;
                _FullViewWindow.Dispose();
                _FullViewWindow = null;
            }
        }

        ListView GetAlphabeticalListView()
        {
            // Returns null until a template is set; the list is a named part inside the menu
            // item's template.
            if (SortedSelectionMenuItem.Template != null)
            {
                return SortedSelectionMenuItem.Template.FindName("AlphabeticalSoundList", SortedSelectionMenuItem) as ListView;
            }
            return null;
        }

        #endregion
        /// <summary>
        /// Detaches from WinSession and disposes both child windows. The model is disposed and
        /// cleared only when this control created it; setting PlayerModel to null hits the change
        /// callback's null check and returns.
        /// </summary>
        public void Dispose()
        {
            // clean up any window reference for anti memory leakage.
            WinSession.Instance.PropertyChanged -= OnWinSessionPropertyChanged;
            CleanUpSpeakerWindow();
            CleanUpFullViewWindow();
            if ((this.PlayerModel != null) && _isNewModel)
            {
                this.PlayerModel.Dispose();
                this.PlayerModel = null;
            }
            
        }
    }
}
