/*
 * A lookless WPF control that holds only styling hooks: fifteen Style-typed dependency properties
 * and one ControlTemplate property, all kept in the dependency property system for whatever
 * template the control is given. No logic runs on any of them. The static constructor only
 * redirects default-style lookup to this type, so a theme style can supply the visual tree and set
 * these properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.TestDevice.Controls
{
  /// <summary>
  /// Derives directly from Control, so it has no content model of its own, and everything it shows
  /// comes from its template.
  /// </summary>
  public class TDTestControl : Control
  {
    #region Dependency properties

    /// <summary>
    /// Registered without metadata, so the default value is null and no change callback fires. A
    /// template that binds to it gets null until a style or caller sets it.
    /// </summary>
    public static readonly DependencyProperty WindowContentsBorderStyleProperty =
      DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(TDTestControl));

    /// <summary>
    /// XAML and bindings call SetValue and GetValue on the registered property directly and skip
    /// this wrapper, so logic added to this getter or setter would not run for values set that way.
    /// </summary>
    public Style WindowContentsBorderStyle
    {
      get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
      set { SetValue(WindowContentsBorderStyleProperty, value); }
    }

    /// <summary>
    /// TestDeviceControl also registers this name, which is allowed because names only need to be
    /// unique per owner type. A second registration of the same name on this type would throw
    /// during type initialization.
    /// </summary>
    public static readonly DependencyProperty NavigationButtonStyleProperty =
      DependencyProperty.Register("NavigationButtonStyle", typeof(Style), typeof(TDTestControl));

    public Style NavigationButtonStyle
    {
      get { return (Style)GetValue(NavigationButtonStyleProperty); }
      set { SetValue(NavigationButtonStyleProperty, value); }
    }

    public static readonly DependencyProperty InformationTextStyleProperty =
      DependencyProperty.Register("InformationTextStyle", typeof(Style), typeof(TDTestControl));

    public Style InformationTextStyle
    {
      get { return (Style)GetValue(InformationTextStyleProperty); }
      set { SetValue(InformationTextStyleProperty, value); }
    }

    public static readonly DependencyProperty BoldInformationTextStyleProperty =
      DependencyProperty.Register("BoldInformationTextStyle", typeof(Style), typeof(TDTestControl));

    public Style BoldInformationTextStyle
    {
      get { return (Style)GetValue(BoldInformationTextStyleProperty); }
      set { SetValue(BoldInformationTextStyleProperty, value); }
    }

    public static readonly DependencyProperty WarningOuterPathStyleProperty =
      DependencyProperty.Register("WarningOuterPathStyle", typeof(Style), typeof(TDTestControl));

    public Style WarningOuterPathStyle
    {
      get { return (Style)GetValue(WarningOuterPathStyleProperty); }
      set { SetValue(WarningOuterPathStyleProperty, value); }
    }
    public static readonly DependencyProperty WarningInnerPathStyleProperty =
      DependencyProperty.Register("WarningInnerPathStyle", typeof(Style), typeof(TDTestControl));

    public Style WarningInnerPathStyle
    {
      get { return (Style)GetValue(WarningInnerPathStyleProperty); }
      set { SetValue(WarningInnerPathStyleProperty, value); }
    }
    public static readonly DependencyProperty WarningPathStyleProperty =
      DependencyProperty.Register("WarningPathStyle", typeof(Style), typeof(TDTestControl));

    public Style WarningPathStyle
    {
      get { return (Style)GetValue(WarningPathStyleProperty); }
      set { SetValue(WarningPathStyleProperty, value); }
    }
    public static readonly DependencyProperty InformationOuterEllipseStyleProperty =
      DependencyProperty.Register("InformationOuterEllipseStyle", typeof(Style), typeof(TDTestControl));

    public Style InformationOuterEllipseStyle
    {
      get { return (Style)GetValue(InformationOuterEllipseStyleProperty); }
      set { SetValue(InformationOuterEllipseStyleProperty, value); }
    }
    public static readonly DependencyProperty InformationInnerEllipseStyleProperty =
      DependencyProperty.Register("InformationInnerEllipseStyle", typeof(Style), typeof(TDTestControl));

    public Style InformationInnerEllipseStyle
    {
      get { return (Style)GetValue(InformationInnerEllipseStyleProperty); }
      set { SetValue(InformationInnerEllipseStyleProperty, value); }
    }
    public static readonly DependencyProperty InformationITopStyleProperty =
      DependencyProperty.Register("InformationITopStyle", typeof(Style), typeof(TDTestControl));

    public Style InformationITopStyle
    {
      get { return (Style)GetValue(InformationITopStyleProperty); }
      set { SetValue(InformationITopStyleProperty, value); }
    }
    public static readonly DependencyProperty InformationIBottomStyleProperty =
      DependencyProperty.Register("InformationIBottomStyle", typeof(Style), typeof(TDTestControl));

    public Style InformationIBottomStyle
    {
      get { return (Style)GetValue(InformationIBottomStyleProperty); }
      set { SetValue(InformationIBottomStyleProperty, value); }
    }
    public static readonly DependencyProperty ErrorOuterEllipseStyleProperty =
      DependencyProperty.Register("ErrorOuterEllipseStyle", typeof(Style), typeof(TDTestControl));

    public Style ErrorOuterEllipseStyle
    {
      get { return (Style)GetValue(ErrorOuterEllipseStyleProperty); }
      set { SetValue(ErrorOuterEllipseStyleProperty, value); }
    }
    public static readonly DependencyProperty ErrorInnerEllipseStyleProperty =
      DependencyProperty.Register("ErrorInnerEllipseStyle", typeof(Style), typeof(TDTestControl));

    public Style ErrorInnerEllipseStyle
    {
      get { return (Style)GetValue(ErrorInnerEllipseStyleProperty); }
      set { SetValue(ErrorInnerEllipseStyleProperty, value); }
    }
    public static readonly DependencyProperty ErrorPathStyleProperty =
      DependencyProperty.Register("ErrorPathStyle", typeof(Style), typeof(TDTestControl));

    public Style ErrorPathStyle
    {
      get { return (Style)GetValue(ErrorPathStyleProperty); }
      set { SetValue(ErrorPathStyleProperty, value); }
    }

    /// <summary>
    /// Because the registration names Style as the property type, SetValue rejects any other value
    /// with an ArgumentException, so the cast in the getter only ever sees a Style or null.
    /// </summary>
    public static readonly DependencyProperty ErrorStyleProperty =
      DependencyProperty.Register("ErrorStyle", typeof(Style), typeof(TDTestControl));

    public Style ErrorStyle
    {
      get { return (Style)GetValue(ErrorStyleProperty); }
      set { SetValue(ErrorStyleProperty, value); }
    }

    /// <summary>
    /// Unlike the others, this holds a ControlTemplate rather than a Style. Nothing in this class
    /// applies it, so it only takes effect where the control's own template uses it.
    /// </summary>
    public static readonly DependencyProperty NotFoundTemplateProperty =
      DependencyProperty.Register("NotFoundTemplate", typeof(ControlTemplate), typeof(TDTestControl));

    public ControlTemplate NotFoundTemplate
    {
      get { return (ControlTemplate)GetValue(NotFoundTemplateProperty); }
      set { SetValue(NotFoundTemplateProperty, value); }
    }

    #endregion Dependency properties

    #region Construction

    /// <summary>
    /// Runs once, before the type is first used and ahead of any instance.
    /// </summary>
    static TDTestControl()
    {
      // Overriding the default style key to this type makes WPF look for a theme style keyed by
      // TDTestControl. Without it the key would stay Control's, and since Control has no default
      // template the control would render nothing.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(TDTestControl), new FrameworkPropertyMetadata(typeof(TDTestControl)));
    }

    #endregion Construction
  }
}
