/*
 * Defines a WPF templated control whose public surface is only appearance settings for four cell
 * groups named All, Row, Column and Gain, the same names as the CellTypes members. Each group has
 * a border style, a text style, a background, border and text brush for each of the mouse-over,
 * read-only and selected states, and an enabled opacity. Every setting is a plain dependency
 * property registered with no metadata, callback or validation, so the class runs no logic of its
 * own. Values take effect only through the theme style and template that bind to them, which WPF
 * finds through the default style key set in the static constructor.
 */
using CyveZo.Fuse.UI.GainGrid.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CyveZo.Fuse.UI.GainGrid.Controls
{
    public class GainGridControl : Control
    {
        /// <summary>
        /// Registered with no metadata, so its default is null. An element given a null Style falls
        /// back to its own default look.
        /// </summary>
        public static readonly DependencyProperty AllBorderStyleProperty = DependencyProperty.Register(
                                            "AllBorderStyle", typeof(Style), typeof(GainGridControl));
        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue. XAML, bindings and style setters
        /// write the dependency property directly, so any check added here would be skipped.
        /// </summary>
        public Style AllBorderStyle
        {
            get { return (Style)GetValue(AllBorderStyleProperty); }
            set { SetValue(AllBorderStyleProperty, value); }
        }

        /// <summary>
        /// Default null. Whatever element a template gives this Style to must match the Style's
        /// TargetType, or WPF throws when it applies the style.
        /// </summary>
        public static readonly DependencyProperty AllTextStyleProperty = DependencyProperty.Register(
                                            "AllTextStyle", typeof(Style), typeof(GainGridControl));
        public Style AllTextStyle
        {
            get { return (Style)GetValue(AllTextStyleProperty); }
            set { SetValue(AllTextStyleProperty, value); }
        }

        /// <summary>
        /// Background brush for the All group's mouse-over state. Its default is null, and a null
        /// background paints nothing.
        /// </summary>
        public static readonly DependencyProperty AllMouseOverBorderBackgroundBrushProperty = DependencyProperty.Register(
                                            "AllMouseOverBorderBackgroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush AllMouseOverBorderBackgroundBrush
        {
            get { return (Brush)GetValue(AllMouseOverBorderBackgroundBrushProperty); }
            set { SetValue(AllMouseOverBorderBackgroundBrushProperty, value); }
        }

        /// <summary>
        /// Border brush for the mouse-over state; it forms one state trio with the background brush
        /// above and the text brush below.
        /// </summary>
        public static readonly DependencyProperty AllMouseOverBorderBrushProperty = DependencyProperty.Register(
                                            "AllMouseOverBorderBrush", typeof(Brush), typeof(GainGridControl));
        public Brush AllMouseOverBorderBrush
        {
            get { return (Brush)GetValue(AllMouseOverBorderBrushProperty); }
            set { SetValue(AllMouseOverBorderBrushProperty, value); }
        }

        /// <summary>
        /// Text foreground for the mouse-over state. Setting a value that is not a Brush throws,
        /// because the property system checks the registered type.
        /// </summary>
        public static readonly DependencyProperty AllMouseOverTextForegroundBrushProperty = DependencyProperty.Register(
                                            "AllMouseOverTextForegroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush AllMouseOverTextForegroundBrush
        {
            get { return (Brush)GetValue(AllMouseOverTextForegroundBrushProperty); }
            set { SetValue(AllMouseOverTextForegroundBrushProperty, value); }
        }

        /// <summary>
        /// First of the read-only trio. No change callback is registered, so a change at run time
        /// reaches the screen only through bindings in the template.
        /// </summary>
        public static readonly DependencyProperty AllReadOnlyBorderBackgroundBrushProperty = DependencyProperty.Register(
                                            "AllReadOnlyBorderBackgroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush AllReadOnlyBorderBackgroundBrush
        {
            get { return (Brush)GetValue(AllReadOnlyBorderBackgroundBrushProperty); }
            set { SetValue(AllReadOnlyBorderBackgroundBrushProperty, value); }
        }

        /// <summary>
        /// The registered name must stay identical to the wrapper's name, because XAML and bindings
        /// resolve the dependency property by that string.
        /// </summary>
        public static readonly DependencyProperty AllReadOnlyBorderBrushProperty = DependencyProperty.Register(
                                            "AllReadOnlyBorderBrush", typeof(Brush), typeof(GainGridControl));
        public Brush AllReadOnlyBorderBrush
        {
            get { return (Brush)GetValue(AllReadOnlyBorderBrushProperty); }
            set { SetValue(AllReadOnlyBorderBrushProperty, value); }
        }

        /// <summary>
        /// Not registered as inheritable, so nested elements see this brush only if the template
        /// binds to it explicitly.
        /// </summary>
        public static readonly DependencyProperty AllReadOnlyTextForegroundBrushProperty = DependencyProperty.Register(
                                            "AllReadOnlyTextForegroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush AllReadOnlyTextForegroundBrush
        {
            get { return (Brush)GetValue(AllReadOnlyTextForegroundBrushProperty); }
            set { SetValue(AllReadOnlyTextForegroundBrushProperty, value); }
        }

        /// <summary>
        /// Start of the selected-state trio for the All group. Like every brush here, it stays null
        /// until a style or a caller sets it.
        /// </summary>
        public static readonly DependencyProperty AllSelectedBorderBackgroundBrushProperty = DependencyProperty.Register(
                                            "AllSelectedBorderBackgroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush AllSelectedBorderBackgroundBrush
        {
            get { return (Brush)GetValue(AllSelectedBorderBackgroundBrushProperty); }
            set { SetValue(AllSelectedBorderBackgroundBrushProperty, value); }
        }

        /// <summary>
        /// Registering a second property with this same name on this owner would throw while the
        /// type initialises.
        /// </summary>
        public static readonly DependencyProperty AllSelectedBorderBrushProperty = DependencyProperty.Register(
                            "AllSelectedBorderBrush", typeof(Brush), typeof(GainGridControl));
        public Brush AllSelectedBorderBrush
        {
            get { return (Brush)GetValue(AllSelectedBorderBrushProperty); }
            set { SetValue(AllSelectedBorderBrushProperty, value); }
        }

        /// <summary>
        /// The getter's cast cannot fail, because SetValue accepts only a Brush or null for this
        /// property.
        /// </summary>
        public static readonly DependencyProperty AllSelectedTextForegroundBrushProperty = DependencyProperty.Register(
                            "AllSelectedTextForegroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush AllSelectedTextForegroundBrush
        {
            get { return (Brush)GetValue(AllSelectedTextForegroundBrushProperty); }
            set { SetValue(AllSelectedTextForegroundBrushProperty, value); }
        }

        /// <summary>
        /// Registered as double with no metadata, so it starts at 0.0, not 1.0. If a template binds
        /// an Opacity to it and nothing sets it, that element is fully transparent.
        /// </summary>
        public static readonly DependencyProperty AllEnabledOpacityProperty = DependencyProperty.Register(
                            "AllEnabledOpacity", typeof(double), typeof(GainGridControl));
        /// <summary>
        /// No validation callback exists, so any double, including NaN or a value outside 0 to 1,
        /// is stored as given.
        /// </summary>
        public double AllEnabledOpacity
        {
            get { return (double)GetValue(AllEnabledOpacityProperty); }
            set { SetValue(AllEnabledOpacityProperty, value); }
        }

        /// <summary>
        /// The Row group begins here. Its twelve properties mirror the All group name for name,
        /// with the Row prefix.
        /// </summary>
        public static readonly DependencyProperty RowBorderStyleProperty = DependencyProperty.Register(
                                            "RowBorderStyle", typeof(Style), typeof(GainGridControl));
        /// <summary>
        /// Returns null until set, because the registration supplies no default.
        /// </summary>
        public Style RowBorderStyle
        {
            get { return (Style)GetValue(RowBorderStyleProperty); }
            set { SetValue(RowBorderStyleProperty, value); }
        }

        /// <summary>
        /// Default null. Whichever element consumes it must match the Style's TargetType, as with
        /// AllTextStyle.
        /// </summary>
        public static readonly DependencyProperty RowTextStyleProperty = DependencyProperty.Register(
                                            "RowTextStyle", typeof(Style), typeof(GainGridControl));
        public Style RowTextStyle
        {
            get { return (Style)GetValue(RowTextStyleProperty); }
            set { SetValue(RowTextStyleProperty, value); }
        }

        /// <summary>
        /// Row mouse-over background. A null brush, the default, leaves the background unpainted,
        /// and in WPF an unpainted background is not hit-testable.
        /// </summary>
        public static readonly DependencyProperty RowMouseOverBorderBackgroundBrushProperty = DependencyProperty.Register(
                                            "RowMouseOverBorderBackgroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush RowMouseOverBorderBackgroundBrush
        {
            get { return (Brush)GetValue(RowMouseOverBorderBackgroundBrushProperty); }
            set { SetValue(RowMouseOverBorderBackgroundBrushProperty, value); }
        }

        /// <summary>
        /// A value set locally overrides any value the theme style supplies, following normal
        /// dependency property precedence.
        /// </summary>
        public static readonly DependencyProperty RowMouseOverBorderBrushProperty = DependencyProperty.Register(
                                            "RowMouseOverBorderBrush", typeof(Brush), typeof(GainGridControl));
        public Brush RowMouseOverBorderBrush
        {
            get { return (Brush)GetValue(RowMouseOverBorderBrushProperty); }
            set { SetValue(RowMouseOverBorderBrushProperty, value); }
        }

        /// <summary>
        /// Reading through the wrapper returns the effective value after styles are applied, not
        /// only a locally set one.
        /// </summary>
        public static readonly DependencyProperty RowMouseOverTextForegroundBrushProperty = DependencyProperty.Register(
                                            "RowMouseOverTextForegroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush RowMouseOverTextForegroundBrush
        {
            get { return (Brush)GetValue(RowMouseOverTextForegroundBrushProperty); }
            set { SetValue(RowMouseOverTextForegroundBrushProperty, value); }
        }

        /// <summary>
        /// Not flagged as affecting render or layout, so a change repaints only the elements that
        /// bind to it.
        /// </summary>
        public static readonly DependencyProperty RowReadOnlyBorderBackgroundBrushProperty = DependencyProperty.Register(
                                            "RowReadOnlyBorderBackgroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush RowReadOnlyBorderBackgroundBrush
        {
            get { return (Brush)GetValue(RowReadOnlyBorderBackgroundBrushProperty); }
            set { SetValue(RowReadOnlyBorderBackgroundBrushProperty, value); }
        }

        /// <summary>
        /// Calling ClearValue with this field drops a local value and lets the style's value show
        /// again.
        /// </summary>
        public static readonly DependencyProperty RowReadOnlyBorderBrushProperty = DependencyProperty.Register(
                                            "RowReadOnlyBorderBrush", typeof(Brush), typeof(GainGridControl));
        public Brush RowReadOnlyBorderBrush
        {
            get { return (Brush)GetValue(RowReadOnlyBorderBrushProperty); }
            set { SetValue(RowReadOnlyBorderBrushProperty, value); }
        }

        /// <summary>
        /// A frozen Brush can be shared here across many controls. An unfrozen one is tied to the
        /// thread that created it.
        /// </summary>
        public static readonly DependencyProperty RowReadOnlyTextForegroundBrushProperty = DependencyProperty.Register(
                                            "RowReadOnlyTextForegroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush RowReadOnlyTextForegroundBrush
        {
            get { return (Brush)GetValue(RowReadOnlyTextForegroundBrushProperty); }
            set { SetValue(RowReadOnlyTextForegroundBrushProperty, value); }
        }

        /// <summary>
        /// Row selected-state trio. The three brushes are independent, so setting one leaves the
        /// other two null.
        /// </summary>
        public static readonly DependencyProperty RowSelectedBorderBackgroundBrushProperty = DependencyProperty.Register(
                                            "RowSelectedBorderBackgroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush RowSelectedBorderBackgroundBrush
        {
            get { return (Brush)GetValue(RowSelectedBorderBackgroundBrushProperty); }
            set { SetValue(RowSelectedBorderBackgroundBrushProperty, value); }
        }

        public static readonly DependencyProperty RowSelectedBorderBrushProperty = DependencyProperty.Register(
                            "RowSelectedBorderBrush", typeof(Brush), typeof(GainGridControl));
        public Brush RowSelectedBorderBrush
        {
            get { return (Brush)GetValue(RowSelectedBorderBrushProperty); }
            set { SetValue(RowSelectedBorderBrushProperty, value); }
        }

        /// <summary>
        /// Read and write only on the UI thread; access to a DependencyObject from another thread
        /// throws.
        /// </summary>
        public static readonly DependencyProperty RowSelectedTextForegroundBrushProperty = DependencyProperty.Register(
                            "RowSelectedTextForegroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush RowSelectedTextForegroundBrush
        {
            get { return (Brush)GetValue(RowSelectedTextForegroundBrushProperty); }
            set { SetValue(RowSelectedTextForegroundBrushProperty, value); }
        }

        /// <summary>
        /// Row opacity, also 0.0 by default. For example, a style setter of 0.5 makes the getter
        /// return 0.5, and clearing the setter returns it to 0.0.
        /// </summary>
        public static readonly DependencyProperty RowEnabledOpacityProperty = DependencyProperty.Register(
                            "RowEnabledOpacity", typeof(double), typeof(GainGridControl));
        /// <summary>
        /// The unboxing cast is safe because the unset default is a boxed 0.0, never null.
        /// </summary>
        public double RowEnabledOpacity
        {
            get { return (double)GetValue(RowEnabledOpacityProperty); }
            set { SetValue(RowEnabledOpacityProperty, value); }
        }

        /// <summary>
        /// The Column group begins here, again twelve properties in the All pattern.
        /// </summary>
        public static readonly DependencyProperty ColumnBorderStyleProperty = DependencyProperty.Register(
                                            "ColumnBorderStyle", typeof(Style), typeof(GainGridControl));
        public Style ColumnBorderStyle
        {
            get { return (Style)GetValue(ColumnBorderStyleProperty); }
            set { SetValue(ColumnBorderStyleProperty, value); }
        }

        /// <summary>
        /// Column text style, null until a style or a caller sets it.
        /// </summary>
        public static readonly DependencyProperty ColumnTextStyleProperty = DependencyProperty.Register(
                                            "ColumnTextStyle", typeof(Style), typeof(GainGridControl));
        public Style ColumnTextStyle
        {
            get { return (Style)GetValue(ColumnTextStyleProperty); }
            set { SetValue(ColumnTextStyleProperty, value); }
        }

        /// <summary>
        /// Column mouse-over background. With no property-changed callback, the control runs no
        /// code of its own when this changes.
        /// </summary>
        public static readonly DependencyProperty ColumnMouseOverBorderBackgroundBrushProperty = DependencyProperty.Register(
                                            "ColumnMouseOverBorderBackgroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush ColumnMouseOverBorderBackgroundBrush
        {
            get { return (Brush)GetValue(ColumnMouseOverBorderBackgroundBrushProperty); }
            set { SetValue(ColumnMouseOverBorderBackgroundBrushProperty, value); }
        }

        /// <summary>
        /// Column mouse-over border brush. A local value wins over the theme style's value, and a
        /// style setter wins over the null default.
        /// </summary>
        public static readonly DependencyProperty ColumnMouseOverBorderBrushProperty = DependencyProperty.Register(
                                            "ColumnMouseOverBorderBrush", typeof(Brush), typeof(GainGridControl));
        public Brush ColumnMouseOverBorderBrush
        {
            get { return (Brush)GetValue(ColumnMouseOverBorderBrushProperty); }
            set { SetValue(ColumnMouseOverBorderBrushProperty, value); }
        }

        /// <summary>
        /// Column mouse-over text brush. A value of the wrong type throws at SetValue, not later at
        /// render time.
        /// </summary>
        public static readonly DependencyProperty ColumnMouseOverTextForegroundBrushProperty = DependencyProperty.Register(
                                            "ColumnMouseOverTextForegroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush ColumnMouseOverTextForegroundBrush
        {
            get { return (Brush)GetValue(ColumnMouseOverTextForegroundBrushProperty); }
            set { SetValue(ColumnMouseOverTextForegroundBrushProperty, value); }
        }

        /// <summary>
        /// Column read-only background. Like every property here, it is not inherited, so children
        /// need an explicit binding.
        /// </summary>
        public static readonly DependencyProperty ColumnReadOnlyBorderBackgroundBrushProperty = DependencyProperty.Register(
                                            "ColumnReadOnlyBorderBackgroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush ColumnReadOnlyBorderBackgroundBrush
        {
            get { return (Brush)GetValue(ColumnReadOnlyBorderBackgroundBrushProperty); }
            set { SetValue(ColumnReadOnlyBorderBackgroundBrushProperty, value); }
        }

        /// <summary>
        /// Column read-only border brush; its registered string must keep matching the wrapper
        /// name.
        /// </summary>
        public static readonly DependencyProperty ColumnReadOnlyBorderBrushProperty = DependencyProperty.Register(
                                            "ColumnReadOnlyBorderBrush", typeof(Brush), typeof(GainGridControl));
        public Brush ColumnReadOnlyBorderBrush
        {
            get { return (Brush)GetValue(ColumnReadOnlyBorderBrushProperty); }
            set { SetValue(ColumnReadOnlyBorderBrushProperty, value); }
        }

        /// <summary>
        /// Column read-only text brush, null until supplied by a style or a caller.
        /// </summary>
        public static readonly DependencyProperty ColumnReadOnlyTextForegroundBrushProperty = DependencyProperty.Register(
                                            "ColumnReadOnlyTextForegroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush ColumnReadOnlyTextForegroundBrush
        {
            get { return (Brush)GetValue(ColumnReadOnlyTextForegroundBrushProperty); }
            set { SetValue(ColumnReadOnlyTextForegroundBrushProperty, value); }
        }

        /// <summary>
        /// Column selected-state trio. Each brush is set on its own, with no fallback to another
        /// state or group.
        /// </summary>
        public static readonly DependencyProperty ColumnSelectedBorderBackgroundBrushProperty = DependencyProperty.Register(
                                            "ColumnSelectedBorderBackgroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush ColumnSelectedBorderBackgroundBrush
        {
            get { return (Brush)GetValue(ColumnSelectedBorderBackgroundBrushProperty); }
            set { SetValue(ColumnSelectedBorderBackgroundBrushProperty, value); }
        }

        /// <summary>
        /// Column selected border brush. A null value here does not borrow the All or Row brush,
        /// since nothing links the groups in code.
        /// </summary>
        public static readonly DependencyProperty ColumnSelectedBorderBrushProperty = DependencyProperty.Register(
                            "ColumnSelectedBorderBrush", typeof(Brush), typeof(GainGridControl));
        public Brush ColumnSelectedBorderBrush
        {
            get { return (Brush)GetValue(ColumnSelectedBorderBrushProperty); }
            set { SetValue(ColumnSelectedBorderBrushProperty, value); }
        }

        /// <summary>
        /// Column selected text brush, read back as the effective value after style precedence.
        /// </summary>
        public static readonly DependencyProperty ColumnSelectedTextForegroundBrushProperty = DependencyProperty.Register(
                            "ColumnSelectedTextForegroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush ColumnSelectedTextForegroundBrush
        {
            get { return (Brush)GetValue(ColumnSelectedTextForegroundBrushProperty); }
            set { SetValue(ColumnSelectedTextForegroundBrushProperty, value); }
        }

        /// <summary>
        /// Column opacity, 0.0 until set, and unvalidated like the other three opacity properties.
        /// </summary>
        public static readonly DependencyProperty ColumnEnabledOpacityProperty = DependencyProperty.Register(
                            "ColumnEnabledOpacity", typeof(double), typeof(GainGridControl));
        public double ColumnEnabledOpacity
        {
            get { return (double)GetValue(ColumnEnabledOpacityProperty); }
            set { SetValue(ColumnEnabledOpacityProperty, value); }
        }

        /// <summary>
        /// The Gain group comes last and has the same twelve properties as the other three.
        /// </summary>
        public static readonly DependencyProperty GainBorderStyleProperty = DependencyProperty.Register(
                                            "GainBorderStyle", typeof(Style), typeof(GainGridControl));
        public Style GainBorderStyle
        {
            get { return (Style)GetValue(GainBorderStyleProperty); }
            set { SetValue(GainBorderStyleProperty, value); }
        }

        /// <summary>
        /// Gain text style; the TargetType of the Style set here must match the element that
        /// consumes it.
        /// </summary>
        public static readonly DependencyProperty GainTextStyleProperty = DependencyProperty.Register(
                                            "GainTextStyle", typeof(Style), typeof(GainGridControl));
        public Style GainTextStyle
        {
            get { return (Style)GetValue(GainTextStyleProperty); }
            set { SetValue(GainTextStyleProperty, value); }
        }

        /// <summary>
        /// Gain mouse-over background, default null and therefore unpainted and not hit-testable if
        /// a Border binds to it.
        /// </summary>
        public static readonly DependencyProperty GainMouseOverBorderBackgroundBrushProperty = DependencyProperty.Register(
                                            "GainMouseOverBorderBackgroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush GainMouseOverBorderBackgroundBrush
        {
            get { return (Brush)GetValue(GainMouseOverBorderBackgroundBrushProperty); }
            set { SetValue(GainMouseOverBorderBackgroundBrushProperty, value); }
        }

        /// <summary>
        /// Gain mouse-over border brush. Updates take effect only through template bindings, since
        /// no callback is registered.
        /// </summary>
        public static readonly DependencyProperty GainMouseOverBorderBrushProperty = DependencyProperty.Register(
                                            "GainMouseOverBorderBrush", typeof(Brush), typeof(GainGridControl));
        public Brush GainMouseOverBorderBrush
        {
            get { return (Brush)GetValue(GainMouseOverBorderBrushProperty); }
            set { SetValue(GainMouseOverBorderBrushProperty, value); }
        }

        /// <summary>
        /// Gain mouse-over text brush; wrong-typed values throw at SetValue.
        /// </summary>
        public static readonly DependencyProperty GainMouseOverTextForegroundBrushProperty = DependencyProperty.Register(
                                            "GainMouseOverTextForegroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush GainMouseOverTextForegroundBrush
        {
            get { return (Brush)GetValue(GainMouseOverTextForegroundBrushProperty); }
            set { SetValue(GainMouseOverTextForegroundBrushProperty, value); }
        }

        /// <summary>
        /// Gain read-only background. A locally set value overrides the theme style, and ClearValue
        /// restores it.
        /// </summary>
        public static readonly DependencyProperty GainReadOnlyBorderBackgroundBrushProperty = DependencyProperty.Register(
                                            "GainReadOnlyBorderBackgroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush GainReadOnlyBorderBackgroundBrush
        {
            get { return (Brush)GetValue(GainReadOnlyBorderBackgroundBrushProperty); }
            set { SetValue(GainReadOnlyBorderBackgroundBrushProperty, value); }
        }

        /// <summary>
        /// Gain read-only border brush; renaming either the string or the wrapper alone breaks
        /// lookup by name.
        /// </summary>
        public static readonly DependencyProperty GainReadOnlyBorderBrushProperty = DependencyProperty.Register(
                                            "GainReadOnlyBorderBrush", typeof(Brush), typeof(GainGridControl));
        public Brush GainReadOnlyBorderBrush
        {
            get { return (Brush)GetValue(GainReadOnlyBorderBrushProperty); }
            set { SetValue(GainReadOnlyBorderBrushProperty, value); }
        }

        /// <summary>
        /// Gain read-only text brush, not inherited by nested elements.
        /// </summary>
        public static readonly DependencyProperty GainReadOnlyTextForegroundBrushProperty = DependencyProperty.Register(
                                            "GainReadOnlyTextForegroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush GainReadOnlyTextForegroundBrush
        {
            get { return (Brush)GetValue(GainReadOnlyTextForegroundBrushProperty); }
            set { SetValue(GainReadOnlyTextForegroundBrushProperty, value); }
        }

        /// <summary>
        /// Gain selected-state trio, independent of the other groups' selected brushes.
        /// </summary>
        public static readonly DependencyProperty GainSelectedBorderBackgroundBrushProperty = DependencyProperty.Register(
                                            "GainSelectedBorderBackgroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush GainSelectedBorderBackgroundBrush
        {
            get { return (Brush)GetValue(GainSelectedBorderBackgroundBrushProperty); }
            set { SetValue(GainSelectedBorderBackgroundBrushProperty, value); }
        }

        /// <summary>
        /// Gain selected border brush, null until a style or a caller sets it.
        /// </summary>
        public static readonly DependencyProperty GainSelectedBorderBrushProperty = DependencyProperty.Register(
                            "GainSelectedBorderBrush", typeof(Brush), typeof(GainGridControl));
        public Brush GainSelectedBorderBrush
        {
            get { return (Brush)GetValue(GainSelectedBorderBrushProperty); }
            set { SetValue(GainSelectedBorderBrushProperty, value); }
        }

        /// <summary>
        /// Gain selected text brush; access it only on the thread that owns the control.
        /// </summary>
        public static readonly DependencyProperty GainSelectedTextForegroundBrushProperty = DependencyProperty.Register(
                            "GainSelectedTextForegroundBrush", typeof(Brush), typeof(GainGridControl));
        public Brush GainSelectedTextForegroundBrush
        {
            get { return (Brush)GetValue(GainSelectedTextForegroundBrushProperty); }
            set { SetValue(GainSelectedTextForegroundBrushProperty, value); }
        }

        /// <summary>
        /// Gain opacity, 0.0 by default like the other three opacity properties, so any element
        /// bound to it stays invisible until a value is supplied.
        /// </summary>
        public static readonly DependencyProperty GainEnabledOpacityProperty = DependencyProperty.Register(
                            "GainEnabledOpacity", typeof(double), typeof(GainGridControl));
        public double GainEnabledOpacity
        {
            get { return (double)GetValue(GainEnabledOpacityProperty); }
            set { SetValue(GainEnabledOpacityProperty, value); }
        }

        /// <summary>
        /// Runs after every static Register call above, because static field initializers execute
        /// before the static constructor body.
        /// </summary>
        static GainGridControl()
        {
            // Points DefaultStyleKey at this type, so WPF looks up the theme style keyed by
            // GainGridControl. Without such a style the control gets no template and renders
            // nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GainGridControl), new FrameworkPropertyMetadata(typeof(GainGridControl)));
        }
    }
}
