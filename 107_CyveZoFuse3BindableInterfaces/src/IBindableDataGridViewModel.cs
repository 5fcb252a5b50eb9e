/*
 * Data grid contract built on multi-selection, adding a sorting view model and command/parameter
 * pairs for selection changes and selected-cell changes.
 */
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableDataGridViewModel<T> : IBindableMultiSelectorViewModel<T>
    {
        IBindableListSortingViewModel ListSortingViewModel { get; set; }
        ICommand SelectionChangedCommand { get; set; }
        object SelectionChangedCommandParameter { get; set; }
        ICommand SelectedCellsChangedCommand { get; set; }
        object SelectedCellsChangedCommandParameter { get; set; }
    }
}
