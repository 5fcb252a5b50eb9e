using System;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// A slider that stops only on whole steps (its ticks) and tells each change with the value
    /// before it and whether the user made it (dragging, clicking or keying the slider, which then
    /// holds the mouse or the keyboard) or code set it.
    /// </summary>
    public class DiscreteSlider : Slider
    {
        public DiscreteSlider()
        {
            IsSnapToTickEnabled = true;
            TickFrequency = 1;
        }

        public new event EventHandler<DiscreteChangeEventArgs> ValueChanged;

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            ValueChanged?.Invoke(this, new DiscreteChangeEventArgs(oldValue, newValue, IsMouseCaptureWithin || IsKeyboardFocusWithin));
        }
    }
}
