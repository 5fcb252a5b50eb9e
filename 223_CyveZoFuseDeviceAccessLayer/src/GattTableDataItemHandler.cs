namespace CyveZo.Fuse.DeviceAccessLayer
{
    using System.Collections.Generic;
    using System.Linq;
    using CyveZo.Fuse.Common;
    using CyveZo.Ratatosk.Product;

    /// <summary>
    /// The instrument data the product reads and writes beside its fitting: the patient's first name, an
    /// entry of the instrument's GATT database ("PatientFirstName"), and the BLE devices of the instrument's
    /// pairing table.
    /// </summary>
    internal static class GattTableDataItemHandler
    {
        private const string _GattDatabaseName = "GattDatabase";
        private const string _PatientFirstNameEntry = "PatientFirstName";

        private static GattDatabaseLayoutItem GetGattDatabase(HearingInstrument hi)
        {
            LayoutItemOf(hi, out GattDatabaseLayoutItem gattDatabase);
            return gattDatabase != null && gattDatabase.ContainsEntry(_PatientFirstNameEntry) ? gattDatabase : null;
        }

        private static void LayoutItemOf(HearingInstrument hi, out GattDatabaseLayoutItem gattDatabase)
        {
            CyveZo.Ratatosk.NvramLayout.LayoutItem item = null;
            gattDatabase = hi?.StorageLayout != null && hi.StorageLayout.LayoutItems.TryGetValue(_GattDatabaseName, out item) ? item as GattDatabaseLayoutItem : null;
        }

        public static string GetDevicePatientFirstName(HearingInstrument hi)
        {
            return GetGattDatabase(hi)?[_PatientFirstNameEntry] as string;
        }

        public static void SetDevicePatientFirstName(string patientFirstName, HearingInstrument hi)
        {
            var gattDatabase = GetGattDatabase(hi);
            if (gattDatabase != null)
            {
                gattDatabase[_PatientFirstNameEntry] = patientFirstName;
            }
        }

        private static List<Accessory> ReadPairingTable(HearingInstrument hi)
        {
            return hi.ReadPairingTable(hi.Channel, false).ToList();
        }

        public static FuseAccessories GetGattBLEDevices(EarSide side, HearingInstrument hi)
        {
            var devices = new List<FuseAccessory>();
            foreach (BleAccessory ble in ReadPairingTable(hi).OfType<BleAccessory>())
            {
                var device = new FuseAccessory(FuseAccessoryType.BLE, ble.Name, ble.BleAddress, ble.GetBytes());
                device.PairBle(ble.NetworkAddress.Address, ble.BleAddress, ble.IsPaired, ble.GetBytes());
                devices.Add(device);
            }
            return new FuseAccessories(devices);
        }

        /// <summary>
        /// Unpairs the BLE device at the index of the pairing table's BLE devices and writes the table back.
        /// </summary>
        public static void ClearBLEDevice(EarSide side, int index, HearingInstrument hi)
        {
            var table = ReadPairingTable(hi);
            var ble = table.OfType<BleAccessory>().ElementAtOrDefault(index);
            if (ble != null)
            {
                ble.UnPair();
                hi.WritePairingTable(hi.Channel, false, table);
            }
        }
    }
}
