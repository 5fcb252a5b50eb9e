using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

namespace CyveZo.Fuse2.AnimatedContentControl.AnimationStrategy
{
    /// <summary>
    /// Animator to slide the control to the right.
    /// </summary>
    internal class SlideRightAnimator : AnimatorBase
    {
        private DoubleAnimation _DoubleAnimation;

        /// <summary>
        /// Animates a transition.
        /// </summary>
        public override void PerformAnimation()
        {
            HandleAnimation();
        }

        /// <summary>
        /// Starts the storyboard.
        /// </summary>
        private void HandleAnimation()
        {
            // Animation to show animation target (content)
            var animationTargetTransformationEffect = new TranslateTransform();

            // Animation to hide snapshot (real control content before animation).
            var snapShotTransformationEffect = new TranslateTransform();

            // Set the effect on the snapshot
            SnapShot.RenderTransform = snapShotTransformationEffect;

            // Set the effect on the content
            AnimationTarget.RenderTransform = animationTargetTransformationEffect;

            // Show snapshot
            SnapShot.Visibility = Visibility.Visible;

            // Pull in new content
            animationTargetTransformationEffect.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(-AnimationTarget.ActualWidth, 0));

            // With a width of 400, the new content moves from -400 to 0, entering from the left.
            // The snapshot moves from 0 to 400, leaving to the right.

            // Detach the handler from any earlier animation that is still running, so only the
            // animation created below carries the live handler.
            if (_DoubleAnimation != null)
                _DoubleAnimation.Completed -= DoubleAnimation_Completed;
            
            // Animate out old content
            _DoubleAnimation = CreateAnimation(0, AnimationTarget.ActualWidth);
            _DoubleAnimation.Completed += DoubleAnimation_Completed;
            // Only this snapshot animation raises the completion event. Its Completed handler
            // hides the snapshot and runs the action.
            snapShotTransformationEffect.BeginAnimation(TranslateTransform.XProperty, _DoubleAnimation);
        }

        private void DoubleAnimation_Completed(object sender, EventArgs e)
        {
            _DoubleAnimation.Completed -= DoubleAnimation_Completed;
            _DoubleAnimation = null;
            // Hiding the snapshot keeps its space in the layout, unlike Collapsed, so the layout
            // does not change when the slide ends.
            SnapShot.Visibility = Visibility.Hidden;
            AnimationCompletedAction?.Invoke();
            // Clearing the action means a later slide runs nothing unless the action is assigned
            // again.
            AnimationCompletedAction = null;
        }

        /// <summary>
        /// Creates an animation with the specified values.
        /// </summary>
        /// <param name="from">The from value.</param>
        /// <param name="to">The to value.</param>
        /// <returns>A DoubleAnimation.</returns>
        private DoubleAnimation CreateAnimation(double from, double to)
        {
            var easingFunction = new BackEase { Amplitude = 0.1, EasingMode = EasingMode.EaseOut };
            return new DoubleAnimation(from, to, new Duration(TimeSpan.FromSeconds(1)))
            {
                EasingFunction = easingFunction
            };
        }
    }
}
