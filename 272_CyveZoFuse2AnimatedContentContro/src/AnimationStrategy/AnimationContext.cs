namespace CyveZo.Fuse2.AnimatedContentControl.AnimationStrategy
{
    /// <summary>
    /// Implements the Strategy pattern to encapsulate animations.
    /// </summary>
    internal class AnimationContext
    {
        /// <summary>
        /// Animates using the specified Animator strategy.
        /// </summary>
        /// <param name="animator">The Animator strategy.</param>
        internal void Animate(IAnimator animator)
        {
            // A null animator is ignored, so the caller does not need to check the chosen strategy
            // first.
            if (animator != null)
                animator.Animate();
        }
    }
}
