/*
 * A menu base is an items control whose items are themselves menu item view models of T.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableMenuBaseViewModel<T> : BindableItemsControlViewModel<IBindableMenuItemViewModel<T>>, IBindableMenuBaseViewModel<T>
    {
        protected internal BindableMenuBaseViewModel() { }
    }
}
