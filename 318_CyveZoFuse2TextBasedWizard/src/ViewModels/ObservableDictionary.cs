using System.Collections.Generic;
using System.Collections.Specialized;

namespace CyveZo.Fuse2.TextBasedWizard.ViewModels
{
    /// <summary>
    /// A dictionary that tells its bindings when entries are added, removed or cleared.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, INotifyCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public new void Add(TKey key, TValue value)
        {
            base.Add(key, value);
            OnReset();
        }

        public new bool Remove(TKey key)
        {
            bool removed = base.Remove(key);
            if (removed)
            {
                OnReset();
            }
            return removed;
        }

        public new void Clear()
        {
            base.Clear();
            OnReset();
        }

        private void OnReset()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
