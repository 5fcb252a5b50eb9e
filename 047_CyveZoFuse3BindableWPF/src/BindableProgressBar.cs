using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable.WPF;

/// <summary>
/// Represents the bindable progress bar.
/// </summary>
/// <seealso cref="System.Windows.Controls.ProgressBar" />
public class BindableProgressBar : ProgressBar
{
    /// <summary>
    /// Initializes static members of the <see cref="BindableProgressBar"/> class.
    /// </summary>
    static BindableProgressBar()
    {
        // A style keyed to BindableProgressBar must exist in the theme, otherwise the bar has no
        // template and is not drawn.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableProgressBar), new FrameworkPropertyMetadata(typeof(BindableProgressBar)));
    }

    /// <summary>
    /// Identifies the <see cref="ValueChangedCommand"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ValueChangedCommandProperty = DependencyProperty.Register("ValueChangedCommand", typeof(ICommand), typeof(BindableProgressBar), new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="ValueChangedCommandParameter"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ValueChangedCommandParameterProperty = DependencyProperty.Register("ValueChangedCommandParameter", typeof(object), typeof(BindableProgressBar), new PropertyMetadata(null));

    /// <summary>
    /// Gets or sets the value changed command.
    /// </summary>
    /// <value>
    /// The value changed command.
    /// </value>
    public ICommand? ValueChangedCommand
    {
        get
        {
            // The cast holds because only ICommand or null can be stored under this registration.
            return (ICommand)this.GetValue(ValueChangedCommandProperty);
        }

        set
        {
            this.SetValue(ValueChangedCommandProperty, value);
        }
    }

    /// <summary>
    /// Gets or sets the value changed command parameter.
    /// </summary>
    /// <value>
    /// The value changed command parameter.
    /// </value>
    public object? ValueChangedCommandParameter
    {
        get
        {
            // The same parameter object is passed on every value change; the new value itself is
            // not handed to the command.
            return this.GetValue(ValueChangedCommandParameterProperty);
        }

        set
        {
            this.SetValue(ValueChangedCommandParameterProperty, value);
        }
    }

    /// <summary>
    /// Identifies the <see cref="MinimumChangedCommand"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty MinimumChangedCommandProperty = DependencyProperty.Register("MinimumChangedCommand", typeof(ICommand), typeof(BindableProgressBar), new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="MinimumChangedCommandParameter"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty MinimumChangedCommandParameterProperty = DependencyProperty.Register("MinimumChangedCommandParameter", typeof(object), typeof(BindableProgressBar), new PropertyMetadata(null));

    /// <summary>
    /// Gets or sets the minimum changed command.
    /// </summary>
    /// <value>
    /// The minimum changed command.
    /// </value>
    public ICommand? MinimumChangedCommand
    {
        get
        {
            return (ICommand)this.GetValue(MinimumChangedCommandProperty);
        }

        set
        {
            this.SetValue(MinimumChangedCommandProperty, value);
        }
    }

    /// <summary>
    /// Gets or sets the minimum changed command parameter.
    /// </summary>
    /// <value>
    /// The minimum changed command parameter.
    /// </value>
    public object? MinimumChangedCommandParameter
    {
        get
        {
            return this.GetValue(MinimumChangedCommandParameterProperty);
        }

        set
        {
            this.SetValue(MinimumChangedCommandParameterProperty, value);
        }
    }

    /// <summary>
    /// Identifies the <see cref="MaximumChangedCommand"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty MaximumChangedCommandProperty = DependencyProperty.Register("MaximumChangedCommand", typeof(ICommand), typeof(BindableProgressBar), new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="MaximumChangedCommandParameter"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty MaximumChangedCommandParameterProperty = DependencyProperty.Register("MaximumChangedCommandParameter", typeof(object), typeof(BindableProgressBar), new PropertyMetadata(null));

    /// <summary>
    /// Gets or sets the maximum changed command.
    /// </summary>
    /// <value>
    /// The maximum changed command.
    /// </value>
    public ICommand? MaximumChangedCommand
    {
        get
        {
            return (ICommand)this.GetValue(MaximumChangedCommandProperty);
        }

        set
        {
            this.SetValue(MaximumChangedCommandProperty, value);
        }
    }

    /// <summary>
    /// Gets or sets the maximum changed command parameter.
    /// </summary>
    /// <value>
    /// The maximum changed command parameter.
    /// </value>
    public object? MaximumChangedCommandParameter
    {
        get
        {
            return this.GetValue(MaximumChangedCommandParameterProperty);
        }

        set
        {
            this.SetValue(MaximumChangedCommandParameterProperty, value);
        }
    }

    /// <summary>
    /// Called when the <see cref="ProgressBar.Value" /> property changes.
    /// </summary>
    /// <param name="oldValue">The old value.</param>
    /// <param name="newValue">The new value.</param>
    protected override void OnValueChanged(double oldValue, double newValue)
    {
        base.OnValueChanged(oldValue, newValue);

        // Fires on every change of Value, including changes caused by coercion when Minimum or
        // Maximum moves, so a frequently updated bar executes the command that many times on the
        // UI thread.
        this.ValueChangedCommand?.ExecuteIfCanExecute(this.ValueChangedCommandParameter);
    }

    /// <summary>
    /// Called when the <see cref="ProgressBar.Minimum" /> property changes.
    /// </summary>
    /// <param name="oldMinimum">The old minimum.</param>
    /// <param name="newMinimum">The new minimum.</param>
    protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
    {
        base.OnMinimumChanged(oldMinimum, newMinimum);

        // Changing Minimum can coerce Value, so ValueChangedCommand may also run as a consequence
        // of this change, after it or before it depending on the base handling.
        this.MinimumChangedCommand?.ExecuteIfCanExecute(this.MinimumChangedCommandParameter);
    }

    /// <summary>
    /// Called when the <see cref="ProgressBar.Maximum" /> property changes.
    /// </summary>
    /// <param name="oldMaximum">The old maximum.</param>
    /// <param name="newMaximum">The new maximum.</param>
    protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
    {
        base.OnMaximumChanged(oldMaximum, newMaximum);

        // Runs after the base handler has re-coerced Value against the new Maximum; for example,
        // lowering Maximum from 100 to 50 with Value at 80 can also trigger ValueChangedCommand.
        this.MaximumChangedCommand?.ExecuteIfCanExecute(this.MaximumChangedCommandParameter);
    }
}
