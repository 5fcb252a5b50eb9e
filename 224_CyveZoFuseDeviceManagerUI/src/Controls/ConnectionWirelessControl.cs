/*
 * A WPF control with no logic of its own: its whole state is a set of dependency properties
 * holding brushes, styles, data templates and control templates. Each property is registered with
 * no metadata, so each starts out null. Values come in from XAML, styles, bindings or code through
 * SetValue and go out through GetValue, and the class itself never reads them. The static
 * constructor points the default style key at this type, so WPF looks for a theme style keyed by
 * ConnectionWirelessControl. All registration happens once, at type initialization, before any
 * instance exists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    /// <summary>
    /// Derives from Control rather than UserControl, so its visuals come only from a
    /// ControlTemplate reached through a style. With no template applied, nothing stored in the
    /// properties below appears on screen.
    /// </summary>
    public class ConnectionWirelessControl : Control
    {
        /// <summary>
        /// Each DependencyProperty field is one identifier shared by all instances, while the
        /// stored value belongs to each instance. Register without metadata gives a null default,
        /// no change callback, no coercion and no validation beyond the type check. A Brush-typed
        /// property therefore rejects a non-Brush value with an ArgumentException from SetValue.
        /// </summary>
        public static readonly DependencyProperty RightSideBaseBrushProperty = DependencyProperty.Register("RightSideBaseBrush", typeof(Brush), typeof(ConnectionWirelessControl));

        /// <summary>
        /// The CLR wrapper only forwards to GetValue and SetValue, and must stay that way. XAML
        /// loading, bindings, styles and animations write the dependency property directly and
        /// never run this setter, so extra logic placed here would be skipped.
        /// </summary>
        public Brush RightSideBaseBrush
        {
            // When nothing has been set, GetValue returns the registered default of null and the
            // cast yields null, so code reading this property must allow for a missing brush.
            get { return (Brush)GetValue(RightSideBaseBrushProperty); }
            // A value set through the wrapper is a local value, which ranks above style setters.
            // Assigning null stores a local null that still hides a style setter, whereas
            // ClearValue lets the style's value show again.
            set { SetValue(RightSideBaseBrushProperty, value); }
        }

        /// <summary>
        /// A Brush stored here may be frozen or not. Changes to an unfrozen brush show wherever
        /// that brush is used, while modifying a frozen one throws InvalidOperationException.
        /// </summary>
        public static readonly DependencyProperty LeftSideBaseBrushProperty = DependencyProperty.Register("LeftSideBaseBrush", typeof(Brush), typeof(ConnectionWirelessControl));

        public Brush LeftSideBaseBrush
        {
            get { return (Brush)GetValue(LeftSideBaseBrushProperty); }
            set { SetValue(LeftSideBaseBrushProperty, value); }
        }

        /// <summary>
        /// Style-typed properties hold whole Style objects. A Style is sealed once it has been
        /// applied, so editing its setters afterwards throws; assigning a new Style to the property
        /// is how to restyle.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style WindowContentsBorderStyle
        {
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        /// <summary>
        /// The metadata sets no AffectsMeasure, AffectsArrange or AffectsRender flags. Changing
        /// this or any other property here does not invalidate the control's layout on its own;
        /// bound elements update through the property system's change notification instead.
        /// </summary>
        public static readonly DependencyProperty ContinueButtonStyleProperty = DependencyProperty.Register("ContinueButtonStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style ContinueButtonStyle
        {
            get { return (Style)GetValue(ContinueButtonStyleProperty); }
            set { SetValue(ContinueButtonStyleProperty, value); }
        }

        /// <summary>
        /// Every Register call here names ConnectionWirelessControl as owner. If a copied block
        /// keeps an existing name string, the duplicate registration throws inside a static
        /// initializer, which surfaces as a TypeInitializationException the first time the class is
        /// touched. Keep each registered name equal to its wrapper name and its field name minus
        /// the Property suffix, as WPF markup expects.
        /// </summary>
        public static readonly DependencyProperty BackButtonStyleProperty = DependencyProperty.Register("BackButtonStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style BackButtonStyle
        {
            get { return (Style)GetValue(BackButtonStyleProperty); }
            set { SetValue(BackButtonStyleProperty, value); }
        }

        public static readonly DependencyProperty BeepButtonStyleProperty = DependencyProperty.Register("BeepButtonStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style BeepButtonStyle
        {
            get { return (Style)GetValue(BeepButtonStyleProperty); }
            set { SetValue(BeepButtonStyleProperty, value); }
        }

        public static readonly DependencyProperty LineCanvasStyleProperty = DependencyProperty.Register("LineCanvasStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style LineCanvasStyle
        {
            get { return (Style)GetValue(LineCanvasStyleProperty); }
            set { SetValue(LineCanvasStyleProperty, value); }
        }

        /// <summary>
        /// No Inherits option is given, so, as with every property here, the value is not passed
        /// down the element tree. Child elements see it only through an explicit binding.
        /// </summary>
        public static readonly DependencyProperty ListViewStyleProperty = DependencyProperty.Register("ListViewStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style ListViewStyle
        {
            get { return (Style)GetValue(ListViewStyleProperty); }
            set { SetValue(ListViewStyleProperty, value); }
        }
        /// <summary>
        /// These properties can be filled by Setter elements in a style targeting
        /// ConnectionWirelessControl, so one style can supply every nested style at once. A local
        /// value or binding on the instance overrides what such a setter provides.
        /// </summary>
        public static readonly DependencyProperty InfoPopTrianglePathStyleProperty = DependencyProperty.Register("InfoPopTrianglePathStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style InfoPopTrianglePathStyle
        {
            get { return (Style)GetValue(InfoPopTrianglePathStyleProperty); }
            set { SetValue(InfoPopTrianglePathStyleProperty, value); }
        }
        public static readonly DependencyProperty InfoPopIconPathStyleProperty = DependencyProperty.Register("InfoPopIconPathStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style InfoPopIconPathStyle
        {
            get { return (Style)GetValue(InfoPopIconPathStyleProperty); }
            set { SetValue(InfoPopIconPathStyleProperty, value); }
        }
        /// <summary>
        /// The normal and mouse-over variants are separate, independent properties. The class has
        /// no logic that switches between them, so any switching must come from whatever consumes
        /// them.
        /// </summary>
        public static readonly DependencyProperty InfoPopTriangleMouseOverPathStyleProperty = DependencyProperty.Register("InfoPopTriangleMouseOverPathStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style InfoPopTriangleMouseOverPathStyle
        {
            get { return (Style)GetValue(InfoPopTriangleMouseOverPathStyleProperty); }
            set { SetValue(InfoPopTriangleMouseOverPathStyleProperty, value); }
        }
        public static readonly DependencyProperty InfoPopIconMouseOverPathStyleProperty = DependencyProperty.Register("InfoPopIconMouseOverPathStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style InfoPopIconMouseOverPathStyle
        {
            get { return (Style)GetValue(InfoPopIconMouseOverPathStyleProperty); }
            set { SetValue(InfoPopIconMouseOverPathStyleProperty, value); }
        }
        public static readonly DependencyProperty InfoPopCloseButtonStyleProperty = DependencyProperty.Register("InfoPopCloseButtonStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style InfoPopCloseButtonStyle
        {
            get { return (Style)GetValue(InfoPopCloseButtonStyleProperty); }
            set { SetValue(InfoPopCloseButtonStyleProperty, value); }
        }
        /// <summary>
        /// GetValue and SetValue check access against the dispatcher thread that created the
        /// control. Reading or writing any of these properties from another thread throws
        /// InvalidOperationException.
        /// </summary>
        public static readonly DependencyProperty InfoPopupTextStyleProperty = DependencyProperty.Register("InfoPopupTextStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style InfoPopupTextStyle
        {
            get { return (Style)GetValue(InfoPopupTextStyleProperty); }
            set { SetValue(InfoPopupTextStyleProperty, value); }
        }
        public static readonly DependencyProperty InfoPopBottomLeftStyleProperty = DependencyProperty.Register("InfoPopBottomLeftStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style InfoPopBottomLeftStyle
        {
            get { return (Style)GetValue(InfoPopBottomLeftStyleProperty); }
            set { SetValue(InfoPopBottomLeftStyleProperty, value); }
        }
        /// <summary>
        /// No BindsTwoWayByDefault option is set, so a binding targeting this property is one-way
        /// by default. Assigning a new value here does not flow back into a bound source.
        /// </summary>
        public static readonly DependencyProperty InfoPopStyleProperty = DependencyProperty.Register("InfoPopStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style InfoPopStyle
        {
            get { return (Style)GetValue(InfoPopStyleProperty); }
            set { SetValue(InfoPopStyleProperty, value); }
        }
        public static readonly DependencyProperty InfoPopGridStyleProperty = DependencyProperty.Register("InfoPopGridStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style InfoPopGridStyle
        {
            get { return (Style)GetValue(InfoPopGridStyleProperty); }
            set { SetValue(InfoPopGridStyleProperty, value); }
        }








        /// <summary>
        /// A sealed Style is read-only, so one instance stored here can be shared by any number of
        /// elements, such as every list item, without being copied per item.
        /// </summary>
        public static readonly DependencyProperty ListViewItemContainerStyleProperty = DependencyProperty.Register("ListViewItemContainerStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style ListViewItemContainerStyle
        {
            get { return (Style)GetValue(ListViewItemContainerStyleProperty); }
            set { SetValue(ListViewItemContainerStyleProperty, value); }
        }

        /// <summary>
        /// Each cell border style is its own property. Nothing here falls back from one to another
        /// when a value is null.
        /// </summary>
        public static readonly DependencyProperty InstrumentsCellMainBorderStyleProperty = DependencyProperty.Register("InstrumentsCellMainBorderStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style InstrumentsCellMainBorderStyle
        {
            get { return (Style)GetValue(InstrumentsCellMainBorderStyleProperty); }
            set { SetValue(InstrumentsCellMainBorderStyleProperty, value); }
        }

        public static readonly DependencyProperty InstrumentsBorderImageStyleProperty = DependencyProperty.Register("InstrumentsBorderImageStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style InstrumentsBorderImageStyle
        {
            get { return (Style)GetValue(InstrumentsBorderImageStyleProperty); }
            set { SetValue(InstrumentsBorderImageStyleProperty, value); }
        }

        public static readonly DependencyProperty InstrumentsCellBorderImageStyleProperty = DependencyProperty.Register("InstrumentsCellBorderImageStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style InstrumentsCellBorderImageStyle
        {
            get { return (Style)GetValue(InstrumentsCellBorderImageStyleProperty); }
            set { SetValue(InstrumentsCellBorderImageStyleProperty, value); }
        }

        public static readonly DependencyProperty InstrumentsCellTextStyleProperty = DependencyProperty.Register("InstrumentsCellTextStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style InstrumentsCellTextStyle
        {
            get { return (Style)GetValue(InstrumentsCellTextStyleProperty); }
            set { SetValue(InstrumentsCellTextStyleProperty, value); }
        }

        public static readonly DependencyProperty SerialCellMainBorderStyleProperty = DependencyProperty.Register("SerialCellMainBorderStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style SerialCellMainBorderStyle
        {
            get { return (Style)GetValue(SerialCellMainBorderStyleProperty); }
            set { SetValue(SerialCellMainBorderStyleProperty, value); }
        }

        public static readonly DependencyProperty AssignmentCellMainBorderStyleProperty = DependencyProperty.Register("AssignmentCellMainBorderStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style AssignmentCellMainBorderStyle
        {
            get { return (Style)GetValue(AssignmentCellMainBorderStyleProperty); }
            set { SetValue(AssignmentCellMainBorderStyleProperty, value); }
        }

        /// <summary>
        /// The assignment button styles have no default either. How those buttons look without a
        /// value depends only on what a style or the consumer supplies.
        /// </summary>
        public static readonly DependencyProperty AssignmentRightButtonStyleProperty = DependencyProperty.Register("AssignmentRightButtonStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style AssignmentRightButtonStyle
        {
            get { return (Style)GetValue(AssignmentRightButtonStyleProperty); }
            set { SetValue(AssignmentRightButtonStyleProperty, value); }
        }

        public static readonly DependencyProperty AssignmentLeftButtonStyleProperty = DependencyProperty.Register("AssignmentLeftButtonStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style AssignmentLeftButtonStyle
        {
            get { return (Style)GetValue(AssignmentLeftButtonStyleProperty); }
            set { SetValue(AssignmentLeftButtonStyleProperty, value); }
        }

        /// <summary>
        /// With no coercion callback, any Style assigned is stored unchanged. A Style whose
        /// TargetType does not suit the element it ends up on fails only when that element applies
        /// it, not when it is stored here.
        /// </summary>
        public static readonly DependencyProperty ProgressPathStyleProperty = DependencyProperty.Register("ProgressPathStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style ProgressPathStyle
        {
            get { return (Style)GetValue(ProgressPathStyleProperty); }
            set { SetValue(ProgressPathStyleProperty, value); }
        }

        public static readonly DependencyProperty ProgressStyleProperty = DependencyProperty.Register("ProgressStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style ProgressStyle
        {
            get { return (Style)GetValue(ProgressStyleProperty); }
            set { SetValue(ProgressStyleProperty, value); }
        }

        public static readonly DependencyProperty UnassignButtonStyleProperty = DependencyProperty.Register("UnassignButtonStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style UnassignButtonStyle
        {
            get { return (Style)GetValue(UnassignButtonStyleProperty); }
            set { SetValue(UnassignButtonStyleProperty, value); }
        }

        /// <summary>
        /// Even with no callback registered, setting any of these properties raises the property
        /// system's change notification. That notification is what lets Binding or TemplateBinding
        /// consumers pick up a replacement value at run time.
        /// </summary>
        public static readonly DependencyProperty RefreshButtonStyleProperty = DependencyProperty.Register("RefreshButtonStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style RefreshButtonStyle
        {
            get { return (Style)GetValue(RefreshButtonStyleProperty); }
            set { SetValue(RefreshButtonStyleProperty, value); }
        }
        public static readonly DependencyProperty InstrumentTextStyleProperty = DependencyProperty.Register("InstrumentTextStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style InstrumentTextStyle
        {
            get { return (Style)GetValue(InstrumentTextStyleProperty); }
            set { SetValue(InstrumentTextStyleProperty, value); }
        }
        public static readonly DependencyProperty FamilyTextStyleProperty = DependencyProperty.Register("FamilyTextStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style FamilyTextStyle
        {
            get { return (Style)GetValue(FamilyTextStyleProperty); }
            set { SetValue(FamilyTextStyleProperty, value); }
        }
        public static readonly DependencyProperty ModelTextStyleProperty = DependencyProperty.Register("ModelTextStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style ModelTextStyle
        {
            get { return (Style)GetValue(ModelTextStyleProperty); }
            set { SetValue(ModelTextStyleProperty, value); }
        }
        public static readonly DependencyProperty ConfigTextStyleProperty = DependencyProperty.Register("ConfigTextStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style ConfigTextStyle
        {
            get { return (Style)GetValue(ConfigTextStyleProperty); }
            set { SetValue(ConfigTextStyleProperty, value); }
        }
        /// <summary>
        /// The property system compares the new effective value with the old one. Assigning the
        /// same Style instance again raises no change notification.
        /// </summary>
        public static readonly DependencyProperty SerialNumberCellTextStyleProperty = DependencyProperty.Register("SerialNumberCellTextStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style SerialNumberCellTextStyle
        {
            get { return (Style)GetValue(SerialNumberCellTextStyleProperty); }
            set { SetValue(SerialNumberCellTextStyleProperty, value); }
        }
        public static readonly DependencyProperty AssignCellTextStyleProperty = DependencyProperty.Register("AssignCellTextStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style AssignCellTextStyle
        {
            get { return (Style)GetValue(AssignCellTextStyleProperty); }
            set { SetValue(AssignCellTextStyleProperty, value); }
        }
        public static readonly DependencyProperty InstrumentBorderStyleProperty = DependencyProperty.Register("InstrumentBorderStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style InstrumentBorderStyle
        {
            get { return (Style)GetValue(InstrumentBorderStyleProperty); }
            set { SetValue(InstrumentBorderStyleProperty, value); }
        }
        /// <summary>
        /// The order of properties in the class means nothing to WPF. It only sets the order in
        /// which the static field initializers run, and all of them finish before the static
        /// constructor body executes.
        /// </summary>
        public static readonly DependencyProperty SearchingTextStyleProperty = DependencyProperty.Register("SearchingTextStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style SearchingTextStyle
        {
            get { return (Style)GetValue(SearchingTextStyleProperty); }
            set { SetValue(SearchingTextStyleProperty, value); }
        }





        /// <summary>
        /// DataTemplate-typed properties accept only DataTemplate instances. A ControlTemplate
        /// assigned here fails the registered type check, even though both derive from
        /// FrameworkTemplate.
        /// </summary>
        public static readonly DependencyProperty InstrumentTemplateProperty = DependencyProperty.Register("InstrumentTemplate", typeof(DataTemplate), typeof(ConnectionWirelessControl));

        public DataTemplate InstrumentTemplate
        {
            get { return (DataTemplate)GetValue(InstrumentTemplateProperty); }
            set { SetValue(InstrumentTemplateProperty, value); }
        }
      

        public static readonly DependencyProperty UILinkButtonStyleProperty = DependencyProperty.Register("UILinkButtonStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style UILinkButtonStyle
        {
            get { return (Style)GetValue(UILinkButtonStyleProperty); }
            set { SetValue(UILinkButtonStyleProperty, value); }
        }
        public static readonly DependencyProperty ReturnToSmartFitButtonStyleProperty = DependencyProperty.Register("ReturnToSmartFitButtonStyle", typeof(Style), typeof(ConnectionWirelessControl));

        public Style ReturnToSmartFitButtonStyle
        {
            get { return (Style)GetValue(ReturnToSmartFitButtonStyleProperty); }
            set { SetValue(ReturnToSmartFitButtonStyleProperty, value); }
        }

        /// <summary>
        /// ControlTemplate-typed properties carry a TargetType. A template whose TargetType does
        /// not match the control that finally uses it is rejected only when that control applies
        /// it, not when it is stored here.
        /// </summary>
        public static readonly DependencyProperty ProductNotFoundImageTemplateProperty = DependencyProperty.Register("ProductNotFoundImageTemplate", typeof(ControlTemplate), typeof(ConnectionWirelessControl));

        public ControlTemplate ProductNotFoundImageTemplate
        {
            get { return (ControlTemplate)GetValue(ProductNotFoundImageTemplateProperty); }
            set { SetValue(ProductNotFoundImageTemplateProperty, value); }
        }
       












        /// <summary>
        /// Each time an element instantiates the DataTemplate held here, it builds a fresh visual
        /// tree, so one template value can serve many items without them sharing visuals.
        /// </summary>
        public static readonly DependencyProperty SearchingTemplateProperty = DependencyProperty.Register("SearchingTemplate", typeof(DataTemplate), typeof(ConnectionWirelessControl));

        public DataTemplate SearchingTemplate
        {
            get { return (DataTemplate)GetValue(SearchingTemplateProperty); }
            set { SetValue(SearchingTemplateProperty, value); }
        }
     

        /// <summary>
        /// This property is typed DataTemplate, not ControlTemplate. It fits where a data template
        /// is expected, such as ContentTemplate, and cannot be assigned to a Button's Template.
        /// </summary>
        public static readonly DependencyProperty InstrumentImageButtonTemplateProperty = DependencyProperty.Register("InstrumentImageButtonTemplate", typeof(DataTemplate), typeof(ConnectionWirelessControl));

        public DataTemplate InstrumentImageButtonTemplate
        {
            get { return (DataTemplate)GetValue(InstrumentImageButtonTemplateProperty); }
            set { SetValue(InstrumentImageButtonTemplateProperty, value); }
        }
    









        /// <summary>
        /// Typed as ControlTemplate, this value fits another control's Template property rather
        /// than a ContentTemplate. The class gives the name no further meaning.
        /// </summary>
        public static readonly DependencyProperty DiscoveredHITemplateProperty = DependencyProperty.Register("DiscoveredHITemplate", typeof(ControlTemplate), typeof(ConnectionWirelessControl));

        public ControlTemplate DiscoveredHITemplate
        {
            get { return (ControlTemplate)GetValue(DiscoveredHITemplateProperty); }
            set { SetValue(DiscoveredHITemplateProperty, value); }
        }



        /// <summary>
        /// ProgressTemplate and BigProgressTemplate are unrelated values. Nothing here selects
        /// between them, so whichever one a consumer binds is the one used.
        /// </summary>
        public static readonly DependencyProperty ProgressTemplateProperty = DependencyProperty.Register("ProgressTemplate", typeof(ControlTemplate), typeof(ConnectionWirelessControl));

        public ControlTemplate ProgressTemplate
        {
            get { return (ControlTemplate)GetValue(ProgressTemplateProperty); }
            set { SetValue(ProgressTemplateProperty, value); }
        }

        public static readonly DependencyProperty BigProgressTemplateProperty = DependencyProperty.Register("BigProgressTemplate", typeof(ControlTemplate), typeof(ConnectionWirelessControl));

        public ControlTemplate BigProgressTemplate
        {
            get { return (ControlTemplate)GetValue(BigProgressTemplateProperty); }
            set { SetValue(BigProgressTemplateProperty, value); }
        }

        /// <summary>
        /// LineTemplate holds a ControlTemplate and LineCanvasStyle holds a Style. Neither is
        /// derived from the other, and setting one leaves the other untouched.
        /// </summary>
        public static readonly DependencyProperty LineTemplateProperty = DependencyProperty.Register("LineTemplate", typeof(ControlTemplate), typeof(ConnectionWirelessControl));

        public ControlTemplate LineTemplate
        {
            get { return (ControlTemplate)GetValue(LineTemplateProperty); }
            set { SetValue(LineTemplateProperty, value); }
        }

   
        public static readonly DependencyProperty InfoPopupPopupTemplateProperty = DependencyProperty.Register("InfoPopupPopupTemplate", typeof(ControlTemplate), typeof(ConnectionWirelessControl));

        public ControlTemplate InfoPopupPopupTemplate
        {
            get { return (ControlTemplate)GetValue(InfoPopupPopupTemplateProperty); }
            set { SetValue(InfoPopupPopupTemplateProperty, value); }
        }


        /// <summary>
        /// This property is a DataTemplate, while InfoPopupPopupTemplate is a ControlTemplate.
        /// Despite the similar names they are not interchangeable, and assigning one kind to the
        /// other property fails the registered type check.
        /// </summary>
        public static readonly DependencyProperty DiscoveryInfoPopupTemplateProperty = DependencyProperty.Register("DiscoveryInfoPopupTemplate", typeof(DataTemplate), typeof(ConnectionWirelessControl));

        public DataTemplate DiscoveryInfoPopupTemplate
        {
            get { return (DataTemplate)GetValue(DiscoveryInfoPopupTemplateProperty); }
            set { SetValue(DiscoveryInfoPopupTemplateProperty, value); }
        }

        /// <summary>
        /// The static constructor runs once, before the first instance is created or any static
        /// member is used, and after all the static field initializers above. OverrideMetadata may
        /// be called only once per type, so this is the one place the call belongs.
        /// </summary>
        static ConnectionWirelessControl()
        {
            // Overriding DefaultStyleKey with this type makes WPF look up a theme style keyed by
            // typeof(ConnectionWirelessControl). Without it the control would keep the base
            // Control key, would not pick up a style written for it, and would need its Style or
            // Template set explicitly.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionWirelessControl), new FrameworkPropertyMetadata(typeof(ConnectionWirelessControl)));

        }
    }
}
