/*
 * Selector with an extra list of all selected items.
 */
using System.Collections.Generic;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableMultiSelectorViewModel<T> : IBindableSelectorViewModel<T>
    {
        IList<T> SelectedItems { get; set; }
    }
}
