using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// A list that tells its bindings of each change, with the List lookups its users call.
    /// </summary>
    public class ObservableList<T> : ObservableCollection<T>
    {
        public ObservableList()
        {
        }

        public ObservableList(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>Raised with each item added.</summary>
        public event EventHandler<DEventArgs> ItemAdded;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (ItemAdded != null)
                ItemAdded(this, new DEventArgs(item));
        }

        public int RemoveAll(Predicate<T> match)
        {
            List<T> removed = this.Where(item => match(item)).ToList();
            removed.ForEach(item => Remove(item));
            return removed.Count;
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items.ToList())
            {
                Add(item);
            }
        }

        public T Find(Predicate<T> match)
        {
            return this.FirstOrDefault(item => match(item));
        }

        public bool Exists(Predicate<T> match)
        {
            return this.Any(item => match(item));
        }

        public void ForEach(Action<T> action)
        {
            foreach (T item in this.ToList())
            {
                action(item);
            }
        }
    }

    /// <summary>
    /// The item a collection added or removed.
    /// </summary>
    public class DEventArgs : EventArgs
    {
        public DEventArgs(object data)
        {
            Data = data;
        }

        public object Data { get; private set; }
    }
}
