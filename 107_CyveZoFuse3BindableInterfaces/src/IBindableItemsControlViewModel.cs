/*
 * Items control contract over an ObservableCollection<T>, with display path, corner radius and
 * list-editing methods that include index-based insert and remove.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableItemsControlViewModel<T> : IBindableControlViewModel
    {
        string DisplayMemberPath { get; set; }
        ObservableCollection<T> ItemsSource { get; set; }
        IBindableCornerRadius CornerRadius { get; set; }
        void AddItem(T item);
        void AddItems(IEnumerable<T> items);
        /// <summary>
        /// Passing a T[] binds to this params overload rather than the IEnumerable&lt;T&gt; one, as
        /// does AddItems(a, b); InsertItems follows the same rule.
        /// </summary>
        void AddItems(params T[] items);
        void RemoveItem(T item);
        void RemoveAtItem(int index);
        void Clear();
        void InsertItem(int index, T item);
        void InsertItems(int index, IEnumerable<T> items);
        void InsertItems(int index, params T[] items);
        bool HasItems();
    }
}
