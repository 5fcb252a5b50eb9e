using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable.WPF;

/// <summary>
/// Represents the bindable radio button.
/// </summary>
/// <seealso cref="System.Windows.Controls.RadioButton" />
public class BindableRadioButton : RadioButton
{
    /// <summary>
    /// Initializes static members of the <see cref="BindableRadioButton"/> class.
    /// </summary>
    static BindableRadioButton()
    {
        // Without a style keyed to BindableRadioButton in the theme, the button gets no template.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableRadioButton), new FrameworkPropertyMetadata(typeof(BindableRadioButton)));
    }

    /// <summary>
    /// Identifies the <see cref="ToggleCommand"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ToggleCommandProperty = DependencyProperty.Register("ToggleCommand", typeof(ICommand), typeof(BindableRadioButton), new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="ToggleCommandParameter"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ToggleCommandParameterProperty = DependencyProperty.Register("ToggleCommandParameter", typeof(object), typeof(BindableRadioButton), new PropertyMetadata(null));

    /// <summary>
    /// Gets or sets the toggle command.
    /// </summary>
    /// <value>
    /// The toggle command.
    /// </value>
    public ICommand? ToggleCommand
    {
        get
        {
            // A ToggleCommand that is null or whose CanExecute returns false means toggling runs
            // no command.
            return (ICommand)this.GetValue(ToggleCommandProperty);
        }

        set
        {
            this.SetValue(ToggleCommandProperty, value);
        }
    }

    /// <summary>
    /// Gets or sets the toggle command parameter.
    /// </summary>
    /// <value>
    /// The toggle command parameter.
    /// </value>
    public object? ToggleCommandParameter
    {
        get
        {
            // Parameters default to null and are passed as they stand to CanExecute and Execute.
            return this.GetValue(ToggleCommandParameterProperty);
        }

        set
        {
            this.SetValue(ToggleCommandParameterProperty, value);
        }
    }

    /// <summary>
    /// Identifies the <see cref="CheckedCommand"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty CheckedCommandProperty = DependencyProperty.Register("CheckedCommand", typeof(ICommand), typeof(BindableRadioButton), new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="CheckedCommandParameter"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty CheckedCommandParameterProperty = DependencyProperty.Register("CheckedCommandParameter", typeof(object), typeof(BindableRadioButton), new PropertyMetadata(null));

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
            // Null until bound; the cast cannot fail because the property type is ICommand.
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
            return this.GetValue(CheckedCommandParameterProperty);
        }

        set
        {
            this.SetValue(CheckedCommandParameterProperty, value);
        }
    }

    /// <summary>
    /// Identifies the <see cref="UncheckedCommand"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty UncheckedCommandProperty = DependencyProperty.Register("UncheckedCommand", typeof(ICommand), typeof(BindableRadioButton), new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="UncheckedCommandParameter"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty UncheckedCommandParameterProperty = DependencyProperty.Register("UncheckedCommandParameter", typeof(object), typeof(BindableRadioButton), new PropertyMetadata(null));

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
            // Unchecked and checked commands are separate, so binding only one leaves the other
            // transition silent.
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
    /// Identifies the <see cref="IndeterminateCommand"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty IndeterminateCommandProperty = DependencyProperty.Register("IndeterminateCommand", typeof(ICommand), typeof(BindableRadioButton), new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="IndeterminateCommandParameter"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty IndeterminateCommandParameterProperty = DependencyProperty.Register("IndeterminateCommandParameter", typeof(object), typeof(BindableRadioButton), new PropertyMetadata(null));

    /// <summary>
    /// Gets or sets the indeterminate command.
    /// </summary>
    /// <value>
    /// The indeterminate command.
    /// </value>
    public ICommand? IndeterminateCommand
    {
        get
        {
            // Defaults to null, so the indeterminate state triggers nothing unless bound.
            return (ICommand)this.GetValue(IndeterminateCommandProperty);
        }

        set
        {
            this.SetValue(IndeterminateCommandProperty, value);
        }
    }

    /// <summary>
    /// Gets or sets the indeterminate command parameter.
    /// </summary>
    /// <value>
    /// The indeterminate command parameter.
    /// </value>
    public object? IndeterminateCommandParameter
    {
        get
        {
            return this.GetValue(IndeterminateCommandParameterProperty);
        }

        set
        {
            this.SetValue(IndeterminateCommandParameterProperty, value);
        }
    }

    /// <summary>
    /// Called when the radio button is toggled.
    /// </summary>
    protected override void OnToggle()
    {
        base.OnToggle();

        // Runs after base.OnToggle has changed IsChecked, so the command observes the new state;
        // for a radio button a click on an already checked button toggles nothing new, but this
        // override still runs when OnToggle is called.
        this.ToggleCommand?.ExecuteIfCanExecute(this.ToggleCommandParameter);
    }

    /// <summary>
    /// Invoked when an unhandled <see cref="ToggleButton.Checked" /> routed event reaches an element in its route
    /// that is derived from this class. It enables a subclass to provide class handling for the event. A subclass can use this method to ensure class handling for the event.
    /// </summary>
    protected override void OnChecked(RoutedEventArgs e)
    {
        base.OnChecked(e);

        // In a group, checking this button unchecks a sibling, so the sibling's UncheckedCommand
        // and this CheckedCommand both run for one click, in the order the base class raises them.
        this.CheckedCommand?.ExecuteIfCanExecute(this.CheckedCommandParameter);
    }

    /// <summary>
    /// Invoked when an unhandled <see cref="ToggleButton.Unchecked" /> routed event reaches an element in its route
    /// that is derived from this class. It enables a subclass to provide class handling for the event. A subclass can use this method to ensure class handling for the event.
    /// </summary>
    protected override void OnUnchecked(RoutedEventArgs e)
    {
        base.OnUnchecked(e);

        // Also runs when another button in the same group becomes checked, not only on direct user
        // action.
        this.UncheckedCommand?.ExecuteIfCanExecute(this.UncheckedCommandParameter);
    }

    /// <summary>
    /// Invoked when an unhandled <see cref="ToggleButton.Indeterminate" /> routed event reaches an element in its route
    /// that is derived from this class. It enables a subclass to provide class handling for the event. A subclass can use this method to ensure class handling for the event.
    /// </summary>
    protected override void OnIndeterminate(RoutedEventArgs e)
    {
        base.OnIndeterminate(e);

        // Only reachable when IsChecked is set to null, typically from a binding or code, since a
        // radio button is not three-state by default.
        this.IndeterminateCommand?.ExecuteIfCanExecute(this.IndeterminateCommandParameter);
    }
}
