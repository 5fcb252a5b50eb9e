/*
 * Holds a sort direction and a column index for a list, each stored through SetProperty. The
 * constructor can be called only from derived types or from the same assembly.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.ComponentModel;

namespace CyveZo.Fuse3.Bindable;

public class BindableListSortingViewModel : BindableBaseViewModel, IBindableListSortingViewModel
{
    protected internal BindableListSortingViewModel() 
    { 

    }

    private ListSortDirection _ListSortDirection;
    public ListSortDirection ListSortDirection
    {
        get => _ListSortDirection;
        set => SetProperty(ref _ListSortDirection, value);
    }

    private int _ColumnIndex;
    public int ColumnIndex
    {
        get => _ColumnIndex;
        set => SetProperty(ref _ColumnIndex, value);
    }

}
