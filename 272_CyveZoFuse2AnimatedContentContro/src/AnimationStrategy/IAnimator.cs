using System;
using System.Windows;
using System.Windows.Shapes;

namespace CyveZo.Fuse2.AnimatedContentControl.AnimationStrategy
{
    /// <summary>
    /// Defines a contract to use for integrating animations.
    /// </summary>
    internal interface IAnimator
    {
        /// <summary>
        /// Gets or sets the target of this animation.
        /// </summary>
        FrameworkElement AnimationTarget { get; set; }

        /// <summary>
        /// Gets or sets the snapshot that contains a snapshot of the control before the content transition.
        /// </summary>
        Shape SnapShot { get; set; }

        /// <summary>
        /// Gets or sets the action to perform when the animation completes.
        /// </summary>
        Action AnimationCompletedAction { get; set; }

        /// <summary>
        /// Performs the animation.
        /// </summary>
        void Animate();

    }
}
