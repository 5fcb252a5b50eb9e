/*
 * Declares a lookless WPF control that exposes a large set of Style, ControlTemplate and
 * DataTemplate dependency properties, and sets its default style key to its own type so WPF looks
 * for a default style keyed by FirmwareResetControl when it applies a template. The static
 * constructor registers every property once per process, before any instance exists, and then
 * overrides the default style key. The instance properties are thin wrappers over GetValue and
 * SetValue. No code in the class reads these values; they only hold whatever the applied template
 * or its bindings consume. No registration supplies metadata, so each property starts as null,
 * with no change callback or coercion.
 */
namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Derives from Control rather than UserControl, so it has no content of its own. Its whole
    /// visual tree comes from the template that WPF resolves through the default style key set in
    /// the static constructor.
    /// </summary>
    public class FirmwareResetControl : Control
    {
        #region Fields
        /// <summary>
        /// Each identifier is public so XAML, styles and bindings can target the property. Because
        /// it is static readonly, only the static constructor can assign it. An identifier left
        /// unassigned there would stay null, and its wrapper would throw when it passes null to
        /// GetValue or SetValue.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty;
        public static readonly DependencyProperty WarningTextStyleProperty;
        public static readonly DependencyProperty TitleStyleProperty;
        public static readonly DependencyProperty ConnectionTypeTextStyleProperty;
        public static readonly DependencyProperty ConnectionTypesComboBoxStyleProperty;
        public static readonly DependencyProperty ResetButtonStyleProperty;
        public static readonly DependencyProperty CancelButtonStyleProperty;
        /// <summary>
        /// InstrumentTemplate is the only property registered as a DataTemplate. Every other
        /// template property here is registered as a ControlTemplate, so the two kinds of template
        /// cannot be swapped between these properties.
        /// </summary>
        public static readonly DependencyProperty InstrumentTemplateProperty;
        public static readonly DependencyProperty ProductImageBorderStyleProperty;
        public static readonly DependencyProperty ProductNotFoundImageTemplateProperty;
        /// <summary>
        /// The Progress, Warning, Error, Check and Information identifiers come in name-prefix
        /// groups. Each group holds one ControlTemplate plus Style entries. The grouping exists
        /// only in the names; nothing in this class ties the members of a group together.
        /// </summary>
        public static readonly DependencyProperty ProgressPathStyleProperty;
        public static readonly DependencyProperty ProgressStyleProperty;
        public static readonly DependencyProperty ProgressControlStyleProperty;
        public static readonly DependencyProperty ProgressTemplateProperty;
        public static readonly DependencyProperty WarningOuterPathStyleProperty;
        public static readonly DependencyProperty WarningInnerPathStyleProperty;
        public static readonly DependencyProperty WarningPathStyleProperty;
        public static readonly DependencyProperty WarningTemplateProperty;
        public static readonly DependencyProperty WarningStyleProperty;
        public static readonly DependencyProperty ErrorOuterEllipseStyleProperty;
        public static readonly DependencyProperty ErrorInnerEllipseStyleProperty;
        public static readonly DependencyProperty ErrorPathStyleProperty;
        public static readonly DependencyProperty ErrorStyleProperty;
        public static readonly DependencyProperty ErrorTemplateProperty;
        public static readonly DependencyProperty CheckOuterEllipseStyleProperty;
        public static readonly DependencyProperty CheckInnerEllipseStyleProperty;
        public static readonly DependencyProperty CheckPathStyleProperty;
        public static readonly DependencyProperty CheckStyleProperty;
        public static readonly DependencyProperty CheckTemplateProperty;
        public static readonly DependencyProperty InformationOuterEllipseStyleProperty;
        public static readonly DependencyProperty InformationInnerEllipseStyleProperty;
        public static readonly DependencyProperty InformationITopStyleProperty;
        public static readonly DependencyProperty InformationIBottomStyleProperty;
        public static readonly DependencyProperty InformationStyleProperty;
        public static readonly DependencyProperty InformationTemplateProperty;
        /// <summary>
        /// LineTemplate and VerticalLineTemplate are ControlTemplate-typed, while LineCanvasStyle
        /// is a plain Style, so a value meant for one of them will not pass the type check of the
        /// others.
        /// </summary>
        public static readonly DependencyProperty LineTemplateProperty;
        public static readonly DependencyProperty VerticalLineTemplateProperty;
        public static readonly DependencyProperty LineCanvasStyleProperty;
        #endregion

        #region Constructors
        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, so every
        /// identifier is assigned before any wrapper can call GetValue or SetValue. Registering the
        /// same name for the same owner a second time throws ArgumentException, so each name must
        /// appear only once here.
        /// </summary>
        static FirmwareResetControl()
        {
            // The name passed here must match the CLR wrapper's name, because XAML and bindings
            // locate the property by that string; nameof keeps the two in step when a wrapper is
            // renamed. Passing typeof(Style) makes SetValue reject any value that is neither a
            // Style nor null.
            WindowContentsBorderStyleProperty = DependencyProperty.Register(
                nameof(WindowContentsBorderStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            WarningTextStyleProperty = DependencyProperty.Register(
                nameof(WarningTextStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            TitleStyleProperty = DependencyProperty.Register(
                nameof(TitleStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            ConnectionTypeTextStyleProperty = DependencyProperty.Register(
                nameof(ConnectionTypeTextStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            ConnectionTypesComboBoxStyleProperty = DependencyProperty.Register(
                nameof(ConnectionTypesComboBoxStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            ResetButtonStyleProperty = DependencyProperty.Register(
                nameof(ResetButtonStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            CancelButtonStyleProperty = DependencyProperty.Register(
                nameof(CancelButtonStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            // Registered as a DataTemplate rather than a Style or ControlTemplate. Assigning a
            // ControlTemplate or a Style here fails the type check in SetValue.
            InstrumentTemplateProperty = DependencyProperty.Register(
                nameof(InstrumentTemplate),
                typeof(DataTemplate),
                typeof(FirmwareResetControl));
            ProductImageBorderStyleProperty = DependencyProperty.Register(
                nameof(ProductImageBorderStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            // Registered as a ControlTemplate, unlike ProductImageBorderStyle just above, which
            // takes a Style.
            ProductNotFoundImageTemplateProperty = DependencyProperty.Register(
                nameof(ProductNotFoundImageTemplate),
                typeof(ControlTemplate),
                typeof(FirmwareResetControl));

            // From here the registrations follow the same prefix groups as the field list. They do
            // not depend on one another, so their order inside the constructor has no effect.
            ProgressPathStyleProperty = DependencyProperty.Register(
                nameof(ProgressPathStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            ProgressStyleProperty = DependencyProperty.Register(
                nameof(ProgressStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            ProgressControlStyleProperty = DependencyProperty.Register(
                nameof(ProgressControlStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            ProgressTemplateProperty = DependencyProperty.Register(
                nameof(ProgressTemplate),
                typeof(ControlTemplate),
                typeof(FirmwareResetControl));

            // Within the Warning group the template is registered before WarningStyle, while the
            // other groups register their Style entries first. Either order gives the same result.
            WarningOuterPathStyleProperty = DependencyProperty.Register(
                nameof(WarningOuterPathStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            WarningInnerPathStyleProperty = DependencyProperty.Register(
                nameof(WarningInnerPathStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            WarningPathStyleProperty = DependencyProperty.Register(
                nameof(WarningPathStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            WarningTemplateProperty = DependencyProperty.Register(
                nameof(WarningTemplate),
                typeof(ControlTemplate),
                typeof(FirmwareResetControl));
            WarningStyleProperty = DependencyProperty.Register(
                nameof(WarningStyle),
                typeof(Style),
                typeof(FirmwareResetControl));

            // Error, Check and Information each register two ellipse or part styles, a combined
            // Style and a ControlTemplate, all owned by this type and all defaulting to null.
            ErrorOuterEllipseStyleProperty = DependencyProperty.Register(
                nameof(ErrorOuterEllipseStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            ErrorInnerEllipseStyleProperty = DependencyProperty.Register(
                nameof(ErrorInnerEllipseStyle),
                typeof(Style),
                typeof(FirmwareResetControl));            
            ErrorPathStyleProperty = DependencyProperty.Register(
                nameof(ErrorPathStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            ErrorStyleProperty = DependencyProperty.Register(
                nameof(ErrorStyle),
                typeof(Style),
                typeof(FirmwareResetControl));                        
            ErrorTemplateProperty = DependencyProperty.Register(
                nameof(ErrorTemplate),
                typeof(ControlTemplate),
                typeof(FirmwareResetControl));

            CheckOuterEllipseStyleProperty = DependencyProperty.Register(
                nameof(CheckOuterEllipseStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            CheckInnerEllipseStyleProperty = DependencyProperty.Register(
                nameof(CheckInnerEllipseStyle),
                typeof(Style),
                typeof(FirmwareResetControl));            
            CheckPathStyleProperty = DependencyProperty.Register(
                nameof(CheckPathStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            CheckStyleProperty = DependencyProperty.Register(
                nameof(CheckStyle),
                typeof(Style),
                typeof(FirmwareResetControl));                        
            CheckTemplateProperty = DependencyProperty.Register(
                nameof(CheckTemplate),
                typeof(ControlTemplate),
                typeof(FirmwareResetControl));

            InformationOuterEllipseStyleProperty = DependencyProperty.Register(
                nameof(InformationOuterEllipseStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            InformationInnerEllipseStyleProperty = DependencyProperty.Register(
                nameof(InformationInnerEllipseStyle),
                typeof(Style),
                typeof(FirmwareResetControl));            
            // InformationITopStyle and InformationIBottomStyle are registered under exactly these
            // spellings. A style setter or binding must use the same names, or the lookup by name
            // finds no property.
            InformationITopStyleProperty = DependencyProperty.Register(
                nameof(InformationITopStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            InformationIBottomStyleProperty = DependencyProperty.Register(
                nameof(InformationIBottomStyle),
                typeof(Style),
                typeof(FirmwareResetControl));
            InformationStyleProperty = DependencyProperty.Register(
                nameof(InformationStyle),
                typeof(Style),
                typeof(FirmwareResetControl));                        
            InformationTemplateProperty = DependencyProperty.Register(
                nameof(InformationTemplate),
                typeof(ControlTemplate),
                typeof(FirmwareResetControl));

            // The last three registrations mix ControlTemplate and Style types under the Line
            // prefix.
            LineTemplateProperty = DependencyProperty.Register(
                nameof(LineTemplate),
                typeof(ControlTemplate),
                typeof(FirmwareResetControl));
            VerticalLineTemplateProperty = DependencyProperty.Register(
                nameof(VerticalLineTemplate),
                typeof(ControlTemplate),
                typeof(FirmwareResetControl));            
            LineCanvasStyleProperty = DependencyProperty.Register(
                nameof(LineCanvasStyle),
                typeof(Style),
                typeof(FirmwareResetControl));

            // Replaces the DefaultStyleKey metadata inherited through Control for this type only,
            // so the key becomes FirmwareResetControl itself. Without this override the control
            // would look up the style keyed by its base type and not get a template of its own. It
            // must run in the static constructor, before any instance resolves its style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(FirmwareResetControl),
                new FrameworkPropertyMetadata(typeof(FirmwareResetControl)));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Each wrapper only forwards to GetValue or SetValue. The XAML loader and the binding
        /// engine call those methods with the identifier directly and skip the wrapper, so logic
        /// added to a setter here would not run for values set from markup. The getter's cast
        /// succeeds on null because no default value was registered.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }
        public Style WarningTextStyle
        {
            get { return (Style)GetValue(WarningTextStyleProperty); }
            set { SetValue(WarningTextStyleProperty, value); }
        }
        public Style TitleStyle
        {
            get { return (Style)GetValue(TitleStyleProperty); }
            set { SetValue(TitleStyleProperty, value); }
        }
        public Style ConnectionTypeTextStyle
        {
            get { return (Style)GetValue(ConnectionTypeTextStyleProperty); }
            set { SetValue(ConnectionTypeTextStyleProperty, value); }
        }
        public Style ConnectionTypesComboBoxStyle
        {
            get { return (Style)GetValue(ConnectionTypesComboBoxStyleProperty); }
            set { SetValue(ConnectionTypesComboBoxStyleProperty, value); }
        }
        public Style ResetButtonStyle
        {
            get { return (Style)GetValue(ResetButtonStyleProperty); }
            set { SetValue(ResetButtonStyleProperty, value); }
        }
        public Style CancelButtonStyle
        {
            get { return (Style)GetValue(CancelButtonStyleProperty); }
            set { SetValue(CancelButtonStyleProperty, value); }
        }
        /// <summary>
        /// Returns null until a DataTemplate is assigned, since the registration gives no default.
        /// </summary>
        public DataTemplate InstrumentTemplate
        {
            get { return (DataTemplate)GetValue(InstrumentTemplateProperty); }
            set { SetValue(InstrumentTemplateProperty, value); }
        }
        public Style ProductImageBorderStyle
        {
            get { return (Style)GetValue(ProductImageBorderStyleProperty); }
            set { SetValue(ProductImageBorderStyleProperty, value); }
        }
        /// <summary>
        /// The cast is to ControlTemplate, matching the type registered for this identifier; a
        /// mismatch between the two would throw on every read.
        /// </summary>
        public ControlTemplate ProductNotFoundImageTemplate
        {
            get { return (ControlTemplate)GetValue(ProductNotFoundImageTemplateProperty); }
            set { SetValue(ProductNotFoundImageTemplateProperty, value); }
        }
        public Style ProgressPathStyle
        {
            get { return (Style)GetValue(ProgressPathStyleProperty); }
            set { SetValue(ProgressPathStyleProperty, value); }
        }
        public Style ProgressStyle
        {
            get { return (Style)GetValue(ProgressStyleProperty); }
            set { SetValue(ProgressStyleProperty, value); }
        }
        public Style ProgressControlStyle
        {
            get { return (Style)GetValue(ProgressControlStyleProperty); }
            set { SetValue(ProgressControlStyleProperty, value); }
        }
        /// <summary>
        /// The template counterpart of the three Progress styles above. It is null until it is set
        /// in markup or in code.
        /// </summary>
        public ControlTemplate ProgressTemplate
        {
            get { return (ControlTemplate)GetValue(ProgressTemplateProperty); }
            set { SetValue(ProgressTemplateProperty, value); }
        }
        public Style WarningOuterPathStyle
        {
            get { return (Style)GetValue(WarningOuterPathStyleProperty); }
            set { SetValue(WarningOuterPathStyleProperty, value); }
        }
        public Style WarningInnerPathStyle
        {
            get { return (Style)GetValue(WarningInnerPathStyleProperty); }
            set { SetValue(WarningInnerPathStyleProperty, value); }
        }
        public Style WarningPathStyle
        {
            get { return (Style)GetValue(WarningPathStyleProperty); }
            set { SetValue(WarningPathStyleProperty, value); }
        }
        /// <summary>
        /// The Warning group's template and style wrappers appear in the same order as their
        /// fields, template first.
        /// </summary>
        public ControlTemplate WarningTemplate
        {
            get { return (ControlTemplate)GetValue(WarningTemplateProperty); }
            set { SetValue(WarningTemplateProperty, value); }
        }
        public Style WarningStyle
        {
            get { return (Style)GetValue(WarningStyleProperty); }
            set { SetValue(WarningStyleProperty, value); }
        }
        public Style ErrorOuterEllipseStyle
        {
            get { return (Style)GetValue(ErrorOuterEllipseStyleProperty); }
            set { SetValue(ErrorOuterEllipseStyleProperty, value); }
        }
        public Style ErrorInnerEllipseStyle
        {
            get { return (Style)GetValue(ErrorInnerEllipseStyleProperty); }
            set { SetValue(ErrorInnerEllipseStyleProperty, value); }
        }
        public Style ErrorPathStyle
        {
            get { return (Style)GetValue(ErrorPathStyleProperty); }
            set { SetValue(ErrorPathStyleProperty, value); }
        }
        public Style ErrorStyle
        {
            get { return (Style)GetValue(ErrorStyleProperty); }
            set { SetValue(ErrorStyleProperty, value); }
        }
        /// <summary>
        /// Holds a ControlTemplate for the Error group. A Style assigned here is rejected by
        /// SetValue rather than being cast.
        /// </summary>
        public ControlTemplate ErrorTemplate
        {
            get { return (ControlTemplate)GetValue(ErrorTemplateProperty); }
            set { SetValue(ErrorTemplateProperty, value); }
        }
        public Style CheckOuterEllipseStyle
        {
            get { return (Style)GetValue(CheckOuterEllipseStyleProperty); }
            set { SetValue(CheckOuterEllipseStyleProperty, value); }
        }
        public Style CheckInnerEllipseStyle
        {
            get { return (Style)GetValue(CheckInnerEllipseStyleProperty); }
            set { SetValue(CheckInnerEllipseStyleProperty, value); }
        }
        public Style CheckPathStyle
        {
            get { return (Style)GetValue(CheckPathStyleProperty); }
            set { SetValue(CheckPathStyleProperty, value); }
        }
        public Style CheckStyle
        {
            get { return (Style)GetValue(CheckStyleProperty); }
            set { SetValue(CheckStyleProperty, value); }
        }
        /// <summary>
        /// Like the other template wrappers, it stores the value per instance. Setting it on one
        /// FirmwareResetControl leaves the others unchanged.
        /// </summary>
        public ControlTemplate CheckTemplate
        {
            get { return (ControlTemplate)GetValue(CheckTemplateProperty); }
            set { SetValue(CheckTemplateProperty, value); }
        }
        public Style InformationOuterEllipseStyle
        {
            get { return (Style)GetValue(InformationOuterEllipseStyleProperty); }
            set { SetValue(InformationOuterEllipseStyleProperty, value); }
        }
        public Style InformationInnerEllipseStyle
        {
            get { return (Style)GetValue(InformationInnerEllipseStyleProperty); }
            set { SetValue(InformationInnerEllipseStyleProperty, value); }
        }
        public Style InformationITopStyle
        {
            get { return (Style)GetValue(InformationITopStyleProperty); }
            set { SetValue(InformationITopStyleProperty, value); }
        }
        public Style InformationIBottomStyle
        {
            get { return (Style)GetValue(InformationIBottomStyleProperty); }
            set { SetValue(InformationIBottomStyleProperty, value); }
        }
        public Style InformationStyle
        {
            get { return (Style)GetValue(InformationStyleProperty); }
            set { SetValue(InformationStyleProperty, value); }
        }
        /// <summary>
        /// The Information group's template. Its part styles above are separate properties, and
        /// this class never links them to it.
        /// </summary>
        public ControlTemplate InformationTemplate
        {
            get { return (ControlTemplate)GetValue(InformationTemplateProperty); }
            set { SetValue(InformationTemplateProperty, value); }
        }
        /// <summary>
        /// LineTemplate and VerticalLineTemplate are independent ControlTemplate properties;
        /// setting one does not fill in the other.
        /// </summary>
        public ControlTemplate LineTemplate
        {
            get { return (ControlTemplate)GetValue(LineTemplateProperty); }
            set { SetValue(LineTemplateProperty, value); }
        }
        public ControlTemplate VerticalLineTemplate
        {
            get { return (ControlTemplate)GetValue(VerticalLineTemplateProperty); }
            set { SetValue(VerticalLineTemplateProperty, value); }
        }
        /// <summary>
        /// The last wrapper follows the same forwarding pattern and defaults to null.
        /// </summary>
        public Style LineCanvasStyle
        {
            get { return (Style)GetValue(LineCanvasStyleProperty); }
            set { SetValue(LineCanvasStyleProperty, value); }
        }
        #endregion
    }
}
