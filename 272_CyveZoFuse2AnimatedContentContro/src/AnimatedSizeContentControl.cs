/*
 * A ContentControl that resizes itself to a requested size by animating its Width and Height,
 * driven by executing the Prism DelegateCommand it exposes as AnimateCommand. Animate clamps
 * negative dimensions to zero and raises the dispatcher thread's priority. It then either builds a
 * storyboard of two eased key-frame animations starting at the current ActualWidth and
 * ActualHeight, or sets the size directly when animation is disabled. Both paths finish in
 * Storyboard_Completed, which clears IsAnimating, restores the saved thread priority, runs
 * AnimatedCommand when it can execute, and flips AnimationToggle.
 */
using Prism.Commands;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Threading;

namespace CyveZo.Fuse2.AnimatedContentControl
{
    public class AnimatedSizeContentControl : ContentControl, IDisposable
    {
        #region Member Fields

        /// <summary>
        /// Priority of the dispatcher thread before a resize began; Animate writes it only while
        /// IsAnimating is false, and Storyboard_Completed puts it back.
        /// </summary>
        private ThreadPriority _PreviousThreadPriority;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Set true just before a storyboard begins and false in Storyboard_Completed; Animate
        /// reads it to decide whether to capture the thread priority.
        /// </summary>
        public static readonly DependencyProperty IsAnimatingProperty =
            DependencyProperty.Register("IsAnimating", typeof(bool), typeof(AnimatedSizeContentControl));

        public bool IsAnimating
        {
            get => (bool)GetValue(IsAnimatingProperty);
            set => SetValue(IsAnimatingProperty, value);
        }

        public static readonly DependencyProperty AnimateCommandProperty =
            DependencyProperty.Register("AnimateCommand", typeof(ICommand), typeof(AnimatedSizeContentControl));

        public ICommand AnimateCommand
        {
            get => (ICommand)GetValue(AnimateCommandProperty);
            set => SetValue(AnimateCommandProperty, value);
        }

        public static readonly DependencyProperty AnimatedCommandProperty =
            DependencyProperty.Register("AnimatedCommand", typeof(ICommand), typeof(AnimatedSizeContentControl));

        public ICommand AnimatedCommand
        {
            get => (ICommand)GetValue(AnimatedCommandProperty);
            set => SetValue(AnimatedCommandProperty, value);
        }

        public static readonly DependencyProperty AnimationTimeSpanProperty =
            DependencyProperty.Register("AnimationTimeSpan", typeof(TimeSpan), typeof(AnimatedSizeContentControl),
            new PropertyMetadata(TimeSpan.FromMilliseconds(500d), null, CoerceAnimationTimeSpan));

        public TimeSpan AnimationTimeSpan
        {
            get => (TimeSpan)GetValue(AnimationTimeSpanProperty);
            set => SetValue(AnimationTimeSpanProperty, value);
        }

        /// <summary>
        /// Registered as the coercion callback above, so the property always reads back at least
        /// zero, e.g. setting -200 ms reads back as TimeSpan.Zero.
        /// </summary>
        public static object CoerceAnimationTimeSpan(DependencyObject d, object value)
        {
            TimeSpan newValue = (TimeSpan)value;

            // not allow negative animation durations
            return newValue < TimeSpan.Zero ? TimeSpan.Zero : newValue;
        }

        public static readonly DependencyProperty AnimationFramerateProperty =
            DependencyProperty.Register("AnimationFramerate", typeof(int), typeof(AnimatedSizeContentControl),
            new PropertyMetadata(30, null, CoerceAnimationFramerate));

        public int AnimationFramerate
        {
            get => (int)GetValue(AnimationFramerateProperty);
            set => SetValue(AnimationFramerateProperty, value);
        }

        /// <summary>
        /// Clamped value feeds Timeline.SetDesiredFrameRate for the storyboard and each animation,
        /// e.g. setting -5 reads back as 0.
        /// </summary>
        public static object CoerceAnimationFramerate(DependencyObject d, object value)
        {
            int newValue = (int)value;

            // not allow negative frame rates
            return newValue < 0 ? 0 : newValue;
        }

        public static readonly DependencyProperty IsAnimationEnabledProperty =
            DependencyProperty.Register("IsAnimationEnabled", typeof(bool), typeof(AnimatedSizeContentControl),
            new PropertyMetadata(true));

        public bool IsAnimationEnabled
        {
            get => (bool)GetValue(IsAnimationEnabledProperty);
            set => SetValue(IsAnimationEnabledProperty, value);
        }

        /// <summary>
        /// Inverted on every completion, so each finished resize changes this value whichever path
        /// produced it.
        /// </summary>
        public static readonly DependencyProperty AnimationToggleProperty =
            DependencyProperty.Register("AnimationToggle", typeof(bool), typeof(AnimatedSizeContentControl));

        public bool AnimationToggle
        {
            get => (bool)GetValue(AnimationToggleProperty);
            set => SetValue(AnimationToggleProperty, value);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// AnimateCommand is created here, so executing it with a Size starts a resize; a null
        /// parameter makes Animate do nothing.
        /// </summary>
        public AnimatedSizeContentControl()
        {
            // create commands
            AnimateCommand = new DelegateCommand<Size?>(Animate);
        }

        #endregion

        #region Private Methods

        void Animate(Size? size)
        {
            if (size.HasValue)
            {
                var newSize = size.Value;

                // Negative dimensions become zero, e.g. a requested (-10, 40) becomes (0, 40).
                if (newSize.Height < 0)
                {
                    newSize.Height = 0;
                }

                if (newSize.Width < 0)
                {
                    newSize.Width = 0;
                }

                // Capturing only when idle matters: a second call during a running animation would
                // otherwise save Highest as the previous priority and completion would leave the
                // thread at Highest.
                if (!IsAnimating)
                {
                    _PreviousThreadPriority = Dispatcher.Thread.Priority;
                }
                // Raised on both branches; only Storyboard_Completed lowers it again.
                Dispatcher.Thread.Priority = ThreadPriority.Highest;

                if (IsAnimationEnabled)
                {
                    // create storyboard
                    var storyboard = CreateStoryboard();
                    // create width timeline
                    var widthAnimation = CreateDoubleAnimation(this, WidthProperty, ActualWidth, newSize.Width);
                    if (widthAnimation != null)
                    {
                        storyboard.Children.Add(widthAnimation);
                    }
                    // create height timeline
                    var heightAnimation = CreateDoubleAnimation(this, HeightProperty, ActualHeight, newSize.Height);
                    if (heightAnimation != null)
                    {
                        storyboard.Children.Add(heightAnimation);
                    }

                    // apply the animation
                    IsAnimating = true;
                    // The storyboard holds its end values (HoldEnd), so the animated Width and
                    // Height stay in effect after it completes.
                    storyboard.Begin(this, true);
                }
                else
                {
                    this.Width = newSize.Width;
                    this.Height = newSize.Height;

                    // Called directly so that the non-animated path gets the same completion
                    // effects as a finished storyboard.
                    Storyboard_Completed(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Each call makes a new storyboard with its own Completed subscription; its duration
        /// equals the end key time of the child animations.
        /// </summary>
        Storyboard CreateStoryboard()
        {
            var storyboard = new Storyboard();
            storyboard.FillBehavior = FillBehavior.HoldEnd;
            storyboard.Duration = new Duration(this.AnimationTimeSpan);
            storyboard.Completed += new EventHandler(Storyboard_Completed);
            Timeline.SetDesiredFrameRate(storyboard, AnimationFramerate);

            return storyboard;
        }

        CubicEase CreateCubicEase()
        {
            var cubicEase = new CubicEase();
            // EaseOut makes the size change quickly at first and slow down toward the target.
            cubicEase.EasingMode = EasingMode.EaseOut;
            cubicEase.Ease(0d);

            return cubicEase;
        }

        /// <summary>
        /// Create new double animation.
        /// </summary>
        /// <param name="target">Dependency object that is the target of animation.</param>
        /// <param name="targetProperty">Dependency property that is the target of animation.</param>
        /// <param name="from">Starting value.</param>
        /// <param name="to">Ending value.</param>
        /// <returns>Return new instance of double animation or null.</returns>
        DoubleAnimationUsingKeyFrames CreateDoubleAnimation(DependencyObject target, DependencyProperty targetProperty, double from, double to)
        {
            if (target == null || targetProperty == null)
            {
                return null;
            }

            // One ease instance serves both key frames; a key frame's easing shapes the segment
            // ending at it, so the frame at time zero contributes none.
            var easing = CreateCubicEase();

            var animation = new DoubleAnimationUsingKeyFrames();

            // For example, with ActualWidth 120 and a target of 300, Width goes from 120 at 0 ms
            // to 300 at the default 500 ms.
            animation.KeyFrames.Add(new EasingDoubleKeyFrame(from, KeyTime.FromTimeSpan(TimeSpan.Zero), easing));
            animation.KeyFrames.Add(new EasingDoubleKeyFrame(to, KeyTime.FromTimeSpan(this.AnimationTimeSpan), easing));

            animation.Duration = this.AnimationTimeSpan;
            Timeline.SetDesiredFrameRate(animation, AnimationFramerate);

            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, new PropertyPath(targetProperty));

            return animation;
        }

        /// <summary>
        /// Handles both a finished storyboard and the direct call from the non-animated branch.
        /// </summary>
        void Storyboard_Completed(object sender, EventArgs e)
        {
            IsAnimating = false;

            Dispatcher.Thread.Priority = _PreviousThreadPriority;

            // notify completion
            if (this.AnimatedCommand != null)
            {
                if (this.AnimatedCommand.CanExecute(null))
                {
                    this.AnimatedCommand.Execute(null);
                }
            }

            AnimationToggle = !AnimationToggle;
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Standard dispose pattern; no finalizer is declared here, and SuppressFinalize covers any
        /// a subclass adds.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Clearing the local value drops the command that refers back to Animate, so later
                // resize requests through this property cannot reach it.
                this.AnimateCommand = null;
            }
        }

        #endregion
    }
}
