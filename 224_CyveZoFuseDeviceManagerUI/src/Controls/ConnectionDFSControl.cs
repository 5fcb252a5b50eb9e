/*
 * Defines a WPF control that has no behaviour of its own beyond holding a large set of styleable
 * slots: Style, DataTemplate and ControlTemplate dependency properties that a theme style or
 * template fills in and then binds to. Each public static field registers one property on the
 * class. The matching instance property reads or writes that value through the dependency property
 * system, so values from XAML, styles, bindings and code all land in the same per-instance store.
 * The static constructor points the default style lookup at this type, which is how a style for
 * the class supplies the visual tree that uses these slots. Static field initializers run before
 * that constructor's body, so every property is already registered when the key is overridden.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
	/// <summary>
	/// Derives from Control rather than ContentControl, so it has no content of its own. It shows
	/// nothing unless a ControlTemplate reaches its Template property, normally through the style
	/// found by the default style key set in the static constructor.
	/// </summary>
	public class ConnectionDFSControl: Control
    {
        #region DependencyProperties

        /// <summary>
        /// Every registration here passes no metadata. Each property therefore defaults to null and
        /// has no change callback, no coercion and no inheritance down the element tree, so a
        /// template that binds to an unset slot gets null. The name string must match the CLR
        /// wrapper name, because XAML attributes and binding paths resolve the property by that
        /// name.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty =
            DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(ConnectionDFSControl));

        /// <summary>
        /// A name can be registered only once per owner type; a second registration with the same
        /// name throws during type initialization, so the class cannot be used at all. Any new slot
        /// needs a name that is unique within this class.
        /// </summary>
        public static readonly DependencyProperty ProgressPathStyleProperty =
            DependencyProperty.Register("ProgressPathStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty ProgressStyleProperty =
            DependencyProperty.Register("ProgressStyle", typeof(Style), typeof(ConnectionDFSControl));


        /// <summary>
        /// These Check styles sit beside the CheckTemplate slot further down. The class only stores
        /// them, so which element each one reaches depends entirely on the template's bindings.
        /// Renaming a property breaks those bindings at runtime with a logged binding error rather
        /// than a compile error.
        /// </summary>
        public static readonly DependencyProperty CheckOuterEllipseStyleProperty =
            DependencyProperty.Register("CheckOuterEllipseStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty CheckInnerEllipseStyleProperty =
            DependencyProperty.Register("CheckInnerEllipseStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty CheckPathStyleProperty =
            DependencyProperty.Register("CheckPathStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty CheckStyleProperty =
            DependencyProperty.Register("CheckStyle", typeof(Style), typeof(ConnectionDFSControl));


        /// <summary>
        /// Because the property type is Style, SetValue rejects any other kind of object with an
        /// ArgumentException. A wrong value fails at the moment it is assigned, not later when a
        /// template reads it.
        /// </summary>
        public static readonly DependencyProperty ErrorOuterEllipseStyleProperty =
            DependencyProperty.Register("ErrorOuterEllipseStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty ErrorInnerEllipseStyleProperty =
            DependencyProperty.Register("ErrorInnerEllipseStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty ErrorPathStyleProperty =
            DependencyProperty.Register("ErrorPathStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty ErrorStyleProperty =
            DependencyProperty.Register("ErrorStyle", typeof(Style), typeof(ConnectionDFSControl));

        /// <summary>
        /// The Information group registers five style slots where the Check and Error groups
        /// register four. Templates have to bind each name exactly as registered, because the
        /// groups share no common set of names.
        /// </summary>
        public static readonly DependencyProperty InformationOuterEllipseStyleProperty =
            DependencyProperty.Register("InformationOuterEllipseStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty InformationInnerEllipseStyleProperty =
            DependencyProperty.Register("InformationInnerEllipseStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty InformationITopStyleProperty =
            DependencyProperty.Register("InformationITopStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty InformationIBottomStyleProperty =
            DependencyProperty.Register("InformationIBottomStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty InformationStyleProperty =
            DependencyProperty.Register("InformationStyle", typeof(Style), typeof(ConnectionDFSControl));


        /// <summary>
        /// Unlike the other status groups, the Warning group registers path styles rather than
        /// ellipse styles. Code that handles every status group the same way cannot assume the same
        /// slot names in each group.
        /// </summary>
        public static readonly DependencyProperty WarningOuterPathStyleProperty =
            DependencyProperty.Register("WarningOuterPathStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty WarningInnerPathStyleProperty =
            DependencyProperty.Register("WarningInnerPathStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty WarningPathStyleProperty =
            DependencyProperty.Register("WarningPathStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty WarningStyleProperty =
            DependencyProperty.Register("WarningStyle", typeof(Style), typeof(ConnectionDFSControl));


        /// <summary>
        /// The NotReady group has no path style slot, only the two ellipse styles and the group
        /// style.
        /// </summary>
        public static readonly DependencyProperty NotReadyOuterEllipseStyleProperty =
            DependencyProperty.Register("NotReadyOuterEllipseStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty NotReadyInnerEllipseStyleProperty =
            DependencyProperty.Register("NotReadyInnerEllipseStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty NotReadyStyleProperty =
            DependencyProperty.Register("NotReadyStyle", typeof(Style), typeof(ConnectionDFSControl));



        /// <summary>
        /// These two slots are independent of the status groups; like every other slot, the class
        /// neither reads them nor applies them.
        /// </summary>
        public static readonly DependencyProperty LineCanvasStyleProperty =
            DependencyProperty.Register("LineCanvasStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty ProductImageBorderStyleProperty =
            DependencyProperty.Register("ProductImageBorderStyle", typeof(Style), typeof(ConnectionDFSControl));


        /// <summary>
        /// Bindings must use the registered names exactly, including SatisyWarningTextStyle as it
        /// is spelled here. A template that uses any other spelling resolves to nothing and
        /// silently gets no style.
        /// </summary>
        public static readonly DependencyProperty ProgressBarTextStyleProperty =
            DependencyProperty.Register("ProgressBarTextStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty ErrorTextStyleProperty =
            DependencyProperty.Register("ErrorTextStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty SatisyWarningTextStyleProperty =
            DependencyProperty.Register("SatisyWarningTextStyle", typeof(Style), typeof(ConnectionDFSControl));



        /// <summary>
        /// A Style only sets property values and triggers on the element it is applied to. None of
        /// the button slots here carries a command or event handler, so any action a button
        /// performs has to come from somewhere outside this class.
        /// </summary>
        public static readonly DependencyProperty CloseButtonStyleProperty =
			DependencyProperty.Register("CloseButtonStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty CancelButtonStyleProperty =
            DependencyProperty.Register("CancelButtonStyle", typeof(Style), typeof(ConnectionDFSControl));
       


        public static readonly DependencyProperty CalibrateButtonStyleProperty =
			DependencyProperty.Register("CalibrateButtonStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty InstrumentTextStyleProperty =
            DependencyProperty.Register("InstrumentTextStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty CalibrateTextStyleProperty =
			DependencyProperty.Register("CalibrateTextStyle", typeof(Style), typeof(ConnectionDFSControl));


        /// <summary>
        /// A Style with a TargetType throws when it is applied to an incompatible element. These
        /// slots are typed only as Style, so a style written for the wrong element is accepted at
        /// assignment and fails only when a template applies it.
        /// </summary>
        public static readonly DependencyProperty RadioButtonStyleProperty =
            DependencyProperty.Register("RadioButtonStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty ItemsControlStyleProperty =
            DependencyProperty.Register("ItemsControlStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty ProgressControlStyleProperty =
            DependencyProperty.Register("ProgressControlStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty ChartStyleProperty =
            DependencyProperty.Register("ChartStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty ShadedSeriesStyleProperty =
            DependencyProperty.Register("ShadedSeriesStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty MuteButtonStyleProperty =
            DependencyProperty.Register("MuteButtonStyle", typeof(Style), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty CheckBoxStyleProperty =
            DependencyProperty.Register("CheckBoxStyle", typeof(Style), typeof(ConnectionDFSControl));





        /// <summary>
        /// From here on the slots hold templates rather than styles. A DataTemplate describes how a
        /// data object is rendered, for example through ContentTemplate or ItemTemplate. A
        /// ControlTemplate replaces a control's whole visual tree through Template. The two types
        /// are not interchangeable, so assigning one to a slot declared as the other throws at
        /// SetValue.
        /// </summary>
        public static readonly DependencyProperty InstrumentTemplateProperty =
			DependencyProperty.Register("InstrumentTemplate", typeof(DataTemplate), typeof(ConnectionDFSControl));
        
        public static readonly DependencyProperty DFSChartTemplateProperty =
            DependencyProperty.Register("DFSChartTemplate", typeof(DataTemplate), typeof(ConnectionDFSControl));

        /// <summary>
        /// This slot is typed ControlTemplate while the two before it are DataTemplates. Its value
        /// can serve only as some control's Template, not as a content or item template.
        /// </summary>
        public static readonly DependencyProperty ProductNotFoundImageTemplateProperty =
            DependencyProperty.Register("ProductNotFoundImageTemplate", typeof(ControlTemplate), typeof(ConnectionDFSControl));


        /// <summary>
        /// The six status ControlTemplates, Progress, Check, Error, Information, Warning and
        /// NotReady, mirror the style groups above. A ControlTemplate that declares a TargetType
        /// can be applied only to a control of that type.
        /// </summary>
        public static readonly DependencyProperty ProgressTemplateProperty =
            DependencyProperty.Register("ProgressTemplate", typeof(ControlTemplate), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty CheckTemplateProperty =
            DependencyProperty.Register("CheckTemplate", typeof(ControlTemplate), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty ErrorTemplateProperty =
            DependencyProperty.Register("ErrorTemplate", typeof(ControlTemplate), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty InformationTemplateProperty =
            DependencyProperty.Register("InformationTemplate", typeof(ControlTemplate), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty WarningTemplateProperty =
            DependencyProperty.Register("WarningTemplate", typeof(ControlTemplate), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty NotReadyTemplateProperty =
            DependencyProperty.Register("NotReadyTemplate", typeof(ControlTemplate), typeof(ConnectionDFSControl));



        /// <summary>
        /// LineTemplate is a ControlTemplate even though it sits among DataTemplate slots, so the
        /// same type restriction applies when it is assigned.
        /// </summary>
        public static readonly DependencyProperty LineTemplateProperty =
			DependencyProperty.Register("LineTemplate", typeof(ControlTemplate), typeof(ConnectionDFSControl));
   
        public static readonly DependencyProperty SideTemplateProperty =
			DependencyProperty.Register("SideTemplate", typeof(DataTemplate), typeof(ConnectionDFSControl));


        /// <summary>
        /// The Calibrate DataTemplates sit alongside CalibrateButtonStyle and CalibrateTextStyle,
        /// but the class does not link them. Any pairing between a template and a style exists only
        /// in the markup that binds to both.
        /// </summary>
        public static readonly DependencyProperty CalibrationStateTemplateProperty =
			DependencyProperty.Register("CalibrationStateTemplate", typeof(DataTemplate), typeof(ConnectionDFSControl));
        
        public static readonly DependencyProperty CalibrateTemplateProperty =
			DependencyProperty.Register("CalibrateTemplate", typeof(DataTemplate), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty InstrumentTextTemplateProperty =
            DependencyProperty.Register("InstrumentTextTemplate", typeof(DataTemplate), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty CalibrateButtonTemplateProperty =
			DependencyProperty.Register("CalibrateButtonTemplate", typeof(DataTemplate), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty CalibrateEarSideTemplateProperty =
			DependencyProperty.Register("CalibrateEarSideTemplate", typeof(DataTemplate), typeof(ConnectionDFSControl));

        /// <summary>
        /// The static fields are shared identifiers, while the values are stored per instance. Two
        /// instances of this control can therefore carry different templates in the same slot.
        /// </summary>
        public static readonly DependencyProperty ExtraInformationTemplateProperty =
            DependencyProperty.Register("ExtraInformationTemplate", typeof(DataTemplate), typeof(ConnectionDFSControl));

        public static readonly DependencyProperty DFSInfoTemplateProperty =
            DependencyProperty.Register("DFSInfoTemplate", typeof(DataTemplate), typeof(ConnectionDFSControl));


        #endregion

        #region Properties
        /// <summary>
        /// The wrappers contain no logic, and WPF's XAML loader and bindings call SetValue on the
        /// dependency property directly, skipping these setters. Validation or side effects added
        /// to a setter would not run for values coming from markup; such logic belongs in property
        /// metadata callbacks.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            // The cast cannot fail on a stored value, because SetValue has already checked its
            // type. An unset slot returns the null default, and the cast passes that through.
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            // SetValue stores a local value, which outranks style setters. If the default style
            // sets this slot to style A and code then sets style B, the getter returns B.
            // ClearValue brings A back, but assigning null keeps a local null that still hides A.
            set { SetValue(WindowContentsBorderStyleProperty, value); }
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
        /// Reading a slot does not create or copy anything; it returns whatever value currently
        /// wins in the precedence order, which may come from a local value, a style setter or the
        /// null default.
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



        public Style LineCanvasStyle
        {
            get { return (Style)GetValue(LineCanvasStyleProperty); }
            set { SetValue(LineCanvasStyleProperty, value); }
        }

        public Style ProductImageBorderStyle
        {
            get { return (Style)GetValue(ProductImageBorderStyleProperty); }
            set { SetValue(ProductImageBorderStyleProperty, value); }
        }
        

        public Style ProgressBarTextStyle
        {
            get { return (Style)GetValue(ProgressBarTextStyleProperty); }
            set { SetValue(ProgressBarTextStyleProperty, value); }
        }
        
        public Style ErrorTextStyle
        {
            get { return (Style)GetValue(ErrorTextStyleProperty); }
            set { SetValue(ErrorTextStyleProperty, value); }
        }

        public Style SatisyWarningTextStyle
        {
            get { return (Style)GetValue(SatisyWarningTextStyleProperty); }
            set { SetValue(SatisyWarningTextStyleProperty, value); }
        }



        /// <summary>
        /// Setting a slot after the template has been applied still updates anything bound to it,
        /// because the dependency property system raises change notification whenever the effective
        /// value changes.
        /// </summary>
        public Style CloseButtonStyle
		{
			get { return (Style) GetValue(CloseButtonStyleProperty); }
			set { SetValue(CloseButtonStyleProperty, value); }
		}

        public Style CancelButtonStyle
        {
            get { return (Style)GetValue(CancelButtonStyleProperty); }
            set { SetValue(CancelButtonStyleProperty, value); }
        }

        public Style CalibrateButtonStyle
		{
			get { return (Style) GetValue(CalibrateButtonStyleProperty); }
			set { SetValue(CalibrateButtonStyleProperty, value); }
		}

        public Style InstrumentTextStyle
        {
            get { return (Style)GetValue(InstrumentTextStyleProperty); }
            set { SetValue(InstrumentTextStyleProperty, value); }
        }

        public Style CalibrateTextStyle
		{
			get { return (Style) GetValue(CalibrateTextStyleProperty); }
			set { SetValue(CalibrateTextStyleProperty, value); }
		}


        public Style RadioButtonStyle
        {
            get { return (Style)GetValue(RadioButtonStyleProperty); }
            set { SetValue(RadioButtonStyleProperty, value); }
        }

        public Style ItemsControlStyle
        {
            get { return (Style)GetValue(ItemsControlStyleProperty); }
            set { SetValue(ItemsControlStyleProperty, value); }
        }

        public Style ProgressControlStyle
        {
            get { return (Style)GetValue(ProgressControlStyleProperty); }
            set { SetValue(ProgressControlStyleProperty, value); }
        }

        public Style ChartStyle
        {
            get { return (Style)GetValue(ChartStyleProperty); }
            set { SetValue(ChartStyleProperty, value); }
        }

        public Style ShadedSeriesStyle
        {
            get { return (Style)GetValue(ShadedSeriesStyleProperty); }
            set { SetValue(ShadedSeriesStyleProperty, value); }
        }

        public Style MuteButtonStyle
        {
            get { return (Style)GetValue(MuteButtonStyleProperty); }
            set { SetValue(MuteButtonStyleProperty, value); }
        }

        public Style CheckBoxStyle
        {
            get { return (Style)GetValue(CheckBoxStyleProperty); }
            set { SetValue(CheckBoxStyleProperty, value); }
        }



        /// <summary>
        /// GetValue and SetValue check the calling thread. Reading or writing any of these slots
        /// from a thread other than the one that created the control throws
        /// InvalidOperationException.
        /// </summary>
        public DataTemplate InstrumentTemplate
		{
			get { return (DataTemplate)GetValue(InstrumentTemplateProperty); }
			set { SetValue(InstrumentTemplateProperty, value); }
		}

        public DataTemplate DFSChartTemplate
        {
            get { return (DataTemplate)GetValue(DFSChartTemplateProperty); }
            set { SetValue(DFSChartTemplateProperty, value); }
        }

        /// <summary>
        /// When this slot is null, whatever control it is meant for gets no template from here and
        /// keeps its own default.
        /// </summary>
        public ControlTemplate ProductNotFoundImageTemplate
        {
            get { return (ControlTemplate)GetValue(ProductNotFoundImageTemplateProperty); }
            set { SetValue(ProductNotFoundImageTemplateProperty, value); }
        }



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

        public ControlTemplate ErrorTemplate
        {
            get { return (ControlTemplate)GetValue(ErrorTemplateProperty); }
            set { SetValue(ErrorTemplateProperty, value); }
        }

        public ControlTemplate InformationTemplate
        {
            get { return (ControlTemplate)GetValue(InformationTemplateProperty); }
            set { SetValue(InformationTemplateProperty, value); }
        }

        public ControlTemplate WarningTemplate
        {
            get { return (ControlTemplate)GetValue(WarningTemplateProperty); }
            set { SetValue(WarningTemplateProperty, value); }
        }

        public ControlTemplate NotReadyTemplate
        {
            get { return (ControlTemplate)GetValue(NotReadyTemplateProperty); }
            set { SetValue(NotReadyTemplateProperty, value); }
        }



        public ControlTemplate LineTemplate
		{
			get { return (ControlTemplate)GetValue(LineTemplateProperty); }
			set { SetValue(LineTemplateProperty, value); }
		}

        /// <summary>
        /// This wrapper qualifies its calls with base. The class does not hide GetValue or
        /// SetValue, so these reach the same DependencyObject methods as the unqualified calls in
        /// the other wrappers.
        /// </summary>
        public DataTemplate SideTemplate
      {
         get { return (DataTemplate)(base.GetValue(SideTemplateProperty)); }
         set { base.SetValue(SideTemplateProperty, value); }
      }

        public DataTemplate CalibrationStateTemplate
		{
			get { return (DataTemplate) GetValue(CalibrationStateTemplateProperty); }
			set { SetValue(CalibrationStateTemplateProperty, value); }
		}

        public DataTemplate CalibrateTemplate
		{
			get { return (DataTemplate) GetValue(CalibrateTemplateProperty); }
			set { SetValue(CalibrateTemplateProperty, value); }
		}

        public DataTemplate InstrumentTextTemplate
        {
            get { return (DataTemplate)GetValue(InstrumentTextTemplateProperty); }
            set { SetValue(InstrumentTextTemplateProperty, value); }
        }

        public DataTemplate CalibrateButtonTemplate
		{
			get { return (DataTemplate) GetValue(CalibrateButtonTemplateProperty); }
			set { SetValue(CalibrateButtonTemplateProperty, value); }
		}

        public DataTemplate CalibrateEarSideTemplate
		{
			get { return (DataTemplate) GetValue(CalibrateEarSideTemplateProperty); }
			set { SetValue(CalibrateEarSideTemplateProperty, value); }
		}

        public DataTemplate ExtraInformationTemplate
        {
            get { return (DataTemplate)GetValue(ExtraInformationTemplateProperty); }
            set { SetValue(ExtraInformationTemplateProperty, value); }
        }

        public DataTemplate DFSInfoTemplate
        {
            get { return (DataTemplate)GetValue(DFSInfoTemplateProperty); }
            set { SetValue(DFSInfoTemplateProperty, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The static constructor runs once, before the type is first used. By then the C# static
        /// field initializers above have already run, so every registration exists before the
        /// metadata override.
        /// </summary>
        static ConnectionDFSControl()
		{
			// Overriding DefaultStyleKey makes WPF look up the theme style keyed by
			// typeof(ConnectionDFSControl). Without this override, the key inherited from Control
			// would be used, so a theme style written for this class would never be applied and
			// the control would get no template from the theme.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionDFSControl),
				new FrameworkPropertyMetadata(typeof(ConnectionDFSControl)));
		}

		#endregion
	}
}
