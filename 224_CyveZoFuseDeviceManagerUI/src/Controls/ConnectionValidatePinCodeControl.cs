/*
 * Declares a WPF lookless control for the screen where a connection is checked against a PIN code.
 * The control holds no logic of its own. Its static constructor ties it to a theme style by type,
 * and every other member is a dependency property holding a Style, ControlTemplate or
 * DataTemplate. A control template elsewhere reads these values to dress up the product image, the
 * buttons, the PIN text and the information, warning, error and check icons. Data flows one way
 * only: values are set in XAML or through bindings, and the template picks them up.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    /// <summary>
    /// The class never reads its own properties or overrides OnApplyTemplate. Each property
    /// therefore has an effect only where the control template binds to it. Renaming a property
    /// means changing the same name in that template.
    /// </summary>
    public class ConnectionValidatePinCodeControl : Control
    {
        /// <summary>
        /// Runs once per AppDomain, before the first instance is made or a static member is used.
        /// The metadata override therefore exists before any instance looks up its style.
        /// </summary>
        static ConnectionValidatePinCodeControl()
        {
            // Tells WPF to look for the default style under this exact type key in the theme
            // resources. Without this, the control would take Control's default style, which has
            // no template, and would render nothing. A subclass gets this type's style unless it
            // makes the same call for itself.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionValidatePinCodeControl), new FrameworkPropertyMetadata(typeof(ConnectionValidatePinCodeControl)));
        }

        #region Properties

        /// <summary>
        /// No metadata is passed, so the default value is null, with no change callback, coercion
        /// or inheritance. The name string must equal the wrapper property's name, because XAML and
        /// bindings call GetValue and SetValue directly and skip the wrapper. Registering the same
        /// name twice for this owner type throws during type initialisation.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        /// <summary>
        /// Wrappers like this one only forward to GetValue and SetValue. Put no checks or side
        /// effects here: the XAML parser and bindings would skip them. Both calls must run on the
        /// thread that owns the control, or WPF throws InvalidOperationException.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            // GetValue returns the effective value after precedence is resolved. A local value or
            // binding beats a setter in the theme style. Nothing set anywhere yields null, and the
            // cast passes null through unchanged.
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            // SetValue checks the value against the registered Style type. Assigning a
            // ControlTemplate or DataTemplate here throws ArgumentException rather than being
            // silently ignored.
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        public static readonly DependencyProperty ProductImageBorderStyleProperty = DependencyProperty.Register("ProductImageBorderStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style ProductImageBorderStyle
        {
            get { return (Style)GetValue(ProductImageBorderStyleProperty); }
            set { SetValue(ProductImageBorderStyleProperty, value); }
        }

        public static readonly DependencyProperty ContinueButtonStyleProperty = DependencyProperty.Register("ContinueButtonStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style ContinueButtonStyle
        {
            get { return (Style)GetValue(ContinueButtonStyleProperty); }
            set { SetValue(ContinueButtonStyleProperty, value); }
        }

        public static readonly DependencyProperty BackButtonStyleProperty = DependencyProperty.Register("BackButtonStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style BackButtonStyle
        {
            get { return (Style)GetValue(BackButtonStyleProperty); }
            set { SetValue(BackButtonStyleProperty, value); }
        }

        public static readonly DependencyProperty ProductNameImageTextStyleProperty = DependencyProperty.Register("ProductNameImageTextStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style ProductNameImageTextStyle
        {
            get { return (Style)GetValue(ProductNameImageTextStyleProperty); }
            set { SetValue(ProductNameImageTextStyleProperty, value); }
        }

        /// <summary>
        /// This is the one DataTemplate among the properties. It describes how a data object is
        /// drawn, not how a control's visuals are built. It fits a content or item template rather
        /// than a Template property.
        /// </summary>
        public static readonly DependencyProperty InstrumentTemplateProperty = DependencyProperty.Register("InstrumentTemplate", typeof(DataTemplate), typeof(ConnectionValidatePinCodeControl));
        public DataTemplate InstrumentTemplate
        {
            get { return (DataTemplate)GetValue(InstrumentTemplateProperty); }
            set { SetValue(InstrumentTemplateProperty, value); }
        }

        /// <summary>
        /// Typed ControlTemplate, so the value is a whole visual tree and not a list of setters. A
        /// Style set here is rejected by SetValue, just as a ControlTemplate is rejected by the
        /// Style-typed properties.
        /// </summary>
        public static readonly DependencyProperty ProductNotFoundImageTemplateProperty = DependencyProperty.Register("ProductNotFoundImageTemplate", typeof(ControlTemplate), typeof(ConnectionValidatePinCodeControl));
        public ControlTemplate ProductNotFoundImageTemplate
        {
            get { return (ControlTemplate)GetValue(ProductNotFoundImageTemplateProperty); }
            set { SetValue(ProductNotFoundImageTemplateProperty, value); }
        }
		
        //Warning element styles
        public static readonly DependencyProperty WarningHeaderTextStyleProperty = DependencyProperty.Register("WarningHeaderTextStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        /// <summary>
        /// The warning text styles split the header from the body text, so each can be restyled on
        /// its own. Both stay null unless the theme style or caller sets them.
        /// </summary>
        public Style WarningHeaderTextStyle
        {
            get { return (Style)GetValue(WarningHeaderTextStyleProperty); }
            set { SetValue(WarningHeaderTextStyleProperty, value); }
        }

        public static readonly DependencyProperty WarningInformationTextStyleProperty = DependencyProperty.Register("WarningInformationTextStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style WarningInformationTextStyle
        {
            get { return (Style)GetValue(WarningInformationTextStyleProperty); }
            set { SetValue(WarningInformationTextStyleProperty, value); }
        }

        public static readonly DependencyProperty PinCodeTextStyleProperty = DependencyProperty.Register("PinCodeTextStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        /// <summary>
        /// Kept apart from the warning text styles, so the PIN can be formatted differently, for
        /// example in a larger or fixed-width font, without touching the surrounding message.
        /// </summary>
        public Style PinCodeTextStyle
        {
            get { return (Style)GetValue(PinCodeTextStyleProperty); }
            set { SetValue(PinCodeTextStyleProperty, value); }
        }

        //Information element styles
        public static readonly DependencyProperty InformationOuterEllipseStyleProperty = DependencyProperty.Register("InformationOuterEllipseStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        /// <summary>
        /// The information icon is built from parts: outer ellipse, inner ellipse, the two strokes
        /// of the letter and an overall style. Each part has its own Style, so one color can change
        /// without replacing the whole icon.
        /// </summary>
        public Style InformationOuterEllipseStyle
        {
            get { return (Style)GetValue(InformationOuterEllipseStyleProperty); }
            set { SetValue(InformationOuterEllipseStyleProperty, value); }
        }

        public static readonly DependencyProperty InformationInnerEllipseStyleProperty = DependencyProperty.Register("InformationInnerEllipseStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style InformationInnerEllipseStyle
        {
            get { return (Style)GetValue(InformationInnerEllipseStyleProperty); }
            set { SetValue(InformationInnerEllipseStyleProperty, value); }
        }

        public static readonly DependencyProperty InformationITopStyleProperty = DependencyProperty.Register("InformationITopStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style InformationITopStyle
        {
            get { return (Style)GetValue(InformationITopStyleProperty); }
            set { SetValue(InformationITopStyleProperty, value); }
        }

        public static readonly DependencyProperty InformationIBottomStyleProperty = DependencyProperty.Register("InformationIBottomStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style InformationIBottomStyle
        {
            get { return (Style)GetValue(InformationIBottomStyleProperty); }
            set { SetValue(InformationIBottomStyleProperty, value); }
        }

        public static readonly DependencyProperty InformationStyleProperty = DependencyProperty.Register("InformationStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        /// <summary>
        /// This overall style sits beside the part styles. When both set the same property on one
        /// element, the element's own local values win over any style setter.
        /// </summary>
        public Style InformationStyle
        {
            get { return (Style)GetValue(InformationStyleProperty); }
            set { SetValue(InformationStyleProperty, value); }
        }

        public static readonly DependencyProperty InformationTemplateProperty = DependencyProperty.Register("InformationTemplate", typeof(ControlTemplate), typeof(ConnectionValidatePinCodeControl));
        /// <summary>
        /// Supplying this template replaces the icon's whole visual tree. Part styles such as the
        /// ellipse styles then have an effect only if the new template still binds to them.
        /// </summary>
        public ControlTemplate InformationTemplate
        {
            get { return (ControlTemplate)GetValue(InformationTemplateProperty); }
            set { SetValue(InformationTemplateProperty, value); }
        }

        //Warning element styles
        public static readonly DependencyProperty WarningOuterPathStyleProperty = DependencyProperty.Register("WarningOuterPathStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        /// <summary>
        /// The warning icon uses outer and inner paths instead of ellipses. Otherwise it follows
        /// the same part-style, overall-style and template pattern as the information icon.
        /// </summary>
        public Style WarningOuterPathStyle
        {
            get { return (Style)GetValue(WarningOuterPathStyleProperty); }
            set { SetValue(WarningOuterPathStyleProperty, value); }
        }

        public static readonly DependencyProperty WarningInnerPathStyleProperty = DependencyProperty.Register("WarningInnerPathStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style WarningInnerPathStyle
        {
            get { return (Style)GetValue(WarningInnerPathStyleProperty); }
            set { SetValue(WarningInnerPathStyleProperty, value); }
        }

        public static readonly DependencyProperty WarningPathStyleProperty = DependencyProperty.Register("WarningPathStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style WarningPathStyle
        {
            get { return (Style)GetValue(WarningPathStyleProperty); }
            set { SetValue(WarningPathStyleProperty, value); }
        }

        public static readonly DependencyProperty WarningTemplateProperty = DependencyProperty.Register("WarningTemplate", typeof(ControlTemplate), typeof(ConnectionValidatePinCodeControl));
        /// <summary>
        /// Declared before WarningStyle, unlike the other icon groups. Order in the class has no
        /// effect on WPF, which resolves each property by its registered identifier.
        /// </summary>
        public ControlTemplate WarningTemplate
        {
            get { return (ControlTemplate)GetValue(WarningTemplateProperty); }
            set { SetValue(WarningTemplateProperty, value); }
        }

        public static readonly DependencyProperty WarningStyleProperty = DependencyProperty.Register("WarningStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style WarningStyle
        {
            get { return (Style)GetValue(WarningStyleProperty); }
            set { SetValue(WarningStyleProperty, value); }
        }

        //Error element styles
        public static readonly DependencyProperty ErrorOuterEllipseStyleProperty = DependencyProperty.Register("ErrorOuterEllipseStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        /// <summary>
        /// The error icon follows the same pattern as the information icon: two ellipses and one
        /// path for the glyph. Each is styled separately, with an overall style and a replaceable
        /// template.
        /// </summary>
        public Style ErrorOuterEllipseStyle
        {
            get { return (Style)GetValue(ErrorOuterEllipseStyleProperty); }
            set { SetValue(ErrorOuterEllipseStyleProperty, value); }
        }

        public static readonly DependencyProperty ErrorInnerEllipseStyleProperty = DependencyProperty.Register("ErrorInnerEllipseStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style ErrorInnerEllipseStyle
        {
            get { return (Style)GetValue(ErrorInnerEllipseStyleProperty); }
            set { SetValue(ErrorInnerEllipseStyleProperty, value); }
        }

        public static readonly DependencyProperty ErrorPathStyleProperty = DependencyProperty.Register("ErrorPathStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style ErrorPathStyle
        {
            get { return (Style)GetValue(ErrorPathStyleProperty); }
            set { SetValue(ErrorPathStyleProperty, value); }
        }

        public static readonly DependencyProperty ErrorStyleProperty = DependencyProperty.Register("ErrorStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        /// <summary>
        /// Setters in this style apply to the element that uses it. If the template also applies
        /// the part styles, both kinds of setters take effect, on different elements.
        /// </summary>
        public Style ErrorStyle
        {
            get { return (Style)GetValue(ErrorStyleProperty); }
            set { SetValue(ErrorStyleProperty, value); }
        }

        public static readonly DependencyProperty ErrorTemplateProperty = DependencyProperty.Register("ErrorTemplate", typeof(ControlTemplate), typeof(ConnectionValidatePinCodeControl));
        public ControlTemplate ErrorTemplate
        {
            get { return (ControlTemplate)GetValue(ErrorTemplateProperty); }
            set { SetValue(ErrorTemplateProperty, value); }
        }

        //Check element styles
        public static readonly DependencyProperty CheckOuterEllipseStyleProperty = DependencyProperty.Register("CheckOuterEllipseStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        /// <summary>
        /// The check icon repeats the error icon's shape: outer and inner ellipse plus a path. This
        /// allows success and failure marks to share a layout and differ only in their styles.
        /// </summary>
        public Style CheckOuterEllipseStyle
        {
            get { return (Style)GetValue(CheckOuterEllipseStyleProperty); }
            set { SetValue(CheckOuterEllipseStyleProperty, value); }
        }

        public static readonly DependencyProperty CheckInnerEllipseStyleProperty = DependencyProperty.Register("CheckInnerEllipseStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style CheckInnerEllipseStyle
        {
            get { return (Style)GetValue(CheckInnerEllipseStyleProperty); }
            set { SetValue(CheckInnerEllipseStyleProperty, value); }
        }

        public static readonly DependencyProperty CheckPathStyleProperty = DependencyProperty.Register("CheckPathStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style CheckPathStyle
        {
            get { return (Style)GetValue(CheckPathStyleProperty); }
            set { SetValue(CheckPathStyleProperty, value); }
        }

        public static readonly DependencyProperty CheckStyleProperty = DependencyProperty.Register("CheckStyle", typeof(Style), typeof(ConnectionValidatePinCodeControl));
        public Style CheckStyle
        {
            get { return (Style)GetValue(CheckStyleProperty); }
            set { SetValue(CheckStyleProperty, value); }
        }

        public static readonly DependencyProperty CheckTemplateProperty = DependencyProperty.Register("CheckTemplate", typeof(ControlTemplate), typeof(ConnectionValidatePinCodeControl));
        /// <summary>
        /// This is the last registered property. Every property in the class defaults to null, so
        /// the screen relies on the theme style or the caller to supply each template and style it
        /// needs.
        /// </summary>
        public ControlTemplate CheckTemplate
        {
            get { return (ControlTemplate)GetValue(CheckTemplateProperty); }
            set { SetValue(CheckTemplateProperty, value); }
        }
        #endregion
    } 
 }
