/*
 * Adds nothing to its generic base class beyond implementing the list box item interface.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableListBoxItemViewModel<T> : BindableContentControlSelectionViewModel<T>, IBindableListBoxItemViewModel<T>
    {
        protected internal BindableListBoxItemViewModel() { }
    }
}
