/*
 * Declares a WPF control with no logic of its own whose only members are two Style-typed
 * dependency properties, one for a contents border and one for navigation buttons. Both are
 * registered in the static constructor with no metadata, so they read null until set. The default
 * style key is redirected to this type, so WPF uses this control's own theme style rather than the
 * base Control one.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.TestDevice.Controls
{
    public class TDStartControl : Control
    {
        static TDStartControl()
        {
            WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(TDStartControl));
            NavigationButtonStyleProperty = DependencyProperty.Register("NavigationButtonStyle", typeof(Style), typeof(TDStartControl));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(TDStartControl), new FrameworkPropertyMetadata(typeof(TDStartControl)));
        }

        #region Dependency Properties

        public static readonly DependencyProperty WindowContentsBorderStyleProperty;
        public static readonly DependencyProperty NavigationButtonStyleProperty;         

        #endregion

        public Style WindowContentsBorderStyle
        {
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        public Style NavigationButtonStyle
        {
            get { return (Style)GetValue(NavigationButtonStyleProperty); }
            set { SetValue(NavigationButtonStyleProperty, value); }
        }
    }
}
