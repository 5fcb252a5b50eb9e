/*
 * A templated WPF control that holds no logic of its own: it only stores brushes, styles and
 * templates as dependency properties, and its default template reads them. None of the
 * registrations supplies metadata, so every property starts as null on each instance, has no
 * change callback and is not inherited down the element tree. The static constructor points the
 * default style key at this type, which is how that default style is found and applied before the
 * first render. Values flow one way, from a style, XAML or code into these properties and from
 * there into the template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
  /// <summary>
  /// The class only declares dependency properties and a style key, so any behaviour (the list,
  /// buttons, popups and progress shapes) has to come from the template and whatever bindings it
  /// sets up against these properties and the DataContext.
  /// </summary>
  public class SolusConnectionWirelessControl : Control
  {
    #region Dependency Properties

    /// <summary>
    /// Each registration uses a name that matches its CLR wrapper, which XAML and bindings rely on
    /// to resolve the property; registering the same name twice for this owner type would throw
    /// when the type is first initialised.
    /// </summary>
    public static readonly DependencyProperty RightSideBaseBrushProperty = DependencyProperty.Register("RightSideBaseBrush", typeof(Brush), typeof(SolusConnectionWirelessControl));
    /// <summary>
    /// The wrapper only forwards to GetValue and SetValue, because the XAML loader and bindings
    /// call SetValue directly and skip this setter; any logic added here would not run for values
    /// set that way.
    /// </summary>
    public Brush RightSideBaseBrush
    {
      // Unset, GetValue returns the registered default, which is null here, and casting null to
      // Brush succeeds, so callers must expect null rather than an exception.
      get { return (Brush)GetValue(RightSideBaseBrushProperty); }
      set { SetValue(RightSideBaseBrushProperty, value); }
    }

    /// <summary>
    /// This property is separate from RightSideBaseBrush, so the two sides can be painted
    /// independently; with neither set, both resolve to null and the template's shapes draw with no
    /// fill.
    /// </summary>
    public static readonly DependencyProperty LeftSideBaseBrushProperty = DependencyProperty.Register("LeftSideBaseBrush", typeof(Brush), typeof(SolusConnectionWirelessControl));
    public Brush LeftSideBaseBrush
    {
      get { return (Brush)GetValue(LeftSideBaseBrushProperty); }
      set { SetValue(LeftSideBaseBrushProperty, value); }
    }

    /// <summary>
    /// From here on, most properties are typed Style; SetValue rejects anything that is not a
    /// Style, but a Style whose TargetType does not fit the element it is applied to fails only
    /// later, when the template applies it.
    /// </summary>
    public static readonly DependencyProperty WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style WindowContentsBorderStyle
    {
      get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
      set { SetValue(WindowContentsBorderStyleProperty, value); }
    }

    /// <summary>
    /// The continue, back and beep button styles are three independent values, so restyling one
    /// button never changes the others.
    /// </summary>
    public static readonly DependencyProperty ContinueButtonStyleProperty = DependencyProperty.Register("ContinueButtonStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style ContinueButtonStyle
    {
      get { return (Style)GetValue(ContinueButtonStyleProperty); }
      set { SetValue(ContinueButtonStyleProperty, value); }
    }

    public static readonly DependencyProperty BackButtonStyleProperty = DependencyProperty.Register("BackButtonStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style BackButtonStyle
    {
      get { return (Style)GetValue(BackButtonStyleProperty); }
      set { SetValue(BackButtonStyleProperty, value); }
    }

    public static readonly DependencyProperty BeepButtonStyleProperty = DependencyProperty.Register("BeepButtonStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style BeepButtonStyle
    {
      get { return (Style)GetValue(BeepButtonStyleProperty); }
      set { SetValue(BeepButtonStyleProperty, value); }
    }

    /// <summary>
    /// LineCanvasStyle is kept apart from LineTemplate, so the element the template builds from
    /// LineTemplate and its own styling can be swapped separately.
    /// </summary>
    public static readonly DependencyProperty LineCanvasStyleProperty = DependencyProperty.Register("LineCanvasStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style LineCanvasStyle
    {
      get { return (Style)GetValue(LineCanvasStyleProperty); }
      set { SetValue(LineCanvasStyleProperty, value); }
    }

    /// <summary>
    /// ListViewStyle and ListViewItemContainerStyle are split, so the list as a whole and each
    /// generated item container can be styled independently.
    /// </summary>
    public static readonly DependencyProperty ListViewStyleProperty = DependencyProperty.Register("ListViewStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style ListViewStyle
    {
      get { return (Style)GetValue(ListViewStyleProperty); }
      set { SetValue(ListViewStyleProperty, value); }
    }

    /// <summary>
    /// The InfoPop styles come in two sets, a normal one and a mouse-over one for the triangle and
    /// icon paths; the control does not switch between them itself, so any swap on hover must come
    /// from triggers in the template.
    /// </summary>
    public static readonly DependencyProperty InfoPopTrianglePathStyleProperty = DependencyProperty.Register("InfoPopTrianglePathStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style InfoPopTrianglePathStyle
    {
      get { return (Style)GetValue(InfoPopTrianglePathStyleProperty); }
      set { SetValue(InfoPopTrianglePathStyleProperty, value); }
    }

    public static readonly DependencyProperty InfoPopIconPathStyleProperty = DependencyProperty.Register("InfoPopIconPathStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style InfoPopIconPathStyle
    {
      get { return (Style)GetValue(InfoPopIconPathStyleProperty); }
      set { SetValue(InfoPopIconPathStyleProperty, value); }
    }

    /// <summary>
    /// Mouse-over counterpart of InfoPopTrianglePathStyle; like every property here it is null
    /// until a style or caller sets it.
    /// </summary>
    public static readonly DependencyProperty InfoPopTriangleMouseOverPathStyleProperty = DependencyProperty.Register("InfoPopTriangleMouseOverPathStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style InfoPopTriangleMouseOverPathStyle
    {
      get { return (Style)GetValue(InfoPopTriangleMouseOverPathStyleProperty); }
      set { SetValue(InfoPopTriangleMouseOverPathStyleProperty, value); }
    }

    public static readonly DependencyProperty InfoPopIconMouseOverPathStyleProperty = DependencyProperty.Register("InfoPopIconMouseOverPathStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style InfoPopIconMouseOverPathStyle
    {
      get { return (Style)GetValue(InfoPopIconMouseOverPathStyleProperty); }
      set { SetValue(InfoPopIconMouseOverPathStyleProperty, value); }
    }

    /// <summary>
    /// Style for the info popup's close button; nothing in this class reacts when it changes,
    /// because there is no property-changed callback.
    /// </summary>
    public static readonly DependencyProperty InfoPopCloseButtonStyleProperty = DependencyProperty.Register("InfoPopCloseButtonStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style InfoPopCloseButtonStyle
    {
      get { return (Style)GetValue(InfoPopCloseButtonStyleProperty); }
      set { SetValue(InfoPopCloseButtonStyleProperty, value); }
    }

    public static readonly DependencyProperty InfoPopupTextStyleProperty = DependencyProperty.Register("InfoPopupTextStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style InfoPopupTextStyle
    {
      get { return (Style)GetValue(InfoPopupTextStyleProperty); }
      set { SetValue(InfoPopupTextStyleProperty, value); }
    }

    /// <summary>
    /// InfoPopBottomLeftStyle, InfoPopStyle and InfoPopGridStyle are three more plain Style slots
    /// for the popup; the template decides which element each one reaches.
    /// </summary>
    public static readonly DependencyProperty InfoPopBottomLeftStyleProperty = DependencyProperty.Register("InfoPopBottomLeftStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style InfoPopBottomLeftStyle
    {
      get { return (Style)GetValue(InfoPopBottomLeftStyleProperty); }
      set { SetValue(InfoPopBottomLeftStyleProperty, value); }
    }

    public static readonly DependencyProperty InfoPopStyleProperty = DependencyProperty.Register("InfoPopStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style InfoPopStyle
    {
      get { return (Style)GetValue(InfoPopStyleProperty); }
      set { SetValue(InfoPopStyleProperty, value); }
    }

    public static readonly DependencyProperty InfoPopGridStyleProperty = DependencyProperty.Register("InfoPopGridStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style InfoPopGridStyle
    {
      get { return (Style)GetValue(InfoPopGridStyleProperty); }
      set { SetValue(InfoPopGridStyleProperty, value); }
    }

    /// <summary>
    /// A Style set here is meant for the containers the list generates, so its TargetType has to
    /// fit those containers and not the list itself.
    /// </summary>
    public static readonly DependencyProperty ListViewItemContainerStyleProperty = DependencyProperty.Register("ListViewItemContainerStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style ListViewItemContainerStyle
    {
      get { return (Style)GetValue(ListViewItemContainerStyleProperty); }
      set { SetValue(ListViewItemContainerStyleProperty, value); }
    }

    /// <summary>
    /// The Instruments, Serial and Assignment cell properties give each column its own border,
    /// image and text styles, so one column can change without touching the others.
    /// </summary>
    public static readonly DependencyProperty InstrumentsCellMainBorderStyleProperty = DependencyProperty.Register("InstrumentsCellMainBorderStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style InstrumentsCellMainBorderStyle
    {
      get { return (Style)GetValue(InstrumentsCellMainBorderStyleProperty); }
      set { SetValue(InstrumentsCellMainBorderStyleProperty, value); }
    }
    
    public static readonly DependencyProperty InstrumentsBorderImageStyleProperty = DependencyProperty.Register("InstrumentsBorderImageStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style InstrumentsBorderImageStyle
    {
      get { return (Style)GetValue(InstrumentsBorderImageStyleProperty); }
      set { SetValue(InstrumentsBorderImageStyleProperty, value); }
    }
    
    public static readonly DependencyProperty InstrumentsCellBorderImageStyleProperty = DependencyProperty.Register("InstrumentsCellBorderImageStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style InstrumentsCellBorderImageStyle
    {
      get { return (Style)GetValue(InstrumentsCellBorderImageStyleProperty); }
      set { SetValue(InstrumentsCellBorderImageStyleProperty, value); }
    }

    public static readonly DependencyProperty InstrumentsCellTextStyleProperty = DependencyProperty.Register("InstrumentsCellTextStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style InstrumentsCellTextStyle
    {
      get { return (Style)GetValue(InstrumentsCellTextStyleProperty); }
      set { SetValue(InstrumentsCellTextStyleProperty, value); }
    }
    
    public static readonly DependencyProperty SerialCellMainBorderStyleProperty = DependencyProperty.Register("SerialCellMainBorderStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style SerialCellMainBorderStyle
    {
      get { return (Style)GetValue(SerialCellMainBorderStyleProperty); }
      set { SetValue(SerialCellMainBorderStyleProperty, value); }
    }
    
    public static readonly DependencyProperty AssignmentCellMainBorderStyleProperty = DependencyProperty.Register("AssignmentCellMainBorderStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style AssignmentCellMainBorderStyle
    {
      get { return (Style)GetValue(AssignmentCellMainBorderStyleProperty); }
      set { SetValue(AssignmentCellMainBorderStyleProperty, value); }
    }

    /// <summary>
    /// The left and right assignment button styles are separate values, so the two buttons can look
    /// different; both default to null.
    /// </summary>
    public static readonly DependencyProperty AssignmentRightButtonStyleProperty = DependencyProperty.Register("AssignmentRightButtonStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style AssignmentRightButtonStyle
    {
      get { return (Style)GetValue(AssignmentRightButtonStyleProperty); }
      set { SetValue(AssignmentRightButtonStyleProperty, value); }
    }

    public static readonly DependencyProperty AssignmentLeftButtonStyleProperty = DependencyProperty.Register("AssignmentLeftButtonStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style AssignmentLeftButtonStyle
    {
      get { return (Style)GetValue(AssignmentLeftButtonStyleProperty); }
      set { SetValue(AssignmentLeftButtonStyleProperty, value); }
    }
    
    /// <summary>
    /// ProgressPathStyle and ProgressStyle are independent of ProgressTemplate below, so the
    /// progress template can be replaced while its styles stay as they are.
    /// </summary>
    public static readonly DependencyProperty ProgressPathStyleProperty = DependencyProperty.Register("ProgressPathStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style ProgressPathStyle
    {
      get { return (Style)GetValue(ProgressPathStyleProperty); }
      set { SetValue(ProgressPathStyleProperty, value); }
    }
    
    public static readonly DependencyProperty ProgressStyleProperty = DependencyProperty.Register("ProgressStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style ProgressStyle
    {
      get { return (Style)GetValue(ProgressStyleProperty); }
      set { SetValue(ProgressStyleProperty, value); }
    }
    
    /// <summary>
    /// UnassignButtonStyle and FindStopButtonStyle are two more plain button style slots with no
    /// callbacks or validation beyond the Style type check.
    /// </summary>
    public static readonly DependencyProperty UnassignButtonStyleProperty = DependencyProperty.Register("UnassignButtonStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style UnassignButtonStyle
    {
      get { return (Style)GetValue(UnassignButtonStyleProperty); }
      set { SetValue(UnassignButtonStyleProperty, value); }
    }
   
    public static readonly DependencyProperty FindStopButtonStyleProperty = DependencyProperty.Register("FindStopButtonStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style FindStopButtonStyle
    {
      get { return (Style)GetValue(FindStopButtonStyleProperty); }
      set { SetValue(FindStopButtonStyleProperty, value); }
    }
    
    /// <summary>
    /// The instrument, family, model and config text styles are separate Style values, so each text
    /// field can be styled on its own.
    /// </summary>
    public static readonly DependencyProperty InstrumentTextStyleProperty = DependencyProperty.Register("InstrumentTextStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style InstrumentTextStyle
    {
      get { return (Style)GetValue(InstrumentTextStyleProperty); }
      set { SetValue(InstrumentTextStyleProperty, value); }
    }
    
    public static readonly DependencyProperty FamilyTextStyleProperty = DependencyProperty.Register("FamilyTextStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style FamilyTextStyle
    {
      get { return (Style)GetValue(FamilyTextStyleProperty); }
      set { SetValue(FamilyTextStyleProperty, value); }
    }
    
    public static readonly DependencyProperty ModelTextStyleProperty = DependencyProperty.Register("ModelTextStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style ModelTextStyle
    {
      get { return (Style)GetValue(ModelTextStyleProperty); }
      set { SetValue(ModelTextStyleProperty, value); }
    }
    
    public static readonly DependencyProperty ConfigTextStyleProperty = DependencyProperty.Register("ConfigTextStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style ConfigTextStyle
    {
      get { return (Style)GetValue(ConfigTextStyleProperty); }
      set { SetValue(ConfigTextStyleProperty, value); }
    }
    
    /// <summary>
    /// Text styles for the serial number and assignment cells, set apart from the cell border
    /// styles above.
    /// </summary>
    public static readonly DependencyProperty SerialNumberCellTextStyleProperty = DependencyProperty.Register("SerialNumberCellTextStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style SerialNumberCellTextStyle
    {
      get { return (Style)GetValue(SerialNumberCellTextStyleProperty); }
      set { SetValue(SerialNumberCellTextStyleProperty, value); }
    }

    public static readonly DependencyProperty AssignCellTextStyleProperty = DependencyProperty.Register("AssignCellTextStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style AssignCellTextStyle
    {
      get { return (Style)GetValue(AssignCellTextStyleProperty); }
      set { SetValue(AssignCellTextStyleProperty, value); }
    }

    public static readonly DependencyProperty InstrumentBorderStyleProperty = DependencyProperty.Register("InstrumentBorderStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style InstrumentBorderStyle
    {
      get { return (Style)GetValue(InstrumentBorderStyleProperty); }
      set { SetValue(InstrumentBorderStyleProperty, value); }
    }

    /// <summary>
    /// SearchingTextStyle is a plain Style value and is unrelated to SerchingTemplate, which holds
    /// a DataTemplate.
    /// </summary>
    public static readonly DependencyProperty SearchingTextStyleProperty = DependencyProperty.Register("SearchingTextStyle", typeof(Style), typeof(SolusConnectionWirelessControl));
    public Style SearchingTextStyle
    {
      get { return (Style)GetValue(SearchingTextStyleProperty); }
      set { SetValue(SearchingTextStyleProperty, value); }
    }


    /// <summary>
    /// From here on the properties hold templates; DataTemplate-typed ones fit content or item
    /// slots, and ControlTemplate-typed ones fit a Control's Template, and SetValue rejects the
    /// wrong template kind with an ArgumentException.
    /// </summary>
    public static readonly DependencyProperty InstrumentTemplateProperty = DependencyProperty.Register("InstrumentTemplate", typeof(DataTemplate), typeof(SolusConnectionWirelessControl));
    public DataTemplate InstrumentTemplate
    {
      get { return (DataTemplate)GetValue(InstrumentTemplateProperty); }
      set { SetValue(InstrumentTemplateProperty, value); }
    }

    /// <summary>
    /// ProductNotFoundImageTemplate is a ControlTemplate rather than a DataTemplate, so it replaces
    /// a control's whole visual tree instead of describing how a data item is shown.
    /// </summary>
    public static readonly DependencyProperty ProductNotFoundImageTemplateProperty = DependencyProperty.Register("ProductNotFoundImageTemplate", typeof(ControlTemplate), typeof(SolusConnectionWirelessControl));
    public ControlTemplate ProductNotFoundImageTemplate
    {
      get { return (ControlTemplate)GetValue(ProductNotFoundImageTemplateProperty); }
      set { SetValue(ProductNotFoundImageTemplateProperty, value); }
    }

    /// <summary>
    /// The registered name and the wrapper both spell SerchingTemplate, and XAML must use that
    /// exact spelling to set it.
    /// </summary>
    public static readonly DependencyProperty SerchingTemplateProperty = DependencyProperty.Register("SerchingTemplate", typeof(DataTemplate), typeof(SolusConnectionWirelessControl));
    public DataTemplate SerchingTemplate
    {
      get { return (DataTemplate)GetValue(SerchingTemplateProperty); }
      set { SetValue(SerchingTemplateProperty, value); }
    }

    /// <summary>
    /// A DataTemplate for the instrument image button; being a DataTemplate, it draws content and
    /// is not a button's full ControlTemplate.
    /// </summary>
    public static readonly DependencyProperty InstrumentImageButtonTemplateProperty = DependencyProperty.Register("InstrumentImageButtonTemplate", typeof(DataTemplate), typeof(SolusConnectionWirelessControl));
    public DataTemplate InstrumentImageButtonTemplate
    {
      get { return (DataTemplate)GetValue(InstrumentImageButtonTemplateProperty); }
      set { SetValue(InstrumentImageButtonTemplateProperty, value); }
    }

    /// <summary>
    /// ProgressTemplate and LineTemplate are ControlTemplates, so each can restyle an entire
    /// control in the template rather than just its content.
    /// </summary>
    public static readonly DependencyProperty ProgressTemplateProperty = DependencyProperty.Register("ProgressTemplate", typeof(ControlTemplate), typeof(SolusConnectionWirelessControl));
    public ControlTemplate ProgressTemplate
    {
      get { return (ControlTemplate)GetValue(ProgressTemplateProperty); }
      set { SetValue(ProgressTemplateProperty, value); }
    }

    public static readonly DependencyProperty LineTemplateProperty = DependencyProperty.Register("LineTemplate", typeof(ControlTemplate), typeof(SolusConnectionWirelessControl));
    public ControlTemplate LineTemplate
    {
      get { return (ControlTemplate)GetValue(LineTemplateProperty); }
      set { SetValue(LineTemplateProperty, value); }
    }

    /// <summary>
    /// InfoPopupPopupTemplate (a ControlTemplate) and DiscoveryInfoPopupTemplate (a DataTemplate)
    /// are two different template kinds and cannot be swapped for each other.
    /// </summary>
    public static readonly DependencyProperty InfoPopupPopupTemplateProperty = DependencyProperty.Register("InfoPopupPopupTemplate", typeof(ControlTemplate), typeof(SolusConnectionWirelessControl));
    public ControlTemplate InfoPopupPopupTemplate
    {
      get { return (ControlTemplate)GetValue(InfoPopupPopupTemplateProperty); }
      set { SetValue(InfoPopupPopupTemplateProperty, value); }
    }
    
    public static readonly DependencyProperty DiscoveryInfoPopupTemplateProperty = DependencyProperty.Register("DiscoveryInfoPopupTemplate", typeof(DataTemplate), typeof(SolusConnectionWirelessControl));
    public DataTemplate DiscoveryInfoPopupTemplate
    {
      get { return (DataTemplate)GetValue(DiscoveryInfoPopupTemplateProperty); }
      set { SetValue(DiscoveryInfoPopupTemplateProperty, value); }
    }
    #endregion


    /// <summary>
    /// The static constructor runs once per AppDomain, before any instance is created, so the
    /// style-key override is already in place when the first control loads its default style.
    /// </summary>
    static SolusConnectionWirelessControl()
    {
      // Overriding DefaultStyleKey with this type makes WPF look up a default style keyed by
      // SolusConnectionWirelessControl instead of Control's; if no such style is found, the
      // control gets no template and draws nothing.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SolusConnectionWirelessControl), new FrameworkPropertyMetadata(typeof(SolusConnectionWirelessControl)));
    }

    /// <summary>
    /// The empty instance constructor adds no setup, so every property value comes from the default
    /// style, local XAML or code after construction.
    /// </summary>
    public SolusConnectionWirelessControl()
    { }

  }
}
