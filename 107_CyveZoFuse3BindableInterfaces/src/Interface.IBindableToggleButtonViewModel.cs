using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// ToggleButton is a control that derives from ButtonBase and provides a button that can preserve its state, 
/// the check box--for example, CheckBox is derived from ToggleButton and gives you the same properties (but sometimes different names).
/// </summary>
public interface IBindableToggleButtonViewModel<T> : IBindableContentControlViewModel<T>
{
    /// <summary>
    /// Gets or sets a value that indicates whether the ToggleButton is checked. This is a Boolean value: true if the ToggleButton is checked; false if it is not.
    /// </summary>
    bool? IsChecked
    {
        // Null means the indeterminate state, which is only reachable when IsThreeState is true.
        get; set;
    }

    /// <summary>
    /// Indicates whether the ToggleButton supports two or three states. It is a dependency property.
    /// </summary>
    bool IsThreeState
    {
        // When false, toggling cycles only between true and false and IndeterminateCommand is
        // never expected to fire.
        get; set;
    }

    /// <summary>
    /// Gets or sets the routed command that is invoked when the ToggleButton changes to the checked state.
    /// </summary>
    ICommand CheckedCommand
    {
        // Each state command has its own parameter property, so a view can pass different data per
        // transition.
        get; set;
    }

    /// <summary>
    /// Gets or sets a user-defined value that is passed to the ICommand implementation specified in the CheckedCommand property. 
    /// </summary>
    object CheckedCommandParameter
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the command to invoke when this button is pressed. 
    /// </summary>
    ICommand Command
    {
        // Command fires on every press, independent of the state-specific commands, so a press can
        // trigger both it and a state command.
        get; set;
    }

    /// <summary>
    /// Gets a user-defined value that is passed to the ICommand implementation specified in the Command property. 
    /// </summary>
    object CommandParameter
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the routed command that is invoked when the ToggleButton changes to the indeterminate state.
    /// </summary>
    ICommand IndeterminateCommand
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets a user-defined value that is passed to the ICommand implementation specified in the IndeterminateCommand property. 
    /// </summary>
    object IndeterminateCommandParameter
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the routed command that is invoked when the ToggleButton changes to the checked or unchecked state.
    /// </summary>
    ICommand ToggleCommand
    {
        // Raised for both checked and unchecked transitions, so handlers read IsChecked to tell
        // which one occurred.
        get; set;
    }

    /// <summary>
    /// Gets or sets a user-defined value that is passed to the ICommand implementation specified in the ToggleCommand property. 
    /// </summary>
    object ToggleCommandParameter
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets the routed command that is invoked when the ToggleButton changes to the unchecked state.
    /// </summary>
    ICommand UncheckedCommand
    {
        get; set;
    }

    /// <summary>
    /// Gets or sets a user-defined value that is passed to the ICommand implementation specified in the UncheckedCommand property. 
    /// </summary>
    object UncheckedCommandParameter
    {
        get; set;
    }
}
