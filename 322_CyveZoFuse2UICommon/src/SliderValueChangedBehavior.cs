/*
 * Connects a slider to a bindable Value and Command that update when an interaction ends. While
 * the mouse is captured or a navigation key is held, slider changes reach neither Value nor
 * Command, and incoming Value changes do not move the slider. When capture is lost or the key is
 * released, the final value is applied once. Changes made outside those interactions apply
 * immediately.
 */
using Microsoft.Xaml.Behaviors;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CyveZo.Fuse2.UICommon
{
   public class SliderValueChangedBehavior : Behavior<System.Windows.Controls.Slider>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
           nameof(Value),
           typeof(double),
           typeof(SliderValueChangedBehavior),
           new PropertyMetadata(0.0, OnValuePropertyChanged));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
           nameof(Command),
           typeof(ICommand),
           typeof(SliderValueChangedBehavior));

        private static readonly List<Key> _NavigationKeys = new List<Key>
        {
            Key.Left,
            Key.Right,
            Key.Up,
            Key.Down,
            Key.Home,
            Key.End,
            Key.PageUp,
            Key.PageDown
        };

        private bool IsBusy => _IsKeyDown || _IsMouseDown;

        private bool _IsMouseDown;
        private bool _IsKeyDown;

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.PreviewKeyDown += OnPreviewKeyDown;
            AssociatedObject.KeyUp += OnKeyUp;
            AssociatedObject.GotMouseCapture += OnGotMouseCapture;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
            // Copies the bound Value to the slider before ValueChanged is subscribed, so this
            // initial sync does not execute Command.
            AssociatedObject.Value = Value;
            AssociatedObject.ValueChanged += OnValueChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewKeyDown -= OnPreviewKeyDown;
            AssociatedObject.KeyUp -= OnKeyUp;
            AssociatedObject.GotMouseCapture -= OnGotMouseCapture;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
            AssociatedObject.ValueChanged -= OnValueChanged;

            base.OnDetaching();
        }

        /// <summary>
        /// Skipped while busy, so an update from the bound source cannot move the thumb during a
        /// drag or key repeat. When ApplyValue writes back the slider's own value, the slider stays
        /// unchanged and raises no further ValueChanged.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var beh = (SliderValueChangedBehavior)d;
            if (!beh.IsBusy && beh.AssociatedObject != null)
            {
                beh.AssociatedObject.Value = (double)e.NewValue;
            }
        }

        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsBusy)
            {
                ApplyValue();
            }
        }

        private void OnGotMouseCapture(object sender, MouseEventArgs e)
        {
            _IsMouseDown = true;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // Applies only if capture was gained first, so a capture loss without a preceding
            // capture sends nothing.
            if (_IsMouseDown)
            {
                _IsMouseDown = false;
                ApplyValue();
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Each key press resets the flag, so a non-navigation key pressed mid-hold clears it.
            // Example: holding Right keeps it true and ignores each step, then KeyUp applies the
            // final value once.
            _IsKeyDown = _NavigationKeys.Contains(e.Key);
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (_IsKeyDown)
            {
                _IsKeyDown = false;
                ApplyValue();
            }
        }

        /// <summary>
        /// Command gets the value just stored as its parameter; a null Command only updates Value.
        /// </summary>
        private void ApplyValue()
        {
            Value = AssociatedObject.Value;

            if (Command != null)
            {
                Command.Execute(Value);
            }
        }
    }
}
