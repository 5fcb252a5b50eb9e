/*
 * Defines a WPF control with no behaviour of its own, only a static constructor and 42 dependency
 * properties: 30 of type Style, 5 of type DataTemplate and 7 of type ControlTemplate. The
 * constructor makes theme lookup find a default style keyed by this type. That style's template
 * builds the visuals. The properties reach the visual tree only when that template binds to them,
 * so values go from whoever sets a property, through the property system, into the template. Every
 * property starts as null, and nothing here validates, combines or reacts to changes in them.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    public class DisconnectControl : Control
    {
        /// <summary>
        /// Each field is registered once, when the type is first used, with no metadata, so the
        /// default is null, there is no change callback and there is no inheritance down the
        /// element tree. A second registration of the same name for this owner type would throw,
        /// but other classes can reuse the names because the owner type differs. Unset properties
        /// take no per-instance storage, so the long list costs nothing until a value is set.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty ProgressPathStyleProperty = DependencyProperty.Register("ProgressPathStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty ProgressStyleProperty = DependencyProperty.Register("ProgressStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty CheckOuterEllipseStyleProperty = DependencyProperty.Register("CheckOuterEllipseStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty CheckInnerEllipseStyleProperty = DependencyProperty.Register("CheckInnerEllipseStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty CheckPathStyleProperty = DependencyProperty.Register("CheckPathStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty CheckStyleProperty = DependencyProperty.Register("CheckStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty ErrorOuterEllipseStyleProperty = DependencyProperty.Register("ErrorOuterEllipseStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty ErrorInnerEllipseStyleProperty = DependencyProperty.Register("ErrorInnerEllipseStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty ErrorPathStyleProperty = DependencyProperty.Register("ErrorPathStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty ErrorStyleProperty = DependencyProperty.Register("ErrorStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty QuestionOuterEllipseStyleProperty = DependencyProperty.Register("QuestionOuterEllipseStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty QuestionInnerEllipseStyleProperty = DependencyProperty.Register("QuestionInnerEllipseStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty QuestionPathStyleProperty = DependencyProperty.Register("QuestionPathStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty QuestionStyleProperty = DependencyProperty.Register("QuestionStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty WarningOuterPathStyleProperty = DependencyProperty.Register("WarningOuterPathStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty WarningInnerPathStyleProperty = DependencyProperty.Register("WarningInnerPathStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty WarningPathStyleProperty = DependencyProperty.Register("WarningPathStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty WarningStyleProperty = DependencyProperty.Register("WarningStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty NotReadyOuterEllipseStyleProperty = DependencyProperty.Register("NotReadyOuterEllipseStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty NotReadyInnerEllipseStyleProperty = DependencyProperty.Register("NotReadyInnerEllipseStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty NotReadyStyleProperty = DependencyProperty.Register("NotReadyStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty ProductImageBorderStyleProperty = DependencyProperty.Register("ProductImageBorderStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty ReconnectButtonStyleProperty = DependencyProperty.Register("ReconnectButtonStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty ProductNameImageTextStyleProperty = DependencyProperty.Register("ProductNameImageTextStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty CancelButtonStyleProperty = DependencyProperty.Register("CancelButtonStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty ReplaceButtonStyleProperty = DependencyProperty.Register("ReplaceButtonStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty InstrumentTextStyleProperty = DependencyProperty.Register("InstrumentTextStyle", typeof(Style), typeof(DisconnectControl));
        public static readonly DependencyProperty TitleTextStyleProperty = DependencyProperty.Register("TitleTextStyle", typeof(Style), typeof(DisconnectControl));
        /// <summary>
        /// Unlike the Style fields above, these five hold DataTemplate values, which fit
        /// content-presenting elements such as a ContentPresenter's ContentTemplate rather than a
        /// control's Template. If one is left null, that content falls back to WPF's default
        /// presentation, which for a plain object is its ToString text.
        /// </summary>
        public static readonly DependencyProperty InstrumentTemplateProperty = DependencyProperty.Register("InstrumentTemplate", typeof(DataTemplate), typeof(DisconnectControl));
        public static readonly DependencyProperty ConnectionStateTemplateProperty = DependencyProperty.Register("ConnectionStateTemplate", typeof(DataTemplate), typeof(DisconnectControl));
        public static readonly DependencyProperty ConnectionStateTextTemplateProperty = DependencyProperty.Register("ConnectionStateTextTemplate", typeof(DataTemplate), typeof(DisconnectControl));
        public static readonly DependencyProperty SideTemplateProperty = DependencyProperty.Register("SideTemplate", typeof(DataTemplate), typeof(DisconnectControl));
        public static readonly DependencyProperty MoreInformationTemplateProperty = DependencyProperty.Register("MoreInformationTemplate", typeof(DataTemplate), typeof(DisconnectControl));
        /// <summary>
        /// These seven hold ControlTemplate values, which fit the Template property of a Control
        /// inside this control's template. A Control whose Template ends up null builds no visuals,
        /// so an unset entry here leaves that part empty rather than falling back to anything.
        /// </summary>
        public static readonly DependencyProperty ProgressTemplateProperty = DependencyProperty.Register("ProgressTemplate", typeof(ControlTemplate), typeof(DisconnectControl));
        public static readonly DependencyProperty CheckTemplateProperty = DependencyProperty.Register("CheckTemplate", typeof(ControlTemplate), typeof(DisconnectControl));
        public static readonly DependencyProperty QuestionTemplateProperty = DependencyProperty.Register("QuestionTemplate", typeof(ControlTemplate), typeof(DisconnectControl));
        public static readonly DependencyProperty WarningTemplateProperty = DependencyProperty.Register("WarningTemplate", typeof(ControlTemplate), typeof(DisconnectControl));
        public static readonly DependencyProperty ErrorTemplateProperty = DependencyProperty.Register("ErrorTemplate", typeof(ControlTemplate), typeof(DisconnectControl));
        public static readonly DependencyProperty NotReadyTemplateProperty = DependencyProperty.Register("NotReadyTemplate", typeof(ControlTemplate), typeof(DisconnectControl));
        public static readonly DependencyProperty ProductNotFoundImageTemplateProperty = DependencyProperty.Register("ProductNotFoundImageTemplate", typeof(ControlTemplate), typeof(DisconnectControl));
        /// <summary>
        /// This Style property is registered after the template properties. Registration order has
        /// no effect on lookup, because each field is referenced by its identifier and not by
        /// position.
        /// </summary>
        public static readonly DependencyProperty ExitButtonStyleProperty = DependencyProperty.Register("ExitButtonStyle", typeof(Style), typeof(DisconnectControl));

        /// <summary>
        /// The CLR wrappers only forward to GetValue and SetValue. XAML parsing, bindings and
        /// animations access the dependency property directly and skip these accessors, so any
        /// logic added to a getter or setter would not run in those cases.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            // The cast cannot meet a value of the wrong type, because the property system rejects
            // any value that is not of the registered type. When nothing is set, the getter
            // returns null.
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            // SetValue stores a local value, which outranks setters from the default style.
            // Assigning null therefore still blocks a style-supplied value. Only ClearValue lets
            // the style value apply again.
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        /// <summary>
        /// The Progress pair has a path style and an overall style but no ellipse styles, unlike
        /// the Check, Error and Question groups below.
        /// </summary>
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

        /// <summary>
        /// The Check, Error and Question groups each have four styles: outer ellipse, inner
        /// ellipse, path and an overall style. A template that wants a matching look across these
        /// states can bind each part to the corresponding entry in each group.
        /// </summary>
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
        /// A Style applied to an element whose type does not match the Style's TargetType makes WPF
        /// throw when the style is applied. So whatever is set here has to suit the element that
        /// the template assigns it to.
        /// </summary>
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

        public Style QuestionOuterEllipseStyle
        {
            get { return (Style)GetValue(QuestionOuterEllipseStyleProperty); }
            set { SetValue(QuestionOuterEllipseStyleProperty, value); }
        }

        public Style QuestionInnerEllipseStyle
        {
            get { return (Style)GetValue(QuestionInnerEllipseStyleProperty); }
            set { SetValue(QuestionInnerEllipseStyleProperty, value); }
        }

        public Style QuestionPathStyle
        {
            get { return (Style)GetValue(QuestionPathStyleProperty); }
            set { SetValue(QuestionPathStyleProperty, value); }
        }

        public Style QuestionStyle
        {
            get { return (Style)GetValue(QuestionStyleProperty); }
            set { SetValue(QuestionStyleProperty, value); }
        }

        /// <summary>
        /// Unlike the other state groups, the Warning group names outer and inner path styles
        /// rather than ellipse styles. A template binding to it must therefore use elements that a
        /// path style can target.
        /// </summary>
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

        public Style WarningStyle
        {
            get { return (Style)GetValue(WarningStyleProperty); }
            set { SetValue(WarningStyleProperty, value); }
        }

        /// <summary>
        /// The NotReady group has outer ellipse, inner ellipse and overall styles but no path
        /// style, so it has one entry fewer than the Check, Error and Question groups.
        /// </summary>
        public Style NotReadyOuterEllipseStyle
        {
            get { return (Style)GetValue(NotReadyOuterEllipseStyleProperty); }
            set { SetValue(NotReadyOuterEllipseStyleProperty, value); }
        }

        public Style NotReadyInnerEllipseStyle
        {
            get { return (Style)GetValue(NotReadyInnerEllipseStyleProperty); }
            set { SetValue(NotReadyInnerEllipseStyleProperty, value); }
        }

        public Style NotReadyStyle
        {
            get { return (Style)GetValue(NotReadyStyleProperty); }
            set { SetValue(NotReadyStyleProperty, value); }
        }

        /// <summary>
        /// The next group of Style properties covers the product image border, buttons and text. If
        /// one stays null, the element it is bound to keeps its own default or implicit style, so
        /// leaving one unset changes appearance but does not fail.
        /// </summary>
        public Style ProductImageBorderStyle
        {
            get { return (Style)GetValue(ProductImageBorderStyleProperty); }
            set { SetValue(ProductImageBorderStyleProperty, value); }
        }

        public Style ReconnectButtonStyle
        {
            get { return (Style)GetValue(ReconnectButtonStyleProperty); }
            set { SetValue(ReconnectButtonStyleProperty, value); }
        }

        public Style ProductNameImageTextStyle
        {
            get { return (Style)GetValue(ProductNameImageTextStyleProperty); }
            set { SetValue(ProductNameImageTextStyleProperty, value); }
        }

        public Style CancelButtonStyle
        {
            get { return (Style)GetValue(CancelButtonStyleProperty); }
            set { SetValue(CancelButtonStyleProperty, value); }
        }

        public Style ReplaceButtonStyle
        {
            get { return (Style)GetValue(ReplaceButtonStyleProperty); }
            set { SetValue(ReplaceButtonStyleProperty, value); }
        }

        public Style InstrumentTextStyle
        {
            get { return (Style)GetValue(InstrumentTextStyleProperty); }
            set { SetValue(InstrumentTextStyleProperty, value); }
        }

        public Style TitleTextStyle
        {
            get { return (Style)GetValue(TitleTextStyleProperty); }
            set { SetValue(TitleTextStyleProperty, value); }
        }

        /// <summary>
        /// The DataTemplate wrappers work the same way as the Style ones. A template reads the
        /// stored value through a binding to the templated parent, so swapping one at runtime
        /// updates whatever is bound to it with no code in this class.
        /// </summary>
        public DataTemplate InstrumentTemplate
        {
            get { return (DataTemplate)GetValue(InstrumentTemplateProperty); }
            set { SetValue(InstrumentTemplateProperty, value); }
        }

        public DataTemplate ConnectionStateTemplate
        {
            get { return (DataTemplate)GetValue(ConnectionStateTemplateProperty); }
            set { SetValue(ConnectionStateTemplateProperty, value); }
        }

        public DataTemplate ConnectionStateTextTemplate
        {
            get { return (DataTemplate)GetValue(ConnectionStateTextTemplateProperty); }
            set { SetValue(ConnectionStateTextTemplateProperty, value); }
        }

        public DataTemplate SideTemplate
        {
            get { return (DataTemplate)GetValue(SideTemplateProperty); }
            set { SetValue(SideTemplateProperty, value); }
        }

        public DataTemplate MoreInformationTemplate
        {
            get { return (DataTemplate)GetValue(MoreInformationTemplateProperty); }
            set { SetValue(MoreInformationTemplateProperty, value); }
        }

        /// <summary>
        /// The ControlTemplate wrappers come next. Replacing one at runtime makes each Control
        /// bound to it rebuild its visual tree from the new template.
        /// </summary>
        public ControlTemplate ProgressTemplate
        {
            get { return (ControlTemplate)GetValue(ProgressTemplateProperty); }
            set { SetValue(ProgressTemplateProperty, value); }
        }

        public ControlTemplate CheckTemplate
        {
            get { return (ControlTemplate)GetValue(CheckTemplateProperty); }
            set { SetValue(CheckTemplateProperty, value); }
        }

        public ControlTemplate QuestionTemplate
        {
            get { return (ControlTemplate)GetValue(QuestionTemplateProperty); }
            set { SetValue(QuestionTemplateProperty, value); }
        }

        public ControlTemplate WarningTemplate
        {
            get { return (ControlTemplate)GetValue(WarningTemplateProperty); }
            set { SetValue(WarningTemplateProperty, value); }
        }

        public ControlTemplate ErrorTemplate
        {
            get { return (ControlTemplate)GetValue(ErrorTemplateProperty); }
            set { SetValue(ErrorTemplateProperty, value); }
        }

        public ControlTemplate NotReadyTemplate
        {
            get { return (ControlTemplate)GetValue(NotReadyTemplateProperty); }
            set { SetValue(NotReadyTemplateProperty, value); }
        }

        public ControlTemplate ProductNotFoundImageTemplate
        {
            get { return (ControlTemplate)GetValue(ProductNotFoundImageTemplateProperty); }
            set { SetValue(ProductNotFoundImageTemplateProperty, value); }
        }

        /// <summary>
        /// This wrapper is declared last, to match the registration order of the fields. Like the
        /// rest, it is a plain pass-through to the property system.
        /// </summary>
        public Style ExitButtonStyle
        {
            get { return (Style)GetValue(ExitButtonStyleProperty); }
            set { SetValue(ExitButtonStyleProperty, value); }
        }

        /// <summary>
        /// The static constructor runs once per type, before the first instance is created or any
        /// static member is used, and after the static field initializers above have registered
        /// every property. Overriding the DefaultStyleKey metadata for this type makes the theme
        /// style lookup use DisconnectControl as its key. Without the override, the key inherited
        /// from Control would be used, the theme style for this type would not be found, and none
        /// of the properties above would be bound into a template.
        /// </summary>
        static DisconnectControl()
        {
            // set this control's visual template from generic
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DisconnectControl), new FrameworkPropertyMetadata(typeof(DisconnectControl)));
        }
    }
}
