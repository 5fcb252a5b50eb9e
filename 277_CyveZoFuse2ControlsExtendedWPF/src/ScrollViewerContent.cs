/*
 * Wraps content in a templated ExtendedScrollViewer and adds a scroll-down button and top and
 * bottom fade overlays that follow the scroll position. OnApplyTemplate looks up the four named
 * template parts. Loaded hooks the scroll viewer's ScrollChanged and the button's Click, and
 * Unloaded unhooks them. Template apply, render, load and scroll change all run the same two
 * steps: decide which overlays are visible, then move them with render transforms to the top and
 * bottom of the viewport. Clicking the button animates the vertical offset to the end of the
 * scrollable range.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    [TemplatePart(Name = SCROLL_VIEWER, Type = typeof(ExtendedScrollViewer))]
    [TemplatePart(Name = SCROLL_DOWN_GRID, Type = typeof(Grid))]
    [TemplatePart(Name = SCROLL_DOWN_BUTTON, Type = typeof(Button))]
    [TemplatePart(Name = SCROLL_TOP_FADE_GRID, Type = typeof(Grid))]
    public class ScrollViewerContent : Control
    {
        /// <summary>
        /// Distance in pixels from the bottom within which the scroll-down grid and button are
        /// hidden; see UpdateScrollBarButtons.
        /// </summary>
        private const double SCROLL_OFFSET = 30;
        internal const string SCROLL_VIEWER = "PART_ExtendedScrollViewer";
        internal const string SCROLL_DOWN_GRID = "PART_ScrollDownButtonGrid";
        internal const string SCROLL_DOWN_BUTTON = "PART_ScrollDownButton";
        internal const string SCROLL_TOP_FADE_GRID = "PART_ScrollTopFadeGrid";

        /// <summary>
        /// Template parts. Each is null when the template lacks it or supplies it with another
        /// type, since the lookup uses as.
        /// </summary>
        private ExtendedScrollViewer _ScrollViewer;
        private Grid _ScrollDownGrid;
        private Button _ScrollDownButton;
        private Grid _ScrollTopFadeGrid;


        #region  dependency properties

        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
            DependencyProperty.Register("HorizontalScrollBarVisibility",
                typeof(ScrollBarVisibility), typeof(ScrollViewerContent),
                new PropertyMetadata(ScrollBarVisibility.Auto));

        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyProperty.Register("VerticalScrollBarVisibility",
                typeof(ScrollBarVisibility), typeof(ScrollViewerContent),
                new PropertyMetadata(ScrollBarVisibility.Auto));

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content",
                typeof(object), typeof(ScrollViewerContent),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ContentTemplateProperty =
            DependencyProperty.Register("ContentTemplate",
                typeof(DataTemplate), typeof(ScrollViewerContent),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ExtendedScrollViewerStyleProperty =
            DependencyProperty.Register("ExtendedScrollViewerStyle",
                typeof(Style),
                typeof(ScrollViewerContent),
                new PropertyMetadata(null));

        /// <summary>
        /// No code in this class reads either fade margin; the values reach the visuals only if the
        /// template binds them.
        /// </summary>
        public static readonly DependencyProperty TopFadeMarginProperty =
            DependencyProperty.Register("TopFadeMargin",
                typeof(Thickness),
                typeof(ScrollViewerContent),
                new PropertyMetadata(new Thickness()));

        public static readonly DependencyProperty BottomFadeMarginProperty =
            DependencyProperty.Register("BottomFadeMargin",
                typeof(Thickness),
                typeof(ScrollViewerContent),
                new PropertyMetadata(new Thickness()));
        #endregion


        #region properties

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty);
            set => SetValue(HorizontalScrollBarVisibilityProperty, value);
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
            set => SetValue(VerticalScrollBarVisibilityProperty, value);
        }

        public object Content
        {
            get {return GetValue(ContentProperty);}
            set => SetValue(ContentProperty, value);
        }

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        public Style ExtendedScrollViewerStyle
        {
            get => (Style)GetValue(ExtendedScrollViewerStyleProperty);
            set => SetValue(ExtendedScrollViewerStyleProperty, value);
        }

        public Thickness TopFadeMargin
        {
            get => (Thickness)GetValue(TopFadeMarginProperty);
            set => SetValue(TopFadeMarginProperty, value);
        }

        public Thickness BottomFadeMargin
        {
            get => (Thickness)GetValue(BottomFadeMarginProperty);
            set => SetValue(BottomFadeMarginProperty, value);
        }
        #endregion


        #region constructor

        static ScrollViewerContent()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ScrollViewerContent),
                new FrameworkPropertyMetadata(typeof(ScrollViewerContent)));
        }

        public ScrollViewerContent()
        {
            // Loaded and Unloaded can fire more than once as the control enters and leaves the
            // tree, so event hookup is paired with them instead of done once.
            Loaded += ScrollViewerContent_Loaded;
            Unloaded += ScrollViewerContent_Unloaded;
        }
        #endregion


        #region methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _ScrollViewer = Template.FindName(SCROLL_VIEWER, this) as ExtendedScrollViewer;
            _ScrollDownGrid = Template.FindName(SCROLL_DOWN_GRID, this) as Grid;
            _ScrollDownButton = Template.FindName(SCROLL_DOWN_BUTTON, this) as Button;
            _ScrollTopFadeGrid = Template.FindName(SCROLL_TOP_FADE_GRID, this) as Grid;

            // Both updates do nothing until the control is loaded. On a later template change they
            // place the new parts right away.
            UpdateScrollBarButtons();
            UpdateScrollBarContentPosition();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Repeats the update on every render pass, so placements that use the overlays'
            // ActualHeight are refreshed after layout.
            base.OnRender(drawingContext);

            UpdateScrollBarButtons();
            UpdateScrollBarContentPosition();
        }

        private void ScrollViewerContent_Loaded(object sender, RoutedEventArgs e)
        {
            // Hooks events only now, using the parts OnApplyTemplate stored. It then runs the
            // first update, which the IsLoaded checks had skipped.
            SubscribeToEvents();
            UpdateScrollBarButtons();
            UpdateScrollBarContentPosition();
        }

        private void ScrollViewerContent_Unloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            if(_ScrollViewer != null)
            {
                _ScrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            }

            if(_ScrollDownButton != null)
            {
                _ScrollDownButton.Click += ScrollDownButton_Click;
            }
        }

        private void UnsubscribeToEvents()
        {
            if(_ScrollViewer != null)
            {
                _ScrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
            }

            if(_ScrollDownButton != null)
            {
                _ScrollDownButton.Click -= ScrollDownButton_Click;
            }
        }

        private void ScrollDownButton_Click(object sender, RoutedEventArgs e)
        {
            // ScrollableHeight is the largest vertical offset, so the click scrolls all the way to
            // the bottom.
            AnimateScrollViewer(_ScrollViewer.ScrollableHeight);
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateScrollBarButtons();
            UpdateScrollBarContentPosition();
        }

        private void UpdateScrollBarButtons()
        {
            // The button and its grid show while the offset is more than SCROLL_OFFSET short of
            // the end. With ScrollableHeight 500 they show at offset 460 (460 < 470) and hide at
            // 480. Content that does not scroll has ScrollableHeight 0, so the test 0 < -30 fails
            // and they stay hidden.
            if(IsLoaded && _ScrollViewer is not null)
            {
                Visibility newVisibility = _ScrollViewer.VerticalOffset < _ScrollViewer.ScrollableHeight - SCROLL_OFFSET ?
                        Visibility.Visible : Visibility.Collapsed;

                if(_ScrollDownGrid != null)
                {
                    _ScrollDownGrid.Visibility = newVisibility;
                }

                if(_ScrollDownButton != null)
                {
                    _ScrollDownButton.Visibility = newVisibility;
                }

                if(_ScrollTopFadeGrid != null)
                {
                    // The top fade appears once the content has scrolled past half of the fade's
                    // own height, for example past 20 for a grid 40 high, so it is hidden at the
                    // very top.
                    newVisibility = _ScrollViewer.VerticalOffset > _ScrollTopFadeGrid.ActualHeight * 0.5d ?
                        Visibility.Visible : Visibility.Collapsed;

                    _ScrollTopFadeGrid.Visibility = newVisibility;
                }
            }
        }

        private void UpdateScrollBarContentPosition()
        {
            if(IsLoaded)
            {
                // Shifts the top fade down by the scroll offset and takes pos as the viewport's
                // bottom edge in the same coordinates. With ViewportHeight 300 and offset 100, pos
                // is 400. A grid 50 high moves to 350, and a button 32 high with vertical margins
                // 4 and 4 moves to 400 - 32 - 8 = 360.
                _ScrollTopFadeGrid.RenderTransform = new TranslateTransform(0, _ScrollViewer.VerticalOffset);

                var pos = _ScrollViewer.ViewportHeight + _ScrollViewer.VerticalOffset;
                _ScrollDownGrid.RenderTransform = new TranslateTransform(0, pos - _ScrollDownGrid.ActualHeight);
                _ScrollDownButton.RenderTransform = new TranslateTransform(0, pos -
                    _ScrollDownButton.ActualHeight - _ScrollDownButton.Margin.Top - _ScrollDownButton.Margin.Bottom);
            }
        }

        private void AnimateScrollViewer(double to)
        {
            // Animates from the current offset to the target over 300 ms. An ExponentialEase with
            // exponent 1 in EaseIn mode starts slowly and speeds up toward the end.
            DoubleAnimation animation = new()
            {
                From = _ScrollViewer.VerticalOffset,
                To = to,
                Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseIn, Exponent = 1 }
            };

            Storyboard storyboard = new();
            storyboard.Children.Add(animation);
            // The storyboard targets the scroll viewer's property named CurrentVerticalOffset.
            // Begin with this as the containing object starts it in this control's scope.
            Storyboard.SetTarget(animation, _ScrollViewer);
            Storyboard.SetTargetProperty(animation, new PropertyPath("CurrentVerticalOffset"));
            storyboard.Begin(this);
        }
        #endregion
    }
}
