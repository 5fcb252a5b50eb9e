using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace CyveZo.Fuse2.AnimatedContentControl.AnimationStrategy
{
    /// <summary>
    /// Animator to fade out the control.
    /// </summary>
    internal class FadeOutAnimator : AnimatorBase
    {
        /// <summary>
        /// Animates a transition the specified strategy.
        /// </summary>
        public override void PerformAnimation()
        {
            if (AnimationTarget != null)
            {
                var storyboard = new Storyboard();

                var animation = new DoubleAnimationUsingKeyFrames();
                // The fade starts from the current opacity rather than 1, so an element that is
                // already partly transparent does not jump.
                var keyframe = new EasingDoubleKeyFrame(AnimationTarget.Opacity, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)));
                animation.KeyFrames.Add(keyframe);
                keyframe = new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.700)));

                animation.KeyFrames.Add(keyframe);

                Storyboard.SetTarget(animation, AnimationTarget);
                Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
                storyboard.Children.Add(animation);

                // Without AutoReverse the opacity goes down to 0 over 0.7 s and stays there,
                // so the element ends faded out after 0.7 s.
                storyboard.AutoReverse = false;

                storyboard.Begin();
            }
        }
    }
}
