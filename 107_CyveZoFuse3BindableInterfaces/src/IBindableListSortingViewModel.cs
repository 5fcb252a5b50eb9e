/*
 * Sorting state for a list: a direction from System.ComponentModel and an integer column index
 * with no declared range.
 */
using System.ComponentModel;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableListSortingViewModel : IBindableBaseViewModel
    {
        ListSortDirection ListSortDirection { get; set; }
        int ColumnIndex { get; set; }
    }
}
