using System;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    /// <summary>
    /// Raises ValueChanged whenever a dependency property of the watched object changes, through a
    /// one-way binding to that property; Dispose drops the binding.
    /// </summary>
    public sealed class PropertyChangeNotifier : DependencyObject, IDisposable
    {
        private static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(PropertyChangeNotifier), new FrameworkPropertyMetadata(null, OnValueChanged));

        public event EventHandler ValueChanged;

        public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property)
        {
            BindingOperations.SetBinding(this, ValueProperty, new Binding { Path = new PropertyPath(property), Source = propertySource, Mode = BindingMode.OneWay });
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((PropertyChangeNotifier)d).ValueChanged?.Invoke(d, EventArgs.Empty);

        public void Dispose() => BindingOperations.ClearBinding(this, ValueProperty);
    }
}
