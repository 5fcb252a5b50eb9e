/*
 * Declares a header control whose dependency properties describe its content, a card style, and
 * the look and behaviour of a close button. None of the properties has a change callback and no
 * code here reads them, so they take effect only through whatever style or template binds to them.
 * The static constructor registers each one and points the default style key at the control's own
 * type.
 */
namespace CyveZo.Fuse3.Material.WPF;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

public class MaterialHeader : Control
{
    #region Dependency Properties

    /// <summary>
    /// The fields are assigned in the static constructor rather than at declaration, so all
    /// registrations run in one place before the first MaterialHeader is created or any of them is
    /// read.
    /// </summary>
    public static readonly DependencyProperty MaterialCardStyleProperty;
    public static readonly DependencyProperty ContentProperty;
    public static readonly DependencyProperty CloseButtonGeometryProperty;
    public static readonly DependencyProperty CloseButtonStyleProperty;
    public static readonly DependencyProperty CloseButtonCommandProperty;
    public static readonly DependencyProperty CloseButtonAutomationIdProperty;
    public static readonly DependencyProperty CloseButtonCommandParameterProperty;
    public static readonly DependencyProperty CloseButtonToolTipProperty;
    public static readonly DependencyProperty CloseButtonToolTipServiceShowOnDisabledProperty;
    #endregion

    #region Simple Properties

    public Style MaterialCardStyle { get => (Style)GetValue(MaterialCardStyleProperty); set => SetValue(MaterialCardStyleProperty, value); }
    /// <summary>
    /// Typed object, so any value, from a string to a UI element, is stored as given with no
    /// conversion here.
    /// </summary>
    public object? Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    /// <summary>
    /// An unset property returns its null default, which passes through these casts as null.
    /// </summary>
    public Geometry? CloseButtonGeometry { get => (Geometry)GetValue(CloseButtonGeometryProperty); set => SetValue(CloseButtonGeometryProperty, value); }
    public Style? CloseButtonStyle { get => (Style)GetValue(CloseButtonStyleProperty); set => SetValue(CloseButtonStyleProperty, value); }
    public ICommand? CloseButtonCommand { get => (ICommand)GetValue(CloseButtonCommandProperty); set => SetValue(CloseButtonCommandProperty, value); }
    public string? CloseButtonAutomationId { get => (string)GetValue(CloseButtonAutomationIdProperty); set => SetValue(CloseButtonAutomationIdProperty, value); }
    public object? CloseButtonCommandParameter { get => GetValue(CloseButtonCommandParameterProperty); set => SetValue(CloseButtonCommandParameterProperty, value); }
    public object? CloseButtonToolTip { get => GetValue(CloseButtonToolTipProperty); set => SetValue(CloseButtonToolTipProperty, value); }
    public bool CloseButtonToolTipServiceShowOnDisabled { get => (bool)GetValue(CloseButtonToolTipServiceShowOnDisabledProperty); set => SetValue(CloseButtonToolTipServiceShowOnDisabledProperty, value); }

    #endregion

    #region Construction

    static MaterialHeader()
    {
        MaterialCardStyleProperty = DependencyProperty.Register("MaterialCardStyle", typeof(Style), typeof(MaterialHeader),
            new PropertyMetadata(null));
        ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(MaterialHeader),
            new PropertyMetadata(null));
        CloseButtonGeometryProperty = DependencyProperty.Register("CloseButtonGeometry", typeof(Geometry), typeof(MaterialHeader),
            new PropertyMetadata(null));
        CloseButtonStyleProperty = DependencyProperty.Register("CloseButtonStyle", typeof(Style), typeof(MaterialHeader),
            new PropertyMetadata(null));
        CloseButtonCommandProperty = DependencyProperty.Register("CloseButtonCommand", typeof(ICommand), typeof(MaterialHeader),
            new PropertyMetadata(null));
        CloseButtonAutomationIdProperty = DependencyProperty.Register("CloseButtonAutomationId", typeof(string), typeof(MaterialHeader),
            new PropertyMetadata(null));
        CloseButtonCommandParameterProperty = DependencyProperty.Register("CloseButtonCommandParameter", typeof(object), typeof(MaterialHeader),
            new PropertyMetadata(null));
        CloseButtonToolTipProperty = DependencyProperty.Register("CloseButtonToolTip", typeof(object), typeof(MaterialHeader),
            new PropertyMetadata(null));
        // Defaults to false, the only non-null default among these properties.
        CloseButtonToolTipServiceShowOnDisabledProperty = DependencyProperty.Register("CloseButtonToolTipServiceShowOnDisabled", typeof(bool), typeof(MaterialHeader),
            new PropertyMetadata(false));

        // Makes WPF look up the default style keyed by MaterialHeader rather than one keyed by
        // Control.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(MaterialHeader), new FrameworkPropertyMetadata(typeof(MaterialHeader)));
    }

    #endregion
}
