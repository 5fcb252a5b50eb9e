/*
 * Declares a templated WPF control that takes its whole look from a default style looked up by its
 * own type, and exposes sixteen styling slots for that style to use: fourteen of type Style and
 * two of type DataTemplate. Each public property is a thin CLR wrapper over GetValue and SetValue
 * on its registered dependency property. As a result, values can come from XAML setters, bindings
 * or theme styles and follow normal dependency-property precedence. The control adds no behaviour
 * of its own beyond registering these properties and its default style key.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    public class AutoRelateControl : Control
    {
        #region Dependency properties
        /// <summary>
        /// Registered with no PropertyMetadata, so each of these properties defaults to null and
        /// setting it runs no change callback. The name string must match the CLR wrapper name,
        /// because XAML sets the value through the dependency property found by that name.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty =
            DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(AutoRelateControl));

        public static readonly DependencyProperty FromBorderStyleProperty =
            DependencyProperty.Register("FromBorderStyle", typeof(Style), typeof(AutoRelateControl));

        public static readonly DependencyProperty ToBorderStyleProperty =
            DependencyProperty.Register("ToBorderStyle", typeof(Style), typeof(AutoRelateControl));

        public static readonly DependencyProperty BothButtonStyleProperty =
            DependencyProperty.Register("BothButtonStyle", typeof(Style), typeof(AutoRelateControl));

        public static readonly DependencyProperty RightButtonStyleProperty =
            DependencyProperty.Register("RightButtonStyle", typeof(Style), typeof(AutoRelateControl));

        public static readonly DependencyProperty LeftButtonStyleProperty =
            DependencyProperty.Register("LeftButtonStyle", typeof(Style), typeof(AutoRelateControl));

        public static readonly DependencyProperty CancelButtonStyleProperty =
            DependencyProperty.Register("CancelButtonStyle", typeof(Style), typeof(AutoRelateControl));

        public static readonly DependencyProperty GainsCheckBoxStyleProperty =
            DependencyProperty.Register("GainsCheckBoxStyle", typeof(Style), typeof(AutoRelateControl));

        public static readonly DependencyProperty MPOCheckBoxStyleProperty =
            DependencyProperty.Register("MPOCheckBoxStyle", typeof(Style), typeof(AutoRelateControl));

        public static readonly DependencyProperty FrequencyLoweringCheckBoxStyleProperty =
            DependencyProperty.Register("FrequencyLoweringCheckBoxStyle", typeof(Style), typeof(AutoRelateControl));

        public static readonly DependencyProperty CompressionLimitModeCheckBoxStyleProperty =
            DependencyProperty.Register("CompressionLimitModeCheckBoxStyle", typeof(Style), typeof(AutoRelateControl));

        public static readonly DependencyProperty CompressionModeCheckBoxStyleProperty =
            DependencyProperty.Register("CompressionModeCheckBoxStyle", typeof(Style), typeof(AutoRelateControl));

        public static readonly DependencyProperty FromRadioButtonStyleProperty =
            DependencyProperty.Register("FromRadioButtonStyle", typeof(Style), typeof(AutoRelateControl));

        public static readonly DependencyProperty ToCheckBoxStyleProperty =
            DependencyProperty.Register("ToCheckBoxStyle", typeof(Style), typeof(AutoRelateControl));

        /// <summary>
        /// These two slots hold DataTemplate rather than Style, so a template can decide how a data
        /// item is drawn in each place, not only how a fixed element is styled.
        /// </summary>
        public static readonly DependencyProperty FromTemplateProperty =
            DependencyProperty.Register("FromTemplate", typeof(DataTemplate), typeof(AutoRelateControl));

        public static readonly DependencyProperty ToTemplateProperty =
            DependencyProperty.Register("ToTemplate", typeof(DataTemplate), typeof(AutoRelateControl));
        #endregion

        #region Public properties
        /// <summary>
        /// Wrappers must stay limited to GetValue and SetValue. XAML, bindings and styles write the
        /// dependency property directly and skip the CLR setter, so any extra logic added here
        /// would run only for code that calls the property.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        public Style FromBorderStyle
        {
            get { return (Style)GetValue(FromBorderStyleProperty); }
            set { SetValue(FromBorderStyleProperty, value); }
        }

        public Style ToBorderStyle
        {
            get { return (Style)GetValue(ToBorderStyleProperty); }
            set { SetValue(ToBorderStyleProperty, value); }
        }

        public Style BothButtonStyle
        {
            get { return (Style)GetValue(BothButtonStyleProperty); }
            set { SetValue(BothButtonStyleProperty, value); }
        }

        public Style RightButtonStyle
        {
            get { return (Style)GetValue(RightButtonStyleProperty); }
            set { SetValue(RightButtonStyleProperty, value); }
        }

        public Style LeftButtonStyle
        {
            get { return (Style)GetValue(LeftButtonStyleProperty); }
            set { SetValue(LeftButtonStyleProperty, value); }
        }

        public Style CancelButtonStyle
        {
            get { return (Style)GetValue(CancelButtonStyleProperty); }
            set { SetValue(CancelButtonStyleProperty, value); }
        }

        public Style GainsCheckBoxStyle
        {
            get { return (Style)GetValue(GainsCheckBoxStyleProperty); }
            set { SetValue(GainsCheckBoxStyleProperty, value); }
        }

        public Style MPOCheckBoxStyle
        {
            get { return (Style)GetValue(MPOCheckBoxStyleProperty); }
            set { SetValue(MPOCheckBoxStyleProperty, value); }
        }

        public Style FrequencyLoweringCheckBoxStyle
        {
            get { return (Style)GetValue(FrequencyLoweringCheckBoxStyleProperty); }
            set { SetValue(FrequencyLoweringCheckBoxStyleProperty, value); }
        }

        public Style CompressionLimitModeCheckBoxStyle
        {
            get { return (Style)GetValue(CompressionLimitModeCheckBoxStyleProperty); }
            set { SetValue(CompressionLimitModeCheckBoxStyleProperty, value); }
        }

        public Style CompressionModeCheckBoxStyle
        {
            get { return (Style)GetValue(CompressionModeCheckBoxStyleProperty); }
            set { SetValue(CompressionModeCheckBoxStyleProperty, value); }
        }

        public Style FromRadioButtonStyle
        {
            get { return (Style)GetValue(FromRadioButtonStyleProperty); }
            set { SetValue(FromRadioButtonStyleProperty, value); }
        }

        public Style ToCheckBoxStyle
        {
            get { return (Style)GetValue(ToCheckBoxStyleProperty); }
            set { SetValue(ToCheckBoxStyleProperty, value); }
        }

        public DataTemplate FromTemplate
        {
            // The cast from GetValue never fails for a value that was set, because registration
            // fixes the property type to DataTemplate. An unset property returns null.
            get { return (DataTemplate) GetValue(FromTemplateProperty); }
            set { SetValue(FromTemplateProperty, value); }
        }

        public DataTemplate ToTemplate
        {
            get { return (DataTemplate) GetValue(ToTemplateProperty); }
            set { SetValue(ToTemplateProperty, value); }
        }
        #endregion

        /// <summary>
        /// The static constructor runs once per type before first use. It overrides the default
        /// style key so WPF looks up a style keyed by AutoRelateControl instead of one keyed by
        /// Control. Without it, the control would get the base Control style and none of the slots
        /// above would be applied.
        /// </summary>
        static AutoRelateControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoRelateControl), new FrameworkPropertyMetadata(typeof(AutoRelateControl)));
        }
    }
}
