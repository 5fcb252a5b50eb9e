namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A user control derived from Control.
    /// </summary>
    public class SaveControl : Control
    {
        #region Dependency Properties

        /// <summary>
        /// These fields are assigned in the static constructor rather than inline, so they stay
        /// null until that constructor has run. Registration must finish before any instance reads
        /// or writes one of the CLR wrappers below.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty;
        public static readonly DependencyProperty ProgressPathStyleProperty;
        public static readonly DependencyProperty ProgressSmallStyleProperty;
        public static readonly DependencyProperty ProgressLargeStyleProperty;
        public static readonly DependencyProperty ProgressStyleProperty;
        public static readonly DependencyProperty CheckOuterEllipseStyleProperty;
        public static readonly DependencyProperty CheckInnerEllipseStyleProperty;
        public static readonly DependencyProperty CheckPathStyleProperty;
        public static readonly DependencyProperty CheckSmallStyleProperty;
        public static readonly DependencyProperty CheckLargeStyleProperty;
        public static readonly DependencyProperty ErrorOuterEllipseStyleProperty;
        public static readonly DependencyProperty ErrorInnerEllipseStyleProperty;
        public static readonly DependencyProperty ErrorPathStyleProperty;
        public static readonly DependencyProperty ErrorSmallStyleProperty;
        public static readonly DependencyProperty ErrorLargeStyleProperty;
        public static readonly DependencyProperty NotReadyOuterEllipseStyleProperty;
        public static readonly DependencyProperty NotReadyInnerEllipseStyleProperty;
        public static readonly DependencyProperty NotReadySmallStyleProperty;
        public static readonly DependencyProperty NotReadyLargeStyleProperty;
        /// <summary>
        /// LineCanvasStyle is typed Style, while LineTemplate further down is a ControlTemplate.
        /// Changing the look of the connecting lines may mean setting both of them.
        /// </summary>
        public static readonly DependencyProperty LineCanvasStyleProperty;
        public static readonly DependencyProperty ExitButtonStyleProperty;
        public static readonly DependencyProperty ContinueButtonStyleProperty;
        public static readonly DependencyProperty TitleTextStyleProperty;
        public static readonly DependencyProperty MessageTextStyleProperty;
        public static readonly DependencyProperty InstrumentTextStyleProperty;
        /// <summary>
        /// AlwaysShowTextStyle is a single Style stored like the others. This class gives it no
        /// special behaviour of its own, and the name only says where a theme is expected to use
        /// it.
        /// </summary>
        public static readonly DependencyProperty AlwaysShowTextStyleProperty;
        public static readonly DependencyProperty SaveDatabaseTextStyleProperty;
        public static readonly DependencyProperty SaveInstrumentTextStyleProperty;
        public static readonly DependencyProperty ProgressControlStyleProperty;
        public static readonly DependencyProperty ProgressBarTextStyleProperty;
        public static readonly DependencyProperty ProgressTemplateProperty;
        public static readonly DependencyProperty CheckTemplateProperty;
        public static readonly DependencyProperty QuestionTemplateProperty;
        public static readonly DependencyProperty ErrorTemplateProperty;
        public static readonly DependencyProperty NotReadyTemplateProperty;
        public static readonly DependencyProperty LineTemplateProperty;
        public static readonly DependencyProperty SaveStateTemplateProperty;
        public static readonly DependencyProperty TitleInitialTemplateProperty;
        public static readonly DependencyProperty TitleCompleteTemplateProperty;
        public static readonly DependencyProperty TitleTemplateProperty;
        public static readonly DependencyProperty InstrumentTextTemplateProperty;
        public static readonly DependencyProperty SaveTypeTemplateProperty;
        #endregion Dependency Properties

        #region Static Constructor

        /// <summary>
        /// Static constructor for the control
        /// </summary>
        static SaveControl()
        {
            //Set the default style
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SaveControl), new FrameworkPropertyMetadata(typeof(SaveControl)));

            // Each property is registered with no default value and no change callback, so it
            // stays null until a style or setter gives it a value, and setting it only stores the
            // value. Anything in the default template that binds to an unset property gets null.
            WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(SaveControl));
            ProgressPathStyleProperty = DependencyProperty.Register("ProgressPathStyle", typeof(Style), typeof(SaveControl));
            ProgressSmallStyleProperty = DependencyProperty.Register("ProgressSmallStyle", typeof(Style), typeof(SaveControl));
            ProgressLargeStyleProperty = DependencyProperty.Register("ProgressLargeStyle", typeof(Style), typeof(SaveControl));
            ProgressStyleProperty = DependencyProperty.Register("ProgressStyle", typeof(Style), typeof(SaveControl));
            CheckOuterEllipseStyleProperty = DependencyProperty.Register("CheckOuterEllipseStyle", typeof(Style), typeof(SaveControl));
            CheckInnerEllipseStyleProperty = DependencyProperty.Register("CheckInnerEllipseStyle", typeof(Style), typeof(SaveControl));
            CheckPathStyleProperty = DependencyProperty.Register("CheckPathStyle", typeof(Style), typeof(SaveControl));
            CheckSmallStyleProperty = DependencyProperty.Register("CheckSmallStyle", typeof(Style), typeof(SaveControl));
            CheckLargeStyleProperty = DependencyProperty.Register("CheckLargeStyle", typeof(Style), typeof(SaveControl));
            ErrorOuterEllipseStyleProperty = DependencyProperty.Register("ErrorOuterEllipseStyle", typeof(Style), typeof(SaveControl));
            ErrorInnerEllipseStyleProperty = DependencyProperty.Register("ErrorInnerEllipseStyle", typeof(Style), typeof(SaveControl));
            ErrorPathStyleProperty = DependencyProperty.Register("ErrorPathStyle", typeof(Style), typeof(SaveControl));
            ErrorSmallStyleProperty = DependencyProperty.Register("ErrorSmallStyle", typeof(Style), typeof(SaveControl));
            ErrorLargeStyleProperty = DependencyProperty.Register("ErrorLargeStyle", typeof(Style), typeof(SaveControl));
            NotReadyOuterEllipseStyleProperty = DependencyProperty.Register("NotReadyOuterEllipseStyle", typeof(Style), typeof(SaveControl));
            NotReadyInnerEllipseStyleProperty = DependencyProperty.Register("NotReadyInnerEllipseStyle", typeof(Style), typeof(SaveControl));
            NotReadySmallStyleProperty = DependencyProperty.Register("NotReadySmallStyle", typeof(Style), typeof(SaveControl));
            NotReadyLargeStyleProperty = DependencyProperty.Register("NotReadyLargeStyle", typeof(Style), typeof(SaveControl));
            LineCanvasStyleProperty = DependencyProperty.Register("LineCanvasStyle", typeof(Style), typeof(SaveControl));
            ExitButtonStyleProperty = DependencyProperty.Register("ExitButtonStyle", typeof(Style), typeof(SaveControl));
            ContinueButtonStyleProperty = DependencyProperty.Register("ContinueButtonStyle", typeof(Style), typeof(SaveControl));
            TitleTextStyleProperty = DependencyProperty.Register("TitleTextStyle", typeof(Style), typeof(SaveControl));
            MessageTextStyleProperty = DependencyProperty.Register("MessageTextStyle", typeof(Style), typeof(SaveControl));
            InstrumentTextStyleProperty = DependencyProperty.Register("InstrumentTextStyle", typeof(Style), typeof(SaveControl));
            AlwaysShowTextStyleProperty = DependencyProperty.Register("AlwaysShowTextStyle", typeof(Style), typeof(SaveControl));
            SaveDatabaseTextStyleProperty = DependencyProperty.Register("SaveDatabaseTextStyle", typeof(Style), typeof(SaveControl));
            SaveInstrumentTextStyleProperty = DependencyProperty.Register("SaveInstrumentTextStyle", typeof(Style), typeof(SaveControl));
            ProgressControlStyleProperty = DependencyProperty.Register("ProgressControlStyle", typeof(Style), typeof(SaveControl));
            ProgressBarTextStyleProperty = DependencyProperty.Register("ProgressBarTextStyle", typeof(Style), typeof(SaveControl));

            // The template properties are typed: the first six take a ControlTemplate and the last
            // six take a DataTemplate. Setting a value of the other template kind, or any other
            // object, makes DependencyProperty validation throw.
            ProgressTemplateProperty = DependencyProperty.Register("ProgressTemplate", typeof(ControlTemplate), typeof(SaveControl));
            CheckTemplateProperty = DependencyProperty.Register("CheckTemplate", typeof(ControlTemplate), typeof(SaveControl));
            QuestionTemplateProperty = DependencyProperty.Register("QuestionTemplate", typeof(ControlTemplate), typeof(SaveControl));
            ErrorTemplateProperty = DependencyProperty.Register("ErrorTemplate", typeof(ControlTemplate), typeof(SaveControl));
            NotReadyTemplateProperty = DependencyProperty.Register("NotReadyTemplate", typeof(ControlTemplate), typeof(SaveControl));
            LineTemplateProperty = DependencyProperty.Register("LineTemplate", typeof(ControlTemplate), typeof(SaveControl));
            // SaveStateTemplate is a DataTemplate rather than a ControlTemplate, so the dialog can
            // pick among the ControlTemplates above based on the item it displays.
            SaveStateTemplateProperty = DependencyProperty.Register("SaveStateTemplate", typeof(DataTemplate), typeof(SaveControl));
            TitleInitialTemplateProperty = DependencyProperty.Register("TitleInitialTemplate", typeof(DataTemplate), typeof(SaveControl));
            TitleCompleteTemplateProperty = DependencyProperty.Register("TitleCompleteTemplate", typeof(DataTemplate), typeof(SaveControl));
            TitleTemplateProperty = DependencyProperty.Register("TitleTemplate", typeof(DataTemplate), typeof(SaveControl));
            InstrumentTextTemplateProperty = DependencyProperty.Register("InstrumentTextTemplate", typeof(DataTemplate), typeof(SaveControl));
            SaveTypeTemplateProperty = DependencyProperty.Register("SaveTypeTemplate", typeof(DataTemplate), typeof(SaveControl));
        }
        #endregion Static Constructor

        #region Properties

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            // The wrapper goes straight to GetValue and SetValue with no extra logic. Bindings,
            // styles and triggers call the dependency property directly and skip this accessor, so
            // any logic added here would not run for them.
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style ProgressPathStyle
        {
            get { return (Style)GetValue(ProgressPathStyleProperty); }
            set { SetValue(ProgressPathStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style ProgressSmallStyle
        {
            get { return (Style)GetValue(ProgressSmallStyleProperty); }
            set { SetValue(ProgressSmallStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style ProgressLargeStyle
        {
            get { return (Style)GetValue(ProgressLargeStyleProperty); }
            set { SetValue(ProgressLargeStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style ProgressStyle
        {
            get { return (Style)GetValue(ProgressStyleProperty); }
            set { SetValue(ProgressStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style CheckOuterEllipseStyle
        {
            get { return (Style)GetValue(CheckOuterEllipseStyleProperty); }
            set { SetValue(CheckOuterEllipseStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style CheckInnerEllipseStyle
        {
            get { return (Style)GetValue(CheckInnerEllipseStyleProperty); }
            set { SetValue(CheckInnerEllipseStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style CheckPathStyle
        {
            get { return (Style)GetValue(CheckPathStyleProperty); }
            set { SetValue(CheckPathStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style CheckSmallStyle
        {
            get { return (Style)GetValue(CheckSmallStyleProperty); }
            set { SetValue(CheckSmallStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style CheckLargeStyle
        {
            get { return (Style)GetValue(CheckLargeStyleProperty); }
            set { SetValue(CheckLargeStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style ErrorOuterEllipseStyle
        {
            get { return (Style)GetValue(ErrorOuterEllipseStyleProperty); }
            set { SetValue(ErrorOuterEllipseStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style ErrorInnerEllipseStyle
        {
            get { return (Style)GetValue(ErrorInnerEllipseStyleProperty); }
            set { SetValue(ErrorInnerEllipseStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style ErrorPathStyle
        {
            get { return (Style)GetValue(ErrorPathStyleProperty); }
            set { SetValue(ErrorPathStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style ErrorSmallStyle
        {
            get { return (Style)GetValue(ErrorSmallStyleProperty); }
            set { SetValue(ErrorSmallStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style ErrorLargeStyle
        {
            get { return (Style)GetValue(ErrorLargeStyleProperty); }
            set { SetValue(ErrorLargeStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style NotReadyOuterEllipseStyle
        {
            get { return (Style)GetValue(NotReadyOuterEllipseStyleProperty); }
            set { SetValue(NotReadyOuterEllipseStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style NotReadyInnerEllipseStyle
        {
            get { return (Style)GetValue(NotReadyInnerEllipseStyleProperty); }
            set { SetValue(NotReadyInnerEllipseStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style NotReadySmallStyle
        {
            get { return (Style)GetValue(NotReadySmallStyleProperty); }
            set { SetValue(NotReadySmallStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style NotReadyLargeStyle
        {
            get { return (Style)GetValue(NotReadyLargeStyleProperty); }
            set { SetValue(NotReadyLargeStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style LineCanvasStyle
        {
            get { return (Style)GetValue(LineCanvasStyleProperty); }
            set { SetValue(LineCanvasStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style ExitButtonStyle
        {
            get { return (Style)GetValue(ExitButtonStyleProperty); }
            set { SetValue(ExitButtonStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style ContinueButtonStyle
        {
            get { return (Style)GetValue(ContinueButtonStyleProperty); }
            set { SetValue(ContinueButtonStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style TitleTextStyle
        {
            get { return (Style)GetValue(TitleTextStyleProperty); }
            set { SetValue(TitleTextStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style MessageTextStyle
        {
            get { return (Style)GetValue(MessageTextStyleProperty); }
            set { SetValue(MessageTextStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style InstrumentTextStyle
        {
            get { return (Style)GetValue(InstrumentTextStyleProperty); }
            set { SetValue(InstrumentTextStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style AlwaysShowTextStyle
        {
            get { return (Style)GetValue(AlwaysShowTextStyleProperty); }
            set { SetValue(AlwaysShowTextStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style SaveDatabaseTextStyle
        {
            get { return (Style)GetValue(SaveDatabaseTextStyleProperty); }
            set { SetValue(SaveDatabaseTextStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style SaveInstrumentTextStyle
        {
            get { return (Style)GetValue(SaveInstrumentTextStyleProperty); }
            set { SetValue(SaveInstrumentTextStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style ProgressControlStyle
        {
            get { return (Style)GetValue(ProgressControlStyleProperty); }
            set { SetValue(ProgressControlStyleProperty, value); }
        }

        /// <summary>
        /// This property allows the XAML to set the Style for all objects within the dialog.
        /// </summary>
        public Style ProgressBarTextStyle
        {
            get { return (Style)GetValue(ProgressBarTextStyleProperty); }
            set { SetValue(ProgressBarTextStyleProperty, value); }
        }

        /// <summary>
        /// A dependency property for holding the ControlTemplate for the progress indicator.
        /// </summary>
        public ControlTemplate ProgressTemplate
        {
            get
            {
                // The cast cannot fail for a value stored through the property, because
                // registration limits the stored type to ControlTemplate. If nothing has been set,
                // the cast returns null.
                return (ControlTemplate) this.GetValue(ProgressTemplateProperty);
            }
            set
            {
                this.SetValue(ProgressTemplateProperty, value);
            }
        }

        /// <summary>
        /// A dependency property for holding the ControlTemplate for the check indicator.
        /// </summary>
        public ControlTemplate CheckTemplate
        {
            get
            {
                return (ControlTemplate)this.GetValue(CheckTemplateProperty);
            }
            set
            {
                this.SetValue(CheckTemplateProperty, value);
            }
        }

        /// <summary>
        /// A dependency property for holding the ControlTemplate for the question indicator.
        /// </summary>
        public ControlTemplate QuestionTemplate
        {
            get
            {
                return (ControlTemplate)this.GetValue(QuestionTemplateProperty);
            }
            set
            {
                this.SetValue(QuestionTemplateProperty, value);
            }
        }

        /// <summary>
        /// A dependency property for holding the ControlTemplate for the error indicator.
        /// </summary>
        public ControlTemplate ErrorTemplate
        {
            get
            {
                return (ControlTemplate)this.GetValue(ErrorTemplateProperty);
            }
            set
            {
                this.SetValue(ErrorTemplateProperty, value);
            }
        }

        /// <summary>
        /// A dependency property for holding the ControlTemplate for the not ready indicator.
        /// </summary>
        public ControlTemplate NotReadyTemplate
        {
            get
            {
                return (ControlTemplate)this.GetValue(NotReadyTemplateProperty);
            }
            set
            {
                this.SetValue(NotReadyTemplateProperty, value);
            }
        }

        /// <summary>
        /// A dependency property for holding the ControlTemplate for the joining line indicator.
        /// </summary>
        public ControlTemplate LineTemplate
        {
            get
            {
                return (ControlTemplate)this.GetValue(LineTemplateProperty);
            }
            set
            {
                this.SetValue(LineTemplateProperty, value);
            }
        }

        /// <summary>
        /// A dependency property for holding the DataTemplate for selecting the right control template.
        /// </summary>
        public DataTemplate SaveStateTemplate
        {
            get
            {
                // The returned template is null unless a style or setter has supplied one. A
                // ContentPresenter given a null ContentTemplate falls back to WPF's default
                // content display.
                return (DataTemplate)this.GetValue(SaveStateTemplateProperty);
            }
            set
            {
                this.SetValue(SaveStateTemplateProperty, value);
            }
        }

        /// <summary>
        /// A dependency property for holding the DataTemplate for the title.
        /// </summary>
        public DataTemplate TitleInitialTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(TitleInitialTemplateProperty);
            }
            set
            {
                this.SetValue(TitleInitialTemplateProperty, value);
            }
        }

        /// <summary>
        /// A dependency property for holding the DataTemplate for the title.
        /// </summary>
        public DataTemplate TitleCompleteTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(TitleCompleteTemplateProperty);
            }
            set
            {
                this.SetValue(TitleCompleteTemplateProperty, value);
            }
        }

        /// <summary>
        /// A dependency property for holding the DataTemplate for the title.
        /// </summary>
        public DataTemplate TitleTemplate
        {
            // TitleTemplate sits beside TitleInitialTemplate and TitleCompleteTemplate. This class
            // never switches between them, so the switching has to happen in the control template
            // or its triggers.
            get
            {
                return (DataTemplate)this.GetValue(TitleTemplateProperty);
            }
            set
            {
                this.SetValue(TitleTemplateProperty, value);
            }
        }

        /// <summary>
        /// A dependency property for holding the DataTemplate for the instrument.
        /// </summary>
        public DataTemplate InstrumentTextTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(InstrumentTextTemplateProperty);
            }
            set
            {
                this.SetValue(InstrumentTextTemplateProperty, value);
            }
        }

        /// <summary>
        /// A dependency property for holding the DataTemplate for the save type.
        /// </summary>
        public DataTemplate SaveTypeTemplate
        {
            get
            {
                return (DataTemplate)this.GetValue(SaveTypeTemplateProperty);
            }
            set
            {
                this.SetValue(SaveTypeTemplateProperty, value);
            }
        }

        #endregion Properties
    }
}
