using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Linq;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Represents a protected pointer collection, consisting of an ordered collection of protected pointers, each pointing
    /// at different layout item in the NVRAM layout.
    /// </summary>
    public abstract class ProtectedPointerCollection<T> : FixedSizeLayoutItem, IProtectedPointerCollection, ILayoutItemReferencer
        where T : ProtectedPointerCollectionEntry
    {
        #region Fields

        /// <summary>
        /// Returns an ordered collection of protected pointer for the table.
        /// </summary>
        /// <value>Ordered collection of protected pointers.</value>
        protected ObservableCollection<T> Entries { get; }

        #endregion // Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtectedPointerCollection{T}"/> class.
        /// </summary>
        /// <param name="name">Name of the <see cref="ProtectedPointerCollection{T}"/>.</param>
        /// <param name="startAddress">Start address of the <see cref="ProtectedPointerCollection{T}"/>.</param>
        /// <param name="size">Size of the <see cref="ProtectedPointerCollection{T}"/> in bytes.</param>
        /// <param name="ignoreCrc"><c>true</c> to set <see cref="LayoutItem.IgnoreCrc"/> to indicate that the CRC should
        /// not be read or written.</param>
        internal ProtectedPointerCollection(string name, int startAddress, int size, bool ignoreCrc)
            : base(name, startAddress, size, ignoreCrc)
        {
            // The collection is created empty and not yet observed; change tracking is only hooked
            // up in Initialize, so entries added before then get no layout item listeners.
            Entries = new ObservableCollection<T>();
        }

        /// <summary>
        /// Builds one entry of the concrete kind; called both when a layout item is added and when
        /// an entry is created by name, address and size.
        /// </summary>
        protected abstract T CreateItem(string name, int startAddress, long sizeInBytes);

        /// <summary>
        /// Must set Size from the current entry count; every add and remove calls it so the layout
        /// footprint follows the table.
        /// </summary>
        protected abstract void UpdateInternalSize();

        #region IProtectedPointerCollection

        /// <inheritdoc/>
        public void Add(LayoutItem layoutItem, Dictionary<string, string> customData = null)
        {
            if (layoutItem == null)
            {
                throw new ArgumentNullException(nameof(layoutItem));
            }

            // This entry is only a template for name, length and address; AddItem then builds and
            // stores its own entry from those values.
            T entry = CreateItem(layoutItem.DisplayName, layoutItem.StartAddress, layoutItem.Size);

            // AddItem throws if the name is already present or no layout item carries it, so a
            // layout item can be pointed at only once.
            AddItem(entry.Name, entry.ReadLengthInBytes, entry.Address, customData);
        }

        public bool Update(LayoutItem layoutItem, Dictionary<string, string> customData)
        {
            // Entries are matched to layout items by display name only, so renames must be
            // mirrored here to keep lookups working.
            T entry = Entries.FirstOrDefault(x => x.Name == layoutItem.DisplayName);

            // Returns false both for an unknown item and for null custom data; a bad key or an
            // unparsable value throws instead.
            return (entry != null) && UpdateEntryWithCustomData(entry, customData);
        }

        public bool Remove(LayoutItem layoutItem)
        {
            return (layoutItem == null) ? throw new ArgumentNullException(nameof(layoutItem)) : RemoveItem(layoutItem.DisplayName);
        }

        #endregion // IProtectedPointerCollection

        /// <summary>
        /// Performs any initialization that needs to occur after laying out the storage.
        /// </summary>
        public void Initialize()
        {
            // Track changes to table
            Entries.CollectionChanged += Entries_CollectionChanged;

            // Because there's a check for the layout items which means that these items have to be laid out
            // it will fail unless this method is called after all layout items has been laid out
            foreach (T entry in Entries)
            {
                // A null result, meaning no layout item with this name, is skipped by
                // AddEventListenersForLayoutItem, so such entries stay in the table untracked.
                AddEventListenersForLayoutItem(GetLayoutItemWithDisplayName(entry.Name));

                // Handle protected pointer renames
                entry.EntryReNamed += EntryRenamed;
            }
        }

        #region Methods

        /// <summary>
        /// Removes an item in the <see cref="ProtectedPointerCollection{T}"/>.
        /// </summary>
        /// <param name="displayName">The display name of the <see cref="ProtectedPointerCollectionEntry"/> to remove.</param>
        /// <returns><c>true</c> if the item was removed, <c>false</c> otherwise.</returns>
        public bool RemoveItem(string displayName)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(displayName));
            }

            // A missing name gives null here, and removing null from the collection returns false,
            // so an unknown name gives false without an exception.
            T item = Entries.FirstOrDefault(x => x.Name == displayName);

            if (!Entries.Remove(item))
            {
                return false;
            }

            // Recomputed only after an actual removal, so Size keeps matching the entry count.
            UpdateInternalSize();

            return true;
        }

        /// <summary>
        /// Adds a new item at the end of this collection and includes the provided customData if no exceptions are encountered.
        /// </summary>
        /// <param name="displayName">The display name of the item to add.</param>
        /// <param name="sizeInBytes">The size in bytes of the item.</param>
        /// <param name="address">The address of the item.</param>
        /// <param name="customData">Optional custom data to be stored with the new item.</param>
        /// <returns>The added item.</returns>
        private T AddItem(string displayName, long sizeInBytes, int address, Dictionary<string, string> customData)
        {
            // The public overload has already added the entry and fired CollectionChanged before
            // the custom data is applied; if that data throws, the entry stays in the table.
            T entry = AddItem(displayName, sizeInBytes, address) as T;
            UpdateEntryWithCustomData(entry, customData);
            return entry;
        }

        /// <summary>
        /// Adds a new item at the end of this collection.
        /// </summary>
        /// <param name="displayName">The display name of the item to add.</param>
        /// <param name="sizeInBytes">The size in bytes of the item.</param>
        /// <param name="address">The address of the item.</param>
        /// <returns>The added item.</returns>
        public ProtectedPointerCollectionEntry AddItem(string displayName, long sizeInBytes, int address)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(displayName));
            }
            // Names are the lookup key throughout this class, so duplicates are refused up front.
            if (Entries.FirstOrDefault(entry => entry.Name == displayName) != null)
            {
                throw new ArgumentException("Item with displayName: " + displayName + ", is already in protected pointer collection");
            }
            // Requires a laid-out item with this name, which also means a StorageLayout must be
            // set.
            if (GetLayoutItemWithDisplayName(displayName) == null)
            {
                throw new ArgumentException("Layout item with display name " + displayName + " does not exist on StorageLayout");
            }

            T protectedPointer = CreateItem(displayName, address, sizeInBytes);
            // This Add raises CollectionChanged, which subscribes to the layout item's events once
            // Initialize has run.
            Entries.Add(protectedPointer);
            UpdateInternalSize();

            return protectedPointer;
        }

        /// <summary>
        /// Updates the specified item.
        /// </summary>
        /// <param name="displayName">Display name of the item to update.</param>
        /// <param name="newSizeInBytes">The new <see cref="ProtectedPointerCollectionEntry.ReadLengthInBytes"/> value of the item.</param>
        /// <param name="newDisplayName">The new <see cref="ProtectedPointerCollectionEntry.Name"/>.</param>
        /// <param name="newAddress">The new <see cref="ProtectedPointerCollectionEntry.Address"/>.</param>
        /// <returns><c>true</c> if the specified item was updated, <c>false</c> otherwise.</returns>
        public bool UpdateItem(string displayName, long? newSizeInBytes = null, string newDisplayName = null, int? newAddress = null)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(displayName));
            }

            T item = Entries.FirstOrDefault(entry => entry.Name == displayName);

            if (item == null)
            {
                return false;
            }

            // A null argument keeps the current value, so callers change only the fields they
            // pass.
            item.Address = newAddress ?? item.Address;
            // Setting Name can raise EntryReNamed, which moves the layout item subscriptions to
            // the new name.
            item.Name = newDisplayName ?? item.Name;
            item.ReadLengthInBytes = newSizeInBytes ?? item.ReadLengthInBytes;

            return true;
        }

        /// <summary>
        /// Listens for changes to Entries in order add or remove event listeners from layout items.
        /// </summary>
        private void Entries_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs eventArgs)
        {
            // A Reset, as raised by Clear, carries no OldItems, so listeners on cleared entries
            // are not removed here.
            if (!(eventArgs.OldItems is null))
            {
                foreach (ProtectedPointerCollectionEntry protectedPointer in eventArgs.OldItems)
                {
                    LayoutItem layoutItem = GetLayoutItemWithDisplayName(protectedPointer.Name);
                    RemoveEventListenersForLayoutItem(layoutItem);

                    protectedPointer.EntryReNamed -= EntryRenamed;
                }
            }

            if (!(eventArgs.NewItems is null))
            {
                foreach (ProtectedPointerCollectionEntry protectedPointer in eventArgs.NewItems)
                {
                    LayoutItem layoutItem = GetLayoutItemWithDisplayName(protectedPointer.Name);
                    AddEventListenersForLayoutItem(layoutItem);

                    // Handle protected pointer renames
                    protectedPointer.EntryReNamed += EntryRenamed;
                }
            }
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps a layout item from getting a second set of
        /// handlers when it was already tracked.
        /// </summary>
        private void EntryRenamed(object sender, ComponentRenameEventArgs renameEventArgs)
        {
            LayoutItem oldLayoutItem = GetLayoutItemWithDisplayName(renameEventArgs.OldName);
            RemoveEventListenersForLayoutItem(oldLayoutItem);

            LayoutItem newLayoutItem = GetLayoutItemWithDisplayName(renameEventArgs.NewName);
            // Event removal is a no-op when the handler is absent, so this is harmless for an item
            // that was not yet subscribed.
            RemoveEventListenersForLayoutItem(newLayoutItem);
            AddEventListenersForLayoutItem(newLayoutItem);
        }

        /// <summary>
        /// Removes event listeners to a layout item.
        /// Specifically DisplayNameChanged and StartAddressChanged events are removed.
        /// </summary>
        /// <param name="layoutItem">The layout to remove event listeners from.</param>
        private void RemoveEventListenersForLayoutItem(LayoutItem layoutItem)
        {
            if (layoutItem is null)
            {
                return;
            }

            layoutItem.DisplayNameChanged -= Item_DisplayNameChanged;
            layoutItem.StartAddressChanged -= Item_StartAddressChanged;
            layoutItem.ItemRemovedFromStorageLayout -= LayoutItem_ItemRemovedFromStorageLayout;
        }

        /// <summary>
        /// Adds event listeners to a layout item.
        /// Specifically DisplayNameChanged and StartAddressChanged events are added.
        /// </summary>
        /// <param name="layoutItem">The layout to add event listeners to.</param>
        private void AddEventListenersForLayoutItem(LayoutItem layoutItem)
        {
            if (layoutItem is null)
            {
                return;
            }

            layoutItem.DisplayNameChanged += Item_DisplayNameChanged;
            layoutItem.StartAddressChanged += Item_StartAddressChanged;
            layoutItem.ItemRemovedFromStorageLayout += LayoutItem_ItemRemovedFromStorageLayout;
        }

        /// <summary>
        /// Gets the layout item with the specified display name from the parent StorageLayout.
        /// </summary>
        /// <param name="displayName">The display name of the layout item to find.</param>
        /// <returns>The requested layout item if it exists, null otherwise.</returns>
        private LayoutItem GetLayoutItemWithDisplayName(string displayName)
        {
            LayoutItem item = null;
            // StorageLayout or its LayoutItems can be null before layout, and then null is
            // returned.
            _ = StorageLayout?.LayoutItems?.TryGetValue(displayName, out item);
            return item;
        }

        /// <summary>
        /// Handles the LayoutItem's DisplayNameChanged event by renaming the protected pointer
        /// </summary>
        /// <param name="sender">The firing LayoutItem.</param>
        /// <param name="eventArgs">The event data.</param>
        private void Item_DisplayNameChanged(object sender, ComponentRenameEventArgs eventArgs)
        {
            // The new name is taken from the component, not from eventArgs.NewName.
            var layoutItem = (LayoutItem)eventArgs.Component;

            string oldName = eventArgs.OldName;
            string newName = layoutItem.DisplayName;

            // Returns false, and changes nothing, when no entry had the old name.
            _ = UpdateItem(oldName, newDisplayName: newName);
        }

        /// <summary>
        /// Event handler to keep track of the start address information.
        /// </summary>
        /// <remarks>Event sender is the layout item since only they can fire start address changed events.</remarks>
        /// <param name="sender">The layout item.</param>
        /// <param name="eventArgs">The event data.</param>
        private void Item_StartAddressChanged(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // The entry address follows the layout item's start address, so moving an item in the
            // layout updates its pointer.
            var layoutItem = sender as LayoutItem;

            string name = layoutItem.DisplayName;
            int? newStartAddress = layoutItem.StartAddress;

            _ = UpdateItem(name, newAddress: newStartAddress);
        }

        /// <summary>
        /// Event handler that removes the protected pointer when its layout item is removed from the storage layout.
        /// </summary>
        /// <param name="sender">The layout item.</param>
        /// <param name="eventArgs">The event data.</param>
        private void LayoutItem_ItemRemovedFromStorageLayout(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            var layoutItem = sender as LayoutItem;
            // Removing the entry raises CollectionChanged, which detaches this collection from
            // that layout item's events.
            _ = RemoveItem(layoutItem.DisplayName);
        }

        /// <summary>
        /// Updates the size, address and name of the entry from the supplied custom data.
        /// </summary>
        /// <param name="entry">The entry to update.</param>
        /// <param name="customData">The custom data to apply.</param>
        /// <returns><c>True</c> if the entry was updated successfully, <c>false</c> otherwise.</returns>
        private static bool UpdateEntryWithCustomData(T entry, Dictionary<string, string> customData)
        {
            // Null custom data means nothing was applied and returns false; an empty dictionary
            // returns true.
            if (customData is null)
            {
                return false;
            }

            // Pairs are applied in order; an unknown key throws part way through, and values set
            // by earlier pairs are kept.
            return customData.All(data =>
            {
                switch (data.Key)
                {
                    // Size and ReadLengthInBytes are accepted as the same setting; DisplayName and
                    // Name likewise map to the same field.
                    case nameof(ProtectedPointerCollectionEntry.ReadLengthInBytes):
                    case nameof(LayoutItem.Size):
                        ParseCustomDataSize(entry, data.Value);
                        break;
                    case nameof(ProtectedPointerCollectionEntry.Address):
                        ParseCustomDataAddress(entry, data.Value);
                        break;
                    case nameof(LayoutItem.DisplayName):
                    case nameof(ProtectedPointerCollectionEntry.Name):
                        ParseCustomDataName(entry, data.Value);
                        break;
                    default:
                        throw new ArgumentException("Cannot modify " + data.Key);
                }

                return true;
            });
        }


        private static void ParseCustomDataSize(T entry, string value)
        {
            // Parsed as long using the current culture; a null or non-numeric value throws and
            // leaves the length as it was.
            if (!(value is null) && long.TryParse(value, out long size))
            {
                entry.ReadLengthInBytes = size;
            }
            else
            {
                throw new ArgumentException("Size value of " + value + " could not be parsed");
            }
        }

        private static void ParseCustomDataName(T entry, string value)
        {
            // Setting Name here raises the same rename handling as any other rename.
            entry.Name = value ?? throw new ArgumentNullException("Name");
        }

        private static void ParseCustomDataAddress(T entry, string value)
        {
            // Parsed into int, so a value outside the int range is refused like any other bad
            // text.
            if (!(value is null) && int.TryParse(value, out int address))
            {
                entry.Address = address;
            }
            else
            {
                throw new ArgumentException("Address value of " + value + " could not be parsed");
            }
        }

        #endregion // Methods

        #region Dispose

        /// <summary>
        /// Releases all resources used by this <see cref="ProtectedPointerCollection{T}"/>.
        /// </summary>
        /// <param name="disposing"><c>true</c> if release both managed and unmanaged resources; <c>false</c>
        /// to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribe the collection first so the loop below does not re-enter through
                // CollectionChanged.
                Entries.CollectionChanged -= Entries_CollectionChanged;

                foreach (T entry in Entries)
                {
                    // Entries whose layout item is gone give null, which the removal helper
                    // ignores.
                    RemoveEventListenersForLayoutItem(GetLayoutItemWithDisplayName(entry.Name));

                    entry.EntryReNamed -= EntryRenamed;
                }
            }

            base.Dispose(disposing);
        }

        #endregion // Dispose
    }
}
