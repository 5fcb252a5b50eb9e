/*
 * Keeps a bound list of T for an items control, plus a display member path and a corner radius,
 * with helpers that edit the list in place. The constructor creates an empty ObservableCollection,
 * so the helpers work at once. The helpers do nothing if ItemsSource has since been set to null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableItemsControlViewModel<T> : BindableControlViewModel, IBindableItemsControlViewModel<T>
    {
        #region Fields

        private ObservableCollection<T> _ItemsSource;

        private string _DisplayMemberPath;

        private IBindableCornerRadius _CornerRadius;

        #endregion

        #region Properties

        public ObservableCollection<T> ItemsSource
        {
            get { return _ItemsSource; }
            set { SetProperty(ref _ItemsSource, value); }
        }

        public string DisplayMemberPath
        {
            get { return _DisplayMemberPath; }
            set { SetProperty(ref _DisplayMemberPath, value); }
        }

        public IBindableCornerRadius CornerRadius
        {
            get { return _CornerRadius; }
            set { SetProperty(ref _CornerRadius, value); }
        }

        #endregion

        #region Constructors

        protected internal BindableItemsControlViewModel()
        {
            ItemsSource = new ObservableCollection<T>();
        }

        #endregion

        #region Public Methods

        public void AddItem(T item)
        {
            // Duplicates are allowed: the item is appended even if it is already present.
            ItemsSource?.Add(item);
        }
        public void AddItems(IEnumerable<T> items)
        {
            if (items == null || ItemsSource == null)
                return;

            foreach (var item in items)
                ItemsSource.Add(item);
        }
        public void AddItems(params T[] items)
        {
            if (ItemsSource == null)
                return;

            foreach (var item in items)
                ItemsSource.Add(item);
        }

        /// <summary>
        /// Removes only the first equal item, and does nothing when no item matches.
        /// </summary>
        public void RemoveItem(T item)
        {
            ItemsSource?.Remove(item);
        }
        /// <summary>
        /// An index outside 0..Count-1 throws ArgumentOutOfRangeException from the collection.
        /// </summary>
        public void RemoveAtItem(int index)
        {
            ItemsSource?.RemoveAt(index);
        }
        public void Clear()
        {
            ItemsSource?.Clear();
        }

        public void InsertItem(int index, T item)
        {
            ItemsSource?.Insert(index, item);
        }
        public void InsertItems(int index, IEnumerable<T> items)
        {
            if (items == null || ItemsSource == null)
                return;

            foreach (var item in items)
            {
                // Indices past the end append instead of throwing. With [a,b], InsertItems(1, x,
                // y) gives [a,x,y,b], and InsertItems(5, x, y) gives [a,b,x,y]. A negative index
                // still throws.
                if (index < ItemsSource.Count)
                    ItemsSource.Insert(index, item);
                else
                    ItemsSource.Add(item);

                // Advancing the index keeps the inserted items in the order they were given.
                index++;
            }
        }
        public void InsertItems(int index, params T[] items)
        {
            if (ItemsSource == null)
                return;

            foreach (var item in items)
            {
                if (index < ItemsSource.Count)
                    ItemsSource.Insert(index, item);
                else
                    ItemsSource.Add(item);

                index++;
            }
        }

        public bool HasItems()
        {
            // When ItemsSource is null, the lifted comparison null > 0 is false, so this returns
            // false instead of throwing.
            return ItemsSource?.Count > 0;
        }

        #endregion
    }
}
