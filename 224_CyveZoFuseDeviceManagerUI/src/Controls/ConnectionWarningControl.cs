/*
 * A second lookless WPF control built the same way. It registers thirty-one dependency properties:
 * twenty-two Style, five DataTemplate and four ControlTemplate slots. It declares no methods,
 * events or commands, so all of its appearance comes from a template that reads these slots.
 * Separate slots cover the warning, information, factory-corrupt, option, product, line and button
 * parts. Several names repeat those on ConnectionCompressionSelectionControl, but each is
 * registered to this owner and keeps its own value. The static constructor redirects the default
 * style lookup to this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    /// <summary>
    /// Subclasses Control directly, so an instance shows nothing until a style keyed by this type
    /// supplies a Template. Beyond its static property identifiers, it keeps no fields.
    /// </summary>
    public class ConnectionWarningControl : Control
    {

        /// <summary> WindowContentsBorderStyle property. </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(ConnectionWarningControl));
        /// <summary>
        /// Uses the three-argument Register overload: null default, no validation and no metadata
        /// flags. Changing the value therefore does not invalidate measure or arrange by itself;
        /// any relayout comes from the element that applies the new Style.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            get
            {
                // Reading before any style setter or local value exists gives null, which the cast
                // passes through unchanged.
                return (Style)GetValue(WindowContentsBorderStyleProperty);
            }
            set
            {
                // A local value set here outranks the default theme style, so it overrides the
                // theme for this one instance; ClearValue on the identifier brings the style's
                // value back.
                SetValue(WindowContentsBorderStyleProperty, value);
            }
        }

        /// <summary> WarningOuterPathStyle property. </summary>
        public static readonly DependencyProperty WarningOuterPathStyleProperty = DependencyProperty.Register("WarningOuterPathStyle", typeof(Style), typeof(ConnectionWarningControl));
        /// <summary>
        /// WarningOuterPathStyle, WarningInnerPathStyle and WarningPathStyle are neither merged nor
        /// cascaded by the property system. A Style meant for several parts must be set on each
        /// slot, or the slots' styles must share a common BasedOn.
        /// </summary>
        public Style WarningOuterPathStyle
        {
            get
            {
                return (Style)GetValue(WarningOuterPathStyleProperty);
            }
            set
            {
                SetValue(WarningOuterPathStyleProperty, value);
            }
        }

        /// <summary> WarningInnerPathStyle property. </summary>
        public static readonly DependencyProperty WarningInnerPathStyleProperty = DependencyProperty.Register("WarningInnerPathStyle", typeof(Style), typeof(ConnectionWarningControl));
        public Style WarningInnerPathStyle
        {
            get
            {
                return (Style)GetValue(WarningInnerPathStyleProperty);
            }
            set
            {
                SetValue(WarningInnerPathStyleProperty, value);
            }
        }

        /// <summary> WarningPathStyle property. </summary>
        public static readonly DependencyProperty WarningPathStyleProperty = DependencyProperty.Register("WarningPathStyle", typeof(Style), typeof(ConnectionWarningControl));
        public Style WarningPathStyle
        {
            get
            {
                return (Style)GetValue(WarningPathStyleProperty);
            }
            set
            {
                SetValue(WarningPathStyleProperty, value);
            }
        }

        /// <summary> WarningStyle property. </summary>
        public static readonly DependencyProperty WarningStyleProperty = DependencyProperty.Register("WarningStyle", typeof(Style), typeof(ConnectionWarningControl));
        /// <summary>
        /// WarningStyle and WarningSmallStyle have no link to each other. The control does not
        /// choose between them by size or state, so any such choice has to be made in the template.
        /// </summary>
        public Style WarningStyle
        {
            get
            {
                return (Style)GetValue(WarningStyleProperty);
            }
            set
            {
                SetValue(WarningStyleProperty, value);
            }
        }

        /// <summary> WarningSmallStyle property. </summary>
        public static readonly DependencyProperty WarningSmallStyleProperty = DependencyProperty.Register("WarningSmallStyle", typeof(Style), typeof(ConnectionWarningControl));
        public Style WarningSmallStyle
        {
            get
            {
                return (Style)GetValue(WarningSmallStyleProperty);
            }
            set
            {
                SetValue(WarningSmallStyleProperty, value);
            }
        }

        /// <summary> InformationOuterEllipseStyle property. </summary>
        public static readonly DependencyProperty InformationOuterEllipseStyleProperty = DependencyProperty.Register("InformationOuterEllipseStyle", typeof(Style), typeof(ConnectionWarningControl));
        /// <summary>
        /// The information group has six Style slots: outer ellipse, inner ellipse,
        /// InformationITopStyle, InformationIBottomStyle, the whole and the small form. None has a
        /// default or depends on another, so each unset slot stays null.
        /// </summary>
        public Style InformationOuterEllipseStyle
        {
            get
            {
                return (Style)GetValue(InformationOuterEllipseStyleProperty);
            }
            set
            {
                SetValue(InformationOuterEllipseStyleProperty, value);
            }
        }

        /// <summary> InformationInnerEllipseStyle property. </summary>
        public static readonly DependencyProperty InformationInnerEllipseStyleProperty = DependencyProperty.Register("InformationInnerEllipseStyle", typeof(Style), typeof(ConnectionWarningControl));
        public Style InformationInnerEllipseStyle
        {
            get
            {
                return (Style)GetValue(InformationInnerEllipseStyleProperty);
            }
            set
            {
                SetValue(InformationInnerEllipseStyleProperty, value);
            }
        }

        /// <summary> InformationITopStyle property. </summary>
        public static readonly DependencyProperty InformationITopStyleProperty = DependencyProperty.Register("InformationITopStyle", typeof(Style), typeof(ConnectionWarningControl));
        /// <summary>
        /// Renaming InformationITopStyle or InformationIBottomStyle means changing the Register
        /// string, the field and every XAML reference together, because XAML resolves the property
        /// by its registered name.
        /// </summary>
        public Style InformationITopStyle
        {
            get
            {
                return (Style)GetValue(InformationITopStyleProperty);
            }
            set
            {
                SetValue(InformationITopStyleProperty, value);
            }
        }

        /// <summary> InformationIBottomStyle property. </summary>
        public static readonly DependencyProperty InformationIBottomStyleProperty = DependencyProperty.Register("InformationIBottomStyle", typeof(Style), typeof(ConnectionWarningControl));
        public Style InformationIBottomStyle
        {
            get
            {
                return (Style)GetValue(InformationIBottomStyleProperty);
            }
            set
            {
                SetValue(InformationIBottomStyleProperty, value);
            }
        }

        /// <summary> InformationStyle property. </summary>
        public static readonly DependencyProperty InformationStyleProperty = DependencyProperty.Register("InformationStyle", typeof(Style), typeof(ConnectionWarningControl));
        /// <summary>
        /// InformationStyle and InformationSmallStyle follow the same split as WarningStyle and
        /// WarningSmallStyle, with nothing in this class that picks one of the two.
        /// </summary>
        public Style InformationStyle
        {
            get
            {
                return (Style)GetValue(InformationStyleProperty);
            }
            set
            {
                SetValue(InformationStyleProperty, value);
            }
        }

        /// <summary> InformationSmallStyle property. </summary>
        public static readonly DependencyProperty InformationSmallStyleProperty = DependencyProperty.Register("InformationSmallStyle", typeof(Style), typeof(ConnectionWarningControl));
        public Style InformationSmallStyle
        {
            get
            {
                return (Style)GetValue(InformationSmallStyleProperty);
            }
            set
            {
                SetValue(InformationSmallStyleProperty, value);
            }
        }

        /// <summary> WarningHeaderTextStyle property. </summary>
        public static readonly DependencyProperty WarningHeaderTextStyleProperty = DependencyProperty.Register("WarningHeaderTextStyle", typeof(Style), typeof(ConnectionWarningControl));
        /// <summary>
        /// The header and information text slots are typed only as Style, so the property system
        /// does not check that the Style targets a text element; a wrong TargetType only fails when
        /// the template applies it.
        /// </summary>
        public Style WarningHeaderTextStyle
        {
            get
            {
                return (Style)GetValue(WarningHeaderTextStyleProperty);
            }
            set
            {
                SetValue(WarningHeaderTextStyleProperty, value);
            }
        }

        /// <summary> WarningInformationTextStyle property. </summary>
        public static readonly DependencyProperty WarningInformationTextStyleProperty = DependencyProperty.Register("WarningInformationTextStyle", typeof(Style), typeof(ConnectionWarningControl));
        public Style WarningInformationTextStyle
        {
            get
            {
                return (Style)GetValue(WarningInformationTextStyleProperty);
            }
            set
            {
                SetValue(WarningInformationTextStyleProperty, value);
            }
        }

        /// <summary> FactoryCorruptTextStyle property. </summary>
        public static readonly DependencyProperty FactoryCorruptTextStyleProperty = DependencyProperty.Register("FactoryCorruptTextStyle", typeof(Style), typeof(ConnectionWarningControl));
        /// <summary>
        /// FactoryCorruptTextStyle and FactoryCorruptInformationTextStyle are separate from the two
        /// warning text slots above, so text in the factory-corrupt part can be styled without
        /// changing the warning text.
        /// </summary>
        public Style FactoryCorruptTextStyle
        {
            get
            {
                return (Style)GetValue(FactoryCorruptTextStyleProperty);
            }
            set
            {
                SetValue(FactoryCorruptTextStyleProperty, value);
            }
        }

        /// <summary> FactoryCorruptInformationTextStyle property. </summary>
        public static readonly DependencyProperty FactoryCorruptInformationTextStyleProperty = DependencyProperty.Register("FactoryCorruptInformationTextStyle", typeof(Style), typeof(ConnectionWarningControl));
        public Style FactoryCorruptInformationTextStyle
        {
            get
            {
                return (Style)GetValue(FactoryCorruptInformationTextStyleProperty);
            }
            set
            {
                SetValue(FactoryCorruptInformationTextStyleProperty, value);
            }
        }

        /// <summary> LineCanvasStyle property. </summary>
        public static readonly DependencyProperty LineCanvasStyleProperty = DependencyProperty.Register("LineCanvasStyle", typeof(Style), typeof(ConnectionWarningControl));
        /// <summary>
        /// Also declared on ConnectionCompressionSelectionControl; a shared resource assigned to
        /// both controls' LineCanvasStyle would be the same sealed Style object, applied in each
        /// place.
        /// </summary>
        public Style LineCanvasStyle
        {
            get
            {
                return (Style)GetValue(LineCanvasStyleProperty);
            }
            set
            {
                SetValue(LineCanvasStyleProperty, value);
            }
        }

        /// <summary> ProductImageBorderStyle property. </summary>
        public static readonly DependencyProperty ProductImageBorderStyleProperty = DependencyProperty.Register("ProductImageBorderStyle", typeof(Style), typeof(ConnectionWarningControl));
        /// <summary>
        /// A slot that was never set reports null from GetValue rather than an empty Style, so code
        /// that reads the wrapper has to allow for null.
        /// </summary>
        public Style ProductImageBorderStyle
        {
            get
            {
                return (Style)GetValue(ProductImageBorderStyleProperty);
            }
            set
            {
                SetValue(ProductImageBorderStyleProperty, value);
            }
        }


        /// <summary> ContinueButtonStyle property. </summary>
        public static readonly DependencyProperty ContinueButtonStyleProperty = DependencyProperty.Register("ContinueButtonStyle", typeof(Style), typeof(ConnectionWarningControl));
        /// <summary>
        /// ContinueButtonStyle, BackButtonStyle and FactoryCorruptButtonStyle style three buttons,
        /// but this class defines no routed command or event for them; what a click does is decided
        /// outside this class.
        /// </summary>
        public Style ContinueButtonStyle
        {
            get
            {
                return (Style)GetValue(ContinueButtonStyleProperty);
            }
            set
            {
                SetValue(ContinueButtonStyleProperty, value);
            }
        }

        /// <summary> BackButtonStyle property. </summary>
        public static readonly DependencyProperty BackButtonStyleProperty = DependencyProperty.Register("BackButtonStyle", typeof(Style), typeof(ConnectionWarningControl));
        public Style BackButtonStyle
        {
            get
            {
                return (Style)GetValue(BackButtonStyleProperty);
            }
            set
            {
                SetValue(BackButtonStyleProperty, value);
            }
        }

        /// <summary> FactoryCorruptButtonStyle property. </summary>
        public static readonly DependencyProperty FactoryCorruptButtonStyleProperty = DependencyProperty.Register("FactoryCorruptButtonStyle", typeof(Style), typeof(ConnectionWarningControl));
        public Style FactoryCorruptButtonStyle
        {
            get
            {
                return (Style)GetValue(FactoryCorruptButtonStyleProperty);
            }
            set
            {
                SetValue(FactoryCorruptButtonStyleProperty, value);
            }
        }


        /// <summary> ProductNameImageTextStyle property. </summary>
        public static readonly DependencyProperty ProductNameImageTextStyleProperty = DependencyProperty.Register("ProductNameImageTextStyle", typeof(Style), typeof(ConnectionWarningControl));
        /// <summary>
        /// Kept separate from FactoryCorruptTextStyle and the warning text slots, so product name
        /// text can be restyled alone.
        /// </summary>
        public Style ProductNameImageTextStyle
        {
            get
            {
                return (Style)GetValue(ProductNameImageTextStyleProperty);
            }
            set
            {
                SetValue(ProductNameImageTextStyleProperty, value);
            }
        }

        /// <summary> WarningTemplate property. </summary>
        public static readonly DependencyProperty WarningTemplateProperty = DependencyProperty.Register("WarningTemplate", typeof(ControlTemplate), typeof(ConnectionWarningControl));
        /// <summary>
        /// Inside WarningTemplate, a TemplateBinding refers to the Control the template is applied
        /// to, not to this ConnectionWarningControl. Elements there can reach the Style slots above
        /// only through a binding that finds this control, such as a RelativeSource FindAncestor.
        /// </summary>
        public ControlTemplate WarningTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(WarningTemplateProperty);
            }
            set
            {
                SetValue(WarningTemplateProperty, value);
            }
        }

        /// <summary> InformationTemplate property. </summary>
        public static readonly DependencyProperty InformationTemplateProperty = DependencyProperty.Register("InformationTemplate", typeof(ControlTemplate), typeof(ConnectionWarningControl));
        /// <summary>
        /// InformationTemplate is a ControlTemplate like WarningTemplate; assigning one to a
        /// DataTemplate slot, or the reverse, fails the registered type check in SetValue.
        /// </summary>
        public ControlTemplate InformationTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(InformationTemplateProperty);
            }
            set
            {
                SetValue(InformationTemplateProperty, value);
            }
        }

        /// <summary> InstrumentTemplate property. </summary>
        public static readonly DependencyProperty InstrumentTemplateProperty = DependencyProperty.Register("InstrumentTemplate", typeof(DataTemplate), typeof(ConnectionWarningControl));
        /// <summary>
        /// A DataTemplate here takes its DataContext from the content it presents, so bindings
        /// inside it see that data item, not this control.
        /// </summary>
        public DataTemplate InstrumentTemplate
        {
            get
            {
                return (DataTemplate)GetValue(InstrumentTemplateProperty);
            }
            set
            {
                SetValue(InstrumentTemplateProperty, value);
            }
        }


        /// <summary> ProductNotFoundImageTemplate property. </summary>
        public static readonly DependencyProperty ProductNotFoundImageTemplateProperty = DependencyProperty.Register("ProductNotFoundImageTemplate", typeof(ControlTemplate), typeof(ConnectionWarningControl));
        /// <summary>
        /// Same name and ControlTemplate type as on ConnectionCompressionSelectionControl, yet a
        /// separate property; a theme has to set it on each control for both to show it.
        /// </summary>
        public ControlTemplate ProductNotFoundImageTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(ProductNotFoundImageTemplateProperty);
            }
            set
            {
                SetValue(ProductNotFoundImageTemplateProperty, value);
            }
        }

        /// <summary> LineTemplate property. </summary>
        public static readonly DependencyProperty LineTemplateProperty = DependencyProperty.Register("LineTemplate", typeof(ControlTemplate), typeof(ConnectionWarningControl));
        /// <summary>
        /// Works with LineCanvasStyle in this class: one supplies a tree, the other styles an
        /// existing element, and neither fills in for the other when left null.
        /// </summary>
        public ControlTemplate LineTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(LineTemplateProperty);
            }
            set
            {
                SetValue(LineTemplateProperty, value);
            }
        }

        /// <summary> OptionTemplate property. </summary>
        public static readonly DependencyProperty OptionTemplateProperty = DependencyProperty.Register("OptionTemplate", typeof(DataTemplate), typeof(ConnectionWarningControl));
        /// <summary>
        /// OptionTemplate and OptionInformationTemplate are DataTemplates, so either can serve as
        /// an ItemTemplate; WPF builds a fresh tree from the template for each item it presents.
        /// </summary>
        public DataTemplate OptionTemplate
        {
            get
            {
                return (DataTemplate)GetValue(OptionTemplateProperty);
            }
            set
            {
                SetValue(OptionTemplateProperty, value);
            }
        }

        /// <summary> OptionInformationTemplate property. </summary>
        public static readonly DependencyProperty OptionInformationTemplateProperty = DependencyProperty.Register("OptionInformationTemplate", typeof(DataTemplate), typeof(ConnectionWarningControl));
        public DataTemplate OptionInformationTemplate
        {
            get
            {
                return (DataTemplate)GetValue(OptionInformationTemplateProperty);
            }
            set
            {
                SetValue(OptionInformationTemplateProperty, value);
            }
        }

        /// <summary> FactoryCorruptTemplate property. </summary>
        public static readonly DependencyProperty FactoryCorruptTemplateProperty = DependencyProperty.Register("FactoryCorruptTemplate", typeof(DataTemplate), typeof(ConnectionWarningControl));
        /// <summary>
        /// FactoryCorruptTemplate and FactoryCorruptInformationTemplate build content for the
        /// factory-corrupt part, while the FactoryCorrupt Style slots above only style elements
        /// that already exist.
        /// </summary>
        public DataTemplate FactoryCorruptTemplate
        {
            get
            {
                return (DataTemplate)GetValue(FactoryCorruptTemplateProperty);
            }
            set
            {
                SetValue(FactoryCorruptTemplateProperty, value);
            }
        }

        /// <summary> FactoryCorruptInformationTemplate property. </summary>
        public static readonly DependencyProperty FactoryCorruptInformationTemplateProperty = DependencyProperty.Register("FactoryCorruptInformationTemplate", typeof(DataTemplate), typeof(ConnectionWarningControl));
        public DataTemplate FactoryCorruptInformationTemplate
        {
            get
            {
                return (DataTemplate)GetValue(FactoryCorruptInformationTemplateProperty);
            }
            set
            {
                SetValue(FactoryCorruptInformationTemplateProperty, value);
            }
        }

        /// <summary>
        /// Runs once, before the first instance or static member access; the Register initialisers
        /// above have already run by then.
        /// </summary>
        static ConnectionWarningControl()
        {
            // Ties the default style lookup to typeof(ConnectionWarningControl), so a theme style
            // for ConnectionCompressionSelectionControl or Control is never used for it; a style
            // keyed by exactly this type must be found, or the control renders nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionWarningControl), new FrameworkPropertyMetadata(typeof(ConnectionWarningControl)));

        }

    }
}
