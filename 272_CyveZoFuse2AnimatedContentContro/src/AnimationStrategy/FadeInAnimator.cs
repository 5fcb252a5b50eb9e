/*
 * Fades the target element in by animating its Opacity from 0 to 1 over 0.7 seconds in a
 * one-animation storyboard; with no target it does nothing, and it uses neither the inherited
 * snapshot nor the completion action.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace CyveZo.Fuse2.AnimatedContentControl.AnimationStrategy
{
    /// <summary>
    /// Animator to fade in the control.
    /// </summary>
    internal class FadeInAnimator : AnimatorBase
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
                // A key frame at time zero jumps opacity to 0, so the fade starts from transparent
                // whatever the current value.
                var keyframe = new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)));
                animation.KeyFrames.Add(keyframe);
                keyframe = new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.700)));

                animation.KeyFrames.Add(keyframe);
                
                Storyboard.SetTarget(animation, AnimationTarget);
                Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
                storyboard.Children.Add(animation);

                storyboard.Begin();

            }
        }
    }
}
