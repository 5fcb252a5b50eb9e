/*
 * Shows a placeholder skeleton with a sweeping shimmer while the control is loaded and IsLoading
 * is true, sizing its placeholder item lists to the control's actual size. Loaded and a true
 * IsLoading both go through Start, which creates a 250 ms timer and starts the animation. Unloaded
 * and a false IsLoading go through Stop, which disposes the timer and halts the storyboard. While
 * the timer exists, every render-size change restarts it, so the item lists and animation are
 * rebuilt only after resizing pauses for 250 ms. Timer ticks arrive off the UI thread, so
 * StartAnimation re-dispatches itself to the application dispatcher, and _IsIgnoreSizeChanged
 * keeps starts from overlapping.
 */
using CyveZo.Fuse3.Material;

using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace CyveZo.Fuse3.Material.WPF
{
    /// <summary>
    /// Of these named template parts, only PART_Animation is looked up by this class, in
    /// OnApplyTemplate.
    /// </summary>
    [TemplatePart(Name = MaterialSkeletonLoader.PART_Animation, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = MaterialSkeletonLoader.PART_CardMaterialGrid, Type = typeof(MaterialGrid))]
    [TemplatePart(Name = MaterialSkeletonLoader.PART_MaterialCard, Type = typeof(MaterialCard))]
    public class MaterialSkeletonLoader : Control, IDisposable
    {
        #region Constants

        public const string PART_Animation = "PART_Animation";
        public const string PART_CardMaterialGrid = "PART_CardMaterialGrid";
        public const string PART_MaterialCard = "PART_MaterialCard";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Set from PART_Animation in OnApplyTemplate. When the template lacks it, StartAnimation
        /// still refreshes the item lists but builds no shimmer storyboard.
        /// </summary>
        private FrameworkElement _AnimationElement;
        /// <summary>
        /// The running storyboard. It is non-null only between a StartAnimation that found the
        /// animation element and the next StopAnimation, so at most one instance is ever active.
        /// </summary>
        private Storyboard _Storyboard;
        /// <summary>
        /// Resize debounce timer. It exists only between Start and Stop, and OnRenderSizeChanged
        /// restarts it only while it exists.
        /// </summary>
        private System.Timers.Timer _Timer;
        /// <summary>
        /// True while PreStartAnimation awaits StartAnimation. A start arriving during that time is
        /// dropped, not queued.
        /// </summary>
        private bool _IsIgnoreSizeChanged;

        #endregion Fields

        #region Properties

        #region SkeletonTypeProperty

        public MaterialSkeletonType SkeletonType
        {
            get { return (MaterialSkeletonType)GetValue(SkeletonTypeProperty); }
            set { SetValue(SkeletonTypeProperty, value); }
        }

        public static readonly DependencyProperty SkeletonTypeProperty =
            DependencyProperty.Register("SkeletonType", typeof(MaterialSkeletonType), typeof(MaterialSkeletonLoader), new PropertyMetadata(MaterialSkeletonType.Text));

        #endregion

        #region TextItemsProperty

        public ObservableCollection<double> TextItems
        {
            get { return (ObservableCollection<double>)GetValue(TextItemsProperty); }
            set { SetValue(TextItemsProperty, value); }
        }

        /// <summary>
        /// Holds the indices 0..n-1 as doubles, so only the count carries meaning. It stays null
        /// until a refresh runs with a positive ActualHeight.
        /// </summary>
        public static readonly DependencyProperty TextItemsProperty =
            DependencyProperty.Register("TextItems", typeof(ObservableCollection<double>), typeof(MaterialSkeletonLoader), new PropertyMetadata(null));

        #endregion

        #region SkeletonPaddingProperty

        public Thickness SkeletonPadding
        {
            get { return (Thickness)GetValue(SkeletonPaddingProperty); }
            set { SetValue(SkeletonPaddingProperty, value); }
        }

        public static readonly DependencyProperty SkeletonPaddingProperty =
            DependencyProperty.Register("SkeletonPadding", typeof(Thickness), typeof(MaterialSkeletonLoader), new PropertyMetadata(new Thickness()));

        #endregion

        #region SkeletonStretchProperty

        public Stretch SkeletonStretch
        {
            get { return (Stretch)GetValue(SkeletonStretchProperty); }
            set { SetValue(SkeletonStretchProperty, value); }
        }

        public static readonly DependencyProperty SkeletonStretchProperty =
            DependencyProperty.Register("SkeletonStretch", typeof(Stretch), typeof(MaterialSkeletonLoader), new PropertyMetadata(Stretch.None));

        #endregion

        #region IsCollapsedWhenNotLoadingProperty

        public bool IsCollapsedWhenNotLoading
        {
            get { return (bool)GetValue(IsCollapsedWhenNotLoadingProperty); }
            set { SetValue(IsCollapsedWhenNotLoadingProperty, value); }
        }

        public static readonly DependencyProperty IsCollapsedWhenNotLoadingProperty =
            DependencyProperty.Register("IsCollapsedWhenNotLoading", typeof(bool), typeof(MaterialSkeletonLoader), new PropertyMetadata(false));

        #endregion

        #region ThemeProperty

        public MaterialTheme Theme
        {
            get { return (MaterialTheme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(MaterialTheme), typeof(MaterialSkeletonLoader), new PropertyMetadata(MaterialTheme.Light));

        #endregion

        #region CardItemsProperty

        public ObservableCollection<double> CardItems
        {
            get { return (ObservableCollection<double>)GetValue(CardItemsProperty); }
            set { SetValue(CardItemsProperty, value); }
        }

        public static readonly DependencyProperty CardItemsProperty =
            DependencyProperty.Register("CardItems", typeof(ObservableCollection<double>), typeof(MaterialSkeletonLoader), new PropertyMetadata(null));

        #endregion

        #region MaxTextItemsProperty

        public ObservableCollection<double> MaxTextItems
        {
            get { return (ObservableCollection<double>)GetValue(MaxTextItemsProperty); }
            set { SetValue(MaxTextItemsProperty, value); }
        }

        /// <summary>
        /// Unlike TextItems, this count has no randomness: it is exactly the number of 24-unit rows
        /// that fit the current height.
        /// </summary>
        public static readonly DependencyProperty MaxTextItemsProperty =
            DependencyProperty.Register("MaxTextItems", typeof(ObservableCollection<double>), typeof(MaterialSkeletonLoader), new PropertyMetadata(null));

        #endregion

        #region MaxCardItemsProperty

        public ObservableCollection<double> MaxCardItems
        {
            get { return (ObservableCollection<double>)GetValue(MaxCardItemsProperty); }
            set { SetValue(MaxCardItemsProperty, value); }
        }

        public static readonly DependencyProperty MaxCardItemsProperty =
            DependencyProperty.Register("MaxCardItems", typeof(ObservableCollection<double>), typeof(MaterialSkeletonLoader), new PropertyMetadata(null));

        #endregion

        #region Content

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(MaterialSkeletonLoader), new PropertyMetadata(null));

        #endregion

        #region IsLoading

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(MaterialSkeletonLoader), new PropertyMetadata(false, OnIsLoadingChanged));

        private static void OnIsLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MaterialSkeletonLoader materialSkeletonLoader)
            {
                materialSkeletonLoader.IsLoadingChanged();
            }
        }

        #endregion

        #region RowMarginGridLength

        public GridLength? RowMarginGridLength
        {
            get { return (GridLength?)GetValue(RowMarginGridLengthProperty); }
            set { SetValue(RowMarginGridLengthProperty, value); }
        }

        public static readonly DependencyProperty RowMarginGridLengthProperty =
            DependencyProperty.Register("RowMarginGridLength", typeof(GridLength?), typeof(MaterialSkeletonLoader), new PropertyMetadata(null));

        #endregion

        #endregion Properties

        #region Constructors

        static MaterialSkeletonLoader()
        {
            // Makes WPF look up the default style, and so the template holding the named parts,
            // under this type rather than under Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MaterialSkeletonLoader), new FrameworkPropertyMetadata(typeof(MaterialSkeletonLoader)));
        }

        public MaterialSkeletonLoader()
        {
            // Starting and stopping follow entry into and exit from the visual tree. An unloaded
            // control holds no timer and no running storyboard, and reloading starts again.
            Loaded += MaterialSkeletonLoader_Loaded;
            Unloaded += MaterialSkeletonLoader_Unloaded;
        }

        #endregion Constructors

        #region Methods

        #region Event Handlers
        /// <summary>
        /// Runs on a thread-pool thread, because System.Timers.Timer has no synchronizing object
        /// here. Stopping first turns each resize-triggered countdown into a single firing. Any
        /// exception from Stop is swallowed so the restart still happens.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try { _Timer?.Stop(); }
            catch { }
            PreStartAnimation().Await();
        }

        /// <summary>
        /// Shared entry for Start and the timer. The flag check and set happen before the first
        /// await, so a second caller that arrives while a start is in progress returns at once.
        /// </summary>
        private async Task PreStartAnimation()
        {
            if (_IsIgnoreSizeChanged) return;
            _IsIgnoreSizeChanged = true;

            await StartAnimation();

            _IsIgnoreSizeChanged = false;
        }

        #endregion Event Handlers

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs again whenever the template is reapplied. The next StartAnimation then animates
            // whatever element the new template supplies.
            _AnimationElement = Template.FindName(PART_Animation, this) as FrameworkElement;
        }

        /// <summary>
        /// Picks a random line count for the current height. Nothing is produced while ActualHeight
        /// is 0, which leaves the previous list in place.
        /// </summary>
        private void CreateTextItems()
        {
            if (ActualHeight > 0)
            {
                var items = new List<double>();
                // GetInt32's upper bound is exclusive. At height 240, 240/24 = 10, so the count is
                // 3..9. At height 100, 100/24 = 4 is raised to 6, giving 3..5.
                var itemCount = System.Security.Cryptography.RandomNumberGenerator.GetInt32(3, Math.Max(6, (int)(ActualHeight / 24)));
                for (int i = 0; i < itemCount; i++)
                    items.Add(i);
                TextItems = new ObservableCollection<double>(items);
            }
        }

        private void CreateCardItems()
        {
            if (ActualHeight > 0)
            {
                var items = new List<double>();
                var itemHeight = (int)(ActualHeight / 72);
                var itemWidth = (int)(ActualWidth / 116);
                // At 300×500, 300/72 = 4 rows and 500/116 = 4 columns give 16, so the count is
                // 3..15. A product below 4 is raised to 4, which gives exactly 3.
                var itemCount = System.Security.Cryptography.RandomNumberGenerator.GetInt32(3, Math.Max(4, itemHeight * itemWidth));
                for (int i = 0; i < itemCount; i++)
                    items.Add(i);
                CardItems = new ObservableCollection<double>(items);
            }
        }

        private void CreateMaxTextItems()
        {
            if (ActualHeight > 0)
            {
                var items = new List<double>();
                // Truncating division: a height of 250 gives 10 rows, and a height under 24 gives
                // an empty list.
                var itemCount = (int)(ActualHeight / 24);
                for (int i = 0; i < itemCount; i++)
                    items.Add(i);
                MaxTextItems = new ObservableCollection<double>(items);
            }
        }

        private void CreateMaxCardItems()
        {
            if (ActualHeight > 0)
            {
                var items = new List<double>();
                var itemHeight = (int)(ActualHeight / 72);
                var itemWidth = (int)(ActualWidth / 116);
                // There is no minimum here, so a width under 116 or a height under 72 yields an
                // empty list. At 300×500 it yields 16.
                var itemCount = itemHeight * itemWidth;
                for (int i = 0; i < itemCount; i++)
                    items.Add(i);
                MaxCardItems = new ObservableCollection<double>(items);
            }
        }

        /// <summary>
        /// Does nothing before Loaded. The Loaded handler calls Start anyway, and StartAnimation
        /// checks IsLoading itself.
        /// </summary>
        private void IsLoadingChanged()
        {
            if (IsLoaded)
            {
                if (IsLoading)
                {
                    Start();
                    return;
                }

                Stop();
            }
        }

        private void InitializeTimer()
        {
            if (_Timer == null)
            {
                // A new Timer is created disabled. Only OnRenderSizeChanged starts it, so an idle
                // loaded control does not tick.
                _Timer = new System.Timers.Timer(250);
                _Timer.Elapsed += Timer_Elapsed;
            }
        }

        private void DisposeTimer()
        {
            if (_Timer != null)
            {
                // The handler is detached before Stop and Dispose, so a tick racing the disposal
                // does not reach Timer_Elapsed through this subscription.
                _Timer.Elapsed -= Timer_Elapsed;
                _Timer.Stop();
                _Timer.Dispose();
                _Timer = null;
            }
        }

        private void Start()
        {
            InitializeTimer();
            // Called unawaited so that Loaded and property-change handlers return immediately.
            // Refresh and the storyboard build then run in StartAnimation.
            _ = PreStartAnimation();
        }

        private void Stop()
        {
            // Disposing the timer first means no resize can schedule a new start after the
            // storyboard has been stopped.
            DisposeTimer();
            StopAnimation();
        }

        /// <summary>
        /// Rebuilds the skeleton from scratch on the UI thread: it stops any running storyboard,
        /// regenerates all four item lists for the current size, then builds a fresh randomized
        /// shimmer storyboard.
        /// </summary>
        private async Task StartAnimation()
        {
            // Called from the timer thread, this queues a fresh call at Background priority and
            // returns. That call is the one that reaches the UI work below.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    StartAnimation().Await();
                }), DispatcherPriority.Background);
                return;
            }
            // Stopping unconditionally means a call made after loading ended still clears an old
            // storyboard, even though the IsLoaded && IsLoading check then skips the rebuild.
            StopAnimation();
            if (IsLoaded && IsLoading)
            {
                Refresh();
                if (_AnimationElement != null)
                {
                    // Bounds are exclusive above, so the delay is 250–1249 ms and the sweep
                    // 500–1499 ms. Each rebuild draws new values, so restarted skeletons do not
                    // move in lockstep.
                    var beginTimeMilis = System.Security.Cryptography.RandomNumberGenerator.GetInt32(250, 1250);
                    var durationMilis = System.Security.Cryptography.RandomNumberGenerator.GetInt32(500, 1500);

                    // The shimmer band is 30% of the control's width. At width 400 it is 120 wide
                    // and travels from X 0 to 400 - 120 = 280, ending flush with the right edge.
                    _AnimationElement.Width = ActualWidth * 0.3;
                    _AnimationElement.HorizontalAlignment = HorizontalAlignment.Left;
                    var translateTransform = new TranslateTransform();
                    _AnimationElement.RenderTransform = translateTransform;
                    var elementWidth = _AnimationElement.Width;

                    var doubleAnimation = new DoubleAnimation
                    {
                        From = 0,
                        To = ActualWidth - elementWidth,
                        EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
                        BeginTime = TimeSpan.FromMilliseconds(beginTimeMilis),
                        Duration = new Duration(TimeSpan.FromMilliseconds(durationMilis))
                    };

                    Storyboard.SetTarget(doubleAnimation, _AnimationElement);
                    Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("RenderTransform.X"));

                    var objectAnimationUsingKeyFrames = new ObjectAnimationUsingKeyFrames();
                    // The band is hidden during the delay, shown for exactly the sweep, then
                    // hidden again. It is never visible while sitting still at either end.
                    objectAnimationUsingKeyFrames.KeyFrames.Add(new DiscreteObjectKeyFrame(Visibility.Collapsed, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))));
                    objectAnimationUsingKeyFrames.KeyFrames.Add(new DiscreteObjectKeyFrame(Visibility.Visible, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(beginTimeMilis))));
                    objectAnimationUsingKeyFrames.KeyFrames.Add(new DiscreteObjectKeyFrame(Visibility.Collapsed, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(beginTimeMilis + durationMilis))));
                    Storyboard.SetTarget(objectAnimationUsingKeyFrames, _AnimationElement);
                    Storyboard.SetTargetProperty(objectAnimationUsingKeyFrames, new PropertyPath("(UIElement.Visibility)"));

                    // The length is the delay, then the sweep, then the delay again, as an idle
                    // gap. With a 500 ms delay and a 1000 ms sweep, one cycle lasts 2000 ms:
                    // hidden for 0–500 ms, sweeping for 500–1500 ms, hidden for 1500–2000 ms, then
                    // it repeats.
                    _Storyboard = new Storyboard
                    {
                        BeginTime = TimeSpan.FromMilliseconds(0),
                        Duration = new Duration(TimeSpan.FromMilliseconds((beginTimeMilis * 2) + durationMilis)),
                        RepeatBehavior = RepeatBehavior.Forever
                    };

                    _Storyboard.Children.Add(doubleAnimation);
                    _Storyboard.Children.Add(objectAnimationUsingKeyFrames);
                    // The second argument makes the storyboard controllable on this control, which
                    // StopAnimation's Stop(this) needs in order to halt it.
                    _Storyboard.Begin(this, true);
                }
            }
        }

        /// <summary>
        /// All four lists are rebuilt from the same ActualWidth and ActualHeight. The random and
        /// maximum counts therefore always describe the same size.
        /// </summary>
        private void Refresh()
        {
            CreateTextItems();
            CreateCardItems();
            CreateMaxTextItems();
            CreateMaxCardItems();
        }

        private void StopAnimation()
        {
            // Safe to call repeatedly. After the first call the field is null and later calls do
            // nothing.
            if (_Storyboard != null)
            {
                _Storyboard.RepeatBehavior = new RepeatBehavior(1);
                _Storyboard.Stop(this);
                _Storyboard = null;
            }
        }

        private void MaterialSkeletonLoader_Loaded(object sender, RoutedEventArgs e)
        {
            Start();
        }

        private void MaterialSkeletonLoader_Unloaded(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases only the timer, and the disposing flag is not inspected. A running storyboard
        /// is left to Stop or Unloaded.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            DisposeTimer();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Each size change during a resize restarts the 250 ms countdown. Only the final size
            // triggers a rebuild, and only while the timer exists, that is between Start and Stop.
            if (IsLoaded && _Timer != null)
            {
                _Timer.Stop();
                _Timer.Start();
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree under parent. It returns the first T whose Name
        /// equals childName, or the first T found when childName is null or empty. It returns null
        /// if nothing matches or parent is null.
        /// </summary>
        public T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;
            T foundChild = null;
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // The search descends only through elements that are not T, and the first match
                // found in a subtree ends the whole search.
                if (child is not T)
                {
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    // A T with the wrong name, or one that is not a FrameworkElement, is skipped
                    // without searching its own children.
                    if (child is FrameworkElement frameworkElement && frameworkElement.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }
                    continue;
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }
            return foundChild;
        }

        #endregion Methods
    }
}
