using System;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse2.AnimatedContentControl.AnimationStrategy;

namespace CyveZo.Fuse2.AnimatedContentControl
{
    /// <summary>
    /// Specify the animation to play when you animate elements added to or removed from a control.
    /// </summary>
    public enum AnimationTypes
    {
        /// <summary>
        /// No animations. The content displays and disappears immediately.
        /// </summary>
        None,
        /// <summary>
        /// Fade in. The content fades from transparent to opaque.
        /// </summary>
        FadeIn,
        /// <summary>
        /// Fade out. The content fades from opaque to transparent.
        /// </summary>
        FadeOut,
        /// <summary>
        /// Slide horizontally to the left. The old content slides out to the left and the new content slides in from the right.
        /// </summary>
        SlideLeft,
        /// <summary>
        /// Slide horizontally to the right. The new content slides in from the left.
        /// </summary>
        SlideRight
    }

    /// <summary>
    /// Represents a control that animates when its content is changed.
    /// </summary>
    public class AnimatedContentControl : ContentControl
    {
        
        #region Dependency Properties

        /// <summary>
        /// Defines <see cref="LoadedAnimationType"/>.
        /// </summary>
        public static readonly DependencyProperty LoadedAnimationTypeProperty = DependencyProperty.Register("LoadedAnimationType", typeof (AnimationTypes), typeof (AnimatedContentControl), new PropertyMetadata(AnimationTypes.FadeIn));

        /// <summary>
        /// Defines <see cref="UnloadedAnimationType"/>.
        /// </summary>
        public static readonly DependencyProperty UnloadedAnimationTypeProperty = DependencyProperty.Register("UnloadedAnimationType", typeof (AnimationTypes), typeof (AnimatedContentControl), new PropertyMetadata(AnimationTypes.FadeOut));

        /// <summary>
        /// Defines <see cref="IsContentChanging"/>.
        /// </summary>
        public static readonly DependencyProperty IsContentChangingProperty = DependencyProperty.Register("IsContentChanging", typeof(bool), typeof(AnimatedContentControl));

        /// <summary>
        /// Defines <see cref="AnimationCompletedAction"/>.
        /// </summary>
        public static readonly DependencyProperty AnimationCompletedActionProperty = DependencyProperty.Register("AnimationCompletedAction", typeof (Action), typeof (AnimatedContentControl));

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the animation type to display.
        /// </summary>
        public AnimationTypes LoadedAnimationType
        {
            // Defaults to FadeIn when no value is set.
            get { return (AnimationTypes)GetValue(LoadedAnimationTypeProperty); }
            set { SetValue(LoadedAnimationTypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the animation type to disappear.
        /// </summary>
        public AnimationTypes UnloadedAnimationType
        {
            // Defaults to FadeOut when no value is set.
            get { return (AnimationTypes)GetValue(UnloadedAnimationTypeProperty); }
            set { SetValue(UnloadedAnimationTypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the content is changing.
        /// </summary>
        public bool IsContentChanging
        {
            // Defaults to false. This control only stores the flag and never sets it itself.
            get { return (bool)GetValue(IsContentChangingProperty); }
            set { SetValue(IsContentChangingProperty, value); }
        }
        

        /// <summary>
        /// Gets or sets the action that is invoked when the content has changed.
        /// </summary>
        public Action AnimationCompletedAction
        {
            // Defaults to null, in which case a content change invokes nothing.
            get { return (Action)GetValue(AnimationCompletedActionProperty); }
            set { SetValue(AnimationCompletedActionProperty, value); }
        }

        #endregion //Properties

        #region Constructor

        /// <summary>
        /// Handles the creation of a new instance of the AnimatedContentControl.
        /// </summary>
        public AnimatedContentControl()
        {
        }

        #endregion //Constructor

        /// <summary>
        /// Gets called when the Content has changed.
        /// </summary>
        /// <param name="oldContent">The old Content.</param>
        /// <param name="newContent">The new Content.</param>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            // The base implementation runs first so the new content is already in place when the
            // completion action sees the control.
            base.OnContentChanged(oldContent, newContent);
            // The action runs on every content change, directly and without waiting for any
            // animation, since none of the animators are started from this control. A null action
            // is skipped.
            AnimationCompletedAction?.Invoke();
        }

    }
}
