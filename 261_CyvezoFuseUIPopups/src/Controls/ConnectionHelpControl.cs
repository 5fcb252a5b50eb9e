/*
 * A lookless WPF control that only carries styling hooks: Style, ControlTemplate and DataTemplate
 * dependency properties that a theme or an enclosing template sets, and that the control's own
 * template reads to dress its parts. The static constructor points the default style key at this
 * type, so WPF resolves the control's look from a style keyed by ConnectionHelpControl. Each CLR
 * accessor reads or writes its dependency property through GetValue and SetValue, so values can
 * come from styles, bindings, resources or direct assignment by the usual WPF precedence. No logic
 * or state lives here beyond those property values.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyvezo.Fuse.UI.Popups.Controls
{
    public class ConnectionHelpControl : Control
    {
        #region Style DependencyProperties

        /// <summary>
        /// Every property in this region is registered without metadata, so its default is null and
        /// no change callback runs. A template that binds to one must tolerate a null Style, which
        /// leaves that part with its implicit or default styling. The string passed to Register is
        /// the name that XAML, bindings and TemplateBinding use. Registering the same name twice
        /// for this owner type throws when the class is first initialised.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty =
            DependencyProperty.Register("WindowContentsBorderStyle", typeof (Style), typeof (ConnectionHelpControl));

        /// <summary>
        /// The field is named for connection help text but registers the property as
        /// NumberingTextStyle. Templates and setters must refer to NumberingTextStyle, and the
        /// accessor of that name below wraps this field.
        /// </summary>
        public static readonly DependencyProperty ConnectionHelpTextStyleProperty =
           DependencyProperty.Register("NumberingTextStyle", typeof (Style), typeof (ConnectionHelpControl));

        public static readonly DependencyProperty ConnectionHelpComboBoxStyleProperty =
            DependencyProperty.Register("ConnectionHelpComboBoxStyle", typeof (Style), typeof (ConnectionHelpControl));

        public static readonly DependencyProperty ConnectionInstructionsStyleProperty =
            DependencyProperty.Register("ConnectionInstructionsStyle", typeof (Style), typeof (ConnectionHelpControl));

        public static readonly DependencyProperty LineCanvasStyleProperty =
           DependencyProperty.Register("LineCanvasStyle", typeof (Style), typeof (ConnectionHelpControl));

        public static readonly DependencyProperty CancelButtonStyleProperty =
            DependencyProperty.Register("CancelButtonStyle", typeof (Style), typeof (ConnectionHelpControl));

        public static readonly DependencyProperty ConnectButtonStyleProperty =
            DependencyProperty.Register("ConnectButtonStyle", typeof (Style), typeof (ConnectionHelpControl));

        public static readonly DependencyProperty AnimationThumbnailBorderStyleProperty =
            DependencyProperty.Register("AnimationThumbnailBorderStyle", typeof (Style), typeof (ConnectionHelpControl));

        public static readonly DependencyProperty ListViewStyleProperty =
            DependencyProperty.Register("ListViewStyle", typeof (Style), typeof (ConnectionHelpControl));

        public static readonly DependencyProperty ListViewItemStyleProperty =
            DependencyProperty.Register("ListViewItemStyle", typeof (Style), typeof (ConnectionHelpControl));

        /// <summary>
        /// AnimationTemplate and LineTemplate hold ControlTemplate values rather than Style, so
        /// SetValue rejects a Style supplied here with an exception.
        /// </summary>
        public static readonly DependencyProperty AnimationTemplateProperty =
            DependencyProperty.Register("AnimationTemplate", typeof (ControlTemplate), typeof (ConnectionHelpControl));

        public static readonly DependencyProperty LineTemplateProperty =
            DependencyProperty.Register("LineTemplate", typeof (ControlTemplate), typeof (ConnectionHelpControl));

        public static readonly DependencyProperty CloseButtonStyleProperty =
            DependencyProperty.Register("CloseButtonStyle", typeof(Style), typeof(ConnectionHelpControl));

        public static readonly DependencyProperty FromBorderStyleProperty =
           DependencyProperty.Register("FromBorderStyle", typeof(Style), typeof(ConnectionHelpControl));

        public static readonly DependencyProperty ToBorderStyleProperty =
            DependencyProperty.Register("ToBorderStyle", typeof(Style), typeof(ConnectionHelpControl));

        public static readonly DependencyProperty BothButtonStyleProperty =
            DependencyProperty.Register("BothButtonStyle", typeof(Style), typeof(ConnectionHelpControl));

        public static readonly DependencyProperty RightButtonStyleProperty =
            DependencyProperty.Register("RightButtonStyle", typeof(Style), typeof(ConnectionHelpControl));

        public static readonly DependencyProperty LeftButtonStyleProperty =
           DependencyProperty.Register("LeftButtonStyle", typeof(Style), typeof(ConnectionHelpControl));
        /// <summary>
        /// The check box, radio button and button styles from here on each have their own key, so a
        /// theme can restyle each of them independently. Nothing in this class checks that a
        /// Style's TargetType fits the element it ends up on.
        /// </summary>
        public static readonly DependencyProperty GainsCheckBoxStyleProperty =
            DependencyProperty.Register("GainsCheckBoxStyle", typeof(Style), typeof(ConnectionHelpControl));

        public static readonly DependencyProperty MPOCheckBoxStyleProperty =
            DependencyProperty.Register("MPOCheckBoxStyle", typeof(Style), typeof(ConnectionHelpControl));

        public static readonly DependencyProperty FrequencyLoweringCheckBoxStyleProperty =
           DependencyProperty.Register("FrequencyLoweringCheckBoxStyle", typeof(Style), typeof(ConnectionHelpControl));
        public static readonly DependencyProperty CompressionLimitModeCheckBoxStyleProperty =
           DependencyProperty.Register("CompressionLimitModeCheckBoxStyle", typeof(Style), typeof(ConnectionHelpControl));

        public static readonly DependencyProperty CompressionModeCheckBoxStyleProperty =
           DependencyProperty.Register("CompressionModeCheckBoxStyle", typeof(Style), typeof(ConnectionHelpControl));
        public static readonly DependencyProperty FromRadioButtonStyleProperty =
           DependencyProperty.Register("FromRadioButtonStyle", typeof(Style), typeof(ConnectionHelpControl));
        public static readonly DependencyProperty ToCheckBoxStyleProperty =
           DependencyProperty.Register("ToCheckBoxStyle", typeof(Style), typeof(ConnectionHelpControl));

        /// <summary>
        /// FromTemplate and ToTemplate are DataTemplates, which describe how a data item is shown
        /// rather than how a control is built. That makes them fit ContentTemplate or ItemTemplate
        /// slots, not Template.
        /// </summary>
        public static readonly DependencyProperty FromTemplateProperty =
          DependencyProperty.Register("FromTemplate", typeof(DataTemplate), typeof(ConnectionHelpControl));
        public static readonly DependencyProperty ToTemplateProperty =
           DependencyProperty.Register("ToTemplate", typeof(DataTemplate), typeof(ConnectionHelpControl));
        #endregion

        #region CLR Accessors

        /// <summary>
        /// The XAML loader and bindings can set a registered dependency property through SetValue
        /// directly, without calling this setter. Any validation or side effect added to an
        /// accessor would therefore be skipped, so such logic belongs in property metadata.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        /// <summary>
        /// The CLR name differs from the field it wraps but matches the registered name. That match
        /// is what keeps XAML setters for NumberingTextStyle and this accessor on the same value.
        /// </summary>
        public Style NumberingTextStyle
        {
            get { return (Style)GetValue(ConnectionHelpTextStyleProperty); }
            set { SetValue(ConnectionHelpTextStyleProperty, value); }
        }
        public Style ConnectionHelpComboBoxStyle
        {
            get { return (Style)GetValue(ConnectionHelpComboBoxStyleProperty); }
            set { SetValue(ConnectionHelpComboBoxStyleProperty, value); }
        }

        public Style ConnectionInstructionsStyle
        {
            get { return (Style)GetValue(ConnectionInstructionsStyleProperty); }
            set { SetValue(ConnectionInstructionsStyleProperty, value); }
        }
        public Style LineCanvasStyle
        {
            get { return (Style)GetValue(LineCanvasStyleProperty); }
            set { SetValue(LineCanvasStyleProperty, value); }
        }
        public Style CancelButtonStyle
        {
            get { return (Style)GetValue(CancelButtonStyleProperty); }
            set { SetValue(CancelButtonStyleProperty, value); }
        }
        public Style ConnectButtonStyle
        {
            get { return (Style) GetValue(ConnectButtonStyleProperty); }
            set { SetValue(ConnectButtonStyleProperty, value); }
        }

        public Style AnimationThumbnailBorderStyle
        {
            get { return (Style)GetValue(AnimationThumbnailBorderStyleProperty); }
            set { SetValue(AnimationThumbnailBorderStyleProperty, value); }
        }

        public Style ListViewStyle
        {
            get { return (Style)GetValue(ListViewStyleProperty); }
            set { SetValue(ListViewStyleProperty, value); }
        }

        public Style ListViewItemStyle
        {
            get { return (Style)GetValue(ListViewItemStyleProperty); }
            set { SetValue(ListViewItemStyleProperty, value); }
        }

        /// <summary>
        /// The cast relies on the stored value being a ControlTemplate or null, which holds because
        /// the property type declared at registration makes SetValue reject anything else.
        /// </summary>
        public ControlTemplate AnimationTemplate
        {
            get { return (ControlTemplate)GetValue(AnimationTemplateProperty); }
            set { SetValue(AnimationTemplateProperty, value); }
        }

        public ControlTemplate LineTemplate
        {
            get { return (ControlTemplate)GetValue(LineTemplateProperty); }
            set { SetValue(LineTemplateProperty, value); }
        }
        public Style CloseButtonStyle
        {
            get { return (Style)GetValue(CloseButtonStyleProperty); }
            set { SetValue(CloseButtonStyleProperty, value); }
        }
        public Style FromBorderStyle
        {
            get { return (Style)GetValue(FromBorderStyleProperty); }
            set { SetValue(FromBorderStyleProperty, value); }
        }
        public Style ToBorderStyle
        {
            get { return (Style)GetValue(ToBorderStyleProperty); }
            set { SetValue(ToBorderStyleProperty, value); }
        }
        public Style BothButtonStyle
        {
            get { return (Style)GetValue(BothButtonStyleProperty); }
            set { SetValue(BothButtonStyleProperty, value); }
        }
        public Style RightButtonStyle
        {
            get { return (Style)GetValue(RightButtonStyleProperty); }
            set { SetValue(RightButtonStyleProperty, value); }
        }
        public Style LeftButtonStyle
        {
            get { return (Style)GetValue(LeftButtonStyleProperty); }
            set { SetValue(LeftButtonStyleProperty, value); }
        }

        public Style GainsCheckBoxStyle
        {
            get { return (Style)GetValue(GainsCheckBoxStyleProperty); }
            set { SetValue(GainsCheckBoxStyleProperty, value); }
        }
        public Style MPOCheckBoxStyle
        {
            get { return (Style)GetValue(MPOCheckBoxStyleProperty); }
            set { SetValue(MPOCheckBoxStyleProperty, value); }
        }

        public Style FrequencyLoweringCheckBoxStyle
        {
            get { return (Style)GetValue(FrequencyLoweringCheckBoxStyleProperty); }
            set { SetValue(FrequencyLoweringCheckBoxStyleProperty, value); }
        }

        public Style CompressionLimitModeCheckBoxStyle
        {
            get { return (Style)GetValue(CompressionLimitModeCheckBoxStyleProperty); }
            set { SetValue(CompressionLimitModeCheckBoxStyleProperty, value); }
        }
        public Style CompressionModeCheckBoxStyle
        {
            get { return (Style)GetValue(CompressionModeCheckBoxStyleProperty); }
            set { SetValue(CompressionModeCheckBoxStyleProperty, value); }
        }
        public Style FromRadioButtonStyle
        {
            get { return (Style)GetValue(FromRadioButtonStyleProperty); }
            set { SetValue(FromRadioButtonStyleProperty, value); }
        }
        public Style ToCheckBoxStyle
        {
            get { return (Style)GetValue(ToCheckBoxStyleProperty); }
            set { SetValue(ToCheckBoxStyleProperty, value); }
        }

        /// <summary>
        /// Returns null until a style or caller sets it, since the registration gives no default.
        /// </summary>
        public DataTemplate FromTemplate
        {
            get { return (DataTemplate)GetValue(FromTemplateProperty); }
            set { SetValue(FromTemplateProperty, value); }
        }
        public DataTemplate ToTemplate
        {
            get { return (DataTemplate)GetValue(ToTemplateProperty); }
            set { SetValue(ToTemplateProperty, value); }
        }
        #endregion

        /// <summary>
        /// Runs once per AppDomain before the type is first used, so the metadata override applies
        /// to the type as a whole rather than per instance.
        /// </summary>
        static ConnectionHelpControl()
        {
            // Keying the default style on this type makes WPF look for a style whose key is
            // typeof(ConnectionHelpControl). Without it, the control would fall back to Control's
            // default style lookup and, lacking a template, render nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConnectionHelpControl),
                                                     new FrameworkPropertyMetadata(typeof(ConnectionHelpControl)));
        }
    }
}
