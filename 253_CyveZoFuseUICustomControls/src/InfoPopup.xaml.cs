using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Description for InfoPopout.
    /// </summary>
    public partial class InfoPopup : UserControl
    {
        public event EventHandler PopupShownEvent;

        public event EventHandler PopupClosedEvent;

        /// <summary>
        /// Get or sets whether the popup span is automatically shown on load.
        /// </summary>
        public bool IsAutoShow
        {
            get { return (bool)GetValue(IsAutoShowProperty); }
            set { SetValue(IsAutoShowProperty, value); }
        }
        public static readonly DependencyProperty IsAutoShowProperty = DependencyProperty.Register("IsAutoShow", typeof(bool), typeof(InfoPopup));

        /// <summary>
        /// Gets or sets the arbitrary content of the visual button element.
        /// </summary>
        public FrameworkElement ButtonContent
        {
            get { return (FrameworkElement)GetValue(ButtonContentProperty); }
            set { SetValue(ButtonContentProperty, value); }
        }
        public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.Register("ButtonContent", typeof(FrameworkElement), typeof(InfoPopup), new FrameworkPropertyMetadata(OnDependencyPropertyChanged));

        /// <summary>
        /// Gets or sets the style of the visual button element.
        /// </summary>
        public Style ButtonStyle
        {
            get { return (Style)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }
        public static readonly DependencyProperty ButtonStyleProperty = DependencyProperty.Register("ButtonStyle", typeof(Style), typeof(InfoPopup), new FrameworkPropertyMetadata(OnDependencyPropertyChanged));

        /// <summary>
        /// Gets or sets the arbitrary content of the visual popup element to be displayed.
        /// </summary>
        public FrameworkElement PopupChild
        {
            get { return (FrameworkElement)GetValue(PopupChildProperty); }
            set { SetValue(PopupChildProperty, value); }
        }
        public static readonly DependencyProperty PopupChildProperty = DependencyProperty.Register("PopupChild", typeof(FrameworkElement), typeof(InfoPopup), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets or sets the direction that the popup will animate.
        /// </summary>
        public Direction PopupDirection
        {
            get { return (Direction)GetValue(PopupDirectionProperty); }
            set { SetValue(PopupDirectionProperty, value); }
        }
        public static readonly DependencyProperty PopupDirectionProperty = DependencyProperty.Register("PopupDirection", typeof(Direction), typeof(InfoPopup), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// The duration of the animation in ms
        /// </summary>
        public int PopupDuration
        {
            get { return (int)GetValue(PopupDurationProperty); }
            set { SetValue(PopupDurationProperty, value); }
        }
        public static readonly DependencyProperty PopupDurationProperty = DependencyProperty.Register("PopupDuration", typeof(int), typeof(InfoPopup), new FrameworkPropertyMetadata(300, new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets or sets the mouse trigger that will open the popup.
        /// </summary>
        public MouseTrigger PopupMouseTrigger
        {
            get { return (MouseTrigger)GetValue(PopupMouseTriggerProperty); }
            set { SetValue(PopupMouseTriggerProperty, value); }
        }
        public static readonly DependencyProperty PopupMouseTriggerProperty = DependencyProperty.Register("PopupMouseTrigger", typeof(MouseTrigger), typeof(InfoPopup), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets or sets the origin that the popup animation will start from.
        /// </summary>
        public Origin PopupOrigin
        {
            get { return (Origin)GetValue(PopupOriginProperty); }
            set { SetValue(PopupOriginProperty, value); }
        }
        public static readonly DependencyProperty PopupOriginProperty = DependencyProperty.Register("PopupOrigin", typeof(Origin), typeof(InfoPopup), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets or sets whether it is a modal popup or one that can be interrupted.
        /// </summary>
        public bool IsModal
        {
            get { return (bool)GetValue(IsModalProperty); }
            set { SetValue(IsModalProperty, value); }
        }
        public static readonly DependencyProperty IsModalProperty = DependencyProperty.Register("IsModal", typeof(bool), typeof(InfoPopup), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// The duration of the fade (opacity) in ms, within the overall popup timeout.
        /// </summary>
        public int FadeDuration
        {
            get { return (int)GetValue(FadeDurationProperty); }
            set { SetValue(FadeDurationProperty, value); }
        }
        public static readonly DependencyProperty FadeDurationProperty = DependencyProperty.Register("FadeDuration", typeof(int), typeof(InfoPopup), new FrameworkPropertyMetadata(1000, new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Gets whether the popup element is currently displayed.
        /// </summary>
        public bool IsDisplayed { get; private set; }

        /// <summary>
        /// Gets the full width of the popup based on the actual width of the popup element and that element's margin.
        /// </summary>
        public double FullWidth { get; private set; }

        /// <summary>
        /// Gets the full height of the popup based on the actual height of the popup element and that element's margin.
        /// </summary>
        public double FullHeight { get; private set; }

        /// <summary>
        /// Gets or sets an optional delay before showing the popup.
        /// </summary>
        public int? DisplayDelay { get; set; }

        private readonly TimeSpan _MouseLeaveDelay = new TimeSpan(0, 0, 0, 0, 250);
        private Dictionary<DispatcherTimer, InfoPopup> _TimerCache = new Dictionary<DispatcherTimer, InfoPopup>();

        public enum Direction { TopLeft, TopRight, BottomLeft, BottomRight }
        public enum MouseTrigger { Enter, LeftButtonUp }
        public enum Origin { ButtonCenter, ButtonDirectionalCorner, ButtonOppositeCorner }

        private bool _IsModalCache;
        private Storyboard _Storyboard;

        /// <summary>
        /// Initializes a new instance of the InfoPopup class.
        /// </summary>
        public InfoPopup()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(this.InfoPopout_Loaded);
        }

        /// <summary>
        /// Enables the Info Popup to be closed when the mouse enters, and then
        /// exits the area (only applies to IsModal instances)
        /// </summary>
        public void EnableCloseOnMouseLeave()
        {
            // Only modal popups take this path; non-modal ones already close from the button's
            // MouseLeave.
            if (this.IsModal)
            {
                // Removing before adding keeps repeated calls from stacking handlers.
                MouseLeave -= new MouseEventHandler(this.OnPopupMouseLeave);
                MouseLeave += new MouseEventHandler(this.OnPopupMouseLeave);
            }
        }
    	
    	private void OnPopupMouseLeave(object sender, MouseEventArgs e)
        {
            // Is there already a Timer started for this InfoPopup?
            if (_TimerCache.ContainsValue(this))
            {
                // The dictionary maps timers to popups, so the existing timer is found by the
                // position of this popup among the values.
                int cachedTimersIndex = _TimerCache.Values.ToList().IndexOf(this);
                DispatcherTimer cachedTimer = _TimerCache.Keys.ToList()[cachedTimersIndex];

                // A new leave restarts the 250 ms delay instead of running two timers for the same
                // popup.
                cachedTimer.Stop();
                cachedTimer.Tick -= OnMouseLeaveTimerExpired; 
                _TimerCache.Remove(cachedTimer);
            }

            // create and cache a new Timer for this InfoPopup that will delay
            // closing the popup
            DispatcherTimer mouseLeaveDelayTimer = new DispatcherTimer();
            mouseLeaveDelayTimer.Tick -= OnMouseLeaveTimerExpired;
            mouseLeaveDelayTimer.Tick += OnMouseLeaveTimerExpired;
            mouseLeaveDelayTimer.Interval = _MouseLeaveDelay;
            _TimerCache.Add(mouseLeaveDelayTimer, this);
            mouseLeaveDelayTimer.Start();
        }

        private void OnMouseLeaveTimerExpired(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            if (null == timer)
                       
                return;
            timer.Tick -= OnMouseLeaveTimerExpired;
            timer.Stop();
             
            if (!_TimerCache.ContainsKey(timer))
                throw new Exception("This is impossible!!");

            InfoPopup ip = _TimerCache[timer];
             
            _TimerCache.Remove(timer);
       
            if (null == ip)
                return;
                 
            // If the InfoPopup that this Timer we in the background is responsible for no longer has
            // display, then don't do anything
            if (!ip.IsDisplayed)
                return;
                 
            // if the InfoPopup that this Timer we in the background is responsible for is currently
            // displayed, but the mouse is over it, then re-enable MouseLeaveHandling

            if (ip.IsMouseOver)
                ip.EnableCloseOnMouseLeave();
            else            
            {
                // ok, go ahead and close the InfoPopup now!!!!
                // BUT ...first remove our EventHandler for the MouseLeave
                // because the event is only designed to handle the beginning of the
                // MouseLeave event and delay the closing of the popup to make the
                // experience more natural for the user.
                ip.MouseLeave -= OnPopupMouseLeave;
                ip.Close();
            }
        }
                 
        /// <summary>
        /// Raises when the mouse enters the button element or is clicked.
        /// </summary>
        private void _Button_MouseEnter(object sender, MouseEventArgs e)
        {
            // Showing again while displayed would rebuild and restart the animation.
            if (!IsDisplayed)
            {
                Display();
            }
        }

        /// <summary>
        /// Raises when the mouse leaves the button element or focus is lost.
        /// </summary>
        private void _Button_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsDisplayed && !IsModal)
            {
                Close();
            }
        }

        private void _Button_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsDisplayed)
            {
                Display();
            }
            else
            {
                if (!IsModal)
                {
                    Close();
                }
            }
        }

        private void _Button_Click(object sender, RoutedEventArgs e)
        {
            if (!IsDisplayed)
            {
                Display();
            }
            else
            {
                if (!IsModal)
                {
                    Close();
                }
            }
        }

        private void _Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Releasing capture and handling the press keeps the button from taking a click in
            // hover mode, where only enter and leave should show and hide the popup.
            Mouse.Capture(null);
            e.Handled = true;
        }

        private void InfoPopout_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the button above the popup canvas so it still gets mouse events when the panel
            // overlaps it.
            Panel.SetZIndex(_Button, 99);
            SetMouseHandlers();
            if (IsAutoShow)
            {
                Display();
            }
        }

        /// <summary>
        /// Responds to a change in value on a dependency property.
        /// </summary>
        /// <param name="d">The object on which the change has occurred.</param>
        /// <param name="e">Information about the change event.</param>
        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InfoPopup infoPopup = d as InfoPopup;
            if (infoPopup == null)
            {
                return;
            }

            ////
            //// Rebuild the display panel as needed.
            ////
            if (e.Property == null)
            {
                return;
            }

            switch (e.Property.Name)
            {
                case "PopupChild":
                    // The child is rebuilt whenever PopupChild changes; a null value puts in a
                    // default child, which sets PopupChild again and re-enters this callback.
                    infoPopup._PopupElement.Children.Clear();
                    if (infoPopup.PopupChild != null)
                    {
                        infoPopup._PopupElement.Children.Add(infoPopup.PopupChild);
                    }
                    else
                    {
                        infoPopup.BuildDefaultPopupChild();
                    }

                    break;
                case "ButtonContent":
                    if (infoPopup.ButtonContent != null)
                    {
                        infoPopup._Button.Content = infoPopup.ButtonContent;
                    }
                    else
                    {
                        // A null ButtonContent is replaced by a default text block, which
                        // re-enters this callback with non-null content.
                        infoPopup.BuildDefaultButtonContent();
                    }

                    break;
                case "ButtonStyle":
                    infoPopup._Button.Style = infoPopup.ButtonStyle;
                    break;
                case "PopupMouseTrigger":
                    infoPopup.SetMouseHandlers();
                    break;
            }
        }

        #region Build methods
        /// <summary>
        /// Generates and adds a default popup child element.
        /// </summary>
        private void BuildDefaultPopupChild()
        {
            if (PopupChild == null)
            {
                PopupChild = new Rectangle()
                {
                    Fill = Brushes.Navy,
                    Width = 300,
                    Height = 150,
                };
            }
        }

        /// <summary>
        /// Generates and adds a default button content element.
        /// </summary>
        private void BuildDefaultButtonContent()
        {
            if (ButtonContent == null)
            {
                ButtonContent = new TextBlock()
                {
                    Text = "Info",
                    Width = 100,
                    Height = 50,
                };
            }
        }
        #endregion

        #region Offset Methods
        /// <summary>
        /// Calculates the the X offset for the panel based on a visual representation of the combonations in the Direction and Origin enums.
        /// </summary>
        /// <seealso cref="Direction"/>
        /// <seealso cref="Origin"/>
        /// <returns></returns>
        private double GetXOffset()
        {
            if (!double.IsNaN(FullWidth))
            {
                switch (PopupDirection)
                {
                    case Direction.TopLeft:
                    case Direction.BottomLeft:
                        // Leftward directions shift the panel by its full width so its right edge
                        // stays at the origin; e.g. FullWidth 300, centre origin on a 100 wide
                        // button gives 50 - 300 = -250.
                        return -1 * FullWidth + GetXOriginOffset();
                    default:
                        break;
                }
            }

            return GetXOriginOffset();
        }

        private double GetYOffset()
        {
            if (!double.IsNaN(FullHeight))
            {
                switch (PopupDirection)
                {
                    case Direction.TopLeft:
                    case Direction.TopRight:
                        // Upward directions shift by the full height so the panel's bottom edge
                        // stays on the origin.
                        return -1 * FullHeight + GetYOriginOffset();
                    default:
                        break;
                }
            }

            return GetYOriginOffset();
        }

        private double GetXOriginOffset()
        {
            switch (PopupOrigin)
            {
                // The directional corner is the button corner on the side the panel grows towards:
                // 0 for leftward, the full width for rightward.
                case Origin.ButtonDirectionalCorner:
                    switch (PopupDirection)
                    {
                        case Direction.TopLeft:
                        case Direction.BottomLeft:
                            return 0;
                        default:
                            return _Button.ActualWidth;
                    }

                // The opposite corner mirrors the directional case: rightward growth starts from
                // the left edge and leftward from the right edge.
                case Origin.ButtonOppositeCorner:
                    switch (PopupDirection)
                    {
                        case Direction.TopRight:
                        case Direction.BottomRight:
                            return 0;
                        default:
                            return _Button.ActualWidth;
                    }

                case Origin.ButtonCenter:
                default:
                    return _Button.ActualWidth / 2;
            }
        }

        private double GetYOriginOffset()
        {
            switch (PopupOrigin)
            {
                // Upward directions start at the button's top edge, downward ones at its bottom.
                case Origin.ButtonDirectionalCorner:
                    switch (PopupDirection)
                    {
                        case Direction.TopRight:
                        case Direction.TopLeft:
                            return 0;
                        default:
                            return _Button.ActualHeight;
                    }

                case Origin.ButtonOppositeCorner:
                    switch (PopupDirection)
                    {
                        case Direction.BottomLeft:
                        case Direction.BottomRight:
                            return 0;
                        default:
                            return _Button.ActualHeight;
                    }

                case Origin.ButtonCenter:
                default:
                    return _Button.ActualHeight / 2;
            }
        }
        #endregion

        /// <summary>
        /// Builds a new instance of the storyboard animation and adds it to the local Resources.
        /// </summary>
        private void BuildStoryboard(int duration)
        {
            if (!this.IsLoaded)
            {
                return;
            }

            if (PopupChild == null)
            {
                return;
            }

            string key = "InfoAnimation";

            // Removing the previous storyboard first keeps Add from throwing on a duplicate key
            // when Display is called again.
            LayoutRoot.Resources.Remove(key);

            // Sizes are read from the laid-out child, so they are zero until it has been measured;
            // margins are included so the panel grows to hold the whole child.
            FullHeight = PopupChild.ActualHeight + PopupChild.Margin.Bottom + PopupChild.Margin.Top;
            FullWidth = PopupChild.ActualWidth + PopupChild.Margin.Left + PopupChild.Margin.Right;

            _Storyboard = new Storyboard();
            if (DisplayDelay.HasValue)
            {
                if (DisplayDelay.HasValue)
                {
                    _Storyboard.BeginTime = new TimeSpan(0, 0, 0, 0, DisplayDelay.Value);
                }
            }

            var expandWidth = new DoubleAnimation();
            expandWidth.From = 0;
            expandWidth.To = FullWidth;
            expandWidth.Duration = new Duration(new TimeSpan(0, 0, 0, 0, PopupDuration));
            Storyboard.SetTargetName(expandWidth, "_PopupElement");
            Storyboard.SetTargetProperty(expandWidth, new PropertyPath(Canvas.WidthProperty));
            _Storyboard.Children.Add(expandWidth);

            var expandHeight = new DoubleAnimation();
            expandHeight.From = 0;
            expandHeight.To = FullHeight;
            expandHeight.Duration = new Duration(new TimeSpan(0, 0, 0, 0, PopupDuration));
            Storyboard.SetTargetName(expandHeight, "_PopupElement");
            Storyboard.SetTargetProperty(expandHeight, new PropertyPath(Canvas.HeightProperty));
            _Storyboard.Children.Add(expandHeight);

            var moveX = new DoubleAnimation();
            // The panel starts as a zero-sized point at the origin offset and its top-left corner
            // moves outward while it grows, so it expands towards PopupDirection.
            moveX.From = GetXOriginOffset();
            moveX.To = GetXOffset();
            moveX.Duration = new Duration(new TimeSpan(0, 0, 0, 0, PopupDuration));
            Storyboard.SetTargetName(moveX, "_PopupElement");
            Storyboard.SetTargetProperty(moveX, new PropertyPath(Canvas.LeftProperty));
            _Storyboard.Children.Add(moveX);

            var moveY = new DoubleAnimation();
            moveY.From = GetYOriginOffset();
            moveY.To = GetYOffset();
            moveY.Duration = new Duration(new TimeSpan(0, 0, 0, 0, PopupDuration));
            Storyboard.SetTargetName(moveY, "_PopupElement");
            Storyboard.SetTargetProperty(moveY, new PropertyPath(Canvas.TopProperty));
            _Storyboard.Children.Add(moveY);

            if (duration > 0)
            {
                // Cached before IsModal is forced on so OnTimedDisplayCompleted can put back the
                // caller's setting.
                _IsModalCache = IsModal;
                // Setting the storyboard duration makes Completed fire after the whole timed
                // display rather than after the expand animations, which is what triggers the
                // automatic close.
                _Storyboard.Duration = new Duration(new TimeSpan(0, 0, 0, 0, duration));
                _Storyboard.Completed -= new EventHandler(OnTimedDisplayCompleted);
                _Storyboard.Completed += new EventHandler(OnTimedDisplayCompleted);

                var fadeOpacity = new DoubleAnimation(1, 0, new Duration(new TimeSpan(0, 0, 0, 0, FadeDuration)));
                // The fade ends exactly at the timed duration; if FadeDuration exceeds duration it
                // starts at zero and is cut short, e.g. duration 3000 and fade 1000 start the fade
                // at 2000.
                fadeOpacity.BeginTime = new TimeSpan(0, 0, 0, 0, Math.Max(0, duration - FadeDuration));

                Storyboard.SetTargetName(fadeOpacity, "_PopupElement");
                Storyboard.SetTargetProperty(fadeOpacity, new PropertyPath(Canvas.OpacityProperty));
                _Storyboard.Children.Add(fadeOpacity);
                // Forcing IsModal stops a mouse leave or click from closing a timed popup early;
                // the real value is restored from _IsModalCache when the storyboard completes or the
                // popup is closed.
                IsModal = true;
            }

            LayoutRoot.Resources.Add(key, _Storyboard);
        }

        /// <summary>
        /// Assigns the mouse event handlers based on the current instance's state.
        /// </summary>
        private void SetMouseHandlers()
        {
            // Unassume all of the possible mouse handlers
            _Button.MouseLeftButtonUp -= new MouseButtonEventHandler(_Button_MouseLeftButtonUp);
            _Button.Click -= new RoutedEventHandler(_Button_Click);
            _Button.MouseEnter -= new MouseEventHandler(_Button_MouseEnter);
            _Button.MouseLeave -= new MouseEventHandler(_Button_MouseLeave);
            _Button.PreviewMouseDown -= new MouseButtonEventHandler(_Button_PreviewMouseDown);

            if (PopupMouseTrigger == MouseTrigger.Enter)
            {
                _Button.MouseEnter += new MouseEventHandler(_Button_MouseEnter);
                _Button.MouseLeave += new MouseEventHandler(_Button_MouseLeave);
                _Button.PreviewMouseDown += new MouseButtonEventHandler(_Button_PreviewMouseDown);
            }
            else
            {
                // Both MouseLeftButtonUp and Click are hooked; they run the same toggle logic.
                _Button.MouseLeftButtonUp += new MouseButtonEventHandler(_Button_MouseLeftButtonUp);
                _Button.Click += new RoutedEventHandler(_Button_Click);
            }
        }

        /// <summary>
        /// Updates the current display state and raises any required events.
        /// </summary>
        /// <param name="value">The new value to which the IsDisplayed will be set.</param>
        private void UpdateDisplayState(bool value)
        {
            IsDisplayed = value;
            if (IsDisplayed)
            {
                if (PopupShownEvent != null)
                {
                    // Both events pass null event args rather than EventArgs.Empty.
                    PopupShownEvent(this, null);
                }
            }
            else
            {
                if (PopupClosedEvent != null)
                {
                    PopupClosedEvent(this, null);
                }
            }
        }

        /// <summary>
        /// Responds to an end to the storyboard animation.
        /// </summary>
        private void OnTimedDisplayCompleted(object sender, EventArgs e)
        {
            _Storyboard.Completed -= OnTimedDisplayCompleted;
            IsModal = _IsModalCache;
            Close();
        }

        #region Public Display Methods
        public void Display()
        {
            this.Display(0);
        }

        public void Display(int duration)
        {
            // Refreshes a bound PopupChild from its source so the storyboard measures current
            // content.
            if (this.GetBindingExpression(InfoPopup.PopupChildProperty) != null)
            {
                this.GetBindingExpression(InfoPopup.PopupChildProperty).UpdateTarget();
            }

            BuildStoryboard(duration);
            // BuildStoryboard returns early before load or with no PopupChild, leaving _Storyboard
            // null on a first call, so nothing is shown in that case.
            if (_Storyboard == null)
            {
                return;
            }

            _Storyboard.Begin();
            UpdateDisplayState(true);
        }

        public void Close()
        {
            if (this.GetBindingExpression(InfoPopup.PopupChildProperty) != null)
            {
                this.GetBindingExpression(InfoPopup.PopupChildProperty).UpdateTarget();
            }

            // Before the first Display _Storyboard is null, so there is nothing to stop.
            if (_Storyboard != null)
            {
                if (_Storyboard.Duration.HasTimeSpan)
                {
                    _Storyboard.Completed -= OnTimedDisplayCompleted;
                    IsModal = _IsModalCache;
                }

                _Storyboard.Stop();
            }

            UpdateDisplayState(false);
        }
        #endregion
    }
}
