using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable.WPF;

/// <summary>
/// Represents the bindable menu item.
/// </summary>
/// <seealso cref="System.Windows.Controls.MenuItem" />
public class BindableMenuItem : MenuItem
{
    /// <summary>
    /// Initializes static members of the <see cref="BindableMenuItem"/> class.
    /// </summary>
    static BindableMenuItem()
    {
        // Redirecting the default style key to this type means a theme must supply a style keyed
        // to BindableMenuItem; without one the item gets no template and renders nothing.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableMenuItem), new FrameworkPropertyMetadata(typeof(BindableMenuItem)));
    }

    /// <summary>
    /// <see cref="DependencyProperty"/> for <see cref="CheckedCommand"/>.
    /// </summary>
    public static readonly DependencyProperty CheckedCommandProperty = DependencyProperty.Register("CheckedCommand", typeof(ICommand), typeof(BindableMenuItem), new PropertyMetadata(null));

    /// <summary>
    /// <see cref="DependencyProperty"/> for <see cref="CheckedCommandParameter"/>.
    /// </summary>
    public static readonly DependencyProperty CheckedCommandParameterProperty = DependencyProperty.Register("CheckedCommandParameter", typeof(object), typeof(BindableMenuItem), new PropertyMetadata(null));

    /// <summary>
    /// Gets or sets the checked command.
    /// </summary>
    /// <value>
    /// The checked command.
    /// </value>
    public ICommand? CheckedCommand
    {
        get
        {
            // The cast is safe because the property is registered as ICommand with a null default,
            // so only an ICommand or null can be stored.
            return (ICommand)this.GetValue(CheckedCommandProperty);
        }

        set
        {
            this.SetValue(CheckedCommandProperty, value);
        }
    }

    /// <summary>
    /// Gets or sets the checked command parameter.
    /// </summary>
    /// <value>
    /// The checked command parameter.
    /// </value>
    public object? CheckedCommandParameter
    {
        get
        {
            // The parameter is read at the moment the event fires, so a binding that changes it
            // later affects the next execution rather than a past one.
            return this.GetValue(CheckedCommandParameterProperty);
        }

        set
        {
            this.SetValue(CheckedCommandParameterProperty, value);
        }
    }

    /// <summary>
    /// <see cref="DependencyProperty"/> for <see cref="UncheckedCommand"/>.
    /// </summary>
    public static readonly DependencyProperty UncheckedCommandProperty = DependencyProperty.Register("UncheckedCommand", typeof(ICommand), typeof(BindableMenuItem), new PropertyMetadata(null));

    /// <summary>
    /// <see cref="DependencyProperty"/> for <see cref="UncheckedCommandParameter"/>.
    /// </summary>
    public static readonly DependencyProperty UncheckedCommandParameterProperty = DependencyProperty.Register("UncheckedCommandParameter", typeof(object), typeof(BindableMenuItem), new PropertyMetadata(null));

    /// <summary>
    /// Gets or sets the unchecked command.
    /// </summary>
    /// <value>
    /// The unchecked command.
    /// </value>
    public ICommand? UncheckedCommand
    {
        get
        {
            // Registered as ICommand with a null default, so the cast cannot fail on a stored
            // value.
            return (ICommand)this.GetValue(UncheckedCommandProperty);
        }

        set
        {
            this.SetValue(UncheckedCommandProperty, value);
        }
    }

    /// <summary>
    /// Gets or sets the unchecked command parameter.
    /// </summary>
    /// <value>
    /// The unchecked command parameter.
    /// </value>
    public object? UncheckedCommandParameter
    {
        get
        {
            return this.GetValue(UncheckedCommandParameterProperty);
        }

        set
        {
            this.SetValue(UncheckedCommandParameterProperty, value);
        }
    }

    /// <summary>
    /// <see cref="DependencyProperty"/> for <see cref="SubmenuOpenedCommand"/>.
    /// </summary>
    public static readonly DependencyProperty SubmenuOpenedCommandProperty = DependencyProperty.Register("SubmenuOpenedCommand", typeof(ICommand), typeof(BindableMenuItem), new PropertyMetadata(null));

    /// <summary>
    /// <see cref="DependencyProperty"/> for <see cref="SubmenuOpenedCommandParameter"/>.
    /// </summary>
    public static readonly DependencyProperty SubmenuOpenedCommandParameterProperty = DependencyProperty.Register("SubmenuOpenedCommandParameter", typeof(object), typeof(BindableMenuItem), new PropertyMetadata(null));

    /// <summary>
    /// Gets or sets the submenu opened command.
    /// </summary>
    /// <value>
    /// The submenu opened command.
    /// </value>
    public ICommand? SubmenuOpenedCommand
    {
        get
        {
            // Same registration pattern as the other command properties: null until bound, and
            // only ICommand values are accepted.
            return (ICommand)this.GetValue(SubmenuOpenedCommandProperty);
        }

        set
        {
            this.SetValue(SubmenuOpenedCommandProperty, value);
        }
    }

    /// <summary>
    /// Gets or sets the submenu opened command parameter.
    /// </summary>
    /// <value>
    /// The submenu opened command parameter.
    /// </value>
    public object? SubmenuOpenedCommandParameter
    {
        get
        {
            return this.GetValue(SubmenuOpenedCommandParameterProperty);
        }

        set
        {
            this.SetValue(SubmenuOpenedCommandParameterProperty, value);
        }
    }

    /// <summary>
    /// <see cref="DependencyProperty"/> for <see cref="SubmenuClosedCommand"/>.
    /// </summary>
    public static readonly DependencyProperty SubmenuClosedCommandProperty = DependencyProperty.Register("SubmenuClosedCommand", typeof(ICommand), typeof(BindableMenuItem), new PropertyMetadata(null));

    /// <summary>
    /// <see cref="DependencyProperty"/> for <see cref="SubmenuClosedCommandParameter"/>.
    /// </summary>
    public static readonly DependencyProperty SubmenuClosedCommandParameterProperty = DependencyProperty.Register("SubmenuClosedCommandParameter", typeof(object), typeof(BindableMenuItem), new PropertyMetadata(null));

    /// <summary>
    /// Gets or sets the submenu closed command.
    /// </summary>
    /// <value>
    /// The submenu closed command.
    /// </value>
    public ICommand? SubmenuClosedCommand
    {
        get
        {
            // Null by default, in which case closing the submenu runs no command.
            return (ICommand)this.GetValue(SubmenuClosedCommandProperty);
        }

        set
        {
            this.SetValue(SubmenuClosedCommandProperty, value);
        }
    }

    /// <summary>
    /// Gets or sets the submenu closed command parameter.
    /// </summary>
    /// <value>
    /// The submenu closed command parameter.
    /// </value>
    public object? SubmenuClosedCommandParameter
    {
        get
        {
            return this.GetValue(SubmenuClosedCommandParameterProperty);
        }

        set
        {
            this.SetValue(SubmenuClosedCommandParameterProperty, value);
        }
    }

    /// <summary>
    /// Called when the submenu of this item opens.
    /// </summary>
    /// <param name="e">The <see cref="RoutedEventArgs"/> that contains the event data.</param>
    protected override void OnSubmenuOpened(RoutedEventArgs e)
    {
        base.OnSubmenuOpened(e);

        // The base handler runs first so the submenu is already open when the command executes;
        // with no command bound nothing happens, and a command whose CanExecute returns false is
        // skipped.
        this.SubmenuOpenedCommand?.ExecuteIfCanExecute(this.SubmenuOpenedCommandParameter);
    }

    /// <summary>
    /// Called when the submenu of this item closes.
    /// </summary>
    /// <param name="e">Provides data about the event.</param>
    protected override void OnSubmenuClosed(RoutedEventArgs e)
    {
        base.OnSubmenuClosed(e);

        // Runs after the base close handling, so the command sees the submenu already closed.
        this.SubmenuClosedCommand?.ExecuteIfCanExecute(this.SubmenuClosedCommandParameter);
    }

    /// <summary>
    /// Called when the menu item is checked.
    /// </summary>
    /// <param name="e">The <see cref="RoutedEventArgs" /> that contains the event data.</param>
    protected override void OnChecked(RoutedEventArgs e)
    {
        base.OnChecked(e);

        // Only fires when IsChecked actually becomes true, so a checkable item must have
        // IsCheckable set or this never runs from a click.
        this.CheckedCommand?.ExecuteIfCanExecute(this.CheckedCommandParameter);
    }

    /// <summary>
    /// Called when the menu item is unchecked.
    /// </summary>
    /// <param name="e">The <see cref="RoutedEventArgs" /> that contains the event data.</param>
    protected override void OnUnchecked(RoutedEventArgs e)
    {
        base.OnUnchecked(e);

        // Runs after the base handler, so a two-way binding on IsChecked has already been updated
        // to false when the command executes.
        this.UncheckedCommand?.ExecuteIfCanExecute(this.UncheckedCommandParameter);
    }
}
