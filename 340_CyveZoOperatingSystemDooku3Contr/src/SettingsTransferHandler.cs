/*
 * Migrates fitting-block settings taken from a product on major layout version 7 or 9 into the
 * current blackboard storage layout, and keeps the fitting-block version record in step with the
 * product configuration version. ImportLegacyFittingBlockData picks a per-version loop that
 * matches each source layout item to a target item by display name. The loop then copies raw bytes
 * or skips the item, and pushes each handled target into the shared
 * Blackboard.StorageLayout.FittingBlock through CopyDataFrom. The GATT database item goes to
 * CopyGattDatabase instead, which copies entry by entry and converts some version 7 structures.
 * Two hidden steps are ordered by RunBefore attributes so they run ahead of finalizing and writing
 * the fitting block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    /// <summary>
    /// Holds no per-instance state of its own; everything it reads or changes lives in
    /// Blackboard.StorageLayout, and the class keeps only constants and a shared logger.
    /// </summary>
    public class SettingsTransferHandler : BlackboardComponent
    {
        private static readonly Logger Log = LogManager.GetLogger("Ratatosk.SettingsTransferHandler");

        /// <summary>
        /// Display name of the VersionLayoutItem whose version fields UpdateFittingBlockVersion
        /// copies into the fitting-block version item.
        /// </summary>
        private const string ProductConfigurationVersionLayoutName = "ProductConfigurationVersion";
        /// <summary>
        /// Used both to divert the source GATT item away from the byte copy and to find the
        /// matching target database.
        /// </summary>
        private const string GattDatabaseLayoutName = "GattDatabase";
        /// <summary>
        /// Byte position in the GATT database whose single byte is carried from source to target
        /// after all entries are copied.
        /// </summary>
        private const int VersionOffset = 5;

        /// <summary>
        /// Only the major part of sourceVersion is checked, so 7.3 goes to HandleVersion7 and 9.0
        /// to HandleVersion9, while 8.x or 10.x throws.
        /// </summary>
        public void ImportLegacyFittingBlockData(List<LayoutItem> sourceFittingblockLayoutitems, Version sourceVersion)
        {
            switch (sourceVersion.Major)
            {
                case 7:
                    HandleVersion7(sourceFittingblockLayoutitems);
                    break;
                case 9:
                    HandleVersion9(sourceFittingblockLayoutitems);
                    break;
                default:
                    // Throws before any item is touched, so an unsupported version leaves the
                    // fitting block unchanged.
                    throw new BlackboardException(string.Format("Can only handle upgrade from major-version 7 or 9, the sourceversion is {0}",
                        sourceVersion.Major));
            }
        }

        /// <summary>
        /// Items are handled in list order, and each one is copied into the fitting block as soon
        /// as it is done, so an exception part way through leaves the earlier items copied; nothing
        /// here undoes them.
        /// </summary>
        private void HandleVersion7(List<LayoutItem> sourceFittingblockLayoutitems)
        {
            LogTrace("Handling Major Update from version 7 to a larger version");

            foreach (var sourceLayoutItem in sourceFittingblockLayoutitems)
            {
                if (sourceLayoutItem.DisplayName == GattDatabaseLayoutName)
                {
                    // The cast throws InvalidCastException if an item with this name is not a
                    // GattDatabaseLayoutItem.
                    CopyGattDatabase((GattDatabaseLayoutItem)sourceLayoutItem, 7);
                    continue;
                }

                // Takes the first target with the same display name, so if several share a name
                // only the first is filled.
                var targetLayoutItem = Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(li => li.DisplayName == sourceLayoutItem.DisplayName);

                if (targetLayoutItem == null)
                    throw new BlackboardException("Could not find layoutitem: " + sourceLayoutItem.DisplayName + ".");

                switch (targetLayoutItem.DisplayName)
                {
                    case "OsPreset":
                    case "PresetTable":
                    case "CombinedPreset":
                    case "GlobalPreset":
                    case "FittingBlockVersion":
                        LogTrace("SourceLayoutItem: " + sourceLayoutItem.DisplayName + " copied directly into FittingBlock");
                        // For these names the source bytes are not read; the target item is copied
                        // into the fitting block with the content it already holds.
                        Blackboard.StorageLayout.FittingBlock.CopyDataFrom(targetLayoutItem);
                        break;
                    // Shadow items are skipped entirely: they are neither filled nor copied into
                    // the fitting block.
                    case "BleBondingShadow":
                    case "ADLShadow":
                        LogTrace("SourceLayoutItem: " + sourceLayoutItem.DisplayName + " is Virtual and not copied");
                        break;
                    default:
                        // Only the bytes above MinimumSize count. Example: a source of Size 40 and
                        // MinimumSize 8 gives 32 bytes, and a target of Size 48 and MinimumSize 8
                        // offers 40, so the copy goes ahead. A target offering 24 would throw, and
                        // equal sizes pass.
                        var sourceSizeToCopy = sourceLayoutItem.Size - sourceLayoutItem.MinimumSize;
                        var targetAvailableSize = targetLayoutItem.Size - targetLayoutItem.MinimumSize;
                        if (targetAvailableSize < sourceSizeToCopy)
                        {
                            LogTrace(string.Format("SourceLayoutItem: {0} size to copy {1} is larger that target-size {2}", sourceLayoutItem.DisplayName, sourceSizeToCopy, targetAvailableSize));
                            throw new BlackboardException(string.Format("Target (size {0}) can not contain Source-data (size {1}) for layoutitem: {2}",
                                                                                        targetAvailableSize, sourceSizeToCopy, sourceLayoutItem.DisplayName));
                        }
                        LogTrace(string.Format("SourceLayoutItem: {0} (size={1}) copied to target (size={2})", sourceLayoutItem.DisplayName, sourceSizeToCopy, targetAvailableSize));
                        // The first sourceSizeToCopy bytes of the source are written starting at
                        // offset 0 of the target, and AfterRead is called before the item is
                        // pushed into the fitting block.
                        targetLayoutItem.SetRange(0, sourceLayoutItem.GetRange(0, sourceSizeToCopy));
                        targetLayoutItem.AfterRead();
                        Blackboard.StorageLayout.FittingBlock.CopyDataFrom(targetLayoutItem);
                        break;
                }
            }
        }

        /// <summary>
        /// Same steps as HandleVersion7 except for the major version passed to CopyGattDatabase,
        /// which skips the version 7 conversions; a change to one loop does not carry over to the
        /// other.
        /// </summary>
        private void HandleVersion9(List<LayoutItem> sourceFittingblockLayoutitems)
        {
            LogTrace("Handling Major Update from version 9 to a larger version");

            foreach (var sourceLayoutItem in sourceFittingblockLayoutitems)
            {
                if (sourceLayoutItem.DisplayName == GattDatabaseLayoutName)
                {
                    CopyGattDatabase((GattDatabaseLayoutItem)sourceLayoutItem, 9);
                    continue;
                }

                var targetLayoutItem = Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(li => li.DisplayName == sourceLayoutItem.DisplayName);

                if (targetLayoutItem == null)
                    throw new BlackboardException("Could not find layoutitem: " + sourceLayoutItem.DisplayName + ".");

                switch (targetLayoutItem.DisplayName)
                {
                    case "OsPreset":
                    case "PresetTable":
                    case "CombinedPreset":
                    case "GlobalPreset":
                    case "FittingBlockVersion":
                        LogTrace("SourceLayoutItem: " + sourceLayoutItem.DisplayName + " copied directly into FittingBlock");
                        Blackboard.StorageLayout.FittingBlock.CopyDataFrom(targetLayoutItem);
                        break;
                    case "BleBondingShadow":
                    case "ADLShadow":
                        LogTrace("SourceLayoutItem: " + sourceLayoutItem.DisplayName + " is Virtual and not copied");
                        break;
                    default:
                        var sourceSizeToCopy = sourceLayoutItem.Size - sourceLayoutItem.MinimumSize;
                        var targetAvailableSize = targetLayoutItem.Size - targetLayoutItem.MinimumSize;
                        if (targetAvailableSize < sourceSizeToCopy)
                        {
                            LogTrace(string.Format("SourceLayoutItem: {0} size to copy {1} is larger that target-size {2}", sourceLayoutItem.DisplayName, sourceSizeToCopy, targetAvailableSize));
                            throw new BlackboardException(string.Format("Target (size {0}) can not contain Source-data (size {1}) for layoutitem: {2}",
                                                                                        targetAvailableSize, sourceSizeToCopy, sourceLayoutItem.DisplayName));
                        }
                        LogTrace(string.Format("SourceLayoutItem: {0} (size={1}) copied to target (size={2})", sourceLayoutItem.DisplayName, sourceSizeToCopy, targetAvailableSize));
                        targetLayoutItem.SetRange(0, sourceLayoutItem.GetRange(0, sourceSizeToCopy));
                        targetLayoutItem.AfterRead();
                        Blackboard.StorageLayout.FittingBlock.CopyDataFrom(targetLayoutItem);
                        break;
                }
            }
        }

        /// <summary>
        /// Walks the target entries rather than the source ones. Source entries the target lacks
        /// are dropped, and target entries the source lacks keep their current values. It ends by
        /// copying the version byte and pushing the whole database into the fitting block.
        /// </summary>
        private void CopyGattDatabase(GattDatabaseLayoutItem sourceGattdatabase, short sourceMajorVersion)
        {
            // The target must be a GattDatabaseWithNoBackupItem with this display name; a GATT
            // item of any other type is not found and leads to the exception below.
            var targetGattDatabaseLayout = Blackboard.StorageLayout.LayoutItems.Values.OfType<GattDatabaseWithNoBackupItem>().FirstOrDefault(li => li.DisplayName == GattDatabaseLayoutName);

            if (targetGattDatabaseLayout == null)
            {
                throw new BlackboardException("Could not find layoutitem: GattDatabase.");
            }

            // The serializing work for this listing runs only when NLog trace is enabled; only
            // source entries that the target also holds are listed.
            if (Log.IsTraceEnabled)
            {
                LogTrace("Sourcegattentries");
                foreach (var sourceGattEntry in sourceGattdatabase.Entries.Where(sourceGattEntry => targetGattDatabaseLayout.ContainsEntry(sourceGattEntry.Name)))
                {
                    LogTrace("  " + sourceGattEntry.Name + ": " + ValueSerializer.CreateSerializer(sourceGattEntry.Value.GetType()).Serialize(sourceGattEntry.Value));
                }
                LogTrace("GattEntries changed in target");
            }

            foreach (var targetGattEntry in targetGattDatabaseLayout.Entries)
            {
                if (!sourceGattdatabase.ContainsEntry(targetGattEntry.Name))
                {
                    // A new entry keeps whatever value the target layout already holds.
                    LogTrace("  Target Gatt-entry: '" + targetGattEntry.Name + "' not found in Source-Gatt (new Gatt-entry) ");
                    continue;
                }

                // Names are matched with string Equals, which is case-sensitive; null here means
                // ContainsEntry found a name that Entries did not yield.
                var sourceGattEntry = sourceGattdatabase.Entries.FirstOrDefault(p => p.Name.Equals(targetGattEntry.Name));
                if (sourceGattEntry == null)
                {
                    LogTrace("  ERROR: Target Gatt-entry: '" + targetGattEntry.Name + "' found in Source-Gatt but is null");
                    continue;
                }

                // Convert GNAllGainData-datastructure to new structure
                if (sourceMajorVersion == 7 && targetGattEntry.Name == "GNAllGainData")
                {
                    LogGattChange(targetGattEntry, sourceGattEntry);

                    // Version 7 keeps this entry as a two-dimensional byte matrix, and the target
                    // keeps it as a flat array filled row by row. Example: class 2, channel 5
                    // lands at index 2 * 13 + 5 = 31, and 52 bytes are written in all. If the
                    // source value is not a byte[,], the as cast gives null and the loop throws.
                    var sourceByteMatrix = sourceGattEntry.Value as byte[,];
                    var newGnAllGainData = targetGattDatabaseLayout[targetGattEntry.Name] as byte[];

                    // Only rows 0 to 3 and columns 0 to 12 of the source are read; a target
                    // shorter than 52 bytes throws IndexOutOfRangeException, and target bytes past
                    // index 51 keep their value.
                    const int classes = 4;
                    const int channels = 13;
                    for (var convClass = 0; convClass < classes; convClass++)
                    {
                        for (var convChannel = 0; convChannel < channels; convChannel++)
                        {
                            newGnAllGainData[convClass * channels + convChannel] = sourceByteMatrix[convClass, convChannel];
                        }
                    }
                    targetGattEntry.Value = newGnAllGainData;
                    LogTrace("    New Target value: " + ValueSerializer.CreateSerializer(targetGattEntry.Value.GetType()).Serialize(targetGattEntry.Value));
                    continue;
                }

                // Convert bit-fields which has changed length and value
                if (sourceMajorVersion == 7 &&
                    (targetGattEntry.Name == "GNCriticalAlgoStatus" || 
                     targetGattEntry.Name == "GNProgramEnvironmentID" ||
                     targetGattEntry.Name == "GNInputMode" ||
                     targetGattEntry.Name == "GNAllStdFeatures"))
                {
                    LogGattChange(targetGattEntry, sourceGattEntry);

                    // Shorter sources pad and longer ones truncate. Example: a 2-byte source into
                    // a 4-byte target fills bytes 0 and 1 and keeps the target's bytes 2 and 3. A
                    // 6-byte source gives its first 4 bytes, and equal lengths take the else path,
                    // giving a full-length copy of the source.
                    var srcGattEntry = sourceGattEntry.Value as byte[];
                    var newGattEntry = targetGattDatabaseLayout[targetGattEntry.Name] as byte[];

                    if (srcGattEntry.Length < newGattEntry.Length)
                    {
                        srcGattEntry.CopyTo(newGattEntry, 0);
                    }
                    else
                    {
                        newGattEntry = srcGattEntry.Take(newGattEntry.Length).ToArray();
                    }
                    targetGattEntry.Value = newGattEntry;
                    LogTrace("    New Target value: " + ValueSerializer.CreateSerializer(targetGattEntry.Value.GetType()).Serialize(targetGattEntry.Value));

                    continue;
                }

                // A type mismatch is logged and skipped, so the target keeps its current value.
                if (targetGattEntry.Value.GetType() != sourceGattEntry.Value.GetType())
                {
                    LogTrace(string.Format("  ERROR: Target Gatt-entry: '{0}' has different type ({1}) than Source ({2})",
                        targetGattEntry.Name, targetGattEntry.Value.GetType(), sourceGattEntry.Value.GetType()));
                    continue;
                }
                // A shrunk string array keeps its leading elements. Example: 8 source fields into
                // 5 target fields copies elements 0 to 4. A single-field target is excluded here
                // and falls through to the size check.
                if (targetGattEntry.FieldCount < sourceGattEntry.FieldCount 
                    && targetGattEntry.FieldCount > 1 
                    && targetGattEntry.Type == GattEntryType.Array)
                {
                    LogGattChange(targetGattEntry, sourceGattEntry);
                    var srcGattEntry = sourceGattEntry.Value as string[];
                    var newGattEntry = targetGattDatabaseLayout[targetGattEntry.Name] as string[];
                    for (var i = 0; i < targetGattEntry.FieldCount; i++)
                    {
                        newGattEntry[i] = srcGattEntry[i];
                    }
                    targetGattEntry.Value = newGattEntry;
                    LogTrace("    New Target value: " + ValueSerializer.CreateSerializer(targetGattEntry.Value.GetType()).Serialize(targetGattEntry.Value));

                }
                else if (targetGattEntry.FieldCount < sourceGattEntry.FieldCount
                    && targetGattEntry.FieldCount > 1
                    && targetGattEntry.Type == GattEntryType.Vector)
                {
                    LogGattChange(targetGattEntry, sourceGattEntry);
                    var srcGattEntry = sourceGattEntry.Value as byte[];
                    var newGattEntry = targetGattDatabaseLayout[targetGattEntry.Name] as byte[];
                    for (var i = 0; i < targetGattEntry.FieldCount; i++)
                    {
                        newGattEntry[i] = srcGattEntry[i];
                    }
                    targetGattEntry.Value = newGattEntry;
                    LogTrace("    New Target value: " + ValueSerializer.CreateSerializer(targetGattEntry.Value.GetType()).Serialize(targetGattEntry.Value));
                }
                else if (targetGattEntry.Size != sourceGattEntry.Size)
                {
                    LogTrace(string.Format("  ERROR: Target Gatt-entry: '{0}' has different size ({1}) than Source ({2})", targetGattEntry.Name, targetGattEntry.Size, sourceGattEntry.Size));
                    continue;
                }
                else
                {
                    LogGattChange(targetGattEntry, sourceGattEntry);
                    // Same type and same size: the source value is assigned as a whole.
                    targetGattEntry.Value = sourceGattEntry.Value;
                }
            }

            // The version byte is set after every entry has been processed, and only then is the
            // finished database copied into the fitting block.
            targetGattDatabaseLayout.SetData(VersionOffset, sourceGattdatabase.GetByte(VersionOffset));
            LogTrace("Source Gatt Page version:" + sourceGattdatabase.GetByte(VersionOffset));
            LogTrace("Target Gatt Page version:" + targetGattDatabaseLayout.GetByte(VersionOffset));
            Blackboard.StorageLayout.FittingBlock.CopyDataFrom(targetGattDatabaseLayout);
        }

        /// <summary>
        /// Called before a target value is replaced, and logs only when the serialized old and new
        /// values differ, so unchanged entries stay out of the trace. It returns early when NLog
        /// trace is off, even if console trace is on.
        /// </summary>
        private void LogGattChange(GattEntry targetGattEntry, GattEntry sourceGattEntry)
        {
            if (!Log.IsTraceEnabled)
                return;
            if (ValueSerializer.CreateSerializer(targetGattEntry.Value.GetType()).Serialize(targetGattEntry.Value) !=
                ValueSerializer.CreateSerializer(sourceGattEntry.Value.GetType()).Serialize(sourceGattEntry.Value))
            {
                LogTrace(string.Format("  {0} (targetoffset={1}, sourceoffset={2}):", targetGattEntry.Name, targetGattEntry.Offset, sourceGattEntry.Offset));
                LogTrace("    Target value: " + ValueSerializer.CreateSerializer(targetGattEntry.Value.GetType()).Serialize(targetGattEntry.Value));
                LogTrace("    Source value: " + ValueSerializer.CreateSerializer(sourceGattEntry.Value.GetType()).Serialize(sourceGattEntry.Value));
            }
        }

        /// <summary>
        /// Updates the FittingblockVersion-layoutitem with the product configurationversion (TDI/FDI/CDI-version) for this setting.
        /// The FittingblockVersion-layoutitem is written to product (by the framework)
        /// </summary>
        [Hidden]
        [RunBefore("StartHandler.FinalizeHearingInstrument")]
        public void UpdateFittingBlockVersion()
        {
            // A layout without a fitting-block version item is not an error and leaves everything
            // untouched, but a missing product configuration version item throws.
            var fittingblockVersionLayout = Blackboard.StorageLayout.LayoutItems.Values.OfType<FittingBlockVersionLayoutItem>().FirstOrDefault();
            if (fittingblockVersionLayout == null)
                return;

            var productConfigurationLayout = Blackboard.StorageLayout.LayoutItems.Values.OfType<VersionLayoutItem>().FirstOrDefault(li => li.DisplayName == ProductConfigurationVersionLayoutName);

            if (productConfigurationLayout == null)
            {
                throw new BlackboardException("Could not find layoutitem: ProductConfigurationVersion.");
            }

            LogTrace("FittingBlockVersionLayout updated with productConfigurationLayout");
            // The four version fields are copied one for one, and BeforeWrite is called only after
            // all of them are set.
            fittingblockVersionLayout.TdiMajorVersion = productConfigurationLayout.TdiMajorVersion;
            fittingblockVersionLayout.TdiMinorVersion = productConfigurationLayout.TdiMinorVersion;
            fittingblockVersionLayout.CdiVersion = productConfigurationLayout.CdiVersion;
            fittingblockVersionLayout.FdiVersion = productConfigurationLayout.FdiVersion;

            fittingblockVersionLayout.BeforeWrite();
        }

        /// <summary>
        /// Runs before FittingBlockHandler.WriteFittingBlock and pushes the same first
        /// FittingBlockVersionLayoutItem that UpdateFittingBlockVersion fills. Unlike that step, it
        /// throws when the item or the fitting block is missing.
        /// </summary>
        [Hidden]
        [RunBefore("FittingBlockHandler.WriteFittingBlock")]
        public void WriteFittingBlockVersion()
        {
            if (FittingBlockVersion == null || FittingBlock == null)
                throw new ProductException("Missing a FittingBlockVersion or the fitting block");

            FittingBlock.CopyDataFrom(FittingBlockVersion);
            LogTrace("FittingBlockVersion copied to Fittingblock");
        }

        private FittingBlockVersionLayoutItem FittingBlockVersion
        {
            get
            {
                // Returns null when StorageLayout is null or holds no
                // FittingBlockVersionLayoutItem; with several, the first one found is used.
                var layoutItem = Blackboard.StorageLayout?.LayoutItems.Values.FirstOrDefault(l => l is FittingBlockVersionLayoutItem);
                return layoutItem as FittingBlockVersionLayoutItem;
            }
        }

        /// <summary>
        /// Null when StorageLayout is null, which WriteFittingBlockVersion turns into a
        /// ProductException.
        /// </summary>
        private FittingBlock FittingBlock => Blackboard.StorageLayout?.FittingBlock;

        /// <summary>
        /// The two sinks are independent. The console gets the message with a class-name prefix
        /// when OsFunctions.DisplayLogTrace is set, and NLog gets it with a "C " prefix when trace
        /// is enabled.
        /// </summary>
        private static void LogTrace(string message)
        {
            if (OsFunctions.DisplayLogTrace)
            {
                Console.WriteLine("SettingsTransferHandler => " + message);
            }
            if (Log.IsTraceEnabled)
                Log.Trace("C " + message);
        }
        
        /// <summary>
        /// Sets the shared OsFunctions.DisplayLogTrace flag, so every later LogTrace call also
        /// prints to the console; nothing in this class turns it off again.
        /// </summary>
        [Hidden]
        public void EnableConsoleLogging()
        {
            OsFunctions.DisplayLogTrace = true;
        }
    }
}
