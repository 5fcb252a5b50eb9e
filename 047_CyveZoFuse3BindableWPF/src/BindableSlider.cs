/*
 * Adds bindable ICommand hooks to a WPF Slider so that slider activity can reach a view model
 * without code-behind. Each hooked action has a command property and a parameter property, both
 * stored as dependency properties so XAML can bind them. Each override first runs the Slider's own
 * handling and then hands the matching command and its parameter to ExecuteIfCanExecute. A command
 * whose property is null is skipped, and the event data (old and new values, drag offsets) is
 * never passed on; the command receives only its bound parameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.WPF;

/// <summary>
/// Slider subclass whose only state is its dependency properties; it has no instance fields and no
/// constructor of its own.
/// </summary>
public class BindableSlider : Slider
{
    /// <summary>
    /// Every command property and parameter property is registered with a null default, so an
    /// unbound command stays null and its override runs only the base behaviour.
    /// </summary>
    public static readonly DependencyProperty DecreaseLargeCommandProperty =
        DependencyProperty.Register(nameof(DecreaseLargeCommand), typeof(ICommand), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty DecreaseLargeCommandParameterProperty =
        DependencyProperty.Register(nameof(DecreaseLargeCommandParameter), typeof(object), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty DecreaseSmallCommandProperty =
        DependencyProperty.Register(nameof(DecreaseSmallCommand), typeof(ICommand), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty DecreaseSmallCommandParameterProperty =
        DependencyProperty.Register(nameof(DecreaseSmallCommandParameter), typeof(object), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty IncreaseLargeCommandProperty =
        DependencyProperty.Register(nameof(IncreaseLargeCommand), typeof(ICommand), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty IncreaseLargeCommandParameterProperty =
        DependencyProperty.Register(nameof(IncreaseLargeCommandParameter), typeof(object), typeof(BindableSlider), new PropertyMetadata(null));

    /// <summary>
    /// The field name repeats "Command", but the property is registered as IncreaseSmallCommand, so
    /// bindings and setters in XAML use that name.
    /// </summary>
    public static readonly DependencyProperty IncreaseSmallCommandCommandProperty =
        DependencyProperty.Register(nameof(IncreaseSmallCommand), typeof(ICommand), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty IncreaseSmallCommandParameterProperty =
        DependencyProperty.Register(nameof(IncreaseSmallCommandParameter), typeof(object), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty MaximizeValueCommandProperty =
        DependencyProperty.Register(nameof(MaximizeValueCommand), typeof(ICommand), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty MaximizeValueCommandParameterProperty =
        DependencyProperty.Register(nameof(MaximizeValueCommandParameter), typeof(object), typeof(BindableSlider), new PropertyMetadata(null));

    /// <summary>
    /// As with the IncreaseSmall field, the property is registered as MinimizeValueCommand despite
    /// the field's name.
    /// </summary>
    public static readonly DependencyProperty MinimizeValueCommandCommandProperty =
        DependencyProperty.Register(nameof(MinimizeValueCommand), typeof(ICommand), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty MinimizeValueCommandParameterProperty =
        DependencyProperty.Register(nameof(MinimizeValueCommandParameter), typeof(object), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty ThumbDragCompletedCommandProperty =
        DependencyProperty.Register(nameof(ThumbDragCompletedCommand), typeof(ICommand), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty ThumbDragCompletedCommandParameterProperty =
        DependencyProperty.Register(nameof(ThumbDragCompletedCommandParameter), typeof(object), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty ThumbDragDeltaCommandProperty =
        DependencyProperty.Register(nameof(ThumbDragDeltaCommand), typeof(ICommand), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty ThumbDragDeltaCommandParameterProperty =
        DependencyProperty.Register(nameof(ThumbDragDeltaCommandParameter), typeof(object), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty ThumbDragStartedCommandProperty =
        DependencyProperty.Register(nameof(ThumbDragStartedCommand), typeof(ICommand), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty ThumbDragStartedCommandParameterProperty =
        DependencyProperty.Register(nameof(ThumbDragStartedCommandParameter), typeof(object), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty MaximumChangedCommandProperty =
        DependencyProperty.Register(nameof(MaximumChangedCommand), typeof(ICommand), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty MaximumChangedCommandParameterProperty =
        DependencyProperty.Register(nameof(MaximumChangedCommandParameter), typeof(object), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty MinimumChangedCommandProperty =
        DependencyProperty.Register(nameof(MinimumChangedCommand), typeof(ICommand), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty MinimumChangedCommandParameterProperty =
        DependencyProperty.Register(nameof(MinimumChangedCommandParameter), typeof(object), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty ValueChangedCommandProperty =
        DependencyProperty.Register(nameof(ValueChangedCommand), typeof(ICommand), typeof(BindableSlider), new PropertyMetadata(null));

    public static readonly DependencyProperty ValueChangedCommandParameterProperty =
        DependencyProperty.Register(nameof(ValueChangedCommandParameter), typeof(object), typeof(BindableSlider), new PropertyMetadata(null));

    /// <summary>
    /// The CLR wrappers only forward to GetValue and SetValue. WPF bindings go straight to the
    /// dependency property and skip these accessors, so no logic should be added to them.
    /// </summary>
    public ICommand DecreaseLargeCommand
    {
        get => (ICommand)GetValue(DecreaseLargeCommandProperty);
        set => SetValue(DecreaseLargeCommandProperty, value);
    }

    public object DecreaseLargeCommandParameter
    {
        get => GetValue(DecreaseLargeCommandParameterProperty);
        set => SetValue(DecreaseLargeCommandParameterProperty, value);
    }

    public ICommand DecreaseSmallCommand
    {
        get => (ICommand)GetValue(DecreaseSmallCommandProperty);
        set => SetValue(DecreaseSmallCommandProperty, value);
    }

    public object DecreaseSmallCommandParameter
    {
        get => GetValue(DecreaseSmallCommandParameterProperty);
        set => SetValue(DecreaseSmallCommandParameterProperty, value);
    }

    public ICommand IncreaseLargeCommand
    {
        get => (ICommand)GetValue(IncreaseLargeCommandProperty);
        set => SetValue(IncreaseLargeCommandProperty, value);
    }

    public object IncreaseLargeCommandParameter
    {
        get => GetValue(IncreaseLargeCommandParameterProperty);
        set => SetValue(IncreaseLargeCommandParameterProperty, value);
    }

    public ICommand IncreaseSmallCommand
    {
        get => (ICommand)GetValue(IncreaseSmallCommandCommandProperty);
        set => SetValue(IncreaseSmallCommandCommandProperty, value);
    }

    public object IncreaseSmallCommandParameter
    {
        get => GetValue(IncreaseSmallCommandParameterProperty);
        set => SetValue(IncreaseSmallCommandParameterProperty, value);
    }

    public ICommand MaximizeValueCommand
    {
        get => (ICommand)GetValue(MaximizeValueCommandProperty);
        set => SetValue(MaximizeValueCommandProperty, value);
    }

    public object MaximizeValueCommandParameter
    {
        get => GetValue(MaximizeValueCommandParameterProperty);
        set => SetValue(MaximizeValueCommandParameterProperty, value);
    }

    public ICommand MinimizeValueCommand
    {
        get => (ICommand)GetValue(MinimizeValueCommandCommandProperty);
        set => SetValue(MinimizeValueCommandCommandProperty, value);
    }

    public object MinimizeValueCommandParameter
    {
        get => GetValue(MinimizeValueCommandParameterProperty);
        set => SetValue(MinimizeValueCommandParameterProperty, value);
    }

    public ICommand ThumbDragCompletedCommand
    {
        get => (ICommand)GetValue(ThumbDragCompletedCommandProperty);
        set => SetValue(ThumbDragCompletedCommandProperty, value);
    }

    public object ThumbDragCompletedCommandParameter
    {
        get => GetValue(ThumbDragCompletedCommandParameterProperty);
        set => SetValue(ThumbDragCompletedCommandParameterProperty, value);
    }

    public ICommand ThumbDragDeltaCommand
    {
        get => (ICommand)GetValue(ThumbDragDeltaCommandProperty);
        set => SetValue(ThumbDragDeltaCommandProperty, value);
    }

    public object ThumbDragDeltaCommandParameter
    {
        get => GetValue(ThumbDragDeltaCommandParameterProperty);
        set => SetValue(ThumbDragDeltaCommandParameterProperty, value);
    }

    public ICommand ThumbDragStartedCommand
    {
        get => (ICommand)GetValue(ThumbDragStartedCommandProperty);
        set => SetValue(ThumbDragStartedCommandProperty, value);
    }

    public object ThumbDragStartedCommandParameter
    {
        get => GetValue(ThumbDragStartedCommandParameterProperty);
        set => SetValue(ThumbDragStartedCommandParameterProperty, value);
    }

    public ICommand MaximumChangedCommand
    {
        get => (ICommand)GetValue(MaximumChangedCommandProperty);
        set => SetValue(MaximumChangedCommandProperty, value);
    }

    public object MaximumChangedCommandParameter
    {
        get => GetValue(MaximumChangedCommandParameterProperty);
        set => SetValue(MaximumChangedCommandParameterProperty, value);
    }

    public ICommand MinimumChangedCommand
    {
        get => (ICommand)GetValue(MinimumChangedCommandProperty);
        set => SetValue(MinimumChangedCommandProperty, value);
    }

    public object MinimumChangedCommandParameter
    {
        get => GetValue(MinimumChangedCommandParameterProperty);
        set => SetValue(MinimumChangedCommandParameterProperty, value);
    }

    public ICommand ValueChangedCommand
    {
        get => (ICommand)GetValue(ValueChangedCommandProperty);
        set => SetValue(ValueChangedCommandProperty, value);
    }

    public object ValueChangedCommandParameter
    {
        get => GetValue(ValueChangedCommandParameterProperty);
        set => SetValue(ValueChangedCommandParameterProperty, value);
    }

    /// <summary>
    /// Overriding DefaultStyleKey makes WPF look for a theme style keyed to BindableSlider rather
    /// than to Slider, so such a style must be available for the control to get a template.
    /// </summary>
    static BindableSlider()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BindableSlider), new FrameworkPropertyMetadata(typeof(BindableSlider)));
    }

    /// <summary>
    /// The base call runs first, so by the time the command executes the Slider has already moved
    /// Value down by LargeChange.
    /// </summary>
    protected override void OnDecreaseLarge()
    {
        base.OnDecreaseLarge();

        // The parameter is read when the action happens, so the command receives whatever value is
        // bound at that moment.
        DecreaseLargeCommand?.ExecuteIfCanExecute(DecreaseLargeCommandParameter);
    }

    protected override void OnDecreaseSmall()
    {
        base.OnDecreaseSmall();

        DecreaseSmallCommand?.ExecuteIfCanExecute(DecreaseSmallCommandParameter);
    }

    protected override void OnIncreaseLarge()
    {
        base.OnIncreaseLarge();

        IncreaseLargeCommand?.ExecuteIfCanExecute(IncreaseLargeCommandParameter);
    }

    /// <summary>
    /// The base call moves Value up by SmallChange before the command runs.
    /// </summary>
    protected override void OnIncreaseSmall()
    {
        base.OnIncreaseSmall();

        IncreaseSmallCommand?.ExecuteIfCanExecute(IncreaseSmallCommandParameter);
    }

    /// <summary>
    /// The old and new maxima are not forwarded; a command that needs the new bound must read it
    /// through its own parameter or binding.
    /// </summary>
    protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
    {
        base.OnMaximumChanged(oldMaximum, newMaximum);

        MaximumChangedCommand?.ExecuteIfCanExecute(MaximumChangedCommandParameter);
    }

    /// <summary>
    /// If Minimum is raised above Value, the Slider coerces Value, so ValueChangedCommand can run
    /// as well.
    /// </summary>
    protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
    {
        base.OnMinimumChanged(oldMinimum, newMinimum);

        MinimumChangedCommand?.ExecuteIfCanExecute(MinimumChangedCommandParameter);
    }

    /// <summary>
    /// Runs once, when the user releases the thumb. This makes it a natural place to commit a value
    /// instead of reacting to every intermediate change.
    /// </summary>
    protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
    {
        base.OnThumbDragCompleted(e);

        ThumbDragCompletedCommand?.ExecuteIfCanExecute(ThumbDragCompletedCommandParameter);
    }

    /// <summary>
    /// Runs on every drag movement, so the command executes many times during one drag.
    /// </summary>
    protected override void OnThumbDragDelta(DragDeltaEventArgs e)
    {
        base.OnThumbDragDelta(e);

        ThumbDragDeltaCommand?.ExecuteIfCanExecute(ThumbDragDeltaCommandParameter);
    }

    /// <summary>
    /// Runs once, when a thumb drag begins.
    /// </summary>
    protected override void OnThumbDragStarted(DragStartedEventArgs e)
    {
        base.OnThumbDragStarted(e);

        ThumbDragStartedCommand?.ExecuteIfCanExecute(ThumbDragStartedCommandParameter);
    }

    /// <summary>
    /// The base call sets Value to Maximum before the command runs.
    /// </summary>
    protected override void OnMaximizeValue()
    {
        base.OnMaximizeValue();

        MaximizeValueCommand?.ExecuteIfCanExecute(MaximizeValueCommandParameter);
    }

    /// <summary>
    /// The base call sets Value to Minimum before the command runs.
    /// </summary>
    protected override void OnMinimizeValue()
    {
        base.OnMinimizeValue();

        MinimizeValueCommand?.ExecuteIfCanExecute(MinimizeValueCommandParameter);
    }

    /// <summary>
    /// Runs for every change to Value, whether it comes from user input, a binding or coercion. For
    /// example, with Value 8 and Maximum lowered from 10 to 5, Value is coerced to 5, so both
    /// MaximumChangedCommand and ValueChangedCommand execute.
    /// </summary>
    protected override void OnValueChanged(double oldValue, double newValue)
    {
        base.OnValueChanged(oldValue, newValue);

        ValueChangedCommand?.ExecuteIfCanExecute(ValueChangedCommandParameter);
    }
}
