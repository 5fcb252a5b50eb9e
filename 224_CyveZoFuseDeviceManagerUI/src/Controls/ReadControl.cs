/*
 * Exposes the styles and templates of a read view as dependency properties, again with no logic.
 * Each property forwards to GetValue or SetValue, values start as null, and changes run no
 * callback. The properties cover a product image and a not-found image, lines drawn on a canvas,
 * check and warning icons made of ellipses and paths, back and continue buttons, a nested progress
 * style, and DataTemplates for instrument, connection state, side, more information and extra
 * information. The static constructor sets the default style key so WPF looks up a style keyed by
 * ReadControl.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
    /// <summary>
    /// Several property names match FactoryResetControl, such as the check and warning groups and
    /// WindowContentsBorderStyle. The only shared base is Control, so each registration is separate
    /// and values must be set for each control type.
    /// </summary>
    public class ReadControl : Control
    {
        /// <summary>
        /// The control has no flag or value saying whether a product was found, so the choice
        /// between this template and the product image is not made in this class.
        /// </summary>
        public ControlTemplate ProductNotFoundImageTemplate
        {
            get { return (ControlTemplate)GetValue(ProductNotFoundImageTemplateProperty); }
            set { SetValue(ProductNotFoundImageTemplateProperty, value); }
        }

        public static readonly DependencyProperty ProductNotFoundImageTemplateProperty =
            DependencyProperty.Register("ProductNotFoundImageTemplate", typeof(ControlTemplate), typeof(ReadControl));

        /// <summary>
        /// LineTemplate shapes a line, and LineCanvasStyle styles the Canvas that hosts it. Canvas
        /// positions children by attached Left and Top values, which these properties do not set.
        /// </summary>
        public ControlTemplate LineTemplate
        {
            get { return (ControlTemplate)GetValue(LineTemplateProperty); }
            set { SetValue(LineTemplateProperty, value); }
        }

        public static readonly DependencyProperty LineTemplateProperty =
            DependencyProperty.Register("LineTemplate", typeof(ControlTemplate), typeof(ReadControl));

        public Style LineCanvasStyle
        {
            get { return (Style)GetValue(LineCanvasStyleProperty); }
            set { SetValue(LineCanvasStyleProperty, value); }
        }

        public static readonly DependencyProperty LineCanvasStyleProperty =
            DependencyProperty.Register("LineCanvasStyle", typeof(Style), typeof(ReadControl));

        public ControlTemplate CheckTemplate
        {
            get { return (ControlTemplate)GetValue(CheckTemplateProperty); }
            set { SetValue(CheckTemplateProperty, value); }
        }

        public static readonly DependencyProperty CheckTemplateProperty =
            DependencyProperty.Register("CheckTemplate", typeof(ControlTemplate), typeof(ReadControl));

        public Style CheckOuterEllipseStyle
        {
            get { return (Style)GetValue(CheckOuterEllipseStyleProperty); }
            set { SetValue(CheckOuterEllipseStyleProperty, value); }
        }

        public static readonly DependencyProperty CheckOuterEllipseStyleProperty =
            DependencyProperty.Register("CheckOuterEllipseStyle", typeof(Style), typeof(ReadControl));

        public Style CheckInnerEllipseStyle
        {
            get { return (Style)GetValue(CheckInnerEllipseStyleProperty); }
            set { SetValue(CheckInnerEllipseStyleProperty, value); }
        }

        public static readonly DependencyProperty CheckInnerEllipseStyleProperty =
            DependencyProperty.Register("CheckInnerEllipseStyle", typeof(Style), typeof(ReadControl));

        public Style CheckPathStyle
        {
            get { return (Style)GetValue(CheckPathStyleProperty); }
            set { SetValue(CheckPathStyleProperty, value); }
        }

        public static readonly DependencyProperty CheckPathStyleProperty =
            DependencyProperty.Register("CheckPathStyle", typeof(Style), typeof(ReadControl));

        public Style CheckStyle
        {
            get { return (Style)GetValue(CheckStyleProperty); }
            set { SetValue(CheckStyleProperty, value); }
        }

        public static readonly DependencyProperty CheckStyleProperty =
            DependencyProperty.Register("CheckStyle", typeof(Style), typeof(ReadControl));

        /// <summary>
        /// The warning group mirrors FactoryResetControl's: a ControlTemplate plus outer, inner and
        /// whole-path styles and a whole-icon style, each null until assigned.
        /// </summary>
        public ControlTemplate WarningTemplate
        {
            get { return (ControlTemplate)GetValue(WarningTemplateProperty); }
            set { SetValue(WarningTemplateProperty, value); }
        }

        public static readonly DependencyProperty WarningTemplateProperty =
            DependencyProperty.Register("WarningTemplate", typeof(ControlTemplate), typeof(ReadControl));


        public Style WarningOuterPathStyle
        {
            get { return (Style)GetValue(WarningOuterPathStyleProperty); }
            set { SetValue(WarningOuterPathStyleProperty, value); }
        }

        public static readonly DependencyProperty WarningOuterPathStyleProperty =
            DependencyProperty.Register("WarningOuterPathStyle", typeof(Style), typeof(ReadControl));

        public Style WarningInnerPathStyle
        {
            get { return (Style)GetValue(WarningInnerPathStyleProperty); }
            set { SetValue(WarningInnerPathStyleProperty, value); }
        }

        public static readonly DependencyProperty WarningInnerPathStyleProperty =
            DependencyProperty.Register("WarningInnerPathStyle", typeof(Style), typeof(ReadControl));

        public Style WarningPathStyle
        {
            get { return (Style)GetValue(WarningPathStyleProperty); }
            set { SetValue(WarningPathStyleProperty, value); }
        }

        public static readonly DependencyProperty WarningPathStyleProperty =
            DependencyProperty.Register("WarningPathStyle", typeof(Style), typeof(ReadControl));

        public Style WarningStyle
        {
            get { return (Style)GetValue(WarningStyleProperty); }
            set { SetValue(WarningStyleProperty, value); }
        }

        public static readonly DependencyProperty WarningStyleProperty =
            DependencyProperty.Register("WarningStyle", typeof(Style), typeof(ReadControl));

        public Style WindowContentsBorderStyle
        {
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        public static readonly DependencyProperty WindowContentsBorderStyleProperty =
            DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(ReadControl));

        /// <summary>
        /// This class declares no command or event for the back and continue buttons, so this
        /// property and ContinueButtonStyle affect only appearance.
        /// </summary>
        public Style BackButtonStyle
        {
            get { return (Style)GetValue(BackButtonStyleProperty); }
            set { SetValue(BackButtonStyleProperty, value); }
        }

        public static readonly DependencyProperty BackButtonStyleProperty =
            DependencyProperty.Register("BackButtonStyle", typeof(Style), typeof(ReadControl));

        public Style ContinueButtonStyle
        {
            get { return (Style)GetValue(ContinueButtonStyleProperty); }
            set { SetValue(ContinueButtonStyleProperty, value); }
        }

        public static readonly DependencyProperty ContinueButtonStyleProperty =
            DependencyProperty.Register("ContinueButtonStyle", typeof(Style), typeof(ReadControl));

        /// <summary>
        /// Typed as plain Style, so nothing checks its TargetType against the element it styles
        /// until WPF applies it, and a mismatched TargetType throws at that point.
        /// </summary>
        public Style ProgressControlStyle
        {
            get { return (Style)GetValue(ProgressControlStyleProperty); }
            set { SetValue(ProgressControlStyleProperty, value); }
        }

        public static readonly DependencyProperty ProgressControlStyleProperty =
            DependencyProperty.Register("ProgressControlStyle", typeof(Style), typeof(ReadControl));

        /// <summary>
        /// This DataTemplate and the four after it each render content given to a presenter; the
        /// control supplies no content objects of its own.
        /// </summary>
        public DataTemplate InstrumentTemplate
        {
            get { return (DataTemplate)GetValue(InstrumentTemplateProperty); }
            set { SetValue(InstrumentTemplateProperty, value); }
        }

        public static readonly DependencyProperty InstrumentTemplateProperty =
            DependencyProperty.Register("InstrumentTemplate", typeof(DataTemplate), typeof(ReadControl));

        public DataTemplate ConnectionStateTemplate
        {
            get { return (DataTemplate)GetValue(ConnectionStateTemplateProperty); }
            set { SetValue(ConnectionStateTemplateProperty, value); }
        }

        public static readonly DependencyProperty ConnectionStateTemplateProperty =
            DependencyProperty.Register("ConnectionStateTemplate", typeof(DataTemplate), typeof(ReadControl));

        public DataTemplate SideTemplate
        {
            get { return (DataTemplate)GetValue(SideTemplateProperty); }
            set { SetValue(SideTemplateProperty, value); }
        }

        public static readonly DependencyProperty SideTemplateProperty =
            DependencyProperty.Register("SideTemplate", typeof(DataTemplate), typeof(ReadControl));

        public DataTemplate MoreInformationTemplate
        {
            get { return (DataTemplate)GetValue(MoreInformationTemplateProperty); }
            set { SetValue(MoreInformationTemplateProperty, value); }
        }

        public static readonly DependencyProperty MoreInformationTemplateProperty =
            DependencyProperty.Register("MoreInformationTemplate", typeof(DataTemplate), typeof(ReadControl));

        public DataTemplate ExtraInformationTemplate
        {
            get { return (DataTemplate)GetValue(ExtraInformationTemplateProperty); }
            set { SetValue(ExtraInformationTemplateProperty, value); }
        }

        public static readonly DependencyProperty ExtraInformationTemplateProperty =
            DependencyProperty.Register("ExtraInformationTemplate", typeof(DataTemplate), typeof(ReadControl));

        /// <summary>
        /// Border style around the product image, kept apart from ProductNameImageTextStyle so the
        /// frame and the name text can change independently.
        /// </summary>
        public Style ProductImageBorderStyle
        {
            get { return (Style)GetValue(ProductImageBorderStyleProperty); }
            set { SetValue(ProductImageBorderStyleProperty, value); }
        }

        public static readonly DependencyProperty ProductImageBorderStyleProperty =
            DependencyProperty.Register("ProductImageBorderStyle", typeof(Style), typeof(ReadControl));

        public Style ProductNameImageTextStyle
        {
            get { return (Style)GetValue(ProductNameImageTextStyleProperty); }
            set { SetValue(ProductNameImageTextStyleProperty, value); }
        }

        public static readonly DependencyProperty ProductNameImageTextStyleProperty =
            DependencyProperty.Register("ProductNameImageTextStyle", typeof(Style), typeof(ReadControl));

        /// <summary>
        /// InstrumentTextStyle and InformationTextStyle are separate text styles, each null until a
        /// style or code assigns it.
        /// </summary>
        public Style InstrumentTextStyle
        {
            get { return (Style)GetValue(InstrumentTextStyleProperty); }
            set { SetValue(InstrumentTextStyleProperty, value); }
        }

        public static readonly DependencyProperty InstrumentTextStyleProperty =
            DependencyProperty.Register("InstrumentTextStyle", typeof(Style), typeof(ReadControl));

        public Style InformationTextStyle
        {
            get { return (Style)GetValue(InformationTextStyleProperty); }
            set { SetValue(InformationTextStyleProperty, value); }
        }

        public static readonly DependencyProperty InformationTextStyleProperty =
            DependencyProperty.Register("InformationTextStyle", typeof(Style), typeof(ReadControl));


        /// <summary>
        /// Runs after all static DependencyProperty fields are initialized. Without the override, a
        /// style keyed to ReadControl would not be applied by default.
        /// </summary>
        static ReadControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ReadControl),
                new FrameworkPropertyMetadata(typeof(ReadControl)));
        }
    }
}
