/*
 * Another lookless WPF control of the same shape: nine Style-typed dependency properties, no
 * behavior, and a static constructor that points default-style lookup at this type. The template
 * that a theme or caller supplies reads these properties to style its parts, and the control
 * itself never reads or applies any of them.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.TestDevice.Controls
{
  /// <summary>
  /// Derives directly from Control, so nothing is shown unless a template is supplied.
  /// </summary>
  public class TestDeviceControl : Control
  {
    #region Dependency properties

    /// <summary>
    /// None of the registrations here has metadata, so values default to null and no change
    /// callback fires. Setting a value that is not a Style throws ArgumentException before it can
    /// reach the getter's cast.
    /// </summary>
    public static readonly DependencyProperty WindowContentsBorderStyleProperty =
      DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(TestDeviceControl));

    /// <summary>
    /// Bindings and XAML set values through the registered property and bypass this wrapper, so the
    /// getter and setter must stay plain pass-throughs.
    /// </summary>
    public Style WindowContentsBorderStyle
    {
      get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
      set { SetValue(WindowContentsBorderStyleProperty, value); }
    }

    public static readonly DependencyProperty NavigationStyleProperty =
      DependencyProperty.Register("NavigationStyle", typeof(Style), typeof(TestDeviceControl));

    public Style NavigationStyle
    {
      get { return (Style)GetValue(NavigationStyleProperty); }
      set { SetValue(NavigationStyleProperty, value); }
    }

    /// <summary>
    /// Shares its registered name with a property on TDTestControl, which is valid because
    /// dependency property names only need to be unique per owner type.
    /// </summary>
    public static readonly DependencyProperty NavigationButtonStyleProperty =
      DependencyProperty.Register("NavigationButtonStyle", typeof(Style), typeof(TestDeviceControl));

    public Style NavigationButtonStyle
    {
      get { return (Style)GetValue(NavigationButtonStyleProperty); }
      set { SetValue(NavigationButtonStyleProperty, value); }
    }

    public static readonly DependencyProperty ConnectionTypeControlStyleProperty =
      DependencyProperty.Register("ConnectionTypeControlStyle", typeof(Style), typeof(TestDeviceControl));

    public Style ConnectionTypeControlStyle
    {
      get { return (Style)GetValue(ConnectionTypeControlStyleProperty); }
      set { SetValue(ConnectionTypeControlStyleProperty, value); }
    }

    public static readonly DependencyProperty ConnectionControlStyleProperty =
      DependencyProperty.Register("ConnectionControlStyle", typeof(Style), typeof(TestDeviceControl));

    public Style ConnectionControlStyle
    {
      get { return (Style)GetValue(ConnectionControlStyleProperty); }
      set { SetValue(ConnectionControlStyleProperty, value); }
    }

    public static readonly DependencyProperty ConnectionWarningControlStyleProperty =
      DependencyProperty.Register("ConnectionWarningControlStyle", typeof(Style), typeof(TestDeviceControl));

    public Style ConnectionWarningControlStyle
    {
      get { return (Style)GetValue(ConnectionWarningControlStyleProperty); }
      set { SetValue(ConnectionWarningControlStyleProperty, value); }
    }

    public static readonly DependencyProperty ConnectionValidatePinCodeControlStyleProperty =
      DependencyProperty.Register("ConnectionValidatePinCodeControlStyle", typeof(Style), typeof(TestDeviceControl));

    public Style ConnectionValidatePinCodeControlStyle
    {
      get { return (Style)GetValue(ConnectionValidatePinCodeControlStyleProperty); }
      set { SetValue(ConnectionValidatePinCodeControlStyleProperty, value); }
    }

    public static readonly DependencyProperty ConnectionWirelessControlStyleProperty =
      DependencyProperty.Register("ConnectionWirelessControlStyle", typeof(Style), typeof(TestDeviceControl));

    public Style ConnectionWirelessControlStyle
    {
      get { return (Style)GetValue(ConnectionWirelessControlStyleProperty); }
      set { SetValue(ConnectionWirelessControlStyleProperty, value); }
    }

    /// <summary>
    /// Like the others, it has no default. A template that binds it to an element's Style passes
    /// null until it is set, and the element then falls back to its own default style.
    /// </summary>
    public static readonly DependencyProperty DisconnectControlStyleProperty =
      DependencyProperty.Register("DisconnectControlStyle", typeof(Style), typeof(TestDeviceControl));

    public Style DisconnectControlStyle
    {
      get { return (Style)GetValue(DisconnectControlStyleProperty); }
      set { SetValue(DisconnectControlStyleProperty, value); }
    }

    #endregion Dependency properties

    #region Construction

    static TestDeviceControl()
    {
      // Pointing the default style key at this type makes WPF resolve a theme style keyed by
      // TestDeviceControl. Without it the key stays Control's, and the control would render
      // nothing, because Control has no default template.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(TestDeviceControl), new FrameworkPropertyMetadata(typeof(TestDeviceControl)));
    }

    #endregion Construction
  }
}
