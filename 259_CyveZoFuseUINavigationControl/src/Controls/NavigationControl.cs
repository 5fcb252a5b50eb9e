/*
 * Defines a WPF control with no logic of its own beyond two bindable style slots, one for buttons
 * and one for an items control, which its template can apply. Its look comes entirely from a
 * default style.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.NavigationControl.Controls
{
    public class NavigationControl : Control
    {
        /// <summary>
        /// Neither property is registered with metadata, so both read as null until a style,
        /// binding or caller sets them.
        /// </summary>
        public static readonly DependencyProperty ButtonStyleProperty = DependencyProperty.Register("ButtonStyle", typeof(Style), typeof(NavigationControl));

        public static readonly DependencyProperty ItemsControlStyleProperty = DependencyProperty.Register("ItemsControlStyle", typeof(Style), typeof(NavigationControl));

        public Style ButtonStyle
        {
            get => (Style)this.GetValue(ButtonStyleProperty);
            set => this.SetValue(ButtonStyleProperty, value);
        }

        public Style ItemsControlStyle
        {
            get => (Style)this.GetValue(ItemsControlStyleProperty);
            set => this.SetValue(ItemsControlStyleProperty, value);
        }

        static NavigationControl()
        {
            // Without this override the control would keep the default style key inherited from
            // Control; this makes WPF look up a style keyed by this exact type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationControl), new FrameworkPropertyMetadata(typeof(NavigationControl)));
        }
    }
}
