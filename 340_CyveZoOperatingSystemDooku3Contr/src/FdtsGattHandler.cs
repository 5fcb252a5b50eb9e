/*
 * Reads and writes named entries of the GATT database stored on a device over a channel, and
 * rebuilds the proximity pairing table kept inside that database. Every public method first
 * rejects a null channel, and rejects any protocol other than System unless direct memory access
 * is granted. Updates turn string values into typed entries, write the database back, and then
 * overwrite the first eight bytes of the backup copy with 0xFF. Pairing changes go through
 * WriteNewPairingTable. It stores the table on the blackboard and compares the version fields of
 * the main and backup copies. When the backup is newer it copies the backup's body into the main
 * copy, then encodes the proximity accessories into the ProximityPairingTable entry before
 * writing.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NLog;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{

    public class FdtsGattHandler : BlackboardComponent
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.FdtsGattHandler");
        /// <summary>
        /// When set to true, trace messages are also printed to the console, whatever NLog's trace
        /// level is.
        /// </summary>
        public static bool DisplayLogTrace = false;

        public const string GattDatabaseLayoutName = "GattDatabase";
        public const string GattDatabaseStaticLayoutName = "GattDatabaseStatic";
        public const string GattDatabaseBackupLayoutName = "GattDatabaseBackup";
        /// <summary>
        /// The console and NLog outputs are checked separately, so a message can go to either one,
        /// to both, or to neither.
        /// </summary>
        private static void LogTrace(string message)
        {
            if(DisplayLogTrace)
                System.Console.WriteLine("FdtsGattHandler => " + message);

            if (Logger.IsTraceEnabled)
                Logger.Trace("C : FdtsGattHandler => " + message);
        }

        /// <summary>
        /// UpdateGattDatabase
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="gattDictionaryKeyValues"></param>
        [Hidden]
        public void UpdateGattDatabase(Channel channel, Dictionary<string, string> gattDictionaryKeyValues)
        {
            if (null == channel)
                throw new System.ArgumentNullException("channel");

            // Throws only when both conditions fail: the System protocol is always accepted, and
            // any other protocol is accepted if direct memory access is granted.
            if ((Protocols.System != channel.CurrentProtocol) && (!channel.IsDirectMemoryAccessGranted))
                throw new System.NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol + " since Direct memoryaccess is not granted");

            // Picks the first GattDatabaseLayoutItem whose display name matches; if none matches,
            // the exception below is thrown before anything is read.
            var gattDatabaseLayoutItem = Blackboard.StorageLayout.LayoutItems.Values.
                OfType<GattDatabaseLayoutItem>().
                FirstOrDefault(li=>li.DisplayName == GattDatabaseLayoutName);

            if (null == gattDatabaseLayoutItem)
                throw new BlackboardException("Could not find layoutitem: " + GattDatabaseLayoutName + ".");


            // The backup is looked up as a FixedSizeLayoutItem, so it is handled only as raw bytes
            // and never through named entries.
            var gattDatabaseBackupLayoutItem = Blackboard.StorageLayout.
                LayoutItems.Values.
                OfType<FixedSizeLayoutItem>().
                FirstOrDefault(li => li.DisplayName == GattDatabaseBackupLayoutName);

            if (null == gattDatabaseBackupLayoutItem)
                throw new BlackboardException("Could not find layoutitem: " + GattDatabaseBackupLayoutName + ".");

            // Reading first loads the current device contents, so entries not named in the
            // dictionary are written back unchanged.
            gattDatabaseLayoutItem.Read(channel);
            foreach (var gattKeyValue in gattDictionaryKeyValues)
            {
                // Keys must match an entry name exactly. An unknown key throws before Write is
                // reached, so nothing goes to the device, although keys handled earlier stay set
                // on the in-memory item.
                var gattDatabaseLayoutItemEntry = gattDatabaseLayoutItem.Entries.FirstOrDefault(p => p.Name.Equals(gattKeyValue.Key));
                if (gattDatabaseLayoutItemEntry == null)
                    throw new BlackboardException("Could not find GattEntry-key: " + gattKeyValue.Key + ".");
                // The serializer is chosen from the runtime type of the entry's current value, so
                // each string must be in the format that serializer accepts for that type.
                gattDatabaseLayoutItem[gattKeyValue.Key] = ValueSerializer.CreateSerializer(gattDatabaseLayoutItemEntry.Value.GetType()).Deserialize(gattKeyValue.Value);
            }
            gattDatabaseLayoutItem.Write(channel);
            // Now mark the backup as empty as the internal one is different from the backup
            gattDatabaseBackupLayoutItem.SetRange(0, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF } );
            // The backup write happens only after the main write has returned without an
            // exception.
            gattDatabaseBackupLayoutItem.Write(channel);
        }

        /// <summary>
        /// ReadGattDatabase
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="gattGattKeys"></param>
        [Hidden]
        public Dictionary<string, string> ReadGattDatabase(Channel channel, List<string> gattGattKeys)
        {
            if (null == channel)
                throw new System.ArgumentNullException("channel");

            if ((Protocols.System != channel.CurrentProtocol) && (!channel.IsDirectMemoryAccessGranted))
                throw new System.NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol + " since Direct memoryaccess is not granted");

            var gattDatabaseLayoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<GattDatabaseLayoutItem>().FirstOrDefault(li=>li.DisplayName == GattDatabaseLayoutName);
            if (null == gattDatabaseLayoutItem)
                throw new BlackboardException("Could not find layoutitem: " + GattDatabaseLayoutName + ".");

            // The static database is also a GattDatabaseLayoutItem, so it is searched by entry
            // name in the same way as the main one.
            var gattDatabaseStaticLayoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<GattDatabaseLayoutItem>().FirstOrDefault(li => li.DisplayName == GattDatabaseStaticLayoutName);
            if (null == gattDatabaseStaticLayoutItem)
                throw new BlackboardException("Could not find layoutitem: " + GattDatabaseStaticLayoutName + ".");


            Dictionary<string, string> gattDictionaryKeyValues = new Dictionary<string, string>();

            // Both databases are read before the loop, so every lookup uses data just read from
            // the device.
            gattDatabaseLayoutItem.Read(channel);
            gattDatabaseStaticLayoutItem.Read(channel);
            foreach (var gattkey in gattGattKeys)
            {
                string gv = ""; // always add dict entry, even when gm var was not found

                var gattDatabaseLayoutItemEntry = gattDatabaseLayoutItem.Entries.FirstOrDefault(p => p.Name.Equals(gattkey));
                if (gattDatabaseLayoutItemEntry != null)
                {
                    // An entry in the main database takes precedence over a static entry with the
                    // same name.
                    gv = ValueSerializer.CreateSerializer(gattDatabaseLayoutItemEntry.Value.GetType()).Serialize(gattDatabaseLayoutItemEntry.Value);
                }
                else
                {
                    // Falls back to the static database, read from the device above.
                    gattDatabaseLayoutItemEntry = gattDatabaseStaticLayoutItem.Entries.FirstOrDefault(p => p.Name.Equals(gattkey));
                    if (gattDatabaseLayoutItemEntry != null)
                    {
                        gv = ValueSerializer.CreateSerializer(gattDatabaseLayoutItemEntry.Value.GetType()).Serialize(gattDatabaseLayoutItemEntry.Value);
                    }
                }
                
                // Every requested key gets an entry, so a key given twice in the list makes
                // Dictionary.Add throw an ArgumentException.
                gattDictionaryKeyValues.Add(gattkey, gv);
            }
            return gattDictionaryKeyValues;
        }



        /// <summary>
        /// CleanPairingTables
        /// </summary>
        /// <param name="channel"></param>
        [Hidden]
        public void CleanPairingTables(Channel channel)
        {
            if (null == channel)
                throw new System.ArgumentNullException("channel");

            if ((Protocols.System != channel.CurrentProtocol) && (!channel.IsDirectMemoryAccessGranted))
                throw new System.NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol + " since Direct memoryaccess is not granted");

            // The command result is cast with as. If it is not an IEnumerable<Accessory>, the
            // table is null and ToArray throws an ArgumentNullException.
            IEnumerable<Accessory> pairingTables = Blackboard.Commands["WirelessConfiguration.CreateCleanPairingTable"].Invoke() as IEnumerable<Accessory>;
            WriteNewPairingTable(channel, pairingTables.ToArray());
        }

        /// <summary>
        /// LinkProximityDevice
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="networkAddress"></param>
        /// <param name="accessoryType"></param>
        [Hidden]
        public void LinkProxmityDevice(Channel channel, AccessoryType accessoryType, int networkAddress)
        {
            if (null == channel)
                throw new System.ArgumentNullException("channel");

            if ((Protocols.System != channel.CurrentProtocol) && (!channel.IsDirectMemoryAccessGranted))
                throw new System.NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol + " since Direct memoryaccess is not granted");

            // Falls back to a clean table when the property is not an Accessory[] or holds no
            // ProximityAccessory.
            var pairingTable = Blackboard.Properties["PairingTable"].Value as Accessory[];
            if ((null == pairingTable) || !pairingTable.OfType<ProximityAccessory>().Any() )
                pairingTable = ((IEnumerable<Accessory>)Blackboard.Commands["WirelessConfiguration.CreateCleanPairingTable"].Invoke()).ToArray();
            


            // The table is split into proximity and Ble2 entries. Entries of any other accessory
            // type are not carried into the table rebuilt below.
            var curPairingTable = pairingTable.OfType<ProximityAccessory>().ToArray();
            var ble2BondingsInPairingTable = pairingTable.OfType<Ble2Accessory>().ToArray();
            // Only the first unpaired slot whose type matches is replaced; a RemoteControl slot
            // also accepts RemoteControlDigital. For example, with slots [paired RemoteControl,
            // unpaired RemoteControl] and RemoteControlDigital requested, slot 1 is replaced. If
            // no slot matches, the table is written unchanged.
            for (int i = 0; i < curPairingTable.Length; ++i)
                if (curPairingTable[i].IsPaired == false)
                {
                    // Use first free spot
                    if ((curPairingTable[i].AccessoryType == accessoryType) ||
                       ((curPairingTable[i].AccessoryType == AccessoryType.RemoteControl) &&        
                        (AccessoryType.RemoteControlDigital == accessoryType)))
                    {
                        curPairingTable[i] = new ProximityAccessory(accessoryType, new NetworkAddress(networkAddress));
                        break;
                    }
                }

            // The proximity entries come first, then the Ble2 entries, each group keeping its own
            // order.
            pairingTable = curPairingTable.Concat<Accessory>(ble2BondingsInPairingTable).ToArray();

            // Yes, always write
            WriteNewPairingTable(channel, pairingTable);
        }

        /// <summary>
        /// WriteNewPairingTable
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="pairingTable"></param>
        private void WriteNewPairingTable(Channel channel, Accessory[] pairingTable)
        {
            // The blackboard property is set before any device access, so it holds the new table
            // even if a later read or write throws.
            Blackboard.Properties["PairingTable"].Value = pairingTable;

            var gattDatabase = Blackboard.StorageLayout.GetLayoutItemByDisplayName<GattDatabaseLayoutItem>(GattDatabaseLayoutName);
            gattDatabase.Read(channel);
            // The version sits in bytes 4 and 5 and is stored big-endian. Reversing the bytes
            // makes BitConverter read it correctly on a little-endian host, so bytes 0x00 0x03
            // become 3.
            byte[] bytes = gattDatabase.GetRange(4, 2);
            System.Array.Reverse(bytes);
            short gattVersion = System.BitConverter.ToInt16(bytes, 0);

            var gattDatabaseBackup = Blackboard.StorageLayout.GetLayoutItemByDisplayName<FixedSizeLayoutItem>(GattDatabaseBackupLayoutName);
            gattDatabaseBackup.Read(channel);
            // The backup keeps its version at the same offset and in the same byte order as the
            // main database.
            bytes = gattDatabaseBackup.GetRange(4, 2);
            System.Array.Reverse(bytes);
            short gattVersionBackup = System.BitConverter.ToInt16(bytes, 0);

            LogTrace(string.Format("- Gattdatabase version       = {0}", gattVersion));
            LogTrace(string.Format("- GattdatabaseBackup version = {0}", gattVersionBackup));

            var proximityAccessories = pairingTable.OfType<ProximityAccessory>().ToArray();

            // When the backup is newer, everything from offset 8 to the end of the main item is
            // copied from the backup. The first eight bytes of the main item, which include its
            // version, are kept.
            if (gattVersion < gattVersionBackup)
            {
                LogTrace("Converting GattBackupLayoutItem (active) to GattDatabase");

                // This fetches the same item again, and it is used here only for its Size.
                var gattDatabaseLayoutItem = Blackboard.StorageLayout.GetLayoutItemByDisplayName<GattDatabaseLayoutItem>(GattDatabaseLayoutName);
                gattDatabase.SetRange(8, gattDatabaseBackup.GetRange(8, gattDatabaseLayoutItem.Size - 8));

                // Now increment version by two
                gattVersion += 2;
                // The version is raised by two from the main copy's own value, not from the
                // backup's. For example, main 5 and backup 6 give 7, which puts the main copy
                // above the backup.
                byte[] verBytes = System.BitConverter.GetBytes(gattVersion);
                System.Array.Reverse(verBytes);
                gattDatabase.SetRange(4, verBytes);
                gattDatabase.BeforeWrite();  // This will update the CRC field

                LogTrace(string.Format("Save {0} with new version-number => {1}", GattDatabaseLayoutName, gattVersion));
            }
            else
            {
                LogTrace(string.Format("Save {0} with unchanged version-number => {1}", GattDatabaseLayoutName, gattVersion));
            }

            // Runs in both branches and changes only the in-memory item; the device is written by
            // the next line.
            ConvertProximityPairingTable(proximityAccessories, gattDatabase);

            gattDatabase.Write(channel);
        }

        /// <summary>
        /// ConvertProximityPairingTable
        /// </summary>
        /// <param name="proximityAccessories"></param>
        /// <param name="gattDatabaseLayoutItem"></param>
        private void ConvertProximityPairingTable(ProximityAccessory[] proximityAccessories, GattDatabaseLayoutItem gattDatabaseLayoutItem)
        {
            // The database must already contain a ProximityPairingTable entry; without one the
            // table cannot be encoded.
            var gattDatabaseLayoutItemEntry = gattDatabaseLayoutItem.Entries.FirstOrDefault(p => p.Name.Equals("ProximityPairingTable"));
            if (gattDatabaseLayoutItemEntry == null)
                throw new BlackboardException("Could not find GattEntry-key: 'ProximityPairingTable'.");

            LogTrace("Existing ProximityPairingTable");
            LogTrace("- '" + ValueSerializer.CreateSerializer(gattDatabaseLayoutItemEntry.Value.GetType()).Serialize(gattDatabaseLayoutItemEntry.Value) + "'");

            // The encoder must return at least five GATT variables. Only the first five are
            // applied, and any extra ones are ignored.
            var gvs = WirelessConfiguration.EncodeProximityPairingTable(proximityAccessories).ToArray();

            if (gvs.Length < 5)
                throw new BlackboardException("Encoder did not return 5 gattvariables");


            // Each variable updates the same entry in turn, so all five changes build up on its
            // value.
            for (int i = 0; i < 5; i++)
                gvs[i].UpdateEntry(gattDatabaseLayoutItemEntry);

            LogTrace("New ProximityPairingTable");
            LogTrace("- '" + ValueSerializer.CreateSerializer(gattDatabaseLayoutItemEntry.Value.GetType()).Serialize(gattDatabaseLayoutItemEntry.Value) + "'");

            // Assigning through the indexer stores the changed value on the item; the caller then
            // writes it to the device.
            gattDatabaseLayoutItem["ProximityPairingTable"] = gattDatabaseLayoutItemEntry.Value;
        }
    }
}
