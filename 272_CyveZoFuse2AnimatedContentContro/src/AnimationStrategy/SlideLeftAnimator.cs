using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

namespace CyveZo.Fuse2.AnimatedContentControl.AnimationStrategy
{
    /// <summary>
    /// Animator to slide the control to the left.
    /// </summary>
    internal class SlideLeftAnimator : AnimatorBase
    {
        private DoubleAnimation _DoubleAnimation;

        /// <summary>
        /// Animates a transition.
        /// </summary>
        public override void PerformAnimation()
        {
            BeginAnimateContentReplacement();
        }

        /// <summary>
        /// Starts the storyboard.
        /// </summary>
        private void BeginAnimateContentReplacement()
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
            animationTargetTransformationEffect.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(AnimationTarget.ActualWidth, 0));

            // Detaching the handler from an earlier, unfinished slide keeps its Completed event
            // from hiding the snapshot or running the action for this slide.
            if (_DoubleAnimation != null)
                _DoubleAnimation.Completed -= DoubleAnimation_Completed;

            // Animate out old content
            _DoubleAnimation = CreateAnimation(0, -AnimationTarget.ActualWidth);
            // The completion handler is hooked only to the outgoing snapshot animation, so it
            // fires once per slide.
            _DoubleAnimation.Completed += DoubleAnimation_Completed;
            snapShotTransformationEffect.BeginAnimation(TranslateTransform.XProperty, _DoubleAnimation);
        }

        /// <summary>
        /// This handler drops the animation reference, hides the snapshot again and runs the
        /// completion action once. The action is then cleared, so later slides run nothing unless
        /// it is assigned again.
        /// </summary>
        private void DoubleAnimation_Completed(object sender, EventArgs e)
        {
            _DoubleAnimation.Completed -= DoubleAnimation_Completed;
            _DoubleAnimation = null;

            SnapShot.Visibility = Visibility.Hidden;
            AnimationCompletedAction?.Invoke();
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
            // An Amplitude of 0.1 gives a slight overshoot past the end value before settling.
            // Both halves use the same 1 s duration, so they finish together.
            var easingFunction = new BackEase {Amplitude = 0.1, EasingMode = EasingMode.EaseOut};
            return new DoubleAnimation(from, to, new Duration(TimeSpan.FromSeconds(1)))
            {
                EasingFunction = easingFunction
            };
        }
    }
}
