/*
 * Exposes the styles and templates of a progress view as dependency properties, with no behaviour
 * of its own. Each CLR property forwards to GetValue or SetValue, every value defaults to null,
 * and changes run no callback. It keeps separate title-text styles and separate DataTemplates for
 * indeterminate and determinate progress, so a template can show either form; the control itself
 * never chooses between them. The static constructor sets the default style key to this type, so
 * WPF resolves a style keyed by ProgressControl.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    public class ProgressControl : Control
    {
        public Style WindowContentsBorderStyle
        {
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        public static readonly DependencyProperty WindowContentsBorderStyleProperty =
            DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(ProgressControl));

        /// <summary>
        /// Indeterminate and determinate titles get separate styles, so the two modes can differ in
        /// look. Nothing here links either one to a mode value.
        /// </summary>
        public Style IndeterminateTitleTextStyle
        {
            get { return (Style)GetValue(IndeterminateTitleTextStyleProperty); }
            set { SetValue(IndeterminateTitleTextStyleProperty, value); }
        }

        public static readonly DependencyProperty IndeterminateTitleTextStyleProperty =
            DependencyProperty.Register("IndeterminateTitleTextStyle", typeof(Style), typeof(ProgressControl));

        public Style DeterminateTitleTextStyle
        {
            get { return (Style)GetValue(DeterminateTitleTextStyleProperty); }
            set { SetValue(DeterminateTitleTextStyleProperty, value); }
        }

        public static readonly DependencyProperty DeterminateTitleTextStyleProperty =
            DependencyProperty.Register("DeterminateTitleTextStyle", typeof(Style), typeof(ProgressControl));

        /// <summary>
        /// Style for text shown with the determinate bar. The control holds no progress value, so
        /// the number shown does not come from this class.
        /// </summary>
        public Style DeterminateProgressBarTextStyle
        {
            get { return (Style)GetValue(DeterminateProgressBarTextStyleProperty); }
            set { SetValue(DeterminateProgressBarTextStyleProperty, value); }
        }

        public static readonly DependencyProperty DeterminateProgressBarTextStyleProperty =
            DependencyProperty.Register("DeterminateProgressBarTextStyle", typeof(Style), typeof(ProgressControl));

        public Style ProgressBarStyle
        {
            get { return (Style)GetValue(ProgressBarStyleProperty); }
            set { SetValue(ProgressBarStyleProperty, value); }
        }

        public static readonly DependencyProperty ProgressBarStyleProperty =
            DependencyProperty.Register("ProgressBarStyle", typeof(Style), typeof(ProgressControl));

        public Style ProgressPathStyle
        {
            get { return (Style)GetValue(ProgressPathStyleProperty); }
            set { SetValue(ProgressPathStyleProperty, value); }
        }

        public static readonly DependencyProperty ProgressPathStyleProperty =
            DependencyProperty.Register("ProgressPathStyle", typeof(Style), typeof(ProgressControl));

        public Style ProgressStyle
        {
            get { return (Style)GetValue(ProgressStyleProperty); }
            set { SetValue(ProgressStyleProperty, value); }
        }

        public static readonly DependencyProperty ProgressStyleProperty =
            DependencyProperty.Register("ProgressStyle", typeof(Style), typeof(ProgressControl));

        /// <summary>
        /// A DataTemplate rather than a ControlTemplate, so it fits a ContentTemplate slot that
        /// renders some content object, not a control's Template property.
        /// </summary>
        public DataTemplate IndeterminateProgressTemplate
        {
            get { return (DataTemplate)GetValue(IndeterminateProgressTemplateProperty); }
            set { SetValue(IndeterminateProgressTemplateProperty, value); }
        }

        public static readonly DependencyProperty IndeterminateProgressTemplateProperty =
            DependencyProperty.Register("IndeterminateProgressTemplate", typeof(DataTemplate), typeof(ProgressControl));

        public DataTemplate DeterminateProgressTemplate
        {
            get { return (DataTemplate)GetValue(DeterminateProgressTemplateProperty); }
            set { SetValue(DeterminateProgressTemplateProperty, value); }
        }

        public static readonly DependencyProperty DeterminateProgressTemplateProperty =
            DependencyProperty.Register("DeterminateProgressTemplate", typeof(DataTemplate), typeof(ProgressControl));

        /// <summary>
        /// Without this override the control inherits its base class's default style key and would
        /// not be matched by a style keyed to ProgressControl.
        /// </summary>
        static ProgressControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressControl),
                new FrameworkPropertyMetadata(typeof(ProgressControl)));
        }
    }
}
