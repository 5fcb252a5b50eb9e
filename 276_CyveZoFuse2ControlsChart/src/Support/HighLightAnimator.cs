/*
 * Fades a target element's opacity from its current value to zero over twenty seconds with a
 * storyboard, then raises Complete once the storyboard finishes. With no target set, Animate does
 * nothing and Complete never fires.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace CyveZo.Fuse2.Controls.Chart.Support
{
    internal class HighLightAnimator
    {
        /// <summary>
        /// Used as a number of seconds for the final key frame.
        /// </summary>
        private const int REALLAXATION_TIME = 20;
        public FrameworkElement AnimationTarget { get; set; }

        public event EventHandler Complete;

        public void Animate()
        {
            if (AnimationTarget != null)
            {
                Storyboard story = new Storyboard();
                var blinkAnimate = new DoubleAnimationUsingKeyFrames();

                var keyFrame = new EasingDoubleKeyFrame(AnimationTarget.Opacity, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)));
                blinkAnimate.KeyFrames.Add(keyFrame);

                keyFrame = new EasingDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(REALLAXATION_TIME)));
                blinkAnimate.KeyFrames.Add(keyFrame);

                Storyboard.SetTarget(blinkAnimate, AnimationTarget);
                Storyboard.SetTargetProperty(blinkAnimate, new PropertyPath(FrameworkElement.OpacityProperty));
                story.Children.Add(blinkAnimate);

                // The handler is removed again on completion, so the finished storyboard drops its
                // reference to this animator.
                story.Completed += StoryBoard_Completed;
                // Under WPF's default HoldEnd fill behavior, the opacity stays at zero after
                // completion until the animation is removed.
                story.Begin();
            }
        }

        private void StoryBoard_Completed(object sender, EventArgs e)
        {
            Storyboard strySend = sender as Storyboard;
            if (strySend != null)
            {
                strySend.Completed -= StoryBoard_Completed;
            }

            Complete?.Invoke(this, EventArgs.Empty);
        }
    }
}
