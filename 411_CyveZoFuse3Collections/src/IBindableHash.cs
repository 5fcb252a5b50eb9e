using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace CyveZo.Fuse3.Collections
{
    /// <summary>
    /// A dictionary keyed by name that views bind to by key (Strings[Name]) and that tells them
    /// when an entry changes.
    /// </summary>
    public interface IBindableHash<T> : IDictionary<string, T>, INotifyPropertyChanged, INotifyCollectionChanged
    {
        /// <summary>
        /// Adds the tuple's second item under its first.
        /// </summary>
        void AddTuple(Tuple<string, T> tuple);
    }
}
