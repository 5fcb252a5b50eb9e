using System;
using System.Windows;
using System.Windows.Shapes;

namespace CyveZo.Fuse2.AnimatedContentControl.AnimationStrategy
{
    /// <summary>
    /// Represents the base class for Animators.
    /// </summary>
    internal abstract class AnimatorBase : IAnimator
    {
        #region Animation Properties

        /// <summary>
        /// Gets or sets the target of this animation.
        /// </summary>
        public FrameworkElement AnimationTarget { get; set; }

        /// <summary>
        /// Gets or sets the snapshot that contains a snapshot of the content before the change.
        /// </summary>
        public Shape SnapShot { get; set; }

        /// <summary>
        /// Gets or sets the action that is called when the animation completes.
        /// </summary>
        public Action AnimationCompletedAction { get; set; }
        #endregion

        /// <summary>
        /// Animates the animation using the specified strategy.
        /// </summary>
        public void Animate()
        {
            // Only forwards to the subclass. AnimationTarget, SnapShot and
            // AnimationCompletedAction must be set before this call, because the slide animators
            // read them without null checks.
            PerformAnimation();
        }

        /// <summary>
        /// Animates the animation using the specified strategy.
        /// </summary>
        public abstract void PerformAnimation();
    }
}
