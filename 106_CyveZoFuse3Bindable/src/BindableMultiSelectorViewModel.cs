/*
 * Adds a list of several selected items beside the single SelectedItem of its selector base. The
 * list starts null and, unlike SelectedItem, is not validated against ItemsSource.
 */
using System.Collections.Generic;

using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableMultiSelectorViewModel<T> : BindableSelectorViewModel<T>, IBindableMultiSelectorViewModel<T>
    {
        private IList<T> _SelectedItems;

        public IList<T> SelectedItems
        {
            get { return _SelectedItems; }
            set { SetProperty(ref _SelectedItems, value); }
        }

        protected internal BindableMultiSelectorViewModel() { }
    }
}
