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
