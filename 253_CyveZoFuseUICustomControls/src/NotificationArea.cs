namespace CyveZo.Fuse.UI.CustomControls
{
    using CyveZo.Fuse.Support;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    //Contains the logic for the NotificationArea.
    [ContentProperty("Content")]
    public partial class NotificationArea : UserControl
    {
        //Represents the states of the NotificationArea.
        private enum ControlState
        {
            /// <summary>
            /// Closed is the first member, so the default value of _state is Closed. This matches
            /// the Collapsed default of true.
            /// </summary>
            Closed, Opening, Open, Closing
        }

        //Constant values to use in the NotificationArea.
        private static class LocalConstants
        {
            /// <summary>
            /// This index has two uses: it is the grid column that holds the content, and it is the
            /// index of the animation inside each storyboard.
            /// </summary>
            public const int CONTENT_INDEX = 0;
            /// <summary>
            /// In seconds. The control closes this long after it has fully opened.
            /// </summary>
            public const double DEFAULT_TIMEOUT = 15.00;
            public const double DEFAULT_EXPANSION_SIZE = 100.00;
            public const double DEFAULT_FIXED_SIZE = 100.00;
            public const double DEFAULT_ANIMATE_TIME = 0.50;
            /// <summary>
            /// These must match the x:Key values of the storyboards in NotificationArea.xaml.
            /// </summary>
            public const string XAML_SHOW_STORY = "ShowStory";
            public const string XAML_HIDE_STORY = "HideStory";
        }

        //The internal timer.
        private DispatcherTimer _timer;

        //Backing field for the control state.
        private ControlState _state;

        //Initializes the control and hooks up the clean up on unload.
        public NotificationArea()
        {
            InitializeComponent();
            Unloaded += Dispose;
            HasBeenDisplayed = false;
        }

        //Represents the timeout value. Only applies when the control is open.
        public static readonly DependencyProperty TimeoutProperty = DependencyProperty.Register("Timeout", typeof(double), typeof(NotificationArea),
                                                                                                new FrameworkPropertyMetadata(LocalConstants.DEFAULT_TIMEOUT, OnTimeoutChanged));

        //Represents if the control is collapsed or not.
        public static readonly DependencyProperty CollapsedProperty = DependencyProperty.Register("Collapsed", typeof(bool), typeof(NotificationArea),
                                                                                                  new FrameworkPropertyMetadata(true, OnCollapsedChanged));

        //The content to be used in the control.
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(FrameworkElement), typeof(NotificationArea),
                                                                                                new FrameworkPropertyMetadata(OnContentChanged));

        //Determines the fully expanded size of the control.
        public static readonly DependencyProperty ExpansionSizeProperty = DependencyProperty.Register("ExpansionSize", typeof(double), typeof(NotificationArea),
            new FrameworkPropertyMetadata(LocalConstants.DEFAULT_EXPANSION_SIZE, OnExpansionSizeChanged));

        //Determines the fixed size of the control.
        public static readonly DependencyProperty FixedSizeProperty = DependencyProperty.Register("FixedSize", typeof(double), typeof(NotificationArea),
                                                                                                   new FrameworkPropertyMetadata(LocalConstants.DEFAULT_FIXED_SIZE, OnFixedSizeChanged));

        //Determines the tunnel orientation.
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(NotificationArea),
                                                                                                    new FrameworkPropertyMetadata(Orientation.Vertical, OnOrientationChanged));

        //Determines the animate time.
        public static readonly DependencyProperty AnimateTimeProperty = DependencyProperty.Register("AnimateTime", typeof(double), typeof(NotificationArea),
                                                                                                    new FrameworkPropertyMetadata(LocalConstants.DEFAULT_ANIMATE_TIME, OnAnimateTimeChanged));

        //Determines if the control was dismissed by the user.
        public static readonly DependencyProperty IsUserDismissedProperty = DependencyProperty.Register("IsUserDismissed", typeof(bool), typeof(NotificationArea),
                                                                                                   new FrameworkPropertyMetadata(false));

        //Determines if the control has already been displayed.
        public static readonly DependencyProperty HasBeenDisplayedProperty = DependencyProperty.Register("HasBeenDisplayed", typeof(bool), typeof(NotificationArea));

        //Sets how long, in seconds, the notification area stays open
        //before it collapses by itself.
        public double Timeout
        {
            get { return (double)GetValue(TimeoutProperty); }
            set { SetValue(TimeoutProperty, value); }
        }

        //This method is called when the timeout property changes.
        //We try to make sure that the timeout property cannot hold
        //immediately foolish (negative) values.
        protected static void OnTimeoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NotificationArea;
            if (control == null) return;

            //Make sure that timeout can never
            //hold negative values.
            if (control.Timeout < 0.00)
            {
                Logger.LogData("Timeout cannot be negative");
                // Assigning the default here re-enters this callback once. The default is
                // positive, so it passes the check and the recursion stops.
                control.Timeout = LocalConstants.DEFAULT_TIMEOUT;
            }
        }

        public bool Collapsed
        {
            get { return (bool)GetValue(CollapsedProperty); }
            set { SetValue(CollapsedProperty, value); }
        }
        //This method is called whenever the Collapsed property changes.
        //We react to the change of this property value by calling
        //a state change.
        protected static void OnCollapsedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NotificationArea;
            if (control == null) return;
            // A DependencyProperty callback only fires when the value actually changes. Setting
            // Collapsed to the value it already has never reaches ChangeState.
            control.ChangeState();
        }

        //Sets the main content. N.B. When setting the content, ensure that the width and height
        //parameters are set because the animation will use them to define size.
        //This can be done both from a xaml setup or by code.
        public FrameworkElement Content
        {
            get { return (FrameworkElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }
        //This is called when the content is changed.
        //We simply call a method here to update the Content in
        //the Grid control that holds it.
        protected static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NotificationArea;
            if (control == null) return;
            control.SetContent();
        }

        //Determines how much to animate the control by. This depends on the
        //the orientation property. In the open state, width or height will equal this property.
        public double ExpansionSize
        {
            get { return (double)GetValue(ExpansionSizeProperty); }
            set { SetValue(ExpansionSizeProperty, value); }
        }
        //This method is called when the expansion size changes.
        //We force the expansion size to never be negative and we
        //update the storyboards whenever this property changes.
        protected static void OnExpansionSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NotificationArea;
            if (control == null) return;

            //Ensure that expansion size can never be negative.
            if (control.ExpansionSize < 0.00)
            {
                Logger.LogData("Expansion size cannot be negative");
                control.ExpansionSize = LocalConstants.DEFAULT_EXPANSION_SIZE;
            }
            // This resets the story values and the local Width/Height to the collapsed, full-run
            // defaults, whatever state the control is in.
            control.UpdateControlLayout();
        }

        //Sets the fixed size of the notification area. When the control is collapsed, this property determines
        //width or height, depending on the orientation.
        public double FixedSize
        {
            get { return (double)GetValue(FixedSizeProperty); }
            set { SetValue(FixedSizeProperty, value); }
        }
        //This is called when the fixed size is changed. We ensure
        //that we force the fixed size to never be negative. We also
        //call a method here to update the control layout of the control.
        protected static void OnFixedSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NotificationArea;
            if (control == null) return;

            //Ensure that fixed size can never be negative.
            if (control.FixedSize < 0.00)
            {
                Logger.LogData("Fixed size cannot be negative");
                control.FixedSize = LocalConstants.DEFAULT_FIXED_SIZE;
            }
            control.UpdateControlLayout();
        }

        //Sets the notification area orientation. This can either be vertical or horizontal, and essentially
        //just sets which value (width or height) should be shrunk to zero when the control animates in and
        //out of view.
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
        //This method is called whenever the orientation property value changes.
        //We simply re-arrange the control layout here.
        protected static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NotificationArea;
            if (control == null) return;
            control.UpdateControlLayout();
        }

        //Sets the animate time in seconds.
        public double AnimateTime
        {
            get { return (double)GetValue(AnimateTimeProperty); }
            set { SetValue(AnimateTimeProperty, value); }
        }
        //This method is called when the animate time property changes.
        //We simply force the property value to never be negative. We also
        //call a method here to update the control layout.
        protected static void OnAnimateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NotificationArea;
            if (d == null) return;

            //Make sure that we can never animate
            //with negative time.
            if (control.AnimateTime < 0.00)
            {
                Logger.LogData("Animate time cannot be negative");
                control.AnimateTime = LocalConstants.DEFAULT_ANIMATE_TIME;
            }
            control.UpdateControlLayout();
        }

        //Determines if the notification area was dismissed by the user.
        public bool IsUserDismissed
        {
            get { return (bool)GetValue(IsUserDismissedProperty); }
            set { SetValue(IsUserDismissedProperty, value); }
        }

        //Determines if the notification area was displayed.
        public bool HasBeenDisplayed
        {
            get { return (bool)GetValue(HasBeenDisplayedProperty); }
            set { SetValue(HasBeenDisplayedProperty, value); }
        }

        protected void CloseClick(object sender, RoutedEventArgs e)
        {
            // Collapsed is set first, so ChangeState runs synchronously. IsUserDismissed then
            // separates a user close from a timeout close, which leaves it untouched.
            Collapsed = true;
            IsUserDismissed = true;
        }

        protected void TimerExpired(object sender, EventArgs e)
        {
            // A DispatcherTimer raises Tick on the UI thread, so no marshaling is needed. Tick
            // repeats until StopTimer runs, which the Open branch of ChangeState does.
            Collapsed = true;
        }

        //Contains final checks for control unloaded, to ensure that
        //notification area gets put in terms that allow it to avoid memory leaks.
        protected void Dispose(object sender, RoutedEventArgs e)
        {
            // _timer is only created once the control has fully opened at least once. A control
            // that never opened is left as it is.
            if (_timer != null)
            {
                // If the control is Open, collapsing it stops the timer through ChangeState and
                // starts hiding. StopTimer below then stops the timer again.
                Collapsed = true;
                StopTimer();
            }
        }

        //This event is raised when the control completes the
        //show story. The timer gets started after the
        //control has been fully expanded.
        protected void ShowStoryComplete(object sender, EventArgs e)
        {
            //If we are opening, start the timer
            //that collapses the control again.
            if (_state == ControlState.Opening)
            {
                // This is reached both after a normal open and after a reversed close, because
                // CancelHideStory leaves the state at Opening.
                StartTimer();
                //We are done opening.
                _state = ControlState.Open;
            }

            // This is set on every show completion, whatever the state was.
            HasBeenDisplayed = true;
        }

        //This event is raised when the control completes
        //the hide story.
        protected void HideStoryComplete(object sender, EventArgs e)
        {
            //If we are closing, the control finished
            //closing.
            if (_state == ControlState.Closing)
            {
                //We are done closing.
                _state = ControlState.Closed;
            }
        }

        //Decides which action to perform in regards to the state
        //the control is in when the Collapsed state changes.
        protected void ChangeState()
        {
            //First we need to determine the actual dimension of the control.
            //Use height for vertical animation; otherwise, use width.
            var size = Orientation == Orientation.Vertical ? ActualHeight : ActualWidth;
            //The part of the animation time that matches the current size
            //of the control, relative to the full expansion size.
            var elapsedTime = (Orientation == Orientation.Vertical ? ActualHeight : ActualWidth) / ExpansionSize * AnimateTime;
            //The control can be in one of four states: Closed, Opening, Open, Closing.
            //How we handle the change in the control visibility depends on this state.
            switch (_state)
            {
                /*
                 * When control is closed (close animation has finished running), we simply animate.
                 * 
                 * Possible State Changes:
                 * 1. Control is expanded: a) Animate.
                 * 
                 * */
                case ControlState.Closed:
                    // A full open from 0 to ExpansionSize over AnimateTime, using the values set
                    // by the last UpdateControlLayout.
                    if (!Collapsed) ExecuteShowStory();
                    break;

                /*
                 * When control is opening (open animation in progress), while closing we
                 * want to cancel the animation, start the close animation from the current
                 * size, and run it for the time already spent opening.
                 * 
                 * Possible State Changes:
                 * 1. Control is collapsed: a) Cancel the open animation, b) set the animation
                 *    start value and time, c) Animate closing.
                 * 
                 * */
                case ControlState.Opening:
                    // Expanding again while opening needs no action, so only a collapse is handled
                    // here.
                    if (Collapsed)
                    {
                        CancelShowStory();
                        // This also sets the show story's 'To' to the current size.
                        // UpdateControlLayout at the end of ChangeState sets 'To', 'From' and
                        // duration back to ExpansionSize, 0 and AnimateTime for the next run.
                        SetStoryExpansionDimension(size);
                        // The reversed close runs for the time already spent opening. With
                        // ExpansionSize 100, AnimateTime 0.5 and a current height of 40, it runs
                        // 40 / 100 * 0.5 = 0.2 s from 40 down to the hide story's 'To' value.
                        SetStoryAnimationTime(elapsedTime);
                        ExecuteHideStory();
                    }
                    break;

                /*
                 * When control is open (open animation has finished running), we simply animate.
 
                 * Possible State Changes:
                 * 1. Close button/timer expired: a) Stop timer, b) Animate.
                 * 
                 * */
                case ControlState.Open:
                    // The timer must stop before hiding. Otherwise a later Tick would set
                    // Collapsed again.
                    if (Collapsed)
                    {
                        StopTimer();
                        ExecuteHideStory();
                    }
                    break;

                /*
                 * When control is closing (close animation in progress), while opening we
                 * want to cancel the animation, start the open animation from the current
                 * size, and run it for the remaining time.
                 * 
                 * Possible State Changes:
                 * 1. Control is expanded: a) Cancel the close animation, b) set the animation
                 *    start value and time, c) Animate opening.
                 * 
                 * */
                case ControlState.Closing:
                    // Collapsing again while closing needs no action, so only an expand is handled
                    // here.
                    if (!Collapsed)
                    {
                        CancelHideStory();
                        SetStoryStartingDimension(size);
                        // The reversed open runs only for the time left. With the same numbers and
                        // a height of 40, it runs 0.5 - 0.2 = 0.3 s. If the measured size exceeds
                        // ExpansionSize, the time is negative, and SetStoryAnimationTime logs it
                        // and keeps the previous duration.
                        SetStoryAnimationTime(AnimateTime - elapsedTime);
                        ExecuteShowStory();
                    }
                    break;
            }

            //Update the size.
            UpdateControlLayout();
        }

        //Overwrites the content of the notification area
        //with content that was provided either through xaml or
        //code. N.B. For reasonable use of this control width and height
        //should be explicitly defined.
        protected void SetContent()
        {
            try
            {
                // first, remove any existing user specified content
                for (int i = 0; i < MainGrid.Children.Count; i++)
                {
                    UIElement element = MainGrid.Children[i];
                    // Children with no Grid.Column set report column 0, so they are removed as
                    // content. The close button is in column 1 and stays.
                    if (Grid.GetColumn(element) == LocalConstants.CONTENT_INDEX)
                    {
                        MainGrid.Children.Remove(element);
                    }
                }
                // UIElementCollection.Add throws on null, so a null Content ends up in the handler
                // below.
                MainGrid.Children.Add((FrameworkElement)Content);
                Grid.SetColumn((FrameworkElement)Content, LocalConstants.CONTENT_INDEX);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        //Expands the control.
        protected void ExecuteShowStory()
        {
            // TryFindResource searches from this control up the resource tree and returns null,
            // rather than throwing, when the key is missing.
            var showStory = (Storyboard)TryFindResource(LocalConstants.XAML_SHOW_STORY);
            if (showStory == null)
            {
                Logger.LogData("Could not animate notification area show.");
            }

            //Listen for completion.
            showStory.Completed += ShowStoryComplete;

            //Set the control state.
            _state = ControlState.Opening;
            try
            {
                //Start opening.
                showStory.Begin(this);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        //Collapses the control.
        protected void ExecuteHideStory()
        {
            var hideStory = (Storyboard)TryFindResource(LocalConstants.XAML_HIDE_STORY);
            if (hideStory == null)
            {
                Logger.LogData("Could not animate NotificationArea show.");
            }

            //Listen for completion.
            hideStory.Completed += HideStoryComplete;

            //Set control state.
            _state = ControlState.Closing;

            try
            {
                //Start closing.
                hideStory.Begin(this);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        //Cancels the opening animation of the control.
        protected void CancelShowStory()
        {
            var showSotry = (Storyboard)TryFindResource(LocalConstants.XAML_SHOW_STORY);
            if (showSotry == null)
            {
                Logger.LogData("Could not cancel notification area show.");
            }

            try
            {
                //Cancel animation.
                showSotry.Stop();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            //Do cleanup.
            showSotry.Completed -= ShowStoryComplete;

            //Set control state.
            _state = ControlState.Closing;
        }

        //Cancels the close animation of the control.
        protected void CancelHideStory()
        {
            var hideStroy = (Storyboard)TryFindResource(LocalConstants.XAML_HIDE_STORY);
            if (hideStroy == null)
            {
                Logger.LogData("Could not cancel notification area hide.");
            }
            try
            {
                //Cancel animation.
                hideStroy.Stop();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            //Do cleanup.
            hideStroy.Completed -= HideStoryComplete;

            //Set control state.
            _state = ControlState.Opening;
        }

        //Updates size and position of the control.
        //The logic of this method first determines which
        //animation property should be affected, based on the
        //orientation, and then sets the sizing properties.
        protected void UpdateControlLayout()
        {
            //If the Orientation is horizontal, the width property
            //of the control should be effected.
            if (Orientation == Orientation.Horizontal)
            {
                // Horizontal: Width animates from 0, and Height stays at FixedSize. Setting the
                // local value to 0 keeps the control closed when no animation holds a value.
                Width = 0.00;
                Height = FixedSize;
                //Affect the correct property.
                SetStoryTargetProperty(new PropertyPath(WidthProperty));
            }
            //Otherwise the height property should be affected.
            else
            {
                // Vertical: Height animates from 0, and Width stays at FixedSize.
                Width = FixedSize;
                Height = 0.00;
                //Affect the correct property.
                SetStoryTargetProperty(new PropertyPath(HeightProperty));
            }

            //Now set the sizing
            SetStoryExpansionDimension(ExpansionSize);
            // Full-run defaults: show goes 0 to ExpansionSize and hide goes ExpansionSize to 0,
            // both over AnimateTime. With the defaults, that is 0 to 100 in 0.5 s.
            SetStoryStartingDimension(0.00);
            SetStoryAnimationTime(AnimateTime);
        }

        //Sets the target property for both animations.
        protected void SetStoryTargetProperty(PropertyPath path)
        {
            //Get the storyboards.
            var showStory = (Storyboard)TryFindResource(LocalConstants.XAML_SHOW_STORY);
            var hideStory = (Storyboard)TryFindResource(LocalConstants.XAML_HIDE_STORY);
            if (showStory == null || hideStory == null || path == null)
            {
                Logger.LogData("Could not update storyboard target property");
                return;
            }

            //Set target properties.
            Storyboard.SetTargetProperty(showStory, path);
            // Both stories share one target property, so opening and closing always act on the
            // same dimension.
            Storyboard.SetTargetProperty(hideStory, path);
        }

        //Sets the 'To' value of the show animation, and the 'From' value of the hide animation.
        protected void SetStoryExpansionDimension(double dimension)
        {
            //Can't set negative values.
            if (dimension < 0.00)
            {
                Logger.LogData("Story expansion dimension cannot be negative.");
                return;
            }

            //Get animations.
            var showDoubleAnimation = RetrieveAnimation(LocalConstants.XAML_SHOW_STORY);
            var hideDoubleAnimation = RetrieveAnimation(LocalConstants.XAML_HIDE_STORY);

            //No reason to go on if animation was not retrieved.
            if (showDoubleAnimation == null || hideDoubleAnimation == null)
            {
                return;
            }

            //Update animations.
            showDoubleAnimation.To = hideDoubleAnimation.From = dimension;
        }

        //Sets 'To' value of the hide animation, and the 'From' value of the show animation.
        protected void SetStoryStartingDimension(double dimension)
        {
            //There cannot be negative animation.
            if (dimension < 0.00)
            {
                Logger.LogData("Story start dimension cannot be negative.");
                return;
            }

            //Get animations.
            var showDoubleAnimation = RetrieveAnimation(LocalConstants.XAML_SHOW_STORY);
            var hideDoubleAnimation = RetrieveAnimation(LocalConstants.XAML_HIDE_STORY);

            //No reason to go on if animation was not retrieved.
            if (showDoubleAnimation == null || hideDoubleAnimation == null)
            {
                return;
            }

            //Update animations.
            showDoubleAnimation.From = hideDoubleAnimation.To = dimension;
        }

        //Sets the duration of both animations.
        protected void SetStoryAnimationTime(double animateTime)
        {
            //No reason to go negative.
            if (animateTime < 0.00)
            {
                Logger.LogData("Story animation time cannot be negative");
                return;
            }

            //Get animations.
            var showDoubleAnimation = RetrieveAnimation(LocalConstants.XAML_SHOW_STORY);
            var hideDoubleAnimation = RetrieveAnimation(LocalConstants.XAML_HIDE_STORY);

            //No reason to go on if animation was not retrieved.
            if (showDoubleAnimation == null || hideDoubleAnimation == null)
            {
                return;
            }

            //Update animations.
            try
            {
                // TimeSpan.FromSeconds throws OverflowException for values too large for a
                // TimeSpan, and ArgumentException for NaN. Both leave the previous durations in
                // place. 0.5 gives 500 ms, and 0 makes the change instant.
                showDoubleAnimation.Duration = hideDoubleAnimation.Duration = TimeSpan.FromSeconds(animateTime);
            }
            catch (OverflowException ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        //Gets a resource animation, based on storyboard key.
        protected DoubleAnimation RetrieveAnimation(string storyBoardName)
        {
            //Retrieve story board.
            var story = (Storyboard)TryFindResource(storyBoardName);
            if (story == null)
            {
                Logger.LogData("Invalid storyboard");
                return null;
            }

            //Does the storyboard hold an animation?
            if (story.Children.Count < 1)
            {
                Logger.LogData("Storyboard has no children");
                return null;
            }

            //Get the animation
            var animation = (DoubleAnimation)story.Children[LocalConstants.CONTENT_INDEX];
            if (animation == null)
            {
                Logger.LogData("No doubleanimation defined");
            }
            // Only the first child of the storyboard is adjusted. Any further children keep their
            // XAML values.
            return animation;
        }

        //Starts the timer.
        protected void StartTimer()
        {
            //Timeout cannot be negative.
            if (Timeout < 0.00)
            {
                // OnTimeoutChanged already resets negative values, so this guard only applies if
                // that reset did not happen.
                ExceptionHandler.HandleException(new ArgumentOutOfRangeException("Timeout cannot be negative"));
                return;
            }

            //Set up timer.
            try
            {
                // A new timer is created on each full open. StopTimer unhooks Tick from the
                // previous one.
                _timer = new DispatcherTimer();
                _timer.Tick += TimerExpired;
                // Timeout is read once here. A change made while the control is open takes effect
                // at the next opening.
                _timer.Interval = TimeSpan.FromSeconds(Timeout);
                _timer.Start();
            }
            catch (OverflowException ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        //Stops the internal timer.
        protected void StopTimer()
        {
            //No reason to procceed.
            if (_timer == null)
            {
                Logger.LogData("Null timer reference in stop timer");
                return;
            }
            try
            {
                _timer.Stop();
                // Unhooking Tick means the stopped timer no longer calls into this control.
                _timer.Tick -= TimerExpired;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
