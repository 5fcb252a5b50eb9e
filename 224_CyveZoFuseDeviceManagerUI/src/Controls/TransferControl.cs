/*
 * A WPF control that defines seven Style-typed dependency properties and a default style key, with
 * no behaviour of its own. Each property is registered with no metadata, so it starts as null on
 * every instance until the default style or a caller sets it. The static constructor ties the
 * control to a default style keyed by its type, and that style's template is what uses these
 * values.
 */
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.DeviceManager.UI.Controls
{
  public class TransferControl : Control
  {
    /// <summary>
    /// All seven properties are registered up front as static fields, each under the same name as
    /// its CLR wrapper below, which XAML and bindings need to resolve it.
    /// </summary>
    public static readonly DependencyProperty WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(TransferControl));
    public static readonly DependencyProperty OkButtonStyleProperty = DependencyProperty.Register("OkButtonStyle", typeof(Style), typeof(TransferControl));
    public static readonly DependencyProperty LabelHeaderStyleProperty = DependencyProperty.Register("LabelHeaderStyle", typeof(Style), typeof(TransferControl));
    public static readonly DependencyProperty TopExpanderStyleProperty = DependencyProperty.Register("TopExpanderStyle", typeof(Style), typeof(TransferControl));
    public static readonly DependencyProperty ProgramExpanderStyleProperty = DependencyProperty.Register("ProgramExpanderStyle", typeof(Style), typeof(TransferControl));
    public static readonly DependencyProperty ShowOnlyWarningsCheckBoxStyleProperty = DependencyProperty.Register("ShowOnlyWarningsCheckBoxStyle", typeof(Style), typeof(TransferControl));
    public static readonly DependencyProperty MainTextStyleProperty = DependencyProperty.Register("MainTextStyle", typeof(Style), typeof(TransferControl));

    /// <summary>
    /// Runs once before first use; it overrides DefaultStyleKey so the default style keyed by
    /// TransferControl is looked up, not the one for Control.
    /// </summary>
    static TransferControl()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TransferControl), new FrameworkPropertyMetadata(typeof(TransferControl)));
    }

    /// <summary>
    /// Like the other wrappers, it only calls GetValue and SetValue, because XAML sets the value
    /// straight through SetValue and skips this setter.
    /// </summary>
    public Style WindowContentsBorderStyle
    {
        get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
        set { SetValue(WindowContentsBorderStyleProperty, value); }
    }

    public Style OkButtonStyle
    {
        get { return (Style)GetValue(OkButtonStyleProperty); }
        set { SetValue(OkButtonStyleProperty, value); }
    }

    public Style LabelHeaderStyle
    {
        get { return (Style)GetValue(LabelHeaderStyleProperty); }
        set { SetValue(LabelHeaderStyleProperty, value); }
    }

    public Style TopExpanderStyle
    {
      get { return (Style)GetValue(TopExpanderStyleProperty); }
      set { SetValue(TopExpanderStyleProperty, value); }
    }

    public Style ProgramExpanderStyle
    {
        get { return (Style)GetValue(ProgramExpanderStyleProperty); }
        set { SetValue(ProgramExpanderStyleProperty, value); }
    }

    public Style ShowOnlyWarningsCheckBoxStyle
    {
        get { return (Style)GetValue(ShowOnlyWarningsCheckBoxStyleProperty); }
        set { SetValue(ShowOnlyWarningsCheckBoxStyleProperty, value); }
    }

    public Style MainTextStyle
    {
        get { return (Style)GetValue(MainTextStyleProperty); }
        set { SetValue(MainTextStyleProperty, value); }
    }
  }
}
