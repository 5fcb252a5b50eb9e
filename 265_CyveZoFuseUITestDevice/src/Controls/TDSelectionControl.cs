/*
 * Declares a WPF control with no logic of its own that carries two Style slots and one
 * ControlTemplate slot for its template to bind to. The static constructor registers the three
 * dependency properties without metadata, so each reads null until set. It also redirects the
 * default style key to this type. NotFoundTemplate is typed as ControlTemplate rather than Style,
 * so whatever is assigned to it must be a whole template, not a style.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.TestDevice.Controls
{
    public class TDSelectionControl : Control
    {
        static TDSelectionControl()
        {
            WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(TDSelectionControl));
            NavigationButtonStyleProperty = DependencyProperty.Register("NavigationButtonStyle", typeof(Style), typeof(TDSelectionControl));
            NotFoundTemplateProperty = DependencyProperty.Register("NotFoundTemplate", typeof(ControlTemplate), typeof(TDSelectionControl));

            // Makes WPF apply the theme style keyed by this type rather than the base Control
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TDSelectionControl), new FrameworkPropertyMetadata(typeof(TDSelectionControl)));
        }

        #region Dependency Properties

        public static readonly DependencyProperty WindowContentsBorderStyleProperty;
        public static readonly DependencyProperty NavigationButtonStyleProperty;
        public static readonly DependencyProperty NotFoundTemplateProperty;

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

        public ControlTemplate NotFoundTemplate
        {
            get { return (ControlTemplate)GetValue(NotFoundTemplateProperty); }
            set { SetValue(NotFoundTemplateProperty, value); }
        }
    }
}
