using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Properties;
using CyveZo.XPlatform;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Represents a layout of items in a NVRAM of a device.
    /// <para><remarks>A calculated offset of an item is the sum of added sizes of all items defined prior
    /// to the item (and including current item). This is opposed to absolute offset.</remarks></para>
    /// </summary>
    public class StorageLayout : IDisposable
    {
        /// <summary>
        /// triggers when 
        /// - a new layout item is added,
        /// - a layout item was removed
        /// </summary>
        public event EventHandler<StorageLayoutChangedEventArgs> StorageLayoutHasChanged;

        /// <summary>
        /// A unique id for the layout.
        /// </summary>
        [ConfigurationProperty]
        private Guid Id { get; set; }

		private string name;
		/// <summary>
		/// The name of the layout.
		/// </summary>
		[ConfigurationProperty]
        public string Name
        {
            get { return name; }
            set
            {
                // An empty name throws ArgumentNullException as well, not only null.
                if (string.IsNullOrEmpty(value)) { throw new ArgumentNullException("Name"); }
                name = value;
            }
        }

        private string DisplayName
        {
            get { return this.Name; }
        }

        /// <summary>
        /// gets the nvram size (as a number) based on the location of the pointer.
        /// </summary>
        public int NvramSize
        {
            get
            {
                // -1 marks a layout that has no platform yet.
                if (Platform == null)
                    return -1;
                return Platform.FlashSize;
            }
            set
            {
                // Sizes the platform does not list are ignored without an error. Supported sizes
                // are written through ReflectionHelper rather than the property.
                if (Platform != null && Platform.SupportedFlashSizes.Contains(value))
                {
                    ReflectionHelper.SetProperty(Platform, "FlashSize", value);
                }
            }
        }

        /// <summary>
        /// The storage identifier item of the layout.
        /// </summary>
        public StorageIdentifier StorageIdentifier { get; internal set; }

        /// <summary>
        /// Returns the actual instance of the RelocatedStorageIdentifier otherwise it returns null
        /// </summary>
        public RelocatedStorageIdentifier RelocatedStorageIdentifier
        {
            get { return this.StorageIdentifier as RelocatedStorageIdentifier; }
        }

        /// <summary>
        /// Returns the actual instance of the RelocatedStorageIdentifierPointer otherwise it returns null
        /// </summary>
        public RelocatedStorageIdentifierPointer RelocatedStorageIdentifierPointer
        {
            get
            {
                if (layoutItems == null) { return null; }
                // If several items match, the first one in list order is returned.
                return layoutItems.FirstOrDefault(p => p is RelocatedStorageIdentifierPointer) as RelocatedStorageIdentifierPointer;
            }
        }

        /// <summary>
        /// Returns true if the is an item in the layout which contains the user defined properties in the layout
        /// </summary>
        private bool? hasStorageLayoutModifier = null;
        public bool HasStorageLayoutModifier
        {
            get
            {
                if (this.hasStorageLayoutModifier.HasValue)
                {
                    return this.hasStorageLayoutModifier.Value;
                }

                // The result is computed once and then cached. Later calls to Add or Remove do not
                // refresh it. Both XML Read methods overwrite the cache from the document instead.
                this.hasStorageLayoutModifier =
                    this.layoutItems != null &&
                    this.layoutItems.Any(p => p.DisplayName == "SystemInformationItem" && p is SystemInformationItem);

                return this.hasStorageLayoutModifier.Value;
            }
        }

        /// <summary>
        /// Returns the actual instance of the SystemInformationItem otherwise it returns null
        /// </summary>
        public SystemInformationItem StorageLayoutModifier
        {
            get
            {
                if (layoutItems == null) { return null; }
                return layoutItems.FirstOrDefault(p => p.Name == "SystemInformationItem" && p is SystemInformationItem) as SystemInformationItem;
            }
        }

        /// <summary>
        /// Returns the actual instance of the product configuration version item otherwise it returns null
        /// </summary>
        public VersionLayoutItem ProductConfigurationVersion => layoutItems?.FirstOrDefault(p => p.DisplayName == "ProductConfigurationVersion" && p is VersionLayoutItem) as VersionLayoutItem;

        /// <summary>
        /// Specifies whether the layout should be committed with Fitting block.
        /// </summary>
        [ConfigurationProperty(LoadOrder = int.MaxValue)]
        public FittingBlock FittingBlock { get; private set; }

        [ConfigurationProperty]
        private LayoutItem[] configurationLayoutItems
        {
            get
            {
                return layoutItems.ToArray();
            }
            set
            {
                // The setter replaces the whole item set. The fitting block is emptied as well so
                // that it only holds items added again below.
                layoutItems.Clear();
                if (FittingBlock != null)
                {
                    FittingBlock.ClearAllItems();
                }
                if (value != null)
                {
                    foreach (LayoutItem item in value)
                    {
                        // Before an item is added, a serializer is registered for the type of
                        // every property marked with CustomDataSerializerAttribute. The serializer
                        // type needs a public parameterless constructor.
                        foreach (Tuple<Type, Type> t in item.GetSpecificProperties().Where(p => Attribute.IsDefined(p, typeof(CustomDataSerializerAttribute))).Select(p => new Tuple<PropertyInfo, CustomDataSerializerAttribute>(p, (CustomDataSerializerAttribute)p.GetCustomAttributes(typeof(CustomDataSerializerAttribute), false)[0])).Select(a => new Tuple<Type, Type>(a.Item1.PropertyType, a.Item2.SerializerType)))
                        {
                            ValueSerializer.RegisterSerializer(t.Item1, (ValueSerializer)t.Item2.GetConstructor(Type.EmptyTypes).Invoke(null));
                        }
                        // The owner is set even on virtual items, although they are not added to
                        // the list.
                        item.StorageLayout = this;

                        // Virtual layout items are layout independent and are not added here
                        if (!(item is VirtualLayoutItem))
                        {
                            this.Add(item);
                        }
                    }
                }
            }
        }

		private Platform platform;
		/// <summary>
		/// The platform instance of the layout.
		/// </summary>
		[ConfigurationProperty]
		public Platform Platform
        {
            get { return platform; }
            private set
            {
                platform = value;
                if (value != null)
                {
                    // for items read after platform was assigned. It happens if instance is created through read methods and Configuration.
                    foreach (var item in layoutItems)
                    {
                        // Items that were loaded before the platform was known receive its
                        // processor type here.
                        item.ProcessorType = platform.ProcessorType;
                    }
                }
            }
        }

        /// <summary>
        /// The layout items of the layout. Unsorted collection.
        /// </summary>
        readonly List<LayoutItem> layoutItems = new List<LayoutItem>();

        public ReadOnlyDictionary<string, LayoutItem> LayoutItems
        {
            get
            {
                // A new wrapper is built on every access. Callers that look up many items should
                // keep one instance.
                return new ReadOnlyDictionary<string, LayoutItem>(layoutItems,
                    n => n.DisplayName);
            }
        }

        public IEnumerable<LayoutItem> SortedLayoutItems
        {
            get
            {
                // In case of RelocatedStorageIdentifier existing in layout
                // (used when uploading a new layout to empty device) then
                // layoutItems may already containt it. Otherwise it is added
                // to a copy of the list for sorting prior to commit
                var items = (this.RelocatedStorageIdentifier == null) ? layoutItems.Concat(new LayoutItem[] { StorageIdentifier }) : layoutItems;
                if (Platform == null)
                    return items.OrderBy(l => l.StartAddress);

                // Items are ordered first by the platform's commit order for their memory space,
                // then by address within that space.
                return items.OrderBy(l => Platform.GetCommitOrder(l.MemorySpace)).ThenBy(l => l.StartAddress);
            }
        }

        /// <summary>
        /// Gets the number of registered items in the StorageLayout.
        /// </summary>
        public short NumberOfItems
        {
            // Counts above short.MaxValue wrap to negative values.
            get { return (short)layoutItems.Count; }
        }

        /// <summary>
        /// Gets or sets the product identification item and must only contain the ProductIdentificationItem object.
        /// </summary>
        public ProductIdentificationItem ProductIdentificationItem
        {
            get { return (ProductIdentificationItem)layoutItems.Find(li => li is ProductIdentificationItem); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value", "The given ProductIdentificationItem is null");

                // The old item must be removed first, because Add throws on a second item with the
                // same DisplayName.
                if (ProductIdentificationItem != null) Remove(ProductIdentificationItem); // Existing element should be removed before new is added.
                // The owner is set through ReflectionHelper rather than through the property.
                ReflectionHelper.SetProperty(value, "StorageLayout", this);
                Add(value);
            }
        }

        public MiniIdentificationItem MiniIdentificationItem
        {
            get { return (MiniIdentificationItem)layoutItems.FirstOrDefault(li => li is MiniIdentificationItem); }
        }

        /// <summary>
        /// The collection of all the layouts in the configuration.
        /// </summary>
        [Browsable(false)]
        public ReadOnlyCollection<StorageIdentifier> RegisteredLayouts
        {
            get
            {
                // This will return all the layouts, including this one, since this is not added to the configuration.
                return new ReadOnlyCollection<StorageIdentifier>(Configuration.FindAll<LayoutItem>("StorageIdentifier").Cast<StorageIdentifier>().ToList());
            }
        }

        /// <summary>
        /// whether a layoutitem is alone in all pages they cover.
        /// </summary>
        /// <param name="layoutItem"></param>
        /// <returns></returns>
        internal bool IsAloneInPage(LayoutItem layoutItem)
        {
            if (Platform == null) { return false; }

            var pageSize = this.Platform.FlashPageSize;
            // A zero page size would make the divisions below throw, so the item is reported as
            // not alone.
            if (pageSize == 0)
            {
                return false;
            }
            var startPage = layoutItem.StartAddress / pageSize;
            // The last page is taken from the last occupied byte, not from StartAddress + Size.
            // With page size 256, start 300 and size 100, the item covers pages 1 to 1 (399 / 256
            // = 1). With size 212 it ends at byte 511, which is still page 1.
            var endPage = (layoutItem.StartAddress + layoutItem.Size - 1) / pageSize;

            // An item conflicts when it is in the same memory space, has a different start
            // address, and its first page equals this item's first or last page, or its last page
            // equals this item's first page. The item itself is excluded because it has the same
            // start address, and so is any other item with that start address.
            return !layoutItems.Select(it => new
            {
                it,
                otherStartPage = it.StartAddress / pageSize
            }).Select(a => new
            {
                a.it,
                a.otherStartPage,
                otherEndPage = (a.it.StartAddress + a.it.Size - 1) / pageSize
            }).Where(
                a =>
                    a.it.StartAddress != layoutItem.StartAddress &&
                    a.it.MemorySpace == layoutItem.MemorySpace &&
                    (a.otherStartPage == startPage ||
                     a.otherStartPage == endPage ||
                     startPage == a.otherEndPage)).Select(a => a.it).Any();
        }

        /// <summary>
        /// Initializes a new instance of the StorageLayout class.
        /// </summary>
        public StorageLayout()
        {
            // Every new layout starts with a plain identifier carrying a fresh LayoutId.
            // Constructors and the Read methods may replace it.
            this.StorageIdentifier = new StorageIdentifier() { LayoutId = Guid.NewGuid(), StorageLayout = this };
        }

        /// <summary>
        /// Initializes a new instance of the StorageLayout class with the given platform type name.
        /// </summary>
        public StorageLayout(string platformName)
            : this()
        {
            if (string.IsNullOrEmpty(platformName)) { throw new ArgumentNullException("platformName"); }

            Platform = Configuration.CreateInstance<Platform>(platformName);
        }

        /// <summary>
        /// Finds the matching instance in the configuration
        /// </summary>
        public StorageLayout(StorageIdentifier storageId)
            : this()
        {
            if (storageId == null)
                throw new ArgumentNullException("storageId");

            // The given identifier replaces the default one before the configured items are
            // loaded.
            StorageIdentifier = storageId;

            try
            {
                // If the configuration has no layout for this LayoutId, the ConfigurationException
                // is swallowed and the layout stays empty.
                var storageLayout = Configuration.CreateInstance<StorageLayout>(storageId.LayoutId);
                configurationLayoutItems = storageLayout.configurationLayoutItems;
            }
            catch (ConfigurationException)
            {
            }
        }

        /// <summary>
        /// Initializes a new instance of the StorageLayout class with the layout id taken from the given data row.
        /// </summary>
        /// <param name="row">The data row holding the id of the StorageLayout</param>
        protected StorageLayout(DataRow row) : this()
        {
            // The row must have a Guid column named Id. Any other value type makes the cast throw.
            this.StorageIdentifier.LayoutId = (Guid)row["Id"];
        }

        public T GetLayoutItemByDisplayName<T>(string displayName)
        {
            if (displayName.IsNullOrEmpty())
            {
                throw new ArgumentNullException("displayName");
            }
            if (!LayoutItems.ContainsKey(displayName))
            {
                throw new LayoutException("StorageLayout does not contain a LayoutItem with DisplayName " + displayName);
            }
            var layoutItem = LayoutItems[displayName];
            if (!(layoutItem is T))
            {
                throw new LayoutException(string.Format("The LayoutItem with DisplayName {0} is not of type {1}.", displayName, typeof(T)));
            }
            // The detour through object is needed because T has no constraint relating it to
            // LayoutItem.
            return (T)(object)layoutItem;
        }

        /// <summary>
        /// Add the item with the specified name to the end of the StorageLayout.
        /// </summary>
        public void Add(LayoutItem item)
        {
            // A plain StorageIdentifier lives only in the StorageIdentifier property, never in the
            // list. A relocated one lives in both places.
            if (item is StorageIdentifier && !(item is RelocatedStorageIdentifier))
            {
                throw new LayoutException(Resources.InvalidStorageIdentifierInStorageLayout);
            }

            if (item is RelocatedStorageIdentifier)
            {
                if (LayoutItems.OfType<RelocatedStorageIdentifier>().Any())
                {
                    throw new LayoutException(
                        "RelocatedStorageIdentifier already exists in LayoutItems. StorageLayout must only contain one RelocatedStorageIdentifier");
                }
                // The relocated item becomes the layout's identifier and takes this layout's Id as
                // its LayoutId.
                this.StorageIdentifier = item as RelocatedStorageIdentifier;
                this.StorageIdentifier.LayoutId = this.Id;
            }

            // DisplayName must be unique, because LayoutItems and GetLayoutItemByDisplayName are
            // keyed by it.
            if (layoutItems.Any(it => it.DisplayName == item.DisplayName))
            {
                throw new LayoutException(Resources.DuplicateLayoutItem, item.DisplayName);
            }

            if (item is VirtualLayoutItem)
                throw new LayoutException("Virtual layout item is not allowed to added to the storage layout");

            // handle interceptors
            if (item is IInterceptableLayoutItem)
            {
                // attach interceptors from other items in the layout
                foreach (LayoutItem other in layoutItems.Where(li => Interceptors.IsIntercepting(li)))
                {
                    AttachHandlers(item as IInterceptableLayoutItem, other);
                }
            }
            if (Interceptors.IsIntercepting(item))
            {
                // attach interceptors on other items in the layout
                foreach (LayoutItem other in layoutItems.Where(li => li is IInterceptableLayoutItem))
                {
                    AttachHandlers(other as IInterceptableLayoutItem, item);
                }
            }

            layoutItems.Add(item);

            // Any size increase re-runs the overlap check, which throws from inside the item's
            // event.
            item.SizeIncreased += new PropertyChangedEventHandler(this.SizeIncreasedHandler);

            // Only items flagged IsInFittingBlock go into the fitting block, and only when a
            // fitting block exists.
            if (item.IsInFittingBlock)
                AddIntoFittingBlock(item);

            StorageLayoutHasChanged?.Invoke(this, new StorageLayoutChangedEventArgs(item, StorageLayoutChangedActions.LayoutItemAdded));
        }

        private void AddIntoFittingBlock(LayoutItem item)
        {
            if (FittingBlock != null)
            {
                FittingBlock.Add(item);
            }
        }

        /// <summary>
        /// Is called when we get a SizeChanged event from any of the layout items that contains the event.
        /// </summary>
        /// <param name="sender">The object that initiated the call</param>
        /// <param name="e">The argument from the event</param>
        private void SizeIncreasedHandler(object sender, PropertyChangedEventArgs e)
        {
            var layoutItem = sender as LayoutItem;

            // The exception propagates to whichever code increased the item's size. The item keeps
            // the new size.
            if (layoutItem != null && !this.ValidateLayoutItem(layoutItem))
                throw new LayoutException("LayoutItem {0} (size={1}, start address={2}) is overlapping with neighbour item(s)", layoutItem.DisplayName, layoutItem.Size, layoutItem.StartAddress);
        }


        /// <summary>
        /// Removes item from layout structure and the list of layout items.
        /// </summary>
        /// <param name="item">The layout item to remove.</param>
        public void Remove(LayoutItem item)
        {
            // Any StorageIdentifier, including a relocated one, stays in the layout for its whole
            // life.
            if (item is StorageIdentifier)
            {
                throw new ArgumentException("Illegal to remove this item.");
            }

            layoutItems.Remove(item);
            // The handler is detached so that a removed item no longer validates against this
            // layout.
            item.SizeIncreased -= SizeIncreasedHandler;
            item.OnItemRemovedFromStorageLayout();
            
            if (FittingBlock != null && item.IsInFittingBlock)
            {
                FittingBlock.Remove(item);
            }

            StorageLayoutHasChanged?.Invoke(this, new StorageLayoutChangedEventArgs(item, StorageLayoutChangedActions.LayoutItemRemoved));
        }

        #region Read & Write

        /// <summary>
        /// For the start of the memoryblock all layoutitems will be ready depending on the produkt type. All layoutitems of 
        /// this type will be loaded.
        /// <para>This method does not work when unknown layout items are allowed.</para>
        /// </summary>
        /// <param name="mb">The memoryblock that corresponds to the nvram of a device.</param>
        [Obsolete()]
        public void Read(MemoryBlock mb)
        {
            if (mb == null) { throw new ArgumentNullException("mb"); }
            // Only byte-addressed memory, with word size 1, is accepted.
            if (mb.MemorySpace.WordSize != 1) { throw new ArgumentException("wordsize"); }

            // The identifier is read first, because its LayoutId selects the configured item set.
            // Each item then reads its own bytes from the block.
            StorageIdentifier.Read(mb);

            var layout = Configuration.CreateInstance<StorageLayout>(StorageIdentifier.LayoutId);
            configurationLayoutItems = layout.configurationLayoutItems;
            foreach (LayoutItem item in layoutItems)
            {
                item.Read(mb);
            }
        }

        /// <summary>
        /// Reads current layout based on StorageIdentifier found in the device pointed by the channel.
        /// <para>This method does not work when unknown layout items are allowed.</para>
        /// </summary>
        /// <param name="channel">Communication channel to device.</param>
        public void Read(Channel channel)
        {
            if (Logger?.IsTraceEnabled == true) { Logger.Trace($"{nameof(StorageLayout)}.{nameof(Read)} {ToShortString()}: channel: {channel}"); }
            if (channel == null) { throw new ArgumentNullException("channel"); }
            if (channel.Platform == null)
            {
                throw new ArgumentException("Platform not set.");
            }

            // Platforms are matched by Name here, whereas Write(Channel) matches them by runtime
            // type.
            if (this.Platform == null || this.Platform.Name != channel.Platform.Name)
            {
                throw new LayoutException("Platform does not match. Expected '{0}' but detected '{1}'.",
                    this.Platform != null ? Platform.Name : "none", channel.Platform.Name);
            }

            // The identifier read from the device selects which configured layout is loaded. Item
            // values are not read from the device by this method.
            StorageIdentifier.Read(channel);

            var layout = Configuration.CreateInstance<StorageLayout>(StorageIdentifier.LayoutId);
            configurationLayoutItems = layout.configurationLayoutItems;
        }

        /// <summary>
        /// Loads the StorageLayout configuration from the specified resource.
        /// </summary>
        /// <param name="doc">The resource with the configuration elements of the StorageLayout.</param>
        public void Read(XDocument doc)
        {
            Read(doc, null);
        }

        /// <summary>
        /// Loads the StorageLayout configuration from the specified resource.
        /// </summary>
        /// <param name="doc">The resource with the configuration elements of the StorageLayout.</param>
        public void Read(XDocument doc, Func<XDocument, bool> unknownStrategy)
        {
            if (doc == null) { throw new ArgumentNullException("doc"); }

            XElement layout = doc.Root;
            // The root tag must equal the runtime type name, so a derived class expects its own
            // tag name.
            if (layout == null || layout.Name != GetType().Name) { throw new LayoutException("Missing StorageLayout tag."); }

            // The backing field is written directly. ParseAttribute already rejects a missing or
            // empty name.
            name = ParseAttribute(layout, "Name");
            String platformString = ParseAttribute(layout, "Platform");
            this.Platform = CyveZo.Ratatosk.Platform.CreatePlatform(platformString);

            // Create correct type of storage identifier
            StorageIdentifier = new RelocatedStorageIdentifier();

            var storageIdentifier = layout.Descendants("LayoutItem")
                .FirstOrDefault(p => p.Attribute("Type").Value == this.StorageIdentifier.Name);

            if (storageIdentifier == null)
            {
                StorageIdentifier = new StorageIdentifier();
                storageIdentifier = layout.Descendants("LayoutItem")
                    .FirstOrDefault(p => p.Attribute("Type").Value == this.StorageIdentifier.Name);

                if (storageIdentifier == null)
                    throw new LayoutException("Missing LayoutItem type '{0}'.", StorageIdentifier.Name);
            }

            this.StorageIdentifier.Read(storageIdentifier);
            // Id must be set before the loop, because Add copies Id into a
            // RelocatedStorageIdentifier's LayoutId.
            Id = this.StorageIdentifier.LayoutId;

            // Items from any earlier content or template are dropped only after the identifier was
            // found. If the identifier is missing, the previous items therefore stay in place.
            layoutItems.Clear();

            if (FittingBlock != null)
            {
                FittingBlock.ClearAllItems();
            }

            // Check in xml if system information item is part of the layout items
            var isThere = layout.Descendants("LayoutItem").Any(p => p.Attribute("DisplayName").Value == "SystemInformationItem" &&
                   p.Attribute("Type").Value == typeof(SystemInformationItem).ToString());

            // The cache is seeded from the XML here, so HasStorageLayoutModifier does not depend
            // on later Add calls.
            this.hasStorageLayoutModifier = isThere;

            // Do not load Storage identidifer twice
            IEnumerable<XElement> layoutItemsLoad = this.StorageIdentifier is RelocatedStorageIdentifier ?
                layout.Descendants("LayoutItem") : layout.Descendants("LayoutItem").Where
                    (xml => xml.Attribute("Type").Value != this.StorageIdentifier.Name);

            foreach (XElement layoutItemXml in layoutItemsLoad)
            {
                string type = ParseAttribute(layoutItemXml, "Type");
                LayoutItem layoutItem;
                bool known = false;
                try
                {
                    layoutItem = Configuration.CreateInstance<LayoutItem>(type);
                    known = true;
                }
                catch (ConfigurationException ex)
                {
                    // When unknownStrategy returns false, the original ConfigurationException is
                    // rethrown unchanged. When it returns true, a FixedSizeLayoutItem stands in
                    // for the unknown type and reads the same element.
                    if (unknownStrategy != null)
                    {
                        // if item cannot be instantiated then unknown strategy is asked for the item used instead.
                        // unknown strategy properties are also asked for this alternative item.
                        if (!unknownStrategy(doc))
                        {
                            throw;
                        }

                        try
                        {
                            layoutItem = Configuration.CreateInstance<LayoutItem>(typeof(FixedSizeLayoutItem).FullName);
                        }
                        catch (ConfigurationException ex2)
                        {
                            // if the fallback item cannot be fetched, its exception is wrapped and thrown
                            throw new LayoutException(ex2, "Unknown LayoutItem type '{0}'.", type);
                        }
                    }
                    else
                    {
                        throw new LayoutException(ex, "Unknown LayoutItem type '{0}'.", type);
                    }
                }

                ReflectionHelper.SetProperty(layoutItem, "StorageLayout", this);

                layoutItem.Read(layoutItemXml);

                // append a star to visualize gui that it is from another storage layout
                if (!known)
                {
                    // The star is appended after Read, so it is added to the DisplayName taken
                    // from the XML. Add then checks duplicates against the starred name.
                    layoutItem.DisplayName = layoutItem.DisplayName + "*";
                }
                this.Add(layoutItem);
            }
        }


        /// <summary>
        /// Loads the StorageLayout configuration from the specified resource.
        /// <para>The XmlReader must have no unknown node types and it must have <see cref="XmlReaderSettings.IgnoreComments"/> and <see cref="XmlReaderSettings.IgnoreWhitespace"/> enabled.</para>
        /// </summary>
        /// <param name="reader">The resource (a XmlReader) with the configuration elements of the StorageLayout.</param>
        public void Read(XmlReader reader)
        {
            Read(reader, null);
        }

        /// <summary>
        /// Loads the StorageLayout configuration from the specified resource.
        /// <para>The XmlReader must have no unknown node types and it must have <see cref="XmlReaderSettings.IgnoreComments"/> and <see cref="XmlReaderSettings.IgnoreWhitespace"/> enabled.</para>
        /// </summary>
        /// <param name="reader">The resource (a XmlReader) with the configuration elements of the StorageLayout.</param>
        public void Read(XmlReader reader, Func<XmlReader, bool> unknownStrategy)
        {
            if (reader == null) { throw new ArgumentNullException("reader"); }

            XmlReaderSettings settings = reader.Settings;
            // All three settings are required. The loop below skips only whitespace and comment
            // nodes, and the element reader is created with the same settings.
            if (!(settings.IgnoreComments && settings.IgnoreProcessingInstructions && settings.IgnoreWhitespace))
            {
                throw new ArgumentException(
                    "XmlReaderSettings must be IgnoreComments = true, IgnoreProcessingInstructions = true and IgnoreWhiteSpace = true");
            }

            while ((reader.NodeType == XmlNodeType.Whitespace)
                   || (reader.NodeType == XmlNodeType.XmlDeclaration || reader.NodeType == XmlNodeType.None))
            {
                reader.Read();
            }

            // ReadFrom consumes the whole root element. The caller's reader is left positioned
            // after it.
            var layout = (XElement)XNode.ReadFrom(reader);

            // Create a new XmlTextReader to access only LayoutItem  
            using (reader = XmlReader.Create(layout.CreateReader(), settings))
            {
                while (reader.NodeType == XmlNodeType.Whitespace
                    || (reader.NodeType == XmlNodeType.XmlDeclaration || reader.NodeType == XmlNodeType.None))
                {
                    reader.Read();
                }
                if (reader.Name != GetType().Name) { throw new LayoutException("Missing StorageLayout tag."); }

                String StringProperty = reader.GetAttribute("Name", String.Empty);
                if (String.IsNullOrEmpty(StringProperty))
                {
                    throw new LayoutException(Resources.MissingLayoutItemAttribute, GetType().Name, "Name");
                }
                name = StringProperty;

                StringProperty = reader.GetAttribute("Platform", String.Empty);
                if (String.IsNullOrEmpty(StringProperty))
                {
                    throw new LayoutException(Resources.MissingLayoutItemAttribute, GetType().Name, "Platform");
                }
                this.Platform = CyveZo.Ratatosk.Platform.CreatePlatform(StringProperty);

                // Clear carry over properties from Template.
                layoutItems.Clear();
                if (FittingBlock != null)
                {
                    FittingBlock.ClearAllItems();
                }

                // We are now in the layout tag

                // Move to next tag <StorageIdentifier>
                reader.Read();

                // Read Storage id that tells about the layout contents
                String type = reader.GetAttribute("Type", String.Empty);
                // A type name that Type.GetType cannot resolve yields null and therefore a plain
                // StorageIdentifier.
                StorageIdentifier = CreateStorageIdentifierFromTypeName(type);

                this.StorageIdentifier.Read(reader);
                this.Id = this.StorageIdentifier.LayoutId;

                if (this.StorageIdentifier is RelocatedStorageIdentifier)
                {
                    // Unlike the XDocument path, the relocated identifier is never met again as a
                    // LayoutItem element, so it is added here explicitly.
                    Add(this.StorageIdentifier);
                }

                // Check in xml if system information item is part of the layout items
                var isThere = layout.Descendants("LayoutItem").Any(p => p.Attribute("DisplayName").Value == "SystemInformationItem" &&
                    p.Attribute("Type").Value == typeof(SystemInformationItem).ToString());

                this.hasStorageLayoutModifier = isThere;

                // read layout items. resiliently stops when other node types than "LayoutItemn is also found"
                while (reader.NodeType == XmlNodeType.Element && reader.Name == "LayoutItem") // LayoutItems must only be of this type Do not accept other node types.
                {
                    type = reader.GetAttribute("Type", String.Empty);
                    if (String.IsNullOrEmpty(type))
                    {
                        throw new LayoutException("Missing Type attribute.");
                    }
                    LayoutItem layoutItem;
                    bool known = false;
                    try
                    {
                        layoutItem = Configuration.CreateInstance<LayoutItem>(type);
                        known = true;
                    }
                    catch (ConfigurationException ex)
                    {
                        if (unknownStrategy != null)
                        {
                            // if item cannot be instantiated then unknown strategy is asked for the item used instead.
                            // unknown strategy properties are also asked for this alternative item.
                            if (!unknownStrategy(reader))
                            {
                                throw;
                            }

                            try
                            {
                                layoutItem = Configuration.CreateInstance<LayoutItem>(typeof(FixedSizeLayoutItem).FullName);
                            }
                            catch (ConfigurationException ex2)
                            {
                                // if the fallback item cannot be fetched, its exception is wrapped and thrown
                                throw new LayoutException(ex2, "Unknown LayoutItem type '{0}'.", type);
                            }
                        }
                        else
                        {
                            throw new LayoutException(ex, "Unknown LayoutItem type '{0}'.", type);
                        }
                    }

                    ReflectionHelper.SetProperty(layoutItem, "StorageLayout", this);

                    // read the attributes and subnodes of LayoutItem
                    layoutItem.Read(reader);

                    // append a star to visualize gui that it is from another storage layout
                    if (!known)
                    {
                        layoutItem.DisplayName = layoutItem.DisplayName + "*";
                    }
                    this.Add(layoutItem);

                    // skip comments before next tag. If there is a comment, the reader gets a <!-- read above so we need 
                    // to move one again. New comments will leave a </-- from last reading and therefore skipping
                    while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
                    {
                        reader.Read();
                    }
                    // End of LayoutItem or unknown node
                }

                // When the while loop has ended the reader.NodeType has stopped at an unknown tag and we move to next for parsing
                reader.Read();
            }
        }

        /// <param name="typeName">The name of the type that corresponds to a StorageIdentifier.</param>
        /// <returns>An instance of either RelocatedStorageIdentifier, or StorageIdentifier, depending on type name.</returns>
        private StorageIdentifier CreateStorageIdentifierFromTypeName(string typeName)
        {
            var type = Type.GetType(typeName);
            return CreateStorageIdentifierFromType(type);
        }

        /// <param name="type">Type that corresponds to a StorageIdentifier.</param>
        /// <returns>An instance of either RelocatedStorageIdentifier, or StorageIdentifier</returns>
        private StorageIdentifier CreateStorageIdentifierFromType(Type type)
        {
            // Only an exact match selects the relocated form. Any other type, including null,
            // gives a plain StorageIdentifier.
            if (type == typeof(RelocatedStorageIdentifier)) { return new RelocatedStorageIdentifier(); }
            return new StorageIdentifier();
        }

        /// <summary>
        /// Writes the layout items.
        /// </summary>
        /// <param name="channel">The used communication channel.</param>
        public void Write(Channel channel)
        {
            if (Logger?.IsTraceEnabled == true) { Logger.Trace($"{nameof(StorageLayout)}.{nameof(Write)} {ToShortString()}:> channel: {channel}"); }

            if (channel == null) { throw new ArgumentNullException("channel"); }
            if (channel.Platform == null)
            {
                throw new ArgumentException("Platform not set.");
            }
            // Platforms are matched by runtime type here, not by Name.
            if (this.Platform == null || channel.Platform.GetType() != this.Platform.GetType())
            {
                throw new LayoutException("Platform does not match. Expected '{0}' but detected '{1}'.",
                    this.Platform == null ? "<null>" : Platform.Name, channel.Platform.Name);
            }

            // The identifier is written first, then the items in their current list order.
            // Write(XmlWriter) and Write(XDocument) change that order, because they sort the list
            // in place.
            StorageIdentifier.Write(channel);

            foreach (LayoutItem item in layoutItems)
            {
                item.Write(channel);
            }

            if (Logger?.IsTraceEnabled == true)
            {
                Logger.Trace($"{nameof(StorageLayout)}.{nameof(Write)} {ToShortString()}:< written {layoutItems.Count} layoutitems");
            }

        }

        /// <summary>
        /// Writes the layout items
        /// </summary>
        /// <param name="writer">The XmlWriter taking care of the StorageLayout configuration.</param>
        public void Write(XmlWriter writer)
        {
            if (writer == null) { throw new ArgumentNullException("writer"); }

            writer.WriteStartElement(GetType().Name);
            writer.WriteAttributeString("Name", name);
            writer.WriteAttributeString("Platform", Platform.Name);
            StorageIdentifier.Write(writer);
            // Sorting is done in place on the internal list, so the order persists after this
            // call.
            layoutItems.Sort(delegate (LayoutItem x, LayoutItem y) { return x.StartAddress.CompareTo(y.StartAddress); });
            // The identifier was written above. A relocated identifier in the list is skipped here
            // so it is not written twice.
            foreach (LayoutItem item in layoutItems.Where(x => !(x is StorageIdentifier)))
            {
                item.Write(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Saves the StorageLayout configuration to the specified resource.
        /// </summary>
        public void Write(XDocument doc)
        {
            if (doc == null) { throw new ArgumentNullException("doc"); }

            var layout = new XElement(GetType().Name);
            layout.Add(new XAttribute("Name", name));
            layout.Add(new XAttribute("Platform", Platform.Name));
            layout.Add(this.StorageIdentifier.ToXElement());
            // Sorting is done in place, as in Write(XmlWriter). The identifier element is added
            // before the items.
            layoutItems.Sort(delegate (LayoutItem x, LayoutItem y) { return x.StartAddress.CompareTo(y.StartAddress); });
            foreach (LayoutItem item in layoutItems.Where(x => !(x is StorageIdentifier)))
            {
                layout.Add(item.ToXElement());
            }
            doc.Add(layout);
        }

        /// <summary>
        /// Creates an XmlReader for reading a StorageLayout configuration from file.
        /// <para><remarks>Returned reader cannot be used by any other StorageLayout</remarks></para>
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        public static XmlReader CreateXmlReader(string filename)
        {
            // These settings satisfy the requirement checked in Read(XmlReader).
            var settings = new XmlReaderSettings { IgnoreProcessingInstructions = true, IgnoreWhitespace = true, IgnoreComments = true };

            return XmlReader.Create(filename, settings);
        }

        /// <summary>
        /// Creates an XmlWriter for writing a StorageLayout configuration to file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        public static XmlWriter CreateXmlWriter(string filename)
        {
            // A null encoding makes XmlTextWriter write UTF-8 and omit the encoding attribute from
            // the declaration.
            return new XmlTextWriter(filename, null) { Formatting = Formatting.Indented };
        }

        #endregion

        /// <summary>
        /// Loads the interceptors from the item with the given display name, if they exist. Interceptors intercept 
        /// getters and setters, and redirects these so other values are calculated/returned or other properties
        /// are set. The item with the matching displayname substitutes the interceptable item.
        /// Example: A SumLayoutItem intercepts the addresses of every item it is summing together, and let the sumlayoutitem
        /// substitute functions in the other items. Addresses then return the internal address of the SumLayoutItem.
        /// </summary>
        private void AttachHandlers(IInterceptableLayoutItem interceptable, LayoutItem otherItem)
        {
            foreach (KeyValuePair<string, Func<object>> getter in Interceptors.GetInterceptingGetters(otherItem))
            {
                // The interceptable item's DisplayName in each key is replaced by its Name, so
                // keys match the item's own names even for starred items. Each getter can be
                // overridden by only one item. A second one throws.
                string gettername = getter.Key.Replace((interceptable as LayoutItem).DisplayName, (interceptable as LayoutItem).Name);
                if (interceptable.OverrideGetters.ContainsKey(gettername))
                {
                    throw new LayoutException("Item {0} already has a getter overriden for {1}.",
                        (interceptable as LayoutItem).DisplayName, getter.Key);
                }
                interceptable.OverrideGetters.Add(gettername, getter.Value);
            }

            foreach (KeyValuePair<string, Action<object>> setter in Interceptors.GetInterceptingSetters(otherItem))
            {
                string settername = setter.Key.Replace((interceptable as LayoutItem).DisplayName, (interceptable as LayoutItem).Name);
                // Setters accumulate in a list, so several intercepting items can all react to one
                // setter.
                if (!interceptable.OverrideSetters.ContainsKey(settername))
                {
                    interceptable.OverrideSetters.Add(settername, new List<Action<object>>());								
                }
                interceptable.OverrideSetters[settername].Add(setter.Value);
            }
        }

        private String ParseAttribute(XElement xml, string attrName)
        {
            XAttribute attr = xml.Attribute(attrName);
            // An empty attribute is treated the same as a missing one.
            if (attr == null || string.IsNullOrEmpty(attr.Value))
            {
                throw new LayoutException(Resources.MissingLayoutItemAttribute, GetType().Name, attrName);
            }
            return attr.Value;
        }

        /// <summary>
        /// Validates some properties of the specified layout item regarding the size and start address. E.g. does the item itersect/overlap other items.
        /// </summary>
        /// <param name="layoutItemToCheck">The layout item to check.</param>
        /// <returns>True if everything checks out, otherwise false.</returns>
        internal bool ValidateLayoutItem(LayoutItem layoutItemToCheck)
        {
            // End address is inclusive, so an item at 0x100 with size 16 ends at 0x10F. Two
            // inclusive ranges in the same memory space overlap when each one starts no later than
            // the other ends. The StorageIdentifier is concatenated because a plain identifier is
            // never held in layoutItems, yet it still occupies memory.
            int layoutItemToCheckEndAddress = layoutItemToCheck.StartAddress + layoutItemToCheck.Size - 1;

            // check all items to find items that conflict with layoutItemToCheck
            bool isOverlapping = (from LayoutItem item in layoutItems.Concat(new StorageIdentifier[] { StorageIdentifier })
                                  where
                                   item != layoutItemToCheck &&
                                   item.MemorySpace == layoutItemToCheck.MemorySpace &&
                                   layoutItemToCheckEndAddress >= item.StartAddress &&
                                   !(layoutItemToCheck.StartAddress > item.StartAddress + item.Size - 1)
                                  select item).Any();

            // return a value that indicates if this is a valid layout item (not overlapping other layout items)
            return !isOverlapping;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Creates a string representation of type of this instance useful for logging.
        /// </summary>
        /// <returns></returns>
        internal string ToShortString()
        {
            return $"[{Name}]";
        }


        // custom data handling
        private IEnumerable<KeyValuePair<string, object>> GetCustomData()
        {
            // NvramSize is the only custom value stored per context.
            yield return new KeyValuePair<string, object>("NvramSize", NvramSize);
        }

        private void SetCustomData(IEnumerable<KeyValuePair<string, string>> data)
        {
            foreach (var item in data)
            {
                try
                {
                    // Keys that name no property on the runtime type are skipped without error.
                    PropertyInfo prop = GetType().GetProperty(item.Key);
                    if (prop == null)
                    {
                        continue;
                    }
                    if (!String.IsNullOrEmpty(item.Value))
                    {
                        prop.SetValue(this, ValueSerializer.CreateSerializer(prop.PropertyType).Deserialize(item.Value),
                            null);
                    }
                    else
                    {
                        // An empty stored value passes null to the property setter.
                        prop.SetValue(this, null, null);
                    }
                }
                catch (Exception ex)
                {
                    // Reflection wraps a setter's exception in a TargetInvocationException, so the
                    // inner exception is the setter's own. For other failures it can be null.
                    throw new LayoutException(ex.InnerException, "Invalid custom data for storage layout. Data was '{0}'='{1}'.",
                        item.Key, item.Value);
                }
            }
        }

        /// <summary>
        /// Load the custom properties for the given context i.e. attached to a PlatformContext instance with same id.
        /// Properties with the <see cref="StorageLayoutConfigurablePropertyAttribute"/> will be saved.
        /// It also considers whether the attribute has been defined in derived classes.
        /// </summary>
        /// <typeparam name="T">The context type</typeparam>
        /// <param name="contextId">Context identifier. Normally a <see cref="PlatformContext"/> id.</param>
        public void LoadConfigurableProperties<T>(Guid contextId)
        {
            var values = Configuration.GetCustomData<T, StorageLayout>(this, contextId);
            SetCustomData(values);
        }

        /// <summary>
        /// Saves the custom properties for the given context i.e. attached to a PlatformContext instance with same id
        /// Properties with the <see cref="StorageLayoutConfigurablePropertyAttribute"/> will be saved.
        /// It also considers whether the attribute has been defined in derived classes.
        /// </summary>
        /// <typeparam name="T">The context type</typeparam>
        /// <param name="contextId">Context identifier. Normally a <see cref="PlatformContext"/> id.</param>
        public void SaveConfigurableProperties<T>(Guid contextId)
        {
            // Null values are not saved at all. Each remaining value is serialized by its runtime
            // type.
            Configuration.SetCustomData<T, StorageLayout>(this, contextId,
                GetCustomData().Where(p => p.Value != null).Select(p => new KeyValuePair<string, string>(p.Key, ValueSerializer.CreateSerializer(p.Value.GetType()).Serialize(p.Value))));
        }

        public void CloneCustomData(StorageLayout source)
        {
            if (source != null)
            {
                foreach (var item in source.GetCustomData())
                {
                    try
                    {
                        PropertyInfo prop = GetType().GetProperty(item.Key);
                        if (prop == null)
                        {
                            continue;
                        }
                        // Values are copied as objects, without a serialize and deserialize round
                        // trip.
                        prop.SetValue(this, item.Value, null);
                    }
                    catch (Exception ex)
                    {
                        throw new LayoutException(ex.InnerException, "Invalid custom data for storage layout. Data was '{0}'='{1}'.",
                            item.Key, item.Value);
                    }
                }
            }
        }

        #region Compare layout

        public StorageLayoutComparisonReport CompareStorageLayoutStructure(StorageLayout other)
        {
            return CompareStorageLayoutStructure(other, false);
        }

        public bool IsStructurallyEquivalent(StorageLayout other)
        {
            return CompareStorageLayoutStructure(other, true).AreEquivalent;
        }

        /// <summary>
        /// Compares two layouts identidiers and LayoutItems
        /// </summary>
        /// <param name="other">StorageLayout to compare to currentLayout</param>
        /// <param name="stopEarly">If true we return early when having found first mismatch.</param>
        /// <returns>Returns true if layouts have matching StorageId and LayoutItems</returns>
        private StorageLayoutComparisonReport CompareStorageLayoutStructure(StorageLayout other, bool stopEarly)
        {
            var report = new List<string>();
            // With stopEarly false, every check runs and the report collects all differences. With
            // stopEarly true, the first failing check ends the comparison.
            if (!CheckNvramSizesAreEquivalent(other, report) && stopEarly)
                return new StorageLayoutComparisonReport(report);

            if (!CheckPlatformsAreEquivalent(other, report) && stopEarly)
                return new StorageLayoutComparisonReport(report);

            if (!CheckFittingBlocksAreEquivalent(other, report, stopEarly) && stopEarly)
                return new StorageLayoutComparisonReport(report);

            if (!CheckLayoutItemCountsAreEqual(other, report) && stopEarly)
                return new StorageLayoutComparisonReport(report);

            // The return value is not needed, because every difference is already recorded in the
            // report.
            CheckLayoutItemsAreEquivalent(other, report, stopEarly);

            return new StorageLayoutComparisonReport(report);
        }

        private bool CheckLayoutItemCountsAreEqual(StorageLayout other, ICollection<string> report)
        {
            return UpdateReport(this.NumberOfItems, other.NumberOfItems, "number of LayoutItems", report);
        }

        bool CheckLayoutItemsAreEquivalent(StorageLayout other, ICollection<String> report, bool stopEarly)
        {
            var otherLayoutItemDictionary = other.LayoutItems;

            // Returns true when all layoutitems are equipvalent
            return this.layoutItems.All(item =>
            {
                if (!otherLayoutItemDictionary.ContainsKey(item.DisplayName)) // Named by DisplayName
                {
                    report.Add("Other StorageLayout does not contain " + item.DisplayName);
                    return !stopEarly;
                }
                else
                {
                    String error = CheckLayoutItemsAreEquivalent(item, otherLayoutItemDictionary[item.DisplayName]);
                    if (error == null)
                        return true;

                    report.Add(
                        "LayoutItem with DisplayName " + item.DisplayName + " differ in:\n " + error);
                    return !stopEarly;
                }
            });
        }

        bool CheckFittingBlocksAreEquivalent(StorageLayout other, ICollection<String> report, bool stopEarly)
        {
            // Layouts without a fitting block compare equal on these values. A block present on
            // only one side is reported as a null mismatch.
            if (!UpdateReport(this.FittingBlock?.NumberOfPages, other.FittingBlock?.NumberOfPages, "FittingBlock.NumberOfPages", report) && stopEarly)
                return false;

            if (!UpdateReport(this.FittingBlock?.PageInfo, other.FittingBlock?.PageInfo, "FittingBlock.PageInfo", report) && stopEarly)
                return false;

            if (!UpdateReport(this.FittingBlock?.PageSize, other.FittingBlock?.PageSize, "FittingBlock.PageSize", report) && stopEarly)
                return false;

            return true;
        }

        /// <summary>
        /// Two nulls are equal, and exactly one null is a mismatch. With compareOnlyNull, non-null
        /// values are accepted without comparing them. Boxed values are compared with Equals, so
        /// ints and strings are compared by value.
        /// </summary>
        private static bool UpdateReport(object a, object b, string item, ICollection<string> report, bool compareOnlyNull = false)
        {
            if (a == null && b == null)
                return true;

            if (a == null || b == null)
            {
                report.Add($"Cannot compare {item} when one value is null, {a} <> {b}");
                return false;
            }

            if (compareOnlyNull)
                return true;

            if (a.Equals(b))
                return true;

            report.Add($"{item} differ, {a} <> {b}");
            return false;
        }

        private bool CheckPlatformsAreEquivalent(StorageLayout other, ICollection<string> report)
        {
            // Platform instances are only checked for null here. Equality is decided by Name
            // below.
            if (!UpdateReport(this.Platform, other.Platform, "Platform", report, true))
                return false;

            // Both platforms are null at this point, which counts as equivalent.
            if (this.Platform == null)
                return true;

            return UpdateReport(this.Platform.Name, other.Platform.Name, "Platform", report);
        }

        private bool CheckNvramSizesAreEquivalent(StorageLayout other, ICollection<string> report)
        {
            // Layouts without a platform both report -1, so they match on size.
            return UpdateReport(this.NvramSize, other.NvramSize, "NvramSize", report);
        }
        
        /// <summary>
        /// Returns null when the items agree, otherwise one line per differing field.
        /// </summary>
        static string CheckLayoutItemsAreEquivalent(LayoutItem layoutItemA, LayoutItem layoutItemB)
        {
            StringBuilder sb = new StringBuilder();

            if (layoutItemA.StartAddress != layoutItemB.StartAddress)
                sb.AppendLine($"* StartAddress, {layoutItemA.StartAddress} <> {layoutItemB.StartAddress}");

            if (layoutItemA.Size != layoutItemB.Size)
                sb.AppendLine($"* Size, {layoutItemA.Size} <> {layoutItemB.Size}");

            if (layoutItemA.MemorySpace != layoutItemB.MemorySpace)
                sb.AppendLine("* MemorySpace, " + layoutItemA.MemorySpace + " <> " + layoutItemB.MemorySpace);

            if (layoutItemA.Name != layoutItemB.Name)
                sb.AppendLine("* Name, " + layoutItemA.Name + " <> " + layoutItemB.Name);

            if (layoutItemA.IgnoreCrc != layoutItemB.IgnoreCrc)
                sb.AppendLine($"* IgnoreCrc, {layoutItemA.IgnoreCrc} <> {layoutItemB.IgnoreCrc}");

            if (layoutItemA.IsInFittingBlock != layoutItemB.IsInFittingBlock)
                sb.AppendLine($"* IsInFittingBlock, {layoutItemA.IsInFittingBlock} <> {layoutItemB.IsInFittingBlock}");

            var report = sb.ToString();
            return report.IsNullOrEmpty() ? null : report;
        }

        #endregion

        #region IDisposable Members

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("Ratatosk.Firmware");
        private bool _disposed;

        /// <summary>
        /// The overridable method which is used in both of the public signatures.
        /// It can only be overridden by derived class with the same accessibility level.
        /// </summary>
        /// <param name="disposing">Defines whether cleanup is coming from Dispose method or finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag is set only when disposing is true, so a call with false leaves the items
            // undisposed and a later Dispose() still disposes them.
            if (this._disposed) { return; }
            if (disposing)
            {
                foreach (LayoutItem item in layoutItems)
                {
                    item.Dispose();
                }
                this._disposed = true;
            }
        }

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
