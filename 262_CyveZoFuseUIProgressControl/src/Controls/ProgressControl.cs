/*
 * Defines a lookless WPF control whose look comes entirely from a theme style found through its
 * own type as the default style key. It registers seven Style slots and two DataTemplate slots as
 * dependency properties and wraps each one in a plain CLR property. None has a default, so an
 * unset slot reads as null. A value set in XAML, through a style setter or by a binding ends up in
 * the same property store, where the control's template can read it.
 */
namespace CyveZo.Fuse.UI.ProgressControl.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class ProgressControl : Control
    {
        /// <summary>
        /// Runs once per type, before any instance exists. Overriding DefaultStyleKey with the
        /// control's own type makes WPF look for an implicit style keyed by ProgressControl in the
        /// theme resources. If no such style is found, the control has no template and renders
        /// nothing.
        /// </summary>
        static ProgressControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressControl),
                new FrameworkPropertyMetadata(typeof(ProgressControl)));
        }

        #region Dependency Properties

        /// <summary>
        /// Registered with no metadata, so the default is null and a change raises no callback. The
        /// string name must match the CLR wrapper below for XAML and bindings to resolve it.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty =
            DependencyProperty.Register(
                "WindowContentsBorderStyle",
                typeof(Style),
                typeof(ProgressControl));

        public static readonly DependencyProperty IndeterminateTitleTextStyleProperty =
            DependencyProperty.Register(
                "IndeterminateTitleTextStyle",
                typeof(Style),
                typeof(ProgressControl));

        public static readonly DependencyProperty DeterminateTitleTextStyleProperty =
            DependencyProperty.Register(
                "DeterminateTitleTextStyle",
                typeof(Style),
                typeof(ProgressControl));

        public static readonly DependencyProperty DeterminateProgressBarTextStyleProperty =
            DependencyProperty.Register(
                "DeterminateProgressBarTextStyle",
                typeof(Style),
                typeof(ProgressControl));

        public static readonly DependencyProperty ProgressBarStyleProperty =
            DependencyProperty.Register(
                "ProgressBarStyle",
                typeof(Style),
                typeof(ProgressControl));

        public static readonly DependencyProperty ProgressPathStyleProperty =
            DependencyProperty.Register(
                "ProgressPathStyle",
                typeof(Style),
                typeof(ProgressControl));

        public static readonly DependencyProperty ProgressStyleProperty =
            DependencyProperty.Register(
                "ProgressStyle",
                typeof(Style),
                typeof(ProgressControl));

        /// <summary>
        /// The two templates are DataTemplate slots rather than Style slots, so they describe
        /// content to present rather than property setters.
        /// </summary>
        public static readonly DependencyProperty IndeterminateProgressTemplateProperty =
            DependencyProperty.Register(
                "IndeterminateProgressTemplate",
                typeof(DataTemplate),
                typeof(ProgressControl));

        public static readonly DependencyProperty DeterminateProgressTemplateProperty =
            DependencyProperty.Register(
                "DeterminateProgressTemplate",
                typeof(DataTemplate),
                typeof(ProgressControl));

        #endregion Dependency Properties

        #region Properites

        /// <summary>
        /// These wrappers only pass through GetValue and SetValue. XAML and bindings set the
        /// dependency property directly and skip the accessors, so logic added here would not run
        /// for them.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            get => (Style)GetValue(WindowContentsBorderStyleProperty);
            set => SetValue(WindowContentsBorderStyleProperty, value);
        }

        public Style IndeterminateTitleTextStyle
        {
            get => (Style)GetValue(IndeterminateTitleTextStyleProperty);
            set => SetValue(IndeterminateTitleTextStyleProperty, value);
        }

        public Style DeterminateTitleTextStyle
        {
            get => (Style)GetValue(DeterminateTitleTextStyleProperty);
            set => SetValue(DeterminateTitleTextStyleProperty, value);
        }

        public Style DeterminateProgressBarTextStyle
        {
            get => (Style)GetValue(DeterminateProgressBarTextStyleProperty);
            set => SetValue(DeterminateProgressBarTextStyleProperty, value);
        }

        public Style ProgressBarStyle
        {
            get => (Style)GetValue(ProgressBarStyleProperty);
            set => SetValue(ProgressBarStyleProperty, value);
        }

        public Style ProgressPathStyle
        {
            get => (Style)GetValue(ProgressPathStyleProperty);
            set => SetValue(ProgressPathStyleProperty, value);
        }

        public Style ProgressStyle
        {
            get => (Style)GetValue(ProgressStyleProperty);
            set => SetValue(ProgressStyleProperty, value);
        }

        public DataTemplate IndeterminateProgressTemplate
        {
            get => (DataTemplate)GetValue(IndeterminateProgressTemplateProperty);
            set => SetValue(IndeterminateProgressTemplateProperty, value);
        }

        public DataTemplate DeterminateProgressTemplate
        {
            get => (DataTemplate)GetValue(DeterminateProgressTemplateProperty);
            set => SetValue(DeterminateProgressTemplateProperty, value);
        }

        #endregion Properites
    }
}
