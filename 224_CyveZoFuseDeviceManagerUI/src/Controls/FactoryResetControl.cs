/*
 * Exposes a set of styles and control templates as dependency properties, so a factory-reset
 * view's visual tree can be restyled from XAML without subclassing. The class holds no logic of
 * its own. Each CLR property only forwards to GetValue or SetValue on its registered
 * DependencyProperty. No registration passes metadata, so every value starts as null and a change
 * runs no callback. The properties form named groups: title and warning text, a connection type
 * combo box, reset and cancel buttons, and progress, warning, error and check icons built from
 * paths, ellipses and templates. The static constructor points the default style key at this type,
 * so WPF looks for a style keyed by FactoryResetControl.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    /// <summary>
    /// Derives from Control rather than UserControl, so it has no XAML of its own. Its look comes
    /// from the style found through the default style key. A ControlTemplate in that style can
    /// reach the properties below through TemplateBinding or a RelativeSource binding.
    /// </summary>
    public class FactoryResetControl : Control
    {
        /// <summary>
        /// Reads return null until a style setter or code assigns a value, because the registration
        /// gives no default; the getter's cast passes that null through.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        /// <summary>
        /// The name string given to Register must equal the CLR property name, or XAML setters and
        /// bindings that use the name will not find it. Registering the same name twice for this
        /// owner type throws while the type is being initialized.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty =
            DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(FactoryResetControl));

        public Style WarningTextStyle
        {
            get { return (Style)GetValue(WarningTextStyleProperty); }
            set { SetValue(WarningTextStyleProperty, value); }
        }

        /// <summary>
        /// The registration fixes the value type to Style, so SetValue with an object of another
        /// type throws ArgumentException and the getter's cast cannot fail on a value stored
        /// through this property.
        /// </summary>
        public static readonly DependencyProperty WarningTextStyleProperty =
            DependencyProperty.Register("WarningTextStyle", typeof(Style), typeof(FactoryResetControl));

        public Style TitleStyle
        {
            get { return (Style)GetValue(TitleStyleProperty); }
            set { SetValue(TitleStyleProperty, value); }
        }

        public static readonly DependencyProperty TitleStyleProperty =
            DependencyProperty.Register("TitleStyle", typeof(Style), typeof(FactoryResetControl));

        public Style ConnectionTypeTextStyle
        {
            get { return (Style)GetValue(ConnectionTypeTextStyleProperty); }
            set { SetValue(ConnectionTypeTextStyleProperty, value); }
        }

        public static readonly DependencyProperty ConnectionTypeTextStyleProperty =
            DependencyProperty.Register("ConnectionTypeTextStyle", typeof(Style), typeof(FactoryResetControl));

        /// <summary>
        /// Only the combo box's style is held here; the control exposes no items or selection, so
        /// what the combo box lists is not decided by this class.
        /// </summary>
        public Style ConnectionTypesComboBoxStyle
        {
            get { return (Style)GetValue(ConnectionTypesComboBoxStyleProperty); }
            set { SetValue(ConnectionTypesComboBoxStyleProperty, value); }
        }

        public static readonly DependencyProperty ConnectionTypesComboBoxStyleProperty =
            DependencyProperty.Register("ConnectionTypesComboBoxStyle", typeof(Style), typeof(FactoryResetControl));

        /// <summary>
        /// This class declares no command or click event for the reset and cancel buttons, so this
        /// property and CancelButtonStyle affect only how the buttons look.
        /// </summary>
        public Style ResetButtonStyle
        {
            get { return (Style)GetValue(ResetButtonStyleProperty); }
            set { SetValue(ResetButtonStyleProperty, value); }
        }

        public static readonly DependencyProperty ResetButtonStyleProperty =
            DependencyProperty.Register("ResetButtonStyle", typeof(Style), typeof(FactoryResetControl));


        public Style CancelButtonStyle
        {
            get { return (Style)GetValue(CancelButtonStyleProperty); }
            set { SetValue(CancelButtonStyleProperty, value); }
        }

        public static readonly DependencyProperty CancelButtonStyleProperty =
            DependencyProperty.Register("CancelButtonStyle", typeof(Style), typeof(FactoryResetControl));

        public Style ProgressPathStyle
        {
            get { return (Style)GetValue(ProgressPathStyleProperty); }
            set { SetValue(ProgressPathStyleProperty, value); }
        }

        public static readonly DependencyProperty ProgressPathStyleProperty =
            DependencyProperty.Register("ProgressPathStyle", typeof(Style), typeof(FactoryResetControl));

        /// <summary>
        /// ProgressStyle, ProgressPathStyle and ProgressControlStyle are three separate properties
        /// whose names differ by one word. A XAML setter has to use the exact name, or it targets
        /// nothing.
        /// </summary>
        public Style ProgressStyle
        {
            get { return (Style)GetValue(ProgressStyleProperty); }
            set { SetValue(ProgressStyleProperty, value); }
        }

        public static readonly DependencyProperty ProgressStyleProperty =
            DependencyProperty.Register("ProgressStyle", typeof(Style), typeof(FactoryResetControl));

        /// <summary>
        /// ReadControl registers a property with the same name, but each registration belongs to
        /// its own owner type, so the two are independent and setting one never changes the other.
        /// </summary>
        public Style ProgressControlStyle
        {
            get { return (Style)GetValue(ProgressControlStyleProperty); }
            set { SetValue(ProgressControlStyleProperty, value); }
        }

        public static readonly DependencyProperty ProgressControlStyleProperty =
            DependencyProperty.Register("ProgressControlStyle", typeof(Style), typeof(FactoryResetControl));

        /// <summary>
        /// Typed as ControlTemplate, which suits a Control's Template property, whereas
        /// ProgressControl holds its progress templates as DataTemplate.
        /// </summary>
        public ControlTemplate ProgressTemplate
        {
            get { return (ControlTemplate)GetValue(ProgressTemplateProperty); }
            set { SetValue(ProgressTemplateProperty, value); }
        }

        public static readonly DependencyProperty ProgressTemplateProperty =
            DependencyProperty.Register("ProgressTemplate", typeof(ControlTemplate), typeof(FactoryResetControl));

        public Style WarningOuterPathStyle
        {
            get { return (Style)GetValue(WarningOuterPathStyleProperty); }
            set { SetValue(WarningOuterPathStyleProperty, value); }
        }

        public static readonly DependencyProperty WarningOuterPathStyleProperty =
            DependencyProperty.Register("WarningOuterPathStyle", typeof(Style), typeof(FactoryResetControl));

        public Style WarningInnerPathStyle
        {
            get { return (Style)GetValue(WarningInnerPathStyleProperty); }
            set { SetValue(WarningInnerPathStyleProperty, value); }
        }

        public static readonly DependencyProperty WarningInnerPathStyleProperty =
            DependencyProperty.Register("WarningInnerPathStyle", typeof(Style), typeof(FactoryResetControl));

        public Style WarningPathStyle
        {
            get { return (Style)GetValue(WarningPathStyleProperty); }
            set { SetValue(WarningPathStyleProperty, value); }
        }

        public static readonly DependencyProperty WarningPathStyleProperty =
            DependencyProperty.Register("WarningPathStyle", typeof(Style), typeof(FactoryResetControl));

        /// <summary>
        /// The warning, error and check groups share one layout. Each has part styles for an outer
        /// shape, an inner shape and a path, one style for the whole, and a ControlTemplate, all
        /// null until assigned.
        /// </summary>
        public ControlTemplate WarningTemplate
        {
            get { return (ControlTemplate)GetValue(WarningTemplateProperty); }
            set { SetValue(WarningTemplateProperty, value); }
        }

        public static readonly DependencyProperty WarningTemplateProperty =
            DependencyProperty.Register("WarningTemplate", typeof(ControlTemplate), typeof(FactoryResetControl));

        public Style WarningStyle
        {
            get { return (Style)GetValue(WarningStyleProperty); }
            set { SetValue(WarningStyleProperty, value); }
        }

        public static readonly DependencyProperty WarningStyleProperty =
            DependencyProperty.Register("WarningStyle", typeof(Style), typeof(FactoryResetControl));

        public Style ErrorOuterEllipseStyle
        {
            get { return (Style)GetValue(ErrorOuterEllipseStyleProperty); }
            set { SetValue(ErrorOuterEllipseStyleProperty, value); }
        }

        public static readonly DependencyProperty ErrorOuterEllipseStyleProperty =
            DependencyProperty.Register("ErrorOuterEllipseStyle", typeof(Style), typeof(FactoryResetControl));
        /// <summary>
        /// The inner ellipse has its own style, separate from the outer one, so the two circles of
        /// the error icon can be styled independently.
        /// </summary>
        public Style ErrorInnerEllipseStyle
        {
            get { return (Style)GetValue(ErrorInnerEllipseStyleProperty); }
            set { SetValue(ErrorInnerEllipseStyleProperty, value); }
        }

        public static readonly DependencyProperty ErrorInnerEllipseStyleProperty =
            DependencyProperty.Register("ErrorInnerEllipseStyle", typeof(Style), typeof(FactoryResetControl));

        public Style ErrorPathStyle
        {
            get { return (Style)GetValue(ErrorPathStyleProperty); }
            set { SetValue(ErrorPathStyleProperty, value); }
        }

        public static readonly DependencyProperty ErrorPathStyleProperty =
            DependencyProperty.Register("ErrorPathStyle", typeof(Style), typeof(FactoryResetControl));

        public Style ErrorStyle
        {
            get { return (Style)GetValue(ErrorStyleProperty); }
            set { SetValue(ErrorStyleProperty, value); }
        }

        public static readonly DependencyProperty ErrorStyleProperty =
            DependencyProperty.Register("ErrorStyle", typeof(Style), typeof(FactoryResetControl));

        public ControlTemplate ErrorTemplate
        {
            get { return (ControlTemplate)GetValue(ErrorTemplateProperty); }
            set { SetValue(ErrorTemplateProperty, value); }
        }

        public static readonly DependencyProperty ErrorTemplateProperty =
            DependencyProperty.Register("ErrorTemplate", typeof(ControlTemplate), typeof(FactoryResetControl));

        public Style CheckOuterEllipseStyle
        {
            get { return (Style)GetValue(CheckOuterEllipseStyleProperty); }
            set { SetValue(CheckOuterEllipseStyleProperty, value); }
        }

        /// <summary>
        /// Check icon group, same shape as the error group: outer and inner ellipse styles, a path
        /// style, a whole-icon style and a template.
        /// </summary>
        public static readonly DependencyProperty CheckOuterEllipseStyleProperty =
            DependencyProperty.Register("CheckOuterEllipseStyle", typeof(Style), typeof(FactoryResetControl));
        public Style CheckInnerEllipseStyle
        {
            get { return (Style)GetValue(CheckInnerEllipseStyleProperty); }
            set { SetValue(CheckInnerEllipseStyleProperty, value); }
        }

        public static readonly DependencyProperty CheckInnerEllipseStyleProperty =
            DependencyProperty.Register("CheckInnerEllipseStyle", typeof(Style), typeof(FactoryResetControl));

        public Style CheckPathStyle
        {
            get { return (Style)GetValue(CheckPathStyleProperty); }
            set { SetValue(CheckPathStyleProperty, value); }
        }

        public static readonly DependencyProperty CheckPathStyleProperty =
            DependencyProperty.Register("CheckPathStyle", typeof(Style), typeof(FactoryResetControl));

        public Style CheckStyle
        {
            get { return (Style)GetValue(CheckStyleProperty); }
            set { SetValue(CheckStyleProperty, value); }
        }

        public static readonly DependencyProperty CheckStyleProperty =
            DependencyProperty.Register("CheckStyle", typeof(Style), typeof(FactoryResetControl));

        public ControlTemplate CheckTemplate
        {
            get { return (ControlTemplate)GetValue(CheckTemplateProperty); }
            set { SetValue(CheckTemplateProperty, value); }
        }

        public static readonly DependencyProperty CheckTemplateProperty =
            DependencyProperty.Register("CheckTemplate", typeof(ControlTemplate), typeof(FactoryResetControl));

        /// <summary>
        /// Runs once per app domain, after every static readonly DependencyProperty field above has
        /// been initialized, since field initializers execute before the static constructor body.
        /// Without this override the type keeps its base class's default style key and would not
        /// pick up a style defined for FactoryResetControl.
        /// </summary>
        static FactoryResetControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FactoryResetControl),
                new FrameworkPropertyMetadata(typeof(FactoryResetControl)));
        }
    }
}
