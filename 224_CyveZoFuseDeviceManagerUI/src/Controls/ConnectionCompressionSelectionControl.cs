/*
 * A lookless WPF control whose class holds no behaviour of its own. It registers twenty-seven
 * dependency properties: nineteen Style, four DataTemplate and four ControlTemplate slots. A
 * control template reads them to dress each part of its visual tree. Values flow one way: a theme
 * style, a resource or the host XAML sets a slot, and the template picks it up through
 * TemplateBinding or a RelativeSource binding. The static constructor points the default style
 * lookup at this type, which is where the template itself has to come from. Every slot uses the
 * same register-then-wrap pattern, so a new one means copying a block and changing the name and
 * type in all three places.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    /// <summary>
    /// Derives from Control rather than UserControl, so it has no XAML or content of its own; what
    /// it draws is entirely the ControlTemplate that its resolved style assigns to Template.
    /// </summary>
    public class ConnectionCompressionSelectionControl : Control
    {

        /// <summary> WindowContentsBorderStyle property. </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// Registered with no metadata, so the default is null, with no change callback, coercion
        /// or validation callback; a template element bound to this slot gets no style until one is
        /// set. The string passed to Register must match this wrapper's name, because XAML and
        /// bindings resolve the property by that name and never go through the wrapper.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            get
            {
                // GetValue returns the effective value after precedence: a local value, then style
                // setters, then the null default. Casting null to Style yields null rather than
                // throwing.
                return (Style)GetValue(WindowContentsBorderStyleProperty);
            }
            set
            {
                // XAML, style setters and bindings call SetValue on the identifier directly and
                // skip this setter, so a check or side effect added here would not run for them;
                // such logic has to live in property metadata.
                SetValue(WindowContentsBorderStyleProperty, value);
            }
        }

        /// <summary> ProductImageBorderStyle property. </summary>
        public static readonly DependencyProperty ProductImageBorderStyleProperty = DependencyProperty.Register("ProductImageBorderStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// The registry is keyed by name and owner type. A second property named
        /// ProductImageBorderStyle on this owner would throw during type initialisation, while the
        /// property of the same name on ConnectionWarningControl is separate because its owner
        /// differs.
        /// </summary>
        public Style ProductImageBorderStyle
        {
            get
            {
                // A Style becomes sealed once it is applied to an element, so a Style read from
                // this slot after use cannot be modified without an InvalidOperationException.
                return (Style)GetValue(ProductImageBorderStyleProperty);
            }
            set
            {
                SetValue(ProductImageBorderStyleProperty, value);
            }
        }

        /// <summary> InstrumentTemplate property. </summary>
        public static readonly DependencyProperty InstrumentTemplateProperty = DependencyProperty.Register("InstrumentTemplate", typeof(DataTemplate), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// A DataTemplate rather than a Style: it fits a ContentTemplate or ItemTemplate slot,
        /// where it builds a visual tree for a data object instead of styling an existing element.
        /// </summary>
        public DataTemplate InstrumentTemplate
        {
            get
            {
                return (DataTemplate)GetValue(InstrumentTemplateProperty);
            }
            set
            {
                // The property was registered with type DataTemplate, so SetValue rejects any
                // other kind of object, including a ControlTemplate, with an ArgumentException
                // instead of storing it.
                SetValue(InstrumentTemplateProperty, value);
            }
        }


        /// <summary> ProductNotFoundImageTemplate property. </summary>
        public static readonly DependencyProperty ProductNotFoundImageTemplateProperty = DependencyProperty.Register("ProductNotFoundImageTemplate", typeof(ControlTemplate), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// A ControlTemplate can only be given to the Template property of a Control. That Control
        /// then renders this tree; if the slot is left null, the Control has no template and draws
        /// nothing.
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

        /// <summary> ProductNameImageTextStyle property. </summary>
        public static readonly DependencyProperty ProductNameImageTextStyleProperty = DependencyProperty.Register("ProductNameImageTextStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// A Style in these slots is applied by assigning it to an element's Style property. If its
        /// TargetType is neither that element's type nor a base of it, WPF throws when the style is
        /// applied, not when it is stored here.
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

        /// <summary> QuestionTemplate property. </summary>
        public static readonly DependencyProperty QuestionTemplateProperty = DependencyProperty.Register("QuestionTemplate", typeof(ControlTemplate), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// Like the other template slots, this only holds a value; whether it is shown at all
        /// depends on the template that reads it.
        /// </summary>
        public ControlTemplate QuestionTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(QuestionTemplateProperty);
            }
            set
            {
                SetValue(QuestionTemplateProperty, value);
            }
        }

        /// <summary> QuestionOuterEllipseStyle property. </summary>
        public static readonly DependencyProperty QuestionOuterEllipseStyleProperty = DependencyProperty.Register("QuestionOuterEllipseStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// QuestionOuterEllipseStyle, QuestionInnerEllipseStyle, QuestionPathStyle and
        /// QuestionStyle are independent slots. None derives from another, so each has to be set on
        /// its own, or shared through BasedOn in the Style resources.
        /// </summary>
        public Style QuestionOuterEllipseStyle
        {
            get
            {
                return (Style)GetValue(QuestionOuterEllipseStyleProperty);
            }
            set
            {
                SetValue(QuestionOuterEllipseStyleProperty, value);
            }
        }

        /// <summary> QuestionInnerEllipseStyle property. </summary>
        public static readonly DependencyProperty QuestionInnerEllipseStyleProperty = DependencyProperty.Register("QuestionInnerEllipseStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
        public Style QuestionInnerEllipseStyle
        {
            get
            {
                return (Style)GetValue(QuestionInnerEllipseStyleProperty);
            }
            set
            {
                SetValue(QuestionInnerEllipseStyleProperty, value);
            }
        }

        /// <summary> QuestionPathStyle property. </summary>
        public static readonly DependencyProperty QuestionPathStyleProperty = DependencyProperty.Register("QuestionPathStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// A slot can also be filled from a resource. A DynamicResource reference keeps updating
        /// this value when the resource changes, while a StaticResource reference is resolved once.
        /// </summary>
        public Style QuestionPathStyle
        {
            get
            {
                return (Style)GetValue(QuestionPathStyleProperty);
            }
            set
            {
                SetValue(QuestionPathStyleProperty, value);
            }
        }

        /// <summary> QuestionStyle property. </summary>
        public static readonly DependencyProperty QuestionStyleProperty = DependencyProperty.Register("QuestionStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
        public Style QuestionStyle
        {
            get
            {
                return (Style)GetValue(QuestionStyleProperty);
            }
            set
            {
                SetValue(QuestionStyleProperty, value);
            }
        }

        /// <summary> WarningTemplate property. </summary>
        public static readonly DependencyProperty WarningTemplateProperty = DependencyProperty.Register("WarningTemplate", typeof(ControlTemplate), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// Has the same name and ControlTemplate type as WarningTemplate on
        /// ConnectionWarningControl, but the two are distinct properties; setting one has no effect
        /// on the other.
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

        /// <summary> WarningStyle property. </summary>
        public static readonly DependencyProperty WarningStyleProperty = DependencyProperty.Register("WarningStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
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

        /// <summary> WarningHeaderTextStyle property. </summary>
        public static readonly DependencyProperty WarningHeaderTextStyleProperty = DependencyProperty.Register("WarningHeaderTextStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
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
        public static readonly DependencyProperty WarningInformationTextStyleProperty = DependencyProperty.Register("WarningInformationTextStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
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

        /// <summary> WarningOuterPathStyle property. </summary>
        public static readonly DependencyProperty WarningOuterPathStyleProperty = DependencyProperty.Register("WarningOuterPathStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// WarningOuterPathStyle, WarningInnerPathStyle and WarningPathStyle are also declared on
        /// ConnectionWarningControl. One Style resource can serve both controls only if its
        /// TargetType fits the element each template applies it to.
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
        public static readonly DependencyProperty WarningInnerPathStyleProperty = DependencyProperty.Register("WarningInnerPathStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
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
        public static readonly DependencyProperty WarningPathStyleProperty = DependencyProperty.Register("WarningPathStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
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


        /// <summary> SelectionMessageStyle property. </summary>
        public static readonly DependencyProperty SelectionMessageStyleProperty = DependencyProperty.Register("SelectionMessageStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// SelectionMessageStyle styles an element, while SelectionMessageTemplate builds content
        /// from data. They are separate slots, so setting one does not fill the other.
        /// </summary>
        public Style SelectionMessageStyle
        {
            get
            {
                return (Style)GetValue(SelectionMessageStyleProperty);
            }
            set
            {
                SetValue(SelectionMessageStyleProperty, value);
            }
        }

        /// <summary> SelectionMessageTemplate property. </summary>
        public static readonly DependencyProperty SelectionMessageTemplateProperty = DependencyProperty.Register("SelectionMessageTemplate", typeof(DataTemplate), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// Bindings inside a DataTemplate see the presented content as their DataContext, not this
        /// control, unless they reach it through RelativeSource or ElementName.
        /// </summary>
        public DataTemplate SelectionMessageTemplate
        {
            get
            {
                return (DataTemplate)GetValue(SelectionMessageTemplateProperty);
            }
            set
            {
                SetValue(SelectionMessageTemplateProperty, value);
            }
        }

        /// <summary> ModeSelectionTemplate property. </summary>
        public static readonly DependencyProperty ModeSelectionTemplateProperty = DependencyProperty.Register("ModeSelectionTemplate", typeof(DataTemplate), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// ModeSelectionTemplate is a DataTemplate as well, so it is instantiated once per
        /// presenter that uses it rather than shared as a single tree.
        /// </summary>
        public DataTemplate ModeSelectionTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ModeSelectionTemplateProperty);
            }
            set
            {
                SetValue(ModeSelectionTemplateProperty, value);
            }
        }

        /// <summary> LinearRadioButtonStyle property. </summary>
        public static readonly DependencyProperty LinearRadioButtonStyleProperty = DependencyProperty.Register("LinearRadioButtonStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// LinearRadioButtonStyle, WdrcRadioButtonStyle and SemiRadioButtonStyle hold only looks.
        /// The class has no property for a selected mode, so which button is checked depends on
        /// what the radio buttons in the template are bound to.
        /// </summary>
        public Style LinearRadioButtonStyle
        {
            get
            {
                return (Style)GetValue(LinearRadioButtonStyleProperty);
            }
            set
            {
                SetValue(LinearRadioButtonStyleProperty, value);
            }
        }

        /// <summary> WdrcRadioButtonStyle property. </summary>
        public static readonly DependencyProperty WdrcRadioButtonStyleProperty = DependencyProperty.Register("WdrcRadioButtonStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
        public Style WdrcRadioButtonStyle
        {
            get
            {
                return (Style)GetValue(WdrcRadioButtonStyleProperty);
            }
            set
            {
                SetValue(WdrcRadioButtonStyleProperty, value);
            }
        }

        /// <summary> SemiRadioButtonStyle property. </summary>
        public static readonly DependencyProperty SemiRadioButtonStyleProperty = DependencyProperty.Register("SemiRadioButtonStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// Radio buttons group by their GroupName or shared parent, not by their Style, so giving
        /// these three slots different styles does not split or join their selection group.
        /// </summary>
        public Style SemiRadioButtonStyle
        {
            get
            {
                return (Style)GetValue(SemiRadioButtonStyleProperty);
            }
            set
            {
                SetValue(SemiRadioButtonStyleProperty, value);
            }
        }


        /// <summary> ExtraInformationTemplate property. </summary>
        public static readonly DependencyProperty ExtraInformationTemplateProperty = DependencyProperty.Register("ExtraInformationTemplate", typeof(DataTemplate), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// Left null, a ContentPresenter that uses this slot as its ContentTemplate falls back to
        /// WPF's default content presentation.
        /// </summary>
        public DataTemplate ExtraInformationTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ExtraInformationTemplateProperty);
            }
            set
            {
                SetValue(ExtraInformationTemplateProperty, value);
            }
        }


        /// <summary> LineTemplate property. </summary>
        public static readonly DependencyProperty LineTemplateProperty = DependencyProperty.Register("LineTemplate", typeof(ControlTemplate), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// LineTemplate supplies a tree for a Control, while LineCanvasStyle only styles an
        /// existing element; both have to be set for the template to get the line part's look from
        /// outside.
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

        /// <summary> LineCanvasStyle property. </summary>
        public static readonly DependencyProperty LineCanvasStyleProperty = DependencyProperty.Register("LineCanvasStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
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


        /// <summary> ContinueButtonStyle property. </summary>
        public static readonly DependencyProperty ContinueButtonStyleProperty = DependencyProperty.Register("ContinueButtonStyle", typeof(Style), typeof(ConnectionCompressionSelectionControl));
        /// <summary>
        /// Only the look of the continue button is held here. The class defines no command, event
        /// or click handler, so what the button does has to be wired elsewhere.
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


        /// <summary>
        /// Static field initialisers run before this body, so every property above is already
        /// registered when the metadata override runs. Both happen once per application domain,
        /// before the first instance is created.
        /// </summary>
        static ConnectionCompressionSelectionControl()
        {
            // Overriding DefaultStyleKey makes WPF look up a theme style keyed by this type rather
            // than the one for Control. If no such style is found, the control gets no Template
            // and renders nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionCompressionSelectionControl), new FrameworkPropertyMetadata(typeof(ConnectionCompressionSelectionControl)));

        }

    }
}
