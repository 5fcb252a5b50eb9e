/*
 * Declares a WPF control with no behaviour of its own. It exposes thirteen Style-typed dependency
 * properties so that a theme or a consumer can hand a separate style to each part of its template.
 * The parts fall into navigation button, information text, test programs, progress, check and
 * error groups. The static constructor registers every property and redirects the default style
 * key, and the CLR properties only cast and forward to GetValue and SetValue. The class holds no
 * logic beyond storing these values for the template to bind to.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.TestDevice.Controls
{
    public class DeviceCommunicationControl : Control
    {
        /// <summary>
        /// Runs once before the type is first used, so every DependencyProperty field below is
        /// filled before any instance reads or writes it. The fields are assigned here rather than
        /// where they are declared, so each new slot needs both a field and a registration line. No
        /// metadata is passed, so an unset property reads back as null and a change runs no
        /// callback.
        /// </summary>
        static DeviceCommunicationControl()
        {
            // Each name string must match its CLR wrapper exactly, because XAML setters and
            // bindings resolve the property by that name. Registering the same name twice on this
            // owner type would make this static constructor fail.
            NavigationButtonStyleProperty = DependencyProperty.Register("NavigationButtonStyle", typeof(Style), typeof(DeviceCommunicationControl));
            InformationTextStyleProperty = DependencyProperty.Register("InformationTextStyle", typeof(Style), typeof(DeviceCommunicationControl));
            TestProgramsStyleProperty = DependencyProperty.Register("TestProgramsStyle", typeof(Style), typeof(DeviceCommunicationControl));
            ProgressPathStyleProperty = DependencyProperty.Register("ProgressPathStyle", typeof(Style), typeof(DeviceCommunicationControl));
            ProgressStyleProperty = DependencyProperty.Register("ProgressStyle", typeof(Style), typeof(DeviceCommunicationControl));
            CheckOuterEllipseStyleProperty = DependencyProperty.Register("CheckOuterEllipseStyle", typeof(Style), typeof(DeviceCommunicationControl));
            CheckInnerEllipseStyleProperty = DependencyProperty.Register("CheckInnerEllipseStyle", typeof(Style), typeof(DeviceCommunicationControl));
            CheckPathStyleProperty = DependencyProperty.Register("CheckPathStyle", typeof(Style), typeof(DeviceCommunicationControl));
            CheckStyleProperty = DependencyProperty.Register("CheckStyle", typeof(Style), typeof(DeviceCommunicationControl));
            ErrorOuterEllipseStyleProperty = DependencyProperty.Register("ErrorOuterEllipseStyle", typeof(Style), typeof(DeviceCommunicationControl));
            ErrorInnerEllipseStyleProperty = DependencyProperty.Register("ErrorInnerEllipseStyle", typeof(Style), typeof(DeviceCommunicationControl));
            ErrorPathStyleProperty = DependencyProperty.Register("ErrorPathStyle", typeof(Style), typeof(DeviceCommunicationControl));
            ErrorStyleProperty = DependencyProperty.Register("ErrorStyle", typeof(Style), typeof(DeviceCommunicationControl));

            // Points the default style lookup at this type instead of at Control, so WPF applies
            // the style keyed by typeof(DeviceCommunicationControl). Without it the control would
            // pick up the base Control style rather than its own template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DeviceCommunicationControl), new FrameworkPropertyMetadata(typeof(DeviceCommunicationControl)));
        }

        #region Dependency Properties

        /// <summary>
        /// Identifiers for the style slots. Templates and style setters refer to these, not to the
        /// wrapper properties below.
        /// </summary>
        public static readonly DependencyProperty NavigationButtonStyleProperty;
        public static readonly DependencyProperty InformationTextStyleProperty;
        public static readonly DependencyProperty TestProgramsStyleProperty;
        public static readonly DependencyProperty ProgressPathStyleProperty;
        public static readonly DependencyProperty ProgressStyleProperty;
        public static readonly DependencyProperty CheckOuterEllipseStyleProperty;
        public static readonly DependencyProperty CheckInnerEllipseStyleProperty;
        public static readonly DependencyProperty CheckPathStyleProperty;
        public static readonly DependencyProperty CheckStyleProperty;
        public static readonly DependencyProperty ErrorOuterEllipseStyleProperty;
        public static readonly DependencyProperty ErrorInnerEllipseStyleProperty;
        public static readonly DependencyProperty ErrorPathStyleProperty;
        public static readonly DependencyProperty ErrorStyleProperty;

        #endregion

        /// <summary>
        /// Like every wrapper here, this only casts and forwards. XAML and bindings set the value
        /// through the identifier and bypass this setter, so logic added here would not run for
        /// them.
        /// </summary>
        public Style NavigationButtonStyle
        {
            get { return (Style)GetValue(NavigationButtonStyleProperty); }
            set { SetValue(NavigationButtonStyleProperty, value); }
        }

        public Style InformationTextStyle
        {
            get { return (Style)GetValue(InformationTextStyleProperty); }
            set { SetValue(InformationTextStyleProperty, value); }
        }

        public Style TestProgramsStyle
        {
            get { return (Style)GetValue(TestProgramsStyleProperty); }
            set { SetValue(TestProgramsStyleProperty, value); }
        }

        /// <summary>
        /// ProgressPathStyle and ProgressStyle form one pair of slots. The template decides which
        /// element each one targets.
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
        /// The four Check slots mirror the four Error slots name for name. When adding or removing
        /// a slot in either group, update the registration, the field and the wrapper together.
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
    }
}
