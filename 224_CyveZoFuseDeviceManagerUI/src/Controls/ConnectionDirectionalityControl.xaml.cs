/*
 * Defines a WPF control with no logic of its own: its code only declares twenty-seven dependency
 * properties (18 of type Style, 5 ControlTemplate and 4 DataTemplate) that a template can read to
 * style and build its parts. The static constructor registers every property with this class as
 * owner. It then points the default style key at the class itself, so WPF looks for a style keyed
 * by this type to supply the template. The CLR properties only forward to GetValue and SetValue,
 * so all values live in the dependency property system, and the static fields must be assigned
 * before any wrapper runs.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    /// <summary>
    /// Derives from Control with no template set in code, and Control's own default template is
    /// null. The control therefore draws nothing unless a style or template is found through the
    /// default style key, or is supplied by the consumer.
    /// </summary>
    public class ConnectionDirectionalityControl : Control
    {
        /// <summary>
        /// Like every wrapper here, this only forwards to GetValue/SetValue. XAML and bindings set
        /// the dependency property directly and skip this setter, so checks or side effects added
        /// to a setter would not run for them.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }
        public Style AnimationBorderStyle
        {
            get { return (Style)GetValue(AnimationBorderStyleProperty); }
            set { SetValue(AnimationBorderStyleProperty, value); }
        }
        public Style DoNotAskCheckBoxStyle
        {
            get { return (Style)GetValue(DoNotAskCheckBoxStyleProperty); }
            set { SetValue(DoNotAskCheckBoxStyleProperty, value); }
        }
        /// <summary>
        /// YesRadioButtonStyle and NoRadioButtonStyle are two separate properties that nothing in
        /// this class links, so each can be set, bound or left null on its own.
        /// </summary>
        public Style YesRadioButtonStyle
        {
            get { return (Style)GetValue(YesRadioButtonStyleProperty); }
            set { SetValue(YesRadioButtonStyleProperty, value); }
        }
        public Style NoRadioButtonStyle
        {
            get { return (Style)GetValue(NoRadioButtonStyleProperty); }
            set { SetValue(NoRadioButtonStyleProperty, value); }
        }
        public Style SelectEnvironmentTextStyle
        {
            get { return (Style)GetValue(SelectEnvironmentTextStyleProperty); }
            set { SetValue(SelectEnvironmentTextStyleProperty, value); }
        }
        public Style LineCanvasStyle
        {
            get { return (Style)GetValue(LineCanvasStyleProperty); }
            set { SetValue(LineCanvasStyleProperty, value); }
        }
        /// <summary>
        /// QuestionOuterEllipseStyle, QuestionInnerEllipseStyle, QuestionPathStyle and
        /// QuestionStyle are four independent values. The class never combines them, so how those
        /// parts are layered is decided by whichever template reads them.
        /// </summary>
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
        public Style BackButtonStyle
        {
            get { return (Style)GetValue(BackButtonStyleProperty); }
            set { SetValue(BackButtonStyleProperty, value); }
        }
        public Style ContinueButtonStyle
        {
            get { return (Style)GetValue(ContinueButtonStyleProperty); }
            set { SetValue(ContinueButtonStyleProperty, value); }
        }
        public Style BassResetWarningTextStyle
        {
            get { return (Style)GetValue(BassResetWarningTextStyleProperty); }
            set { SetValue(BassResetWarningTextStyleProperty, value); }
        }
        /// <summary>
        /// The four Warning styles follow the same pattern as the Question group: independent
        /// values with no relation enforced in code, left for the template to apply to its own
        /// elements.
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
        /// Registered with ControlTemplate as its property type, so SetValue rejects a value of
        /// another type, such as a DataTemplate or Style, with an ArgumentException instead of
        /// storing it.
        /// </summary>
        public ControlTemplate BassMonitorTemplate
        {
            get { return (ControlTemplate)GetValue(BassMonitorTemplateProperty); }
            set { SetValue(BassMonitorTemplateProperty, value); }
        }
        public ControlTemplate SyncMonitorTemplate
        {
            get { return (ControlTemplate)GetValue(SyncMonitorTemplateProperty); }
            set { SetValue(SyncMonitorTemplateProperty, value); }
        }
        public ControlTemplate LineTemplate
        {
            get { return (ControlTemplate)GetValue(LineTemplateProperty); }
            set { SetValue(LineTemplateProperty, value); }
        }
        public ControlTemplate QuestionTemplate
        {
            get { return (ControlTemplate)GetValue(QuestionTemplateProperty); }
            set { SetValue(QuestionTemplateProperty, value); }
        }
        /// <summary>
        /// The DataTemplate properties suit ContentTemplate or ItemTemplate slots, where WPF builds
        /// visuals from a data object. They cannot be given to a control's Template property, which
        /// needs a ControlTemplate.
        /// </summary>
        public DataTemplate BassSyncSelectionTemplate
        {
            get { return (DataTemplate)GetValue(BassSyncSelectionTemplateProperty); }
            set { SetValue(BassSyncSelectionTemplateProperty, value); }
        }
        public DataTemplate BassSyncTemplate
        {
            get { return (DataTemplate)GetValue(BassSyncTemplateProperty); }
            set { SetValue(BassSyncTemplateProperty, value); }
        }
        public DataTemplate BassSyncTextTemplate
        {
            get { return (DataTemplate)GetValue(BassSyncTextTemplateProperty); }
            set { SetValue(BassSyncTextTemplateProperty, value); }
        }
        public DataTemplate ExtraInformationTemplate
        {
            get { return (DataTemplate)GetValue(ExtraInformationTemplateProperty); }
            set { SetValue(ExtraInformationTemplateProperty, value); }
        }
        public ControlTemplate WarningTemplate
        {
            get { return (ControlTemplate)GetValue(WarningTemplateProperty); }
            set { SetValue(WarningTemplateProperty, value); }
        }
        /// <summary>
        /// Public static readonly identifiers through which WPF, XAML and bindings reach each
        /// property. They have no initializers, so until the static constructor runs they would be
        /// null. Each name is the wrapper's name plus "Property", a convention that XAML tooling
        /// relies on to pair the two.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty;
        public static readonly DependencyProperty AnimationBorderStyleProperty;
        public static readonly DependencyProperty DoNotAskCheckBoxStyleProperty;
        public static readonly DependencyProperty YesRadioButtonStyleProperty;
        public static readonly DependencyProperty NoRadioButtonStyleProperty;
        public static readonly DependencyProperty SelectEnvironmentTextStyleProperty;
        public static readonly DependencyProperty LineCanvasStyleProperty;
        public static readonly DependencyProperty QuestionOuterEllipseStyleProperty;
        public static readonly DependencyProperty QuestionInnerEllipseStyleProperty;
        public static readonly DependencyProperty QuestionPathStyleProperty;
        public static readonly DependencyProperty QuestionStyleProperty;
        public static readonly DependencyProperty BackButtonStyleProperty;
        public static readonly DependencyProperty ContinueButtonStyleProperty;
        public static readonly DependencyProperty BassResetWarningTextStyleProperty;
        public static readonly DependencyProperty WarningOuterPathStyleProperty;
        public static readonly DependencyProperty WarningInnerPathStyleProperty;
        public static readonly DependencyProperty WarningPathStyleProperty;
        public static readonly DependencyProperty WarningStyleProperty;
        public static readonly DependencyProperty BassMonitorTemplateProperty;
        public static readonly DependencyProperty SyncMonitorTemplateProperty;
        public static readonly DependencyProperty LineTemplateProperty;
        public static readonly DependencyProperty QuestionTemplateProperty;
        public static readonly DependencyProperty BassSyncSelectionTemplateProperty;
        public static readonly DependencyProperty BassSyncTemplateProperty;
        public static readonly DependencyProperty BassSyncTextTemplateProperty;
        public static readonly DependencyProperty ExtraInformationTemplateProperty;
        public static readonly DependencyProperty WarningTemplateProperty;
        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, so every
        /// identifier is set before a wrapper can pass it to GetValue.
        /// </summary>
        static ConnectionDirectionalityControl()
        {
            // Register is called without metadata, so the default value is null and there is no
            // change callback or coercion; a template that reads an unset property gets null.
            // Registering the same name twice for the same owner type throws, so each name appears
            // once in this list.
            WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            AnimationBorderStyleProperty = DependencyProperty.Register("AnimationBorderStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            DoNotAskCheckBoxStyleProperty = DependencyProperty.Register("DoNotAskCheckBoxStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            YesRadioButtonStyleProperty = DependencyProperty.Register("YesRadioButtonStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            NoRadioButtonStyleProperty = DependencyProperty.Register("NoRadioButtonStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            SelectEnvironmentTextStyleProperty = DependencyProperty.Register("SelectEnvironmentTextStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            LineCanvasStyleProperty = DependencyProperty.Register("LineCanvasStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            QuestionOuterEllipseStyleProperty = DependencyProperty.Register("QuestionOuterEllipseStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            QuestionInnerEllipseStyleProperty = DependencyProperty.Register("QuestionInnerEllipseStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            QuestionPathStyleProperty = DependencyProperty.Register("QuestionPathStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            QuestionStyleProperty = DependencyProperty.Register("QuestionStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            BackButtonStyleProperty = DependencyProperty.Register("BackButtonStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            ContinueButtonStyleProperty = DependencyProperty.Register("ContinueButtonStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            BassResetWarningTextStyleProperty = DependencyProperty.Register("BassResetWarningTextStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            WarningOuterPathStyleProperty = DependencyProperty.Register("WarningOuterPathStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            WarningInnerPathStyleProperty = DependencyProperty.Register("WarningInnerPathStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            WarningPathStyleProperty = DependencyProperty.Register("WarningPathStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            WarningStyleProperty = DependencyProperty.Register("WarningStyle", typeof(Style), typeof(ConnectionDirectionalityControl));
            // The property type given here is what SetValue checks assigned values against.
            // Changing it to Style, for example, would make existing ControlTemplate assignments
            // fail.
            BassMonitorTemplateProperty = DependencyProperty.Register("BassMonitorTemplate", typeof(ControlTemplate), typeof(ConnectionDirectionalityControl));
            SyncMonitorTemplateProperty = DependencyProperty.Register("SyncMonitorTemplate", typeof(ControlTemplate), typeof(ConnectionDirectionalityControl));
            LineTemplateProperty = DependencyProperty.Register("LineTemplate", typeof(ControlTemplate), typeof(ConnectionDirectionalityControl));
            QuestionTemplateProperty = DependencyProperty.Register("QuestionTemplate", typeof(ControlTemplate), typeof(ConnectionDirectionalityControl));
            // Same registration pattern for the four DataTemplate properties, each with a null
            // default.
            BassSyncSelectionTemplateProperty = DependencyProperty.Register("BassSyncSelectionTemplate", typeof(DataTemplate), typeof(ConnectionDirectionalityControl));
            BassSyncTemplateProperty = DependencyProperty.Register("BassSyncTemplate", typeof(DataTemplate), typeof(ConnectionDirectionalityControl));
            BassSyncTextTemplateProperty = DependencyProperty.Register("BassSyncTextTemplate", typeof(DataTemplate), typeof(ConnectionDirectionalityControl));
            ExtraInformationTemplateProperty = DependencyProperty.Register("ExtraInformationTemplate", typeof(DataTemplate), typeof(ConnectionDirectionalityControl));
            WarningTemplateProperty = DependencyProperty.Register("WarningTemplate", typeof(ControlTemplate), typeof(ConnectionDirectionalityControl));
            // Overriding DefaultStyleKey's metadata for this type makes WPF look up a style keyed
            // by typeof(ConnectionDirectionalityControl) instead of inheriting Control's key. A
            // Style in theme resources whose TargetType is this control and that has no x:Key is
            // found through this key. This must run in the static constructor so the key is in
            // place before any instance resolves its default style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionDirectionalityControl), new FrameworkPropertyMetadata(typeof(ConnectionDirectionalityControl)));
        }
    }
}
