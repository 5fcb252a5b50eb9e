using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.Interfaces;

/// <summary>
/// Items are untyped objects, so SelectedItem and SelectedItemParent must be cast by the consumer;
/// both may be null when nothing is selected.
/// </summary>
public interface IBindableTreeViewModel : IBindableItemsControlViewModel<object>
{
    /// <summary>
    /// Gets or sets the currently selected (highlighted) item in the TreeView. 
    /// </summary>
    object SelectedItem { get; set; }

    /// <summary>
    /// Gets or sets the parent item of the currently selected item in the System.Windows.Controls.TreeView. 
    /// </summary>
    object SelectedItemParent { get; set; }

    /// <summary>
    /// Gets or sets a command to invoke when the SelectedItem property changes.
    /// </summary>
    ICommand SelectedItemChangedCommand { get; set; }

    /// <summary>
    /// Gets or sets a user-defined value that is passed to the ICommand implementation specified in the SelectedItemChangedCommand property. 
    /// </summary>
    object SelectedItemChangedCommandParameter { get; set; }
}
