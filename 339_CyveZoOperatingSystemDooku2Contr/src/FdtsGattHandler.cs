/*
 * Reads and changes named entries of GATT database layout items on a device through a Channel.
 * Each public method first needs a non-null channel and either a protocol equal to BluetoothGatt
 * or direct memory access granted. An update reads the database, replaces the given entries,
 * writes it back and then fills the start of the backup item with 0xFF. Reads take a key from the
 * dynamic database first and then from the static one. Cleaning pairing tables sets the
 * PairingTable property from a blackboard command and then writes the database item.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using System.Collections.Generic;
using System;
using System.Linq;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
	public class FdtsGattHandler : BlackboardComponent
	{
		private const string GattDatabaseLayoutName = "GattDatabase";
		private const string GattDatabaseStaticLayoutName = "GattDatabaseStatic";
		private const string GattDatabaseBackupLayoutName = "GattDatabaseBackup";


		[Hidden]
		public void UpdateGattDatabase(Channel channel, Dictionary<string,string> gattDictionaryKeyValues)
		{
			if (channel == null) throw new ArgumentNullException("channel");
			// Uses equality rather than HasFlag, so a protocol value that combines BluetoothGatt
			// with other flags passes only if direct memory access is granted.
			if (channel.CurrentProtocol != CyveZo.Ratatosk.Protocols.BluetoothGatt && !channel.IsDirectMemoryAccessGranted)
				throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol.ToString() + " since Direct memoryaccess is not granted");


			var layoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<GattDatabaseLayoutItem>().FirstOrDefault(li => li.DisplayName == GattDatabaseLayoutName);

			if (layoutItem == null)
			{
				throw new BlackboardException("Could not find layoutitem: GattDatabase.");
			}

			var backupLayoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<FixedSizeLayoutItem>().FirstOrDefault(li => li.DisplayName == GattDatabaseBackupLayoutName);

			if (backupLayoutItem == null)
			{
				throw new BlackboardException("Could not find layoutitem: GattDatabaseBackup.");
			}

			// The item is read first, so entries missing from the dictionary keep their device
			// values when it is written back.
			layoutItem.Read(channel);

			foreach (var keyvaluePair in gattDictionaryKeyValues)
			{
				// An unknown key throws inside the loop, before anything is written to the device.
				GattEntry entry = layoutItem.Entries.FirstOrDefault(p => p.Name.Equals(keyvaluePair.Key));
				if (entry == null)
					throw new BlackboardException("Could not find GattEntry-key: " + keyvaluePair.Key + ".");
				// Each string is parsed with a serializer chosen from the runtime type of the
				// entry's current value.
				layoutItem[keyvaluePair.Key] = ValueSerializer.CreateSerializer(entry.Value.GetType()).Deserialize(keyvaluePair.Value);
			}

			layoutItem.Write(channel);
			// Sets the first 8 bytes of the backup item to 0xFF and writes it only after the
			// database write has returned.
			backupLayoutItem.SetRange(0, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
			backupLayoutItem.Write(channel);
		}


		[Hidden]
		public Dictionary<string,string> ReadGattDatabase(Channel channel, List<string> gattGattKeys)
		{
			if (channel == null) throw new ArgumentNullException("channel");
			if (channel.CurrentProtocol != CyveZo.Ratatosk.Protocols.BluetoothGatt && !channel.IsDirectMemoryAccessGranted)
				throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol.ToString() + " since Direct memoryaccess is not granted");

			var databaseLayoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<GattDatabaseLayoutItem>().FirstOrDefault(li => li.DisplayName == GattDatabaseLayoutName);

			if (databaseLayoutItem == null)
			{
				throw new BlackboardException("Could not find layoutitem: GattDatabase.");
			}

			var staticGattDatabaseLayoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<GattDatabaseLayoutItem>().FirstOrDefault(li => li.DisplayName == GattDatabaseStaticLayoutName);

			if (staticGattDatabaseLayoutItem == null)
			{
				throw new BlackboardException("Could not find layoutitem: GattDatabaseStatic.");
			}

			Dictionary<string, string> gattGattKeyValuePairs = new Dictionary<string, string>();

			databaseLayoutItem.Read(channel);
			staticGattDatabaseLayoutItem.Read(channel);

			foreach (var key in gattGattKeys)
			{
				// A key found in neither database is returned with an empty string value.
				string val = "";
				var entry = databaseLayoutItem.Entries.FirstOrDefault(p => p.Name.Equals(key));
				if (entry != null)
				{
					val = ValueSerializer.CreateSerializer(entry.Value.GetType()).Serialize(entry.Value);
				}
				else
				{
					entry = staticGattDatabaseLayoutItem.Entries.FirstOrDefault(p => p.Name.Equals(key));
					if (entry != null)
						val = ValueSerializer.CreateSerializer(entry.Value.GetType()).Serialize(entry.Value);
				}

				// Dictionary.Add throws if gattGattKeys holds the same key twice.
				gattGattKeyValuePairs.Add(key, val);
			}

			return gattGattKeyValuePairs;


		}

		[Hidden]
		public void CleanPairingTables(Channel channel)
		{
			if (channel == null) throw new ArgumentNullException("channel");
			if (channel.CurrentProtocol != CyveZo.Ratatosk.Protocols.BluetoothGatt && !channel.IsDirectMemoryAccessGranted)
				throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol.ToString() + " since Direct memoryaccess is not granted");

			var layoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<GattDatabaseLayoutItem>().FirstOrDefault(li => li.DisplayName == GattDatabaseLayoutName);
			if (layoutItem == null)
			{
				throw new BlackboardException("Could not find layoutitem: GattDatabase.");
			}

			layoutItem.Read(channel);

			// If the command result is not an IEnumerable<Accessory>, the as cast gives null and
			// ToArray throws.
			IEnumerable<Accessory> cleanPairingSet = Blackboard.Commands["WirelessConfiguration.CreateCleanPairingTable"].Invoke() as IEnumerable<Accessory>;

			Blackboard.Properties["PairingTable"].Value = cleanPairingSet.ToArray<Accessory>();
			// Writes back the database item read above, once the PairingTable property has been
			// set.
			layoutItem.Write(channel);
		}
	}
}
