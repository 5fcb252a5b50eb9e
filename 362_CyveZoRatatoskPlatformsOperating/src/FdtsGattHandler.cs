/*
 * Reads and writes named entries of the GATT database held in layout items of the Blackboard
 * storage layout, and rebuilds its pairing table. Each public method first requires a non-null
 * channel on the Nvm protocol and finds its layout items by display name, throwing
 * BlackboardException if one is missing. Values travel as strings and are converted with the
 * ValueSerializer for the runtime type of the entry's current value, so an item must be read from
 * the channel before its entries are looked up or changed.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
  public class FdtsGattHandler : BlackboardComponent
  {
    private const string GattDatabaseLayoutName = "GattDatabase";
    private const string GattDatabaseStaticLayoutName = "GattDatabaseStatic";
    private const string GattDatabaseBackupLayoutName = "GattDatabaseBackup";
    [Hidden]
    public void UpdateGattDatabase(Channel channel, Dictionary<string, string> gattDictionaryKeyValues)
    {
      if (channel == null)
        throw new ArgumentNullException("channel");
      if (channel.CurrentProtocol != Protocols.Nvm)
        throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol.ToString());

      GattDatabaseLayoutItem layoutItem1 = Blackboard.StorageLayout.LayoutItems.Values
        .OfType<GattDatabaseLayoutItem>()
        .FirstOrDefault(
          (li => li.DisplayName == "GattDatabase"));

      if (layoutItem1 == null)
        throw new BlackboardException("Could not find layoutitem: GattDatabase.");

      // The backup is looked up as a plain fixed-size item, since only its raw bytes are changed.
      FixedSizeLayoutItem layoutItem2 = Blackboard.StorageLayout.LayoutItems.Values
        .OfType<FixedSizeLayoutItem>()
        .FirstOrDefault(
          (li => li.DisplayName == "GattDatabaseBackup"));

      if (layoutItem2 == null)
        throw new BlackboardException("Could not find layoutitem: GattDatabaseBackup.");
      // The whole item is read first so entries not named in the dictionary are written back
      // unchanged.
      layoutItem1.Read(channel);

      foreach (KeyValuePair<string, string> gattDictionaryKeyValue in gattDictionaryKeyValues)
      {
        GattEntry gattEntry = layoutItem1.Entries
          .FirstOrDefault(
            (p => p.Name.Equals(gattDictionaryKeyValue.Key)));

        // An unknown key throws before Write, so nothing reaches the channel, though earlier keys
        // are already changed in the in-memory item.
        if (gattEntry == null)
          throw new BlackboardException("Could not find GattEntry-key: " + gattDictionaryKeyValue.Key + ".");

        string newValue = gattDictionaryKeyValue.Value;
        // The text is parsed with the serializer for the entry's existing value type, so the
        // string must be in that type's text format.
        layoutItem1[gattDictionaryKeyValue.Key] = ValueSerializer.CreateSerializer(gattEntry.Value.GetType()).Deserialize(newValue);
      }
      layoutItem1.Write(channel);
      // After the database write, the first eight bytes of the backup item are set to 0xFF and
      // written as well.
      layoutItem2.SetRange(0, new byte[]
      {
        byte.MaxValue,
        byte.MaxValue,
        byte.MaxValue,
        byte.MaxValue,
        byte.MaxValue,
        byte.MaxValue,
        byte.MaxValue,
        byte.MaxValue
      });
      layoutItem2.Write(channel);
    }

    [Hidden]
    public Dictionary<string, string> ReadGattDatabase(Channel channel, List<string> gattGattKeys)
    {
      if (channel == null)
        throw new ArgumentNullException("channel");
      if (channel.CurrentProtocol != Protocols.Nvm)
        throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol.ToString());
      GattDatabaseLayoutItem layoutItem1 = Blackboard.StorageLayout.LayoutItems.Values
        .OfType<GattDatabaseLayoutItem>()
        .FirstOrDefault(
          (li => li.DisplayName == "GattDatabase"));
      if (layoutItem1 == null)
        throw new BlackboardException("Could not find layoutitem: GattDatabase.");

      GattDatabaseLayoutItem layoutItem2 = Blackboard.StorageLayout.LayoutItems.Values
        .OfType<GattDatabaseLayoutItem>()
        .FirstOrDefault(
          (li => li.DisplayName == "GattDatabaseStatic"));

      if (layoutItem2 == null)
        throw new BlackboardException("Could not find layoutitem: GattDatabaseStatic.");

      Dictionary<string, string> dictionary = new Dictionary<string, string>();

      // Read the gattdatabase
      layoutItem1.Read(channel);
      // Both items are read once up front, so the loop only searches in memory.
      layoutItem2.Read(channel);
      // Each requested key gets an entry in the result, an empty string if neither layout has it.
      // Duplicate keys in the list make Add throw.
      foreach (string gattlayoutitem in gattGattKeys)
      {
        string str = "";

        // First check for the ones we want to read in the first layout.
        GattEntry gattEntry = layoutItem1.Entries
          .FirstOrDefault(
            (p => p.Name.Equals(gattlayoutitem)));

        if (gattEntry != null)
          str = ValueSerializer.CreateSerializer(gattEntry.Value.GetType()).Serialize(gattEntry.Value);
        else
        {
          // Else check for the ones we want to read in the static (directory) layout.
          gattEntry = layoutItem2.Entries
            .FirstOrDefault(
              (p => p.Name.Equals(gattlayoutitem)));

          if (gattEntry != null)
            str = ValueSerializer.CreateSerializer(gattEntry.Value.GetType()).Serialize(gattEntry.Value);
        }
        dictionary.Add(gattlayoutitem, str);
      }
      return dictionary;
    }

    [Hidden]
    public void CleanPairingTables(Channel channel)
    {
      if (channel == null)
        throw new ArgumentNullException("channel");

      if (channel.CurrentProtocol != Protocols.Nvm)
        throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol.ToString());

      GattDatabaseLayoutItem layoutItem = Blackboard.StorageLayout.LayoutItems.Values
        .OfType<GattDatabaseLayoutItem>()
        .FirstOrDefault(
          (li => li.DisplayName == "GattDatabase"));

      if (layoutItem == null)
        throw new BlackboardException("Could not find layoutitem: GattDatabase.");

      // The item is read before the pairing table property is replaced and written after it, so
      // the write carries whatever state the item holds at that point.
      layoutItem.Read(channel);
      // If the command result is not an IEnumerable<Accessory>, the as cast gives null and ToArray
      // throws ArgumentNullException.
      IEnumerable<Accessory> accessories = Blackboard.Commands["WirelessConfiguration.CreateCleanPairingTable"].Invoke() as IEnumerable<Accessory>;
      Blackboard.Properties["PairingTable"].Value = accessories.ToArray();
      layoutItem.Write(channel);
    }
  }

}
