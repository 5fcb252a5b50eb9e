/*
 * Moves fitting settings from a set of source layout items into this Blackboard's storage layout
 * and its fitting block, and keeps the fitting block's version item in step with the product
 * configuration version. ImportLegacyFittingBlockData sends the GATT database to CopyGattDatabase,
 * which merges it entry by entry, and sends every other item to a matching target found by display
 * name. Each target is then copied into the fitting block. UpdateFittingBlockVersion is tagged to
 * run before StartHandler.FinalizeHearingInstrument and fills in the version fields.
 * WriteFittingBlockVersion is tagged to run before FittingBlockHandler.WriteFittingBlock and
 * copies the version item into the fitting block.
 */
using NLog;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    /// <summary>
    /// Holds no state of its own, and every member looks items up on Blackboard.StorageLayout when
    /// it is called.
    /// </summary>
    public class SettingsTransferHandler : BlackboardComponent
    {
        private const string ProductConfigurationVersionLayoutName = "ProductConfigurationVersion";
        private const string GattDatabaseLayoutName = "GattDatabase";

        /// <summary>
        /// Trace output is wrapped in IsTraceEnabled checks, so values are only serialized for
        /// logging when tracing is on.
        /// </summary>
        private static readonly Logger Log = LogManager.GetLogger("Ratatosk.SettingsTransferHandler");

        /// <summary>
        /// Byte position in the GATT database data that CopyGattDatabase copies from the source to
        /// the target.
        /// </summary>
        private const int VersionOffset = 5;

        /// <summary>
        /// Imports the legacy fitting block data from the a range of layout-items.
        /// </summary>
        /// <param name="sourceFittingblockLayoutitems">The source fitting block data.</param>
        /// <param name="sourceVersion">The source version.</param>
        public void ImportLegacyFittingBlockData(List<LayoutItem> sourceFittingblockLayoutitems, Version sourceVersion)
        {
            // A null list throws NullReferenceException here. Items are processed in list order,
            // and a missing target stops the import with earlier items already applied.
            foreach (LayoutItem sourceLayoutItem in sourceFittingblockLayoutitems)
            {
                if (sourceLayoutItem.DisplayName == GattDatabaseLayoutName)
                {
                    // The cast throws InvalidCastException if an item named GattDatabase is not a
                    // GattDatabaseLayoutItem.
                    CopyGattDatabase((GattDatabaseLayoutItem) sourceLayoutItem);
                }
                else
                {
                    LayoutItem targetLayout = Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(li => li.DisplayName == sourceLayoutItem.DisplayName);
                    if (targetLayout == null)
                    {
                        throw new BlackboardException($"Could not find layoutitem: {sourceLayoutItem.DisplayName}.");
                    }

                    switch (targetLayout.DisplayName)
                    {
                        // For these names the source bytes are not applied. The target's current
                        // contents are copied into the fitting block as they are.
                        case "OsPreset":
                        case "PresetTable":
                        case "CombinedPreset":
                        case "GlobalPreset":
                        case "FittingBlockVersion":
                            Blackboard.StorageLayout.FittingBlock.CopyDataFrom(targetLayout);
                            break;
                        default:
                            // Size minus MinimumSize bounds the source range taken from position
                            // 0. For example, Size 40 and MinimumSize 8 give 32.
                            int offset = sourceLayoutItem.Size - sourceLayoutItem.MinimumSize;
                            targetLayout.SetRange(0, sourceLayoutItem.GetRange(0, offset));
                            // AfterRead runs on the target once its bytes have been replaced,
                            // before the target is copied into the fitting block.
                            targetLayout.AfterRead();
                            Blackboard.StorageLayout.FittingBlock.CopyDataFrom(targetLayout);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the gatt database.
        /// </summary>
        /// <param name="sourceGattdatabase">The source gattdatabase.</param>
        private void CopyGattDatabase(GattDatabaseLayoutItem sourceGattdatabase)
        {
            // The target must be a GattDatabaseWithNoBackupItem. A GATT item of any other type
            // does not match and leads to the exception below.
            GattDatabaseWithNoBackupItem targetGattDatabaseLayout = Blackboard.StorageLayout.LayoutItems.Values.OfType<GattDatabaseWithNoBackupItem>().FirstOrDefault(li => li.DisplayName == GattDatabaseLayoutName);
            if (targetGattDatabaseLayout == null)
            {
                throw new BlackboardException($"Could not find layoutitem: {GattDatabaseLayoutName}.");
            }

            if (Log.IsTraceEnabled)
            {
                Log.Trace("C Sourcegattentries");

                // Logs only the source entries that the target also contains, since only those can
                // be copied.
                foreach (GattEntry sourceGattEntry in sourceGattdatabase.Entries.Where(sourceGattEntry => targetGattDatabaseLayout.ContainsEntry(sourceGattEntry.Name)))
                {
                    Log.Trace("C   " + sourceGattEntry.Name + ": " + ValueSerializer.CreateSerializer(sourceGattEntry.Value.GetType()).Serialize(sourceGattEntry.Value));
                }

                Log.Trace("GattEntries changed in target");
            }

            // Target entries drive the merge. Source entries absent from the target are ignored,
            // and target entries absent from the source keep their values.
            foreach (GattEntry targetGattEntry in targetGattDatabaseLayout.Entries)
            {
                if (sourceGattdatabase.ContainsEntry(targetGattEntry.Name))
                {
                    GattEntry sourceGattEntry = sourceGattdatabase.Entries.FirstOrDefault(p => p.Name.Equals(targetGattEntry.Name));

                    // An entry is copied only when both value types and both sizes match;
                    // otherwise the target keeps its value.
                    if (sourceGattEntry != null && targetGattEntry.Value.GetType() == sourceGattEntry.Value.GetType() && targetGattEntry.Size == sourceGattEntry.Size)
                    {
                        // For GNAllGainData, column 0 of every row is taken from the target's
                        // current array, so only the other columns come from the source. This
                        // changes the source entry's array in place.
                        if (targetGattEntry.Name == "GNAllGainData")
                        {
                            //overwrite unity compansation
                            byte[,] sourceValue = sourceGattEntry.Value as byte[,];
                            byte[,] orgTargetValue = targetGattDatabaseLayout[targetGattEntry.Name] as byte[,];
                            for (int rows = 0; rows < sourceValue.GetLength(0); rows++)
                            {
                                sourceValue[rows, 0] = orgTargetValue[rows, 0];
                            }
                            sourceGattEntry.Value = sourceValue;
                        }

                        // Trace lines are written only for entries whose serialized target and
                        // source values differ.
                        if (Log.IsTraceEnabled && ValueSerializer.CreateSerializer(targetGattEntry.Value.GetType()).Serialize(targetGattEntry.Value) != ValueSerializer.CreateSerializer(sourceGattEntry.Value.GetType()).Serialize(sourceGattEntry.Value))
                        {
                            Log.Trace("C   " + targetGattEntry.Name + ":");
                            Log.Trace($"C   {targetGattEntry.Offset}:");
                            Log.Trace("C     Target value: " + ValueSerializer.CreateSerializer(targetGattEntry.Value.GetType()).Serialize(targetGattEntry.Value));
                            Log.Trace("C     Source value: " + ValueSerializer.CreateSerializer(sourceGattEntry.Value.GetType()).Serialize(sourceGattEntry.Value));
                        }

                        // Writing through the indexer stores the value in the target GATT item.
                        targetGattDatabaseLayout[targetGattEntry.Name] = sourceGattEntry.Value;
                    }
                }
            }

            // Set FittingblockVersion in target Gattdatabase according to source device.
            targetGattDatabaseLayout.SetData(VersionOffset, sourceGattdatabase.GetByte(VersionOffset));
            if (Log.IsTraceEnabled)
            {
                Log.Trace("Source Gatt Page version:" + sourceGattdatabase.GetByte(VersionOffset).ToString());
                Log.Trace("Target Gatt Page version:" + targetGattDatabaseLayout.GetByte(VersionOffset).ToString());
            }

            // The merged GATT item, including the copied version byte, is copied into the fitting
            // block last.
            Blackboard.StorageLayout.FittingBlock.CopyDataFrom(targetGattDatabaseLayout);
        }

        /// <summary>
        /// Writes the fitting block version.
        /// </summary>
        [Hidden]
        [RunBefore("StartHandler.FinalizeHearingInstrument")]
        public void UpdateFittingBlockVersion()
        {
            // Layouts without a FittingBlockVersionLayoutItem skip the update silently, whereas a
            // missing ProductConfigurationVersion item is treated as an error.
            FittingBlockVersionLayoutItem fittingBlockVersionLayoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<FittingBlockVersionLayoutItem>().FirstOrDefault();
            if (fittingBlockVersionLayoutItem == null)
            {
                return;
            }

            VersionLayoutItem productConfigurationVersionLayoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<VersionLayoutItem>().FirstOrDefault(li => li.DisplayName == ProductConfigurationVersionLayoutName);
            if (productConfigurationVersionLayoutItem == null)
            {
                throw new BlackboardException($"Could not find layoutitem: {ProductConfigurationVersionLayoutName}.");
            }

            if (Log.IsTraceEnabled)
            {
                Log.Trace("C FittingBlockVersionLayout updated with productConfigurationLayout");
            }

            // The four version fields are copied from the product configuration version item.
            fittingBlockVersionLayoutItem.TdiMajorVersion = productConfigurationVersionLayoutItem.TdiMajorVersion;
            fittingBlockVersionLayoutItem.TdiMinorVersion = productConfigurationVersionLayoutItem.TdiMinorVersion;
            fittingBlockVersionLayoutItem.CdiVersion = productConfigurationVersionLayoutItem.CdiVersion;
            fittingBlockVersionLayoutItem.FdiVersion = productConfigurationVersionLayoutItem.FdiVersion;

            // BeforeWrite is called only after all four fields are set, so it works on the new
            // values.
            fittingBlockVersionLayoutItem.BeforeWrite();
        }

        /// <summary>
        /// This command copies the FittingBlockVersionlayout into the FittingBlock layout. 
        /// This command is used when writing the fittingblock. 
        /// This command is hidden from taskeditor, because it is ALWAYS run before
        /// "FittingBlockHandler.WriteFittingBlock"
        /// </summary>
        [Hidden]
        [RunBefore("FittingBlockHandler.WriteFittingBlock")]
        public void WriteFittingBlockVersion()
        {
            // Both properties query the storage layout on each access and yield null when the
            // layout or the item is missing, which raises ProductException.
            if (FittingBlockVersion == null || FittingBlock == null)
            {
                throw new ProductException("Missing a FittingBlockVersion or the fitting block");
            }

            // Copies the version item's data into the fitting block before the fitting block is
            // written.
            FittingBlock.CopyDataFrom(FittingBlockVersion);
         
            if (Log.IsTraceEnabled)
            {
                Log.Trace("C FittingBlockVersion copied to Fittingblock");
            }
        }

        /// <summary>
        /// Gets the fitting block version.
        /// </summary>
        /// <value>
        /// The fitting block version.
        /// </value>
        private FittingBlockVersionLayoutItem FittingBlockVersion => Blackboard.StorageLayout?.LayoutItems.Values.FirstOrDefault(l => l is FittingBlockVersionLayoutItem) as FittingBlockVersionLayoutItem;

        /// <summary>
        /// Gets the fitting block.
        /// </summary>
        /// <value>
        /// The fitting block.
        /// </value>
        private FittingBlock FittingBlock => Blackboard.StorageLayout?.FittingBlock;

    }
}
