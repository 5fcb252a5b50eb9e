/*
 * Decides which storage layout items pass an ordered list of include and exclude rules built from
 * a scenario. The passing items are then written to a device over a channel, rendered as XML, or
 * used to select memory blocks from serialized block XML, which are then written. The public
 * Filter, FilterFromMemoryBlocksXml and CommitDeviceImage overloads all reach RunRules, which
 * walks the rules in order and stops at the first rule that includes or excludes an item. Device
 * writes raise ProgressEventHandler and check a cancellation token as they go. CommitDeviceImage
 * merges and finalizes the instrument first, then hands the write to a fresh engine that carries
 * copies of this engine's subscribers.
 */
namespace CyveZo.Ratatosk.Production
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using System.Xml.Linq;

    using NLog;
    
    using Ratatosk.NvramLayout;
    using CyveZo.Ratatosk.Helpers;
    using CyveZo.Ratatosk.Product;

    public class StorageLayoutRuleEngine : IDisposable
    {
        /// <summary>
        /// One shared logger for all instances; every trace message is built only when trace level
        /// is enabled, so formatting costs nothing otherwise.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Production");
        /// <summary>
        /// Receives one notification per item or block, raised just before it is written, plus one
        /// per item when rendering XML; cleared by Dispose.
        /// </summary>
        public event EventHandler<StorageLayoutProgressEvent> ProgressEventHandler;

        /// <summary>
        /// Evaluates the rules in order against an item, which may be a LayoutItem subclass or a
        /// plain Item, and returns whether the item is kept. Example with rules [include A, exclude
        /// B]: an item matching neither gets false after A and then true after B, so it is kept; an
        /// item matching A returns true at A and stops. An empty rule list returns false.
        /// </summary>
        public bool RunRules<T>(IEnumerable<LayoutItemFilterRule> rules, T item) where T : class
        {
            if (rules == null)
            {
                throw new ArgumentNullException(nameof(rules));
            }

            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var result = false;

            foreach (var rule in rules)
            {
                // Until a rule actually matches, the result is the default of the rule just
                // checked: an unmatched include rule leans toward dropping the item and an
                // unmatched exclude rule leans toward keeping it, so with no match the last rule
                // decides.
                result = !rule.IsIncludeRule;
                var action = ExcludeItem(rule, item);

                if (action == ItemAction.Exclude)
                {
                    result = false;
                }

                if (action == ItemAction.Include)
                {
                    result = true;
                }

                // The first decisive rule wins; later rules are never consulted, which is why rule
                // order (see PruneRules) matters.
                if (action != ItemAction.Continue)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Convenience overload that cannot be cancelled; it only logs and forwards with
        /// CancellationToken.None.
        /// </summary>
        public void Filter(StorageLayout layout, Scenario scenario, Channel channel)
        {
            if (Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:> layout: {2}, scenario: {3}, channel: {4}", 
                                                                           nameof(StorageLayoutRuleEngine), 
                                                                           nameof(Filter), 
                                                                           layout, 
                                                                           scenario, 
                                                                           channel));

            this.Filter(layout, scenario, channel, CancellationToken.None);
        }

        /// <summary>
        /// Same as the layout overload but builds instrument-aware rules and writes the
        /// instrument's own StorageLayout.
        /// </summary>
        public void Filter(HearingInstrument hearingInstrument, Scenario scenario, Channel channel)
        {
            if (Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:> hearingInstrument: {2}, scenario: {3}, channel: {4}", 
                                                                           nameof(StorageLayoutRuleEngine), 
                                                                           nameof(Filter), 
                                                                           hearingInstrument, 
                                                                           scenario, 
                                                                           channel));

            this.Filter(hearingInstrument, scenario, channel, CancellationToken.None);
        }

        public void Filter(StorageLayout layout, Scenario scenario, Channel channel, CancellationToken token)
        {
            if (Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:> layout: {2}, scenario: {3}, channel: {4}, token: {5}", 
                                                                           nameof(StorageLayoutRuleEngine), 
                                                                           nameof(Filter), 
                                                                           layout, 
                                                                           scenario, 
                                                                           channel,
                                                                           token));

            // Rules come from the scenario alone here, with no instrument context, unlike the
            // instrument overload below.
            var rules = StorageLayoutRuleBuilder.BuildRulesFromScenarios(scenario);
            this.Filter(layout, rules, channel, token);
        }

        public void Filter(HearingInstrument hearingInstrument, Scenario scenario, Channel channel, CancellationToken token)
        {
            if (Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:> hearingInstrument: {2}, scenario: {3}, channel: {4}, token: {5}", 
                                                                           nameof(StorageLayoutRuleEngine), 
                                                                           nameof(Filter), 
                                                                           hearingInstrument, 
                                                                           scenario, 
                                                                           channel,
                                                                           token));

            var rules = StorageLayoutRuleBuilder.BuildRulesFromScenarios(scenario, hearingInstrument);
            // The instrument supplies both the rules and the layout that is written.
            this.Filter(hearingInstrument.StorageLayout, rules, channel, token);
        }

        /// <summary>
        /// Core device write: selects items, sums their sizes, then writes each in the layout's
        /// sorted order.
        /// </summary>
        public void Filter(StorageLayout layout, IEnumerable<LayoutItemFilterRule> rules, Channel channel, CancellationToken token)
        {
            if (Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:> layout: {2}, rules: Not Logged, channel: {3}, token: {4}", 
                                                                           nameof(StorageLayoutRuleEngine), 
                                                                           nameof(Filter), 
                                                                           layout, 
                                                                           channel,
                                                                           token));

            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // SortedLayoutItems sets the write order; ToList makes the selection run once, so the
            // size total and the write loop see the same items.
            var filteredItems = layout.SortedLayoutItems
                .Where(item =>
                {
                    // Items inside the platform's flash write-protected range are dropped before
                    // any rule runs, so no rule can force them in.
                    if (item.IsItemInWriteProtectedArea(channel))
                    {
                        Logger.Trace("I Area is write protected. Skipping LayoutItem (item: {0:X}-{1:X}. Write Protected: {2:X}-{3:X})",
                                           item.StartAddress,
                                           item.StartAddress + item.Size,
                                           channel.Platform.FlashWriteProtectedStart,
                                           channel.Platform.FlashWriteProtectedEnd);
                        return false;
                    }

                    return this.RunRules<LayoutItem>(rules, item);
                })
                .ToList();

            // Progress is measured in bytes, not items. Example: items of size 16 and 32 give
            // total 48 and progress events with 0 and then 16.
            var total = filteredItems.Sum(x => x.Size);
            var progress = 0;

            foreach (var item in filteredItems)
            {
                // Cancellation is checked between items only; items already written stay on the
                // device, and an item is never interrupted mid-write.
                token.ThrowIfCancellationRequested();

                // Progress is reported before the write, so the value passed excludes the current
                // item.
                this.RaiseProgressEvent(item.DisplayName, progress, total);
                item.Write(channel);
                progress += item.Size;
            }
        }

        // A quick work around to prevent having to make major changes to use the xml with HearingInstrument to commit to devices.
        // This should be obsolete and replaced by only using StorageLayouts with HearingInstruments
        [Obsolete("Please use Filter(HearingInstrument hearingInstrument, Scenario scenario)")]
        public XElement Filter(StorageLayout layout, Scenario scenario)
        {
            if (Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:> layout: {2}, scenario: {3}",
                                                                          nameof(StorageLayoutRuleEngine),
                                                                          nameof(Filter),
                                                                          layout,
                                                                          scenario));

            // Rules are built without an instrument, so any instrument-specific rules from the
            // builder are not included.
            var rules = StorageLayoutRuleBuilder.BuildRulesFromScenarios(scenario);

            // Returns the layout's passing items as a freshly rendered XML document rather than
            // writing to a device.
            return this.Filter(layout, rules);
        }

        public XElement Filter(HearingInstrument hearingInstrument, Scenario scenario)
        {
            if (Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:> hearingInstrument: {2}, scenario: {3}",
                                                                          nameof(StorageLayoutRuleEngine),
                                                                          nameof(Filter),
                                                                          hearingInstrument,
                                                                          scenario));

            // Same XML rendering as above, but over the instrument's layout with instrument-aware
            // rules.
            var rules = StorageLayoutRuleBuilder.BuildRulesFromScenarios(scenario, hearingInstrument);

            return this.Filter(hearingInstrument.StorageLayout, rules);
        }

        /// <summary>
        /// Filters caller-supplied layout XML; the instrument only contributes to the rules, not to
        /// the items.
        /// </summary>
        public XElement Filter(HearingInstrument hearingInstrument, XElement layout, Scenario scenario)
        {
            if (Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:> hearingInstrument: {2}, layout: {3}, scenario: {4}",
                                                                          nameof(StorageLayoutRuleEngine),
                                                                          nameof(Filter),
                                                                          hearingInstrument,
                                                                          layout,
                                                                          scenario));

            var rules = StorageLayoutRuleBuilder.BuildRulesFromScenarios(scenario, hearingInstrument);

            return this.Filter(layout, rules);
        }

        /// <summary>
        /// XML-in, XML-out filtering with rules built from the scenario alone.
        /// </summary>
        [Obsolete("Please use Filter(HearingInstrument hearingInstrument, XElement layout, Scenario scenario)")]
        public XElement Filter(XElement layout, Scenario scenario)
        {
            if (Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}:> layout: {2}, scenario: {3}",
                                                                          nameof(StorageLayoutRuleEngine),
                                                                          nameof(Filter),
                                                                          layout,
                                                                          scenario));

            var rules = StorageLayoutRuleBuilder.BuildRulesFromScenarios(scenario);

            return this.Filter(layout, rules);
        }

        [Obsolete("Please use FilterFromMemoryBlocksXml(HearingInstrument hearingInstrument, Scenario scenario, XElement blockData, string deviceName = null)")]
        public IEnumerable<MemoryBlock> FilterFromMemoryBlocksXml(StorageLayout storageLayout, Scenario scenario, XElement blockData, string deviceName = null)
        {
            // Only the layout and block XML are checked here; scenario goes straight to the rule
            // builder.
            if (storageLayout == null)
            {
                throw new ArgumentNullException(nameof(storageLayout));
            }

            if (blockData == null)
            {
                throw new ArgumentNullException(nameof(blockData));
            }

            var rules = StorageLayoutRuleBuilder.BuildRulesFromScenarios(scenario);

            // Returns the selected blocks without writing them; the overload that also takes a
            // channel performs the write.
            return FilterFromMemoryBlocksXml(storageLayout, blockData, deviceName, rules);
        }

        public IEnumerable<MemoryBlock> FilterFromMemoryBlocksXml(HearingInstrument hearingInstrument, Scenario scenario, XElement blockData, string deviceName = null)
        {
            if (hearingInstrument == null)
            {
                throw new ArgumentNullException(nameof(hearingInstrument));
            }

            if (blockData == null)
            {
                throw new ArgumentNullException(nameof(blockData));
            }

            // The instrument's layout must carry the same layout ID as the block XML, or the
            // private overload throws InvalidDataException.
            var storageLayout = hearingInstrument.StorageLayout;
            var rules = StorageLayoutRuleBuilder.BuildRulesFromScenarios(scenario, hearingInstrument);

            return FilterFromMemoryBlocksXml(storageLayout, blockData, deviceName, rules);
        }

        [Obsolete("Please use FilterFromMemoryBlocksXml(HearingInstrument hearingInstrument, Scenario scenario, XElement blockData, Channel channel, string deviceName = null)")]
        public void FilterFromMemoryBlocksXml(StorageLayout storageLayout, Scenario scenario, XElement blockData, Channel channel, string deviceName = null)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // Two steps: select blocks matching the filtered items, then pack, order and write
            // them to the channel.
            var filteredBlocks = this.FilterFromMemoryBlocksXml(storageLayout, scenario, blockData, deviceName);

            FilterFromMemoryBlocksXml(storageLayout, channel, filteredBlocks);
        }

        public void FilterFromMemoryBlocksXml(HearingInstrument hearingInstrument, Scenario scenario, XElement blockData, Channel channel, string deviceName = null)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // Block selection uses instrument-aware rules; the write then uses the instrument's
            // layout for boot-flag handling.
            var filteredBlocks = this.FilterFromMemoryBlocksXml(hearingInstrument, scenario, blockData, deviceName);

            FilterFromMemoryBlocksXml(hearingInstrument.StorageLayout, channel, filteredBlocks);
        }
        

        /// <summary>
        /// Works purely on XML: each LayoutItem element anywhere below the container is tested by
        /// its DisplayName and Type attributes, and passing elements go into a new StorageLayout
        /// element with fixed Name and Platform attributes. LINQ to XML copies an element that
        /// already has a parent, so the source document is not changed.
        /// </summary>
        private XElement Filter(XContainer layout, LayoutItemFilterRule[] rules)
        {
            var filteredItems = new XElement("StorageLayout",
                            new XAttribute("Name", "Generated"),
                            new XAttribute("Platform", "C4.1"));

            var layoutItems = layout.Descendants("LayoutItem");
            foreach (var layoutItem in layoutItems)
            {
                var item = new Item()
                {
                    DisplayName = layoutItem.GetAttributeWithCheck("DisplayName").Value,
                    TypeName = layoutItem.GetAttributeWithCheck("Type").Value,
                };

                // A plain Item is passed here, so rule matching uses the Type attribute text as
                // the type name.
                if (this.RunRules(rules, item))
                {
                    filteredItems.Add(layoutItem);
                }
            }

            return filteredItems;
        }

        /// <summary>
        /// Selects the blocks to write: filters layout items by rule, checks that the block XML
        /// belongs to this layout, optionally stamps the device name into the product
        /// identification block, then keeps only blocks that line up with a kept item.
        /// </summary>
        private IEnumerable<MemoryBlock> FilterFromMemoryBlocksXml(StorageLayout storageLayout, XElement blockData, string deviceName, LayoutItemFilterRule[] rules)
        {
            var filteredItems = storageLayout.LayoutItems.Values
                .Where(item => this.RunRules(rules, item)).ToList();

            // The block file must name its storage layout; missing it is treated as bad data
            // rather than a mismatch.
            var layoutIdAttribute = blockData.Attribute("StorageLayoutId");

            if (layoutIdAttribute == null)
            {
                throw new InvalidDataException("There was no storage layout ID in the XML block data.");
            }

            // The Guid constructor throws FormatException if the attribute text is not a valid
            // GUID.
            var layoutId = new Guid(layoutIdAttribute.Value);

            // Prevents writing blocks captured from a different layout, whose addresses would not
            // mean the same items.
            if (layoutId != storageLayout.StorageIdentifier.LayoutId)
            {
                throw new InvalidDataException(
                    string.Format(
                    "The filter layout does not match the file layout. FileLayoutGuid:{0}, FilterLayoutGuid:{1}",
                        layoutId,
                        storageLayout.StorageIdentifier.LayoutId));
            }

            // Adjusts the filtered item list so it contains the layout's storage identifier.
            StorageLayoutRuleBuilder.AddOrReplaceStorageIdentifier(filteredItems, storageLayout.StorageIdentifier);

            var blocks = MemoryBlock.DeSerialize(blockData).ToArray();

            // Without a device name the product identification block is written exactly as it was
            // read from the XML.
            if (!string.IsNullOrEmpty(deviceName))
            {
                // PI item should not contain the deviceName by default for non readback reasons, so it's defined here
                var piItem = filteredItems.OfType<ProductIdentificationItem>().FirstOrDefault();

                if (piItem != null)
                {
                    // The PI block is found by start address only; if none is found, the name is
                    // silently not applied.
                    var piBlock = blocks.FirstOrDefault(block => block.Address == piItem.StartAddress);

                    if (piBlock != null)
                    {
                        // The item is loaded from the block first so that only the device name
                        // changes; its raw bytes are then copied back into the block over the
                        // item's full size.
                        piItem.Read(piBlock);
                        piItem.DeviceName = deviceName;
                        Buffer.BlockCopy(piItem.RawData, 0, piBlock.Data, 0, piItem.Size);
                    }
                }
            }


            // Get the blocks that belongs to layout items
            var filteredBlocks = this.FilterBlocksOnLayoutItems(blocks, filteredItems);

            return filteredBlocks;
        }

        /// <summary>
        /// Cross-joins blocks with items and keeps a block when its memory space name and address
        /// equal an item's memory space and start address. A block matching two items appears
        /// twice. The query is deferred, so it runs each time the result is enumerated.
        /// </summary>
        internal IEnumerable<MemoryBlock> FilterBlocksOnLayoutItems(IEnumerable<MemoryBlock> source, IEnumerable<LayoutItem> filter)
        {
            return
                from blocks in source
                from items in filter
                where blocks.MemorySpace.Name == items.MemorySpace
                      && blocks.Address == items.StartAddress
                select blocks;
        }

        /// <summary>
        /// Removes duplicate rules using the comparer, then puts include rules before exclude
        /// rules; OrderBy is stable, so order within each group is kept. Because RunRules stops at
        /// the first decisive rule, this lets inclusions win over later exclusions.
        /// </summary>
        public IEnumerable<LayoutItemFilterRule> PruneRules(IEnumerable<LayoutItemFilterRule> rules)
        {
            return rules.Distinct(new LayoutItemFilterRuleComparer()).OrderBy(n => !n.IsIncludeRule);
        }

        /// <summary>
        /// Non-cancellable entry that forwards with CancellationToken.None.
        /// </summary>
        public void CommitDeviceImage(HearingInstrument hi, Scenario scenario, Channel channel, XElement existingCdi)
        {
            if (Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}: hi: {2}, scenario: {3}, channel: {4}, existingCdi: {5}",
                                                                           nameof(StorageLayoutRuleEngine),
                                                                           nameof(CommitDeviceImage),
                                                                           hi,
                                                                           scenario,
                                                                           channel,
                                                                           existingCdi?.ToString(SaveOptions.DisableFormatting)));

            this.CommitDeviceImage(hi, scenario, channel, existingCdi, CancellationToken.None);
        }

        /// <summary>
        /// Builds instrument-aware rules from the scenario and passes them to the rule-based
        /// overload.
        /// </summary>
        public void CommitDeviceImage(HearingInstrument hi, Scenario scenario, Channel channel, XElement existingCdi, CancellationToken token)
        {
            if (Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}: hi: {2}, scenario: {3}, channel: {4}, existingCdi: {5}, token: {6}",
                                                                           nameof(StorageLayoutRuleEngine),
                                                                           nameof(CommitDeviceImage),
                                                                           hi,
                                                                           scenario,
                                                                           channel,
                                                                           existingCdi?.ToString(SaveOptions.DisableFormatting),
                                                                           token));

            var rules = StorageLayoutRuleBuilder.BuildRulesFromScenarios(scenario, hi);
            this.CommitDeviceImage(hi, rules, channel, existingCdi, token);
        }

        /// <summary>
        /// Writes a complete device image. Steps: validate arguments, check platform compatibility,
        /// merge any existing image into the instrument, finalize it, then write the filtered
        /// layout through a separate engine.
        /// </summary>
        public void CommitDeviceImage(
            HearingInstrument hi,
            IEnumerable<LayoutItemFilterRule> rules,
            Channel channel,
            XElement existingCdi,
            CancellationToken token)
        {
            if (Logger.IsTraceEnabled) Logger.Trace(string.Format("{0}.{1}: hi: {2}, rules: Not Logged, channel: {3}, existingCdi: {4}, token: {5}",
                                                                           nameof(StorageLayoutRuleEngine),
                                                                           nameof(CommitDeviceImage),
                                                                           hi,
                                                                           channel,
                                                                           existingCdi?.ToString(SaveOptions.DisableFormatting),
                                                                           token));

            // Any missing piece is reported as one ArgumentException rather than as separate
            // null-argument errors.
            if (hi == null || hi.StorageLayout == null || channel == null || channel.Platform == null)
            {
                throw new ArgumentException("Given hearing instrument or channel is null or invalid");
            }

            // A layout without a platform counts as incompatible, so nothing is written to a
            // device of an unknown or different platform.
            if (hi.StorageLayout.Platform == null || !hi.StorageLayout.Platform.IsCompatible(channel.Platform))
            {
                throw new PlatformException(channel.Side, "Detected platform is not compatible with the one from the configuration");
            }

            // An existing image is merged into the instrument before finalization, so finalization
            // sees the merged state.
            if (existingCdi != null)
            {
                StorageLayoutRuleBuilder.Merge(hi, existingCdi);
            }

            token.ThrowIfCancellationRequested(); // Cancel the action here - before the potentially expensive operations performed below (see TCOB-3050)
            // Cancellation is checked on both sides of finalization, so a cancel during it stops
            // before any device write.
            StorageLayoutRuleBuilder.ExtraFinalize(hi);
            token.ThrowIfCancellationRequested();

            // A separate engine performs the write; only the progress subscribers are carried over
            // to it.
            var engine = new StorageLayoutRuleEngine();

            try
            {
                // Copies the subscribers so callers of this engine still get progress events from
                // the inner write.
                this.TransferEventSubscribersTo(engine);
                engine.Filter(hi.StorageLayout, rules, channel, token);
            }
            finally
            {
                // Disposing clears the inner engine's subscriber list, even if the write throws or
                // is cancelled.
                engine?.Dispose();
            }
        }

        /// <summary>
        /// Writes the selected blocks: packs them, orders them, and writes them one by one,
        /// rebooting the device between memory spaces.
        /// </summary>
        private void FilterFromMemoryBlocksXml(StorageLayout storageLayout, Channel channel, IEnumerable<MemoryBlock> filteredBlocks)
        {
            // Blocks are packed before ordering; the order and the block count used for progress
            // apply to the packed result.
            filteredBlocks = MemoryBlock.Pack(filteredBlocks);

            // When device hasn't been detected and set a platform, order by memoryspace is less important and probably has no effect
            filteredBlocks = (channel.Platform == null)
                ? filteredBlocks
                    .OrderBy(block => block.Address)
                : filteredBlocks
                    .OrderBy(block => channel.Platform.GetCommitOrder(block.MemorySpace.Name))
                    .ThenBy(block => block.Address);

            // Materializes the ordered sequence once, so the empty check, count, first element and
            // loop do not re-run the sort.
            var filteredBlocksAsList = filteredBlocks as IList<MemoryBlock> ?? filteredBlocks.ToList();
            // With no blocks the method returns without raising any progress event or touching the
            // device.
            if (!filteredBlocksAsList.Any())
            {
                return;
            }

            // Progress here counts blocks, not bytes, unlike the layout-item write path.
            var total = filteredBlocksAsList.Count;
            var progress = 0;

            //wordAlignFix
            MemorySpace prevBlockMemSpace = filteredBlocksAsList.First().MemorySpace;
            // The first block's memory space is the starting value, so no reboot happens before
            // the first write.
            foreach (var block in filteredBlocksAsList)
            {
                // Values passed run from 0 to total-1, reported before each block is written.
                this.RaiseProgressEvent("block", progress++, total);

                // On each change of memory space the device is rebooted and its platform
                // re-detected before the next block is written. Ordering by commit order then
                // address keeps each space contiguous when a platform is known.
                if (block.MemorySpace != prevBlockMemSpace)
                {
                    prevBlockMemSpace = block.MemorySpace;
                    // Called with false, this sets the do-not-boot flag to 1 before the normal
                    // boot.
                    SetBootIndicators(storageLayout, channel, false);
                    channel.Boot(BootType.Normal);
                    channel.DetectPlatform();
                }

                // The block is written after any reboot, so it goes to the device in its
                // re-detected state.
                block.Write(channel);
            }
        }

        //wordAlignFix
        private static void SetBootIndicators(StorageLayout layout, Channel channel, bool enableBoot)
        {
            // Only an item whose exact runtime type is FixedSizeLayoutItem (not a subclass) named
            // RadioDoNotBootFlag qualifies; if none exists the call does nothing.
            var item = layout.LayoutItems.Values.FirstOrDefault(p => p.GetType() == typeof(FixedSizeLayoutItem) && p.DisplayName == "RadioDoNotBootFlag");
            if (item != null)
            {
                // The flag is stored as a 2-byte short at offset 0: enableBoot true gives 0, false
                // gives 1, in the byte order BitConverter uses on this machine. It is written to
                // the device immediately.
                item.SetRange(0, BitConverter.GetBytes((short)(enableBoot ? 0 : 1)));
                item.Write(channel);
            }
        }

        /// <summary>
        /// Routes any derived LayoutItem through its type's full name and display name; anything
        /// else is cast to Item, which throws InvalidCastException if it is neither.
        /// </summary>
        private static ItemAction ExcludeItem(LayoutItemFilterRule rule, object item)
        {
            if (item.GetType().IsSubclassOf(typeof(LayoutItem)))
            {
                return ExcludeItem(rule, (LayoutItem)item);
            }
            else
            {
                return ExcludeItem(rule, (Item)item);
            }
        }

        /// <summary>
        /// For real layout items the matched type name is the full CLR type name including
        /// namespace, so type patterns must match that form.
        /// </summary>
        private static ItemAction ExcludeItem(LayoutItemFilterRule rule, LayoutItem item)
        {
            return ExcludeItem(rule, new Item()
            {
                TypeName = item.GetType().FullName,
                DisplayName = item.DisplayName
            });
        }

        private static ItemAction ExcludeItem(LayoutItemFilterRule rule, Item item)
        {
            // A rule with no type pattern matches on display name only and always excludes,
            // whether or not it is marked as an include rule.
            if (rule.First == null)
            {
                if (rule.Second.IsMatch(item.DisplayName))
                {
                    return ItemAction.Exclude;
                }
            }
            else if (rule.IsIncludeRule)
            {
                // Include rules need both the type pattern and the display-name pattern to match.
                if (rule.First.IsMatch(item.TypeName) && rule.Second.IsMatch(item.DisplayName))
                {
                    return ItemAction.Include;
                }
            }
            else
            {
                // Exclude rules with a type pattern likewise need both patterns to match.
                if (rule.First.IsMatch(item.TypeName) && rule.Second.IsMatch(item.DisplayName))
                {
                    return ItemAction.Exclude;
                }
            }

            // No match means the next rule decides, and RunRules keeps the current default.
            return ItemAction.Continue;
        }

        /// <summary>
        /// Subscribes each delegate individually, so the target engine gets its own invocation list
        /// and clearing it later does not affect this engine.
        /// </summary>
        private void TransferEventSubscribersTo(StorageLayoutRuleEngine engine)
        {
            if (this.ProgressEventHandler != null)
            {
                foreach (var subscriber in this.ProgressEventHandler.GetInvocationList())
                {
                    engine.ProgressEventHandler += (EventHandler<StorageLayoutProgressEvent>)subscriber;
                }
            }
        }

        /// <summary>
        /// Renders the passing items of a layout as XML. The root element is named after the
        /// layout's runtime type, with Name, Platform and the storage identifier, followed by items
        /// ordered by memory space descending, then start address.
        /// </summary>
        private XElement Filter(StorageLayout layout, LayoutItemFilterRule[] rules)
        {
            var result = new StringBuilder(1024);

            using (StringWriter sw = new StringWriter(result))
            {
                using (XmlTextWriter xw = new XmlTextWriter(sw))
                {
                    xw.Formatting = Formatting.Indented;

                    xw.WriteStartElement(layout.GetType().Name);
                    xw.WriteAttributeString("Name", layout.Name);
                    xw.WriteAttributeString("Platform", layout.Platform.Name);

                    layout.StorageIdentifier.Write(xw);

                    var items = new List<LayoutItem>(layout.LayoutItems.Values);
                    // Sorting here, not SortedLayoutItems, sets the XML item order.
                    items = items.OrderByDescending(n => n.MemorySpace).ThenBy(n => n.StartAddress).ToList();

                    // First loop is to determine the number of items
                    // Second loop is to actually write the xml
                    int totalNumberOfItems = 0;
                    // Pass 0 only counts passing items so pass 1 can report progress against a
                    // known total; rules are evaluated twice per item.
                    for (int looper = 0; looper < 2; looper++)
                    {
                        int progress = 0;
                        foreach (var item in items)
                        {
                            if (this.RunRules<LayoutItem>(rules, item))
                            {
                                ++progress;
                                if (looper == 0)
                                {
                                    ++totalNumberOfItems;
                                }
                                else
                                {
                                    // Progress runs from 1 to the total here, counting items
                                    // rather than bytes.
                                    this.RaiseProgressEvent(item.DisplayName, progress, totalNumberOfItems);
                                    item.Write(xw);
                                }
                            }
                        }
                    }

                    xw.WriteEndElement();
                }
            }

            // Parsing happens after both writers are disposed, so all output, including the end
            // element, is in the buffer; whitespace is kept so indentation survives.
            return XElement.Parse(result.ToString(), LoadOptions.PreserveWhitespace);
        }

        /// <summary>
        /// Raises a progress event if anyone is subscribed.
        /// </summary>
        private void RaiseProgressEvent(string displayName, int current, int total)
        {
            // Copying the delegate first avoids a null call if the last subscriber leaves between
            // the check and the call.
            var handler = this.ProgressEventHandler;

            if (handler != null)
            {
                // The event is constructed with total before current, the reverse of this method's
                // parameter order.
                handler(this, new StorageLayoutProgressEvent(displayName, total, current));
            }
        }

        /// <summary>
        /// Only drops the progress subscribers; the engine holds no other resources and stays
        /// usable afterward.
        /// </summary>
        public void Dispose()
        {
            this.ProgressEventHandler = null;
        }

        /// <summary>
        /// Outcome of one rule for one item: Exclude and Include end rule evaluation in RunRules;
        /// Continue moves to the next rule.
        /// </summary>
        private enum ItemAction
        {
            Exclude,
            Include,
            Continue
        }
    }
}
