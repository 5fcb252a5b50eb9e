/*
 * Defines a second WPF control, built the same way as the previous one, with fourteen dependency
 * properties: 11 Style, 1 DataTemplate and 2 ControlTemplate. The static constructor registers
 * them with this class as owner and redirects the default style key to the class. All appearance
 * therefore comes from a style keyed by this type, whose template reads these properties, and each
 * CLR wrapper only forwards to the registered field.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    /// <summary>
    /// Has no template or behavior in code. Like any Control without a template, it draws nothing
    /// until a default or explicit style supplies one.
    /// </summary>
    public class ConnectionInvalidPinWarningControl : Control
    {
        /// <summary>
        /// Forwards only; XAML and bindings bypass this setter and write the dependency property
        /// directly.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }
        public Style ProductImageBorderStyle
        {
            get { return (Style)GetValue(ProductImageBorderStyleProperty); }
            set { SetValue(ProductImageBorderStyleProperty, value); }
        }
        public Style ContinueButtonStyle
        {
            get { return (Style)GetValue(ContinueButtonStyleProperty); }
            set { SetValue(ContinueButtonStyleProperty, value); }
        }
        public Style BackButtonStyle
        {
            get { return (Style)GetValue(BackButtonStyleProperty); }
            set { SetValue(BackButtonStyleProperty, value); }
        }
        public Style ProductNameImageTextStyle
        {
            get { return (Style)GetValue(ProductNameImageTextStyleProperty); }
            set { SetValue(ProductNameImageTextStyleProperty, value); }
        }
        /// <summary>
        /// The single DataTemplate property here, so it fits a ContentTemplate or ItemTemplate slot
        /// rather than a control's Template property.
        /// </summary>
        public DataTemplate InstrumentTemplate
        {
            get { return (DataTemplate)GetValue(InstrumentTemplateProperty); }
            set { SetValue(InstrumentTemplateProperty, value); }
        }
        /// <summary>
        /// Typed as ControlTemplate, so SetValue throws on a value of any other type instead of
        /// storing it.
        /// </summary>
        public ControlTemplate ProductNotFoundImageTemplate
        {
            get { return (ControlTemplate)GetValue(ProductNotFoundImageTemplateProperty); }
            set { SetValue(ProductNotFoundImageTemplateProperty, value); }
        }
        /// <summary>
        /// WarningTextStyle and WarningInformationTextStyle are independent values with a null
        /// default. Leaving one unset does not fall back to the other.
        /// </summary>
        public Style WarningTextStyle
        {
            get { return (Style)GetValue(WarningTextStyleProperty); }
            set { SetValue(WarningTextStyleProperty, value); }
        }
        public Style WarningInformationTextStyle
        {
            get { return (Style)GetValue(WarningInformationTextStyleProperty); }
            set { SetValue(WarningInformationTextStyleProperty, value); }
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
        /// <summary>
        /// Identifiers assigned only in the static constructor. Several share names with the
        /// previous control's fields, but each belongs to its own class and its own registration.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty;
        public static readonly DependencyProperty ProductImageBorderStyleProperty;
        public static readonly DependencyProperty ContinueButtonStyleProperty;
        public static readonly DependencyProperty BackButtonStyleProperty;
        public static readonly DependencyProperty ProductNameImageTextStyleProperty;
        public static readonly DependencyProperty InstrumentTemplateProperty;
        public static readonly DependencyProperty ProductNotFoundImageTemplateProperty;
        public static readonly DependencyProperty WarningTextStyleProperty;
        public static readonly DependencyProperty WarningInformationTextStyleProperty;
        public static readonly DependencyProperty WarningOuterPathStyleProperty;
        public static readonly DependencyProperty WarningInnerPathStyleProperty;
        public static readonly DependencyProperty WarningPathStyleProperty;
        public static readonly DependencyProperty WarningTemplateProperty;
        public static readonly DependencyProperty WarningStyleProperty;
        /// <summary>
        /// Runs once, before any instance exists or a static member is read, so every wrapper finds
        /// an assigned identifier.
        /// </summary>
        static ConnectionInvalidPinWarningControl()
        {
            // Registration is keyed by name plus owner type, so reusing names such as
            // WindowContentsBorderStyle from the previous control does not throw. Registering the
            // same name twice for this owner would.
            WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(ConnectionInvalidPinWarningControl));
            ProductImageBorderStyleProperty = DependencyProperty.Register("ProductImageBorderStyle", typeof(Style), typeof(ConnectionInvalidPinWarningControl));
            ContinueButtonStyleProperty = DependencyProperty.Register("ContinueButtonStyle", typeof(Style), typeof(ConnectionInvalidPinWarningControl));
            BackButtonStyleProperty = DependencyProperty.Register("BackButtonStyle", typeof(Style), typeof(ConnectionInvalidPinWarningControl));
            ProductNameImageTextStyleProperty = DependencyProperty.Register("ProductNameImageTextStyle", typeof(Style), typeof(ConnectionInvalidPinWarningControl));
            InstrumentTemplateProperty = DependencyProperty.Register("InstrumentTemplate", typeof(DataTemplate), typeof(ConnectionInvalidPinWarningControl));
            ProductNotFoundImageTemplateProperty = DependencyProperty.Register("ProductNotFoundImageTemplate", typeof(ControlTemplate), typeof(ConnectionInvalidPinWarningControl));
            WarningTextStyleProperty = DependencyProperty.Register("WarningTextStyle", typeof(Style), typeof(ConnectionInvalidPinWarningControl));
            WarningInformationTextStyleProperty = DependencyProperty.Register("WarningInformationTextStyle", typeof(Style), typeof(ConnectionInvalidPinWarningControl));
            WarningOuterPathStyleProperty = DependencyProperty.Register("WarningOuterPathStyle", typeof(Style), typeof(ConnectionInvalidPinWarningControl));
            WarningInnerPathStyleProperty = DependencyProperty.Register("WarningInnerPathStyle", typeof(Style), typeof(ConnectionInvalidPinWarningControl));
            WarningPathStyleProperty = DependencyProperty.Register("WarningPathStyle", typeof(Style), typeof(ConnectionInvalidPinWarningControl));
            WarningTemplateProperty = DependencyProperty.Register("WarningTemplate", typeof(ControlTemplate), typeof(ConnectionInvalidPinWarningControl));
            WarningStyleProperty = DependencyProperty.Register("WarningStyle", typeof(Style), typeof(ConnectionInvalidPinWarningControl));
            // Makes WPF look up a default style keyed by
            // typeof(ConnectionInvalidPinWarningControl) instead of Control's. Without this, the
            // style meant for this control would not be applied automatically.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionInvalidPinWarningControl), new FrameworkPropertyMetadata(typeof(ConnectionInvalidPinWarningControl)));
        }
    }
}
