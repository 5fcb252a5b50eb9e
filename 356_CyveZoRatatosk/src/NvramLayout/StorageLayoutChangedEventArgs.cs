using System;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Carries the layout item that changed in a storage layout and the kind of change.
    /// </summary>
    public class StorageLayoutChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The item the change applies to, exactly as passed to the constructor.
        /// </summary>
        public LayoutItem LayoutItem { get; }

        /// <summary>
        /// The kind of change made to LayoutItem.
        /// </summary>
        public StorageLayoutChangedActions StorageLayoutChangedAction { get; }

        public StorageLayoutChangedEventArgs(LayoutItem layoutItem, StorageLayoutChangedActions storageLayoutChangedAction)
        {
            this.LayoutItem = layoutItem;
            StorageLayoutChangedAction = storageLayoutChangedAction;
        }
    }
}
