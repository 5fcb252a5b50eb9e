/*
 * Keeps the hearing-instrument pairing tables on the blackboard in step with the device, and turns
 * wireless settings into firmware variables and back. Static encoder and decoder methods convert
 * boolean and mode properties to and from short firmware variables, and pairing tables to and from
 * GATT variables. Combined tables list proximity entries before BLE entries. Instance methods take
 * a Channel and read or write the device's table, either through an I2C firmware variable or by
 * reassembling BLE notifications, and store the results in the temporary table properties.
 * TemporaryToMasterTableTrigger then merges the temporary table into PairingTable slot by slot,
 * after PrepareMasterTable has reset each entry's pairing action to DoNothing.
 */
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.NvramLayout;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;
using CyveZo.Ratatosk.Core;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
	/// Configures the wireless rules
	///
	[Property("Os.IsWirelessVolumeSyncEnabled", typeof(bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram", IsShared = true)]
	[PropertyAttribute("Os.PairingTableVersion", typeof(int), DefaultValue = 3, MinValue = 2, MaxValue = 3)]
	[Property("Os.WirelessMode", typeof(string), DefaultValue = "Disabled", AllowedValues = new [] { "Disabled", "FlightModeDisabled", "FlightModeNotButtonInitiated", "FlightModeButtonInitiated" }, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
	[Property("Os.IsMirrorServiceEnabled", typeof(bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
	[Property("Os.IsBleEnabled", typeof(bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
	[Property("Os.IsProximityEnabled", typeof(bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("PairingTable", typeof(Accessory[]), MustNotBeNull = true, IsVisibleOn = "GlobalPropertiesProgram", IsNotForPreset = true, Description = "A pairing table for all accessories as updated by the end user/JALLERIX.")]
    [Property("TemporaryPairingTable", typeof(Accessory[]), MustNotBeNull = true, IsNotForPreset = true, Description = "A pairing table for all accessories as updated by the HI")]
    [PropertyAttribute("ProximityPairingTable", typeof(ProximityAccessory[]), MustNotBeNull = true, IsNotForPreset = true, Description = "A pairing table for all proximity accessories.")]
    [PropertyAttribute("TemporaryProximityPairingTable", typeof(ProximityAccessory[]), MustNotBeNull = true, IsNotForPreset = true, Description = "A pairing table for all proximity accessories.")]
    [PropertyAttribute("BlePairingTable", typeof(BleAccessory[]), MustNotBeNull = true, IsNotForPreset = true, Description = "A pairing table for all ble accessories")]
    [PropertyAttribute("TemporaryBlePairingTable", typeof(BleAccessory[]), MustNotBeNull = true, IsNotForPreset = true, Description = "A pairing table for all ble accessories")]
    [PropertyAttribute("BlePairingKeySize", typeof(int), DefaultValue = 28, MinValue = 28, MaxValue = 28)]
    [Property("Os.IsE2EBLEModeEnabled", typeof(bool), DefaultValue = false, FromConfiguration = true, IsVisibleOn= "GlobalPropertiesProgram", Description = "E2E BLE mode should be enabled(value=true) only when it is a custom device")]
	[PropertyAttribute("IsParingAsymmetric", typeof(bool), DefaultValue = true)]
	[HasManualStateMaintenance]
	public class WirelessConfiguration : BlackboardComponent
	{
		// Taken only while PairingTableReceived copies a completed buffer into the cache and
		// publishes TemporaryProximityPairingTable, so two notifications that finish at once do
		// not interleave those two writes.
		private readonly object proximityPairingLock = new object();
		private const string OsIsWirelessVolumeSyncEnabledFirmwareVariableName = "osWmsVolumeSyncMode";
		private const string OsWirelessModeFirmwareVariableName = "osStartWico";

        static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("Ratatosk.Pairing");

        /// <summary>
        /// The firmware variable that holds the enabled wireless protocols.
        /// </summary>
        private const string OsProtocolsFirmwareVariableName = "osWlProtocols";

        private const string OsWirlessE2EModeFirmwareVariableName = "osWlE2EMode";

		/// <summary>
		/// The current Pairing Table version
		/// </summary>
		private const int PairingTableVersion = 3;

		private const short SetWirelessDiscoverabilityEventId = 59;

		// Protocol of the channel from the most recent channel-taking call.
		// TemporaryToMasterTableTrigger and ShouldReportAccessory get no channel and read this
		// value, so it reflects whichever of those calls ran last.
		private Protocols currentProtocol;
		// Last value passed to SetDiscoverabilityStatus; GetDiscoverabilityStatus returns it
		// without querying the device.
		private bool discoverabilityStatus;

		private static void LogTrace(string message)
		{
			Logger.Trace("I " + message);
		}

		// Writes volume sync as 1 or 0 in a single firmware variable, which
		// IsWirelessVolumeSyncEnabledDecoder reads back.
		[PropertyEncoder("Os.IsWirelessVolumeSyncEnabled")]
		public static FirmwareVariable IsWirelessVolumeSyncEnabledEncoder(bool isWirelessVolumeSyncEnabled)
		{
			return new FirmwareVariable(
				OsIsWirelessVolumeSyncEnabledFirmwareVariableName,
				(short)(isWirelessVolumeSyncEnabled ? 1 : 0));
		}

		[PropertyDecoder("Os.IsMirrorServiceEnabled")]
		public static bool? IsMirrorServiceEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
		{
			var variable = vars.FirstOrDefault(va => va.Name == OsProtocolsFirmwareVariableName);
			// Tests bit 2 of the shared protocols variable, as packed by
			// IsMirrorServiceEnabledEncoder; returns null when no variable with that name is in
			// the collection.
			return variable == null ? (bool?) null : ((short)variable.Value & 0x4) != 0;
		}

		[PropertyDecoder("Os.IsProximityEnabled")]
		public static bool? IsProximityEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
		{
			var variable = vars.FirstOrDefault(va => va.Name == OsProtocolsFirmwareVariableName);
			// Tests bit 1 of the same protocols variable; null when it is absent.
			return variable == null ? (bool?)null : ((short)variable.Value & 0x2) != 0;
		}

		[PropertyDecoder("Os.IsBleEnabled")]
		public static bool? IsBleEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
		{
			var variable = vars.FirstOrDefault(va => va.Name == OsProtocolsFirmwareVariableName);
			// Tests bit 0 of the same protocols variable; null when it is absent.
			return variable == null ? (bool?) null : ((short)variable.Value & 0x1) != 0;
		}

		[PropertyEncoder("Os.IsBleEnabled", "Os.IsProximityEnabled", "Os.IsMirrorServiceEnabled")]
		public static FirmwareVariable IsMirrorServiceEnabledEncoder(bool isBleEnabled, bool isProximityEnabled, bool isMirrorServiceEnabled)
		{
			// Packs three properties into one variable: bit 0 for BLE, bit 1 for proximity, bit 2
			// for the mirror service. For example, BLE and mirror on with proximity off give 1 | 4
			// = 5, and all three on give 7.
			return new FirmwareVariable(
				OsProtocolsFirmwareVariableName,
                (short)(((isMirrorServiceEnabled ? 1 : 0) << 2) | ((isProximityEnabled ? 1 : 0) << 1) | (isBleEnabled ? 1 : 0)));
		}

		[PropertyDecoder("Os.IsWirelessVolumeSyncEnabled")]
		public static bool? IsWirelessVolumeSyncEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
		{
			var variable = vars.FirstOrDefault(va => va.Name == OsIsWirelessVolumeSyncEnabledFirmwareVariableName);
			// Only a stored value of exactly 1 decodes as true; any other value that is present
			// decodes as false.
			return variable == null ? (bool?) null : ((short)variable.Value == 1);
		}

		[PropertyEncoder("Os.WirelessMode")]
		public static FirmwareVariable OsWirelessModeEncoder(string osWirelessMode)
		{
			// Any string not matched below keeps this 0, the same code as "Disabled". The codes do
			// not follow the AllowedValues order: "FlightModeNotButtonInitiated" is 1 and
			// "FlightModeDisabled" is 2.
			short osWirelessModeValue = 0;
			if (osWirelessMode.CompareTo("Disabled") == 0)
			{
				osWirelessModeValue = 0;
			}
			else if (osWirelessMode.CompareTo("FlightModeNotButtonInitiated") == 0)
			{
				osWirelessModeValue = 1;
			}
			else if (osWirelessMode.CompareTo("FlightModeDisabled") == 0)
			{
				osWirelessModeValue = 2;
			}
			else if (osWirelessMode.CompareTo("FlightModeButtonInitiated") == 0)
			{
				osWirelessModeValue = 3;
			}

			return new FirmwareVariable(
				OsWirelessModeFirmwareVariableName,
				osWirelessModeValue);
		}

		[PropertyDecoder("Os.WirelessMode")]
		public static string OsWirelessModeDecoder(ReadOnlyCollection<FirmwareVariable> vars)
		{
			var variable = vars.FirstOrDefault(va => va.Name == OsWirelessModeFirmwareVariableName);
			if (variable == null)
				return null;

			// Reverses the mapping of OsWirelessModeEncoder; a stored code outside 0 to 3 decodes
			// as null, as does a missing variable.
			switch ((short)variable.Value)
			{
				case 0: return "Disabled";
				case 1: return "FlightModeNotButtonInitiated";
				case 2: return "FlightModeDisabled";
				case 3: return "FlightModeButtonInitiated";
				default: return null;
			}
		}

		[PropertyEncoder("Os.IsE2EBLEModeEnabled")]
		public static FirmwareVariable IsE2EBLEModeEnabledEncoder(bool isE2EBLEModeEnabled)
		{
			return new FirmwareVariable(
				OsWirlessE2EModeFirmwareVariableName,
				(short)(isE2EBLEModeEnabled ? 1 : 0));
		}

		[PropertyDecoder("Os.IsE2EBLEModeEnabled")]
		public static bool? IsE2EBLEModeEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
		{
			var variable = vars.FirstOrDefault(va => va.Name == OsWirlessE2EModeFirmwareVariableName);
			// As with volume sync, only exactly 1 means enabled, and a missing variable gives
			// null.
			return variable == null ? (bool?)null : ((short)variable.Value == 1);
		}

		// Reassembly buffer for a pairing table that arrives over several BLE notifications; null
		// means no transfer is in progress.
		private byte[] bleNotificationResult = null;
		// Last complete table taken from bleNotificationResult, trimmed to the expected size and
		// written under proximityPairingLock.
		private byte[] bleCachedNetworkTable = null;

        public bool GetDiscoverabilityStatus(Channel channel)
        {
            // Records the channel protocol even though the result is only the cached flag.
            this.currentProtocol = channel.CurrentProtocol;
            return this.discoverabilityStatus;
        }

		public void SetDiscoverabilityStatus(Channel channel, bool onOff)
		{
			this.currentProtocol = channel.CurrentProtocol;
			// Over BLE the device's table arrives by notification while discoverable, so enabling
			// subscribes PairingTableReceived and disabling removes it. Other protocols skip this
			// and read the table through GetProximityAccessoriesFromRam.
			if (channel.CurrentProtocol == Protocols.Ble)
			{
				if (onOff)
				{
					LogTrace("Enable the discoverabilty for side " + channel.Side.ToString());
					// Drops any half-collected buffer so that bytes from an earlier session are
					// not joined to the packets of the new transfer.
					this.bleNotificationResult = null;
					channel.SubscribeNotification(BleFitCharacteristics.NotifyName, PairingTableReceived);
				}
				else
				{
					LogTrace("Disable the discoverabilty for side " + channel.Side.ToString());
					channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, PairingTableReceived);
				}
			}

			// Sends the discoverability event for every protocol, with the event id, 1 or 0 for on
			// or off, and the LoadPresetTimeOut property cast to short. The flag below is stored
			// only after this call returns, so if the call throws, the cached status is unchanged.
			Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"].Invoke(channel, new object[] { SetWirelessDiscoverabilityEventId, (short) (onOff ? 1 : 0), (short) Blackboard.Properties["LoadPresetTimeOut"].Value });
			this.discoverabilityStatus = onOff;
		}

		public void SetDiscoverabilityStatusOverride(Channel channel, short value)
		{
			// Value 2 is handled as a plain enable; any other value throws before anything is sent
			// to the device.
			if (value != 2)
			{
				throw new NotSupportedException("SetDiscoverabilityStatusOverride(): only value of 2 (infinite discoverable) is supported");
			}
			
			SetDiscoverabilityStatus(channel, true);
		}

		public int GetVersion()
		{
			// Returns the constant, not the Os.PairingTableVersion property, so a configured value
			// of 2 does not change this result.
			return PairingTableVersion;
		}

		public int GetLength()
		{
            // Counts only the proximity slots, seven with the default table; the five BLE slots
            // are not included.
            return DefaultProximityTable.Length;
		}

		public IEnumerable<Pair<AccessoryType, int>> GetLimitsForPairingTable()
		{
			yield return new Pair<AccessoryType, int>(AccessoryType.RCA, NumberOfRcs);
			yield return new Pair<AccessoryType, int>(AccessoryType.FrontBTB, NumberofBtbs);
			yield return new Pair<AccessoryType, int>(AccessoryType.SideAccessory, NumberOfSass);
			// Unknown gets whatever proximity slots remain after the typed ones: with the default
			// table, 7 - (1 + 1 + 3) = 2.
			yield return new Pair<AccessoryType, int>(AccessoryType.Unknown, DefaultProximityTable.Length - (NumberOfRcs + NumberofBtbs + NumberOfSass));
		}

		public IEnumerable<Accessory> CreateCleanPairingTable()
		{
			// Seven proximity copies followed by five BLE copies give twelve entries, the length
			// ValidatePairingTable demands.
			return CreateCleanProximityTable().Cast<Accessory>().Concat(CreateCleanBleTable());
		}

		// The Select is deferred, so every enumeration of the result builds fresh instances;
		// callers use ToArray once to get a stable set of objects they can change.
		private static IEnumerable<ProximityAccessory> CreateCleanProximityTable()
		{
			// make a copy of the array to prevent that it gets changed by users of the API
			return DefaultProximityTable.Select(acc => new ProximityAccessory(acc.AccessoryType, acc.NetworkAddress, acc.SuperType));
		}

		private static IEnumerable<BleAccessory> CreateCleanBleTable()
		{
			return DefaultBleTable.Select(acc => new BleAccessory(acc.Name, acc.BleAddress));
		}

		// Collects notification packets into one proximity table. A packet either starts a
		// transfer or extends the current one, and when the buffer holds the expected size it is
		// decoded into TemporaryProximityPairingTable.
		private void PairingTableReceived(object sender, BleNotificationEventArgs args)
		{
			byte[] btearray = args.Value.ToArray();
			int Skip = 2;
			int Take = Skip + 2;
			int proximityHeaderSize = 4;
			// With seven default slots this is 7 * 4 + 4 = 32 bytes.
			int expectedFullSize = DefaultProximityTable.Length * sizeof(int) + proximityHeaderSize;
			LogTrace($"PairingTableReceived: {btearray.ToHexString()}, expected full size is: {expectedFullSize:X}");

			// A transfer is in progress: this packet is appended and the buffer is capped at the
			// expected size, so surplus bytes are dropped.
			if (bleNotificationResult != null && bleNotificationResult.Length < expectedFullSize)
			{
				LogTrace("Getting the rest of data for the pairing table");
				bleNotificationResult = bleNotificationResult.Concat(btearray).Take(expectedFullSize).ToArray();
			}
			else if (btearray[0] - Skip == expectedFullSize && btearray[2] == 0x12)
			{
				// Reached only with no transfer in progress, when the first byte is two more than
				// the expected size (34 for 32 bytes) and the third byte equals the checked
				// constant. The first four bytes are skipped. A packet that fits neither case is
				// ignored.
				LogTrace("Getting the first data packet for the pairing table");
				bleNotificationResult = btearray.Skip(Take).ToArray();
			}

			// Can complete in the same call that started the transfer, when the first packet
			// already carries all 32 bytes after its header.
			if (bleNotificationResult != null && bleNotificationResult.Length >= expectedFullSize)
			{
				LogTrace("Got full data for the pairing table: " + bleNotificationResult.ToHexString());
				lock (proximityPairingLock)
				{
					bleCachedNetworkTable = bleNotificationResult.Take(expectedFullSize).ToArray();
					// The 32 bytes fill exactly eight ints, one per default proximity slot plus
					// one, the same layout GetProximityAccessoriesFromRam passes to
					// UnpackAccessoriesFromSymbol.
					int[] intArray = new int[DefaultProximityTable.Length + 1];
					Buffer.BlockCopy(bleCachedNetworkTable, 0, intArray, 0, intArray.Length * sizeof(int));
					var returnArray = AccessoryFormatter.UnpackAccessoriesFromSymbol(intArray).ToArray();
					// Paired entries are marked FromRam. TemporaryToMasterTableTrigger takes a
					// newly paired slot only with that action, and ShouldReportAccessory reports
					// only FromRam entries.
					foreach (var accessory in returnArray.Where(ac => ac.IsPaired))
					{
						accessory.PairingAction = AccessoryPairingAction.FromRam;
					}
					Blackboard.Properties["TemporaryProximityPairingTable"].Value = returnArray;
				}

				// Reset so that the next packet is tested as the start of a new transfer.
				bleNotificationResult = null;
			}
		}

        private void GetProximityAccessoriesFromRam(Channel channel)
        {
            this.currentProtocol = channel.CurrentProtocol;

            // BLE devices deliver this table through PairingTableReceived, so nothing is read here
            // and TemporaryProximityPairingTable keeps its last notified value.
            if (channel.CurrentProtocol == Protocols.Ble)
            {
                return;
            }

			int numItems = DefaultProximityTable.Length + 1;
			int[] intArray = new int[numItems];

			var stream = Blackboard.Firmware.Variables["osWicoNetworkTable"];
            stream.Read(channel);

			// Casts the variable's value to a short array and copies its first 8 * 4 = 32 bytes
			// into eight ints, the same layout as the BLE path; a shorter array makes BlockCopy
			// throw.
			Buffer.BlockCopy((short[])stream.Value, 0, intArray, 0, numItems * sizeof(int));
			var returnArray = AccessoryFormatter.UnpackAccessoriesFromSymbol(intArray).ToArray();
			foreach (var accessory in returnArray.Where(ac => ac.IsPaired))
			{
				accessory.PairingAction = AccessoryPairingAction.FromRam;
			}
			Blackboard.Properties["TemporaryProximityPairingTable"].Value = returnArray;
		}

		public IEnumerable<Accessory> GetAccessoriesFromRam(Channel channel)
		{
            this.currentProtocol = channel.CurrentProtocol;
            // Order matters: the proximity refresh writes TemporaryProximityPairingTable, which
            // the non-BLE branch of GetAccessoriesFromNvram then reads. The combined result goes
            // to TemporaryPairingTable on that branch and to PairingTable on BLE.
            this.GetProximityAccessoriesFromRam(channel);
			return this.GetAccessoriesFromNvram(channel); // get rc and sas from nvram
		}

		public void PutProximityAccessoriesIntoRam(Channel channel, IEnumerable<Accessory> accessories)
		{
            this.currentProtocol = channel.CurrentProtocol;
			// Only I2C writes to the device: the formatted ints are copied byte-wise into the
			// array already held by the firmware variable, which must have at least that many
			// bytes, and then written through the channel.
			ProximityAccessory[] proximityPairingTable = AccessoryFormatter.SortAndLimitProximity(accessories).ToArray();

            if (channel.CurrentProtocol == Protocols.I2C)
            {
				// update ram
				var stream = Blackboard.Firmware.Variables["osWicoNetworkTable"];
				int[] intarray = AccessoryFormatter.FormatAsSymbol(proximityPairingTable);
				Buffer.BlockCopy(intarray, 0, (Array) stream.Value, 0, intarray.Length * sizeof(int));
				stream.Write(channel);
			}

			(Blackboard.Properties["ProximityPairingTable"]).Value = proximityPairingTable;

			// On BLE the device is not written here, so the temporary table is set to the same
			// array to keep it equal to ProximityPairingTable.
			if (channel.CurrentProtocol == Protocols.Ble)
            {
				Blackboard.Properties["TemporaryProximityPairingTable"].Value = proximityPairingTable; 
			}
		}

		public IEnumerable<Accessory> PutAccessoriesIntoRam(Channel channel, IEnumerable<Accessory> accessories)
        {
            this.currentProtocol = channel.CurrentProtocol;

            // Avoids enumerating the input twice when it is not already an array.
            Accessory[] accArray = accessories as Accessory[] ?? accessories.ToArray();
            // WriteBleAccessories must run before PairingTable is overwritten below, because it
            // reads the BLE entries of the current master table.
            this.WriteBleAccessories(AccessoryFormatter.SortAndLimitBle(accArray));
            this.PutProximityAccessoriesIntoRam(channel, AccessoryFormatter.SortAndLimitProximity(accArray));

			// Guarantee that they are what we just set so we return the same thing.
			Accessory[] pairingTable =
				(Blackboard.Properties["ProximityPairingTable"].Value as Accessory[]).Concat(
				Blackboard.Properties["BlePairingTable"].Value as Accessory[]).ToArray();
			(Blackboard.Properties["PairingTable"]).Value = pairingTable;

			// Built from the two properties just written, proximity first; the returned array is
			// also the new PairingTable value.
			return pairingTable;
		}

        // Applies unpairings from the new list to the BLE entries already in the master table and
        // publishes them in BlePairingTable; it does not copy paired entries from the input. Each
        // input entry at position i that is not paired unpairs master BLE entry i, and input
        // entries beyond the master's BLE count are ignored. With five master BLE entries and an
        // input whose second entry is unpaired, only master entry 1 is unpaired.
        private void WriteBleAccessories(IEnumerable<BleAccessory> accessories)
        {
            // index of first (non paired)
            var accArray = (Blackboard.Properties["PairingTable"].Value as Accessory[]).OfType<BleAccessory>().ToArray();
            var newBleAcc = accessories.Take(accArray.Length).ToArray();

            var counter = 0;
            foreach (var ble in newBleAcc)
            {
                if (!ble.IsPaired)
                {
                    accArray[counter].UnPair();
                }
                counter++;
            }

            // Non-empty entries are sorted by their encoded status and empty entries come after
            // them. paired is a deferred query, so Count, Last and the final ToArray each sort
            // again, and the final sort sees the Master status set below.
            IOrderedEnumerable<BleAccessory> paired = accArray.Where(e => e.PairingStatus != BlePairingStatus.Empty).OrderBy(e => BleAccessory.EncodeBlePairingStatus(e.PairingStatus));
            IEnumerable<BleAccessory> empty = accArray.Where(e => e.PairingStatus == BlePairingStatus.Empty);

            // if any accessories are paired, make the most recent accessory master.  That way the most recent
            // accessory has to press the button to pair (relevant for hearing aids with only 1 sleep channel)
            if (paired.Count() != 0)
            {
                var lastPaired = paired.Last();
                if (lastPaired.PairingStatus != BlePairingStatus.Master)
                {
                    lastPaired.PairingStatus = BlePairingStatus.Master;
                }
            }

            Blackboard.Properties["BlePairingTable"].Value = paired.Concat(empty).ToArray();
        }

        public IEnumerable<Accessory> PutAccessoriesIntoNvram(Channel channel, IEnumerable<Accessory> accessories)
        {
            this.currentProtocol = channel.CurrentProtocol;
            // Nothing is sent to the device through the channel; only PairingTable changes.
            return this.PutAccessoriesIntoLayoutItem(accessories);
		}

        public IEnumerable<Accessory> PutAccessoriesIntoLayoutItem(IEnumerable<Accessory> accessories)
        {
            // Sorted and limited proximity entries, then BLE entries, replace PairingTable in a
            // single assignment.
            var accArray = accessories as Accessory[] ?? accessories.ToArray();
            var proximityAccessories = AccessoryFormatter.SortAndLimitProximity(accArray).Cast<Accessory>();
            var bleAccessories = AccessoryFormatter.SortAndLimitBle(accArray);
            var pairingTable = proximityAccessories.Concat(bleAccessories).ToArray();
            Blackboard.Properties["PairingTable"].Value = pairingTable;
            return pairingTable;
        }

        public IEnumerable<Accessory> GetAccessoriesFromNvram(Channel channel)
        {
            this.currentProtocol = channel.CurrentProtocol;

            // BLE rebuilds PairingTable directly; other protocols build TemporaryPairingTable for
            // the trigger to merge.
            if (channel.CurrentProtocol == Protocols.Ble)
            {
                return this.GetAccessoriesFromNvramBle();
            }
            else
            {
                return this.GetAccessoriesFromNvramI2C();
            }
        }

        private IEnumerable<Accessory> GetAccessoriesFromNvramI2C()
        {
            // A null property, or one holding a different array type, falls back to a clean
            // default table.
            var proximityArray = Blackboard.Properties["TemporaryProximityPairingTable"].Value as ProximityAccessory[] ?? CreateCleanProximityTable().ToArray();
            var bleArray = Blackboard.Properties["BlePairingTable"].Value as BleAccessory[] ?? CreateCleanBleTable().ToArray();

			Accessory[] pairingTable = proximityArray.Cast<Accessory>().Concat(bleArray).ToArray();
            // TemporaryToMasterTableTrigger carries the Trigger attribute for this property.
            Blackboard.Properties["TemporaryPairingTable"].Value = pairingTable;
			return pairingTable;
        }

        private IEnumerable<Accessory> GetAccessoriesFromNvramBle()
        {
            // Keeps the master table's own proximity entries and takes the BLE entries from
            // BlePairingTable.
            var proximityAccessories = (Blackboard.Properties["PairingTable"].Value as Accessory[]).OfType<ProximityAccessory>().Cast<Accessory>();
            var bleAccessories = Blackboard.Properties["BlePairingTable"].Value as BleAccessory[] ?? CreateCleanBleTable().ToArray();
            Accessory[] pairingTable = proximityAccessories.Concat(bleAccessories).ToArray();
            Blackboard.Properties["PairingTable"].Value = pairingTable;
            return pairingTable;

        }

		public IEnumerable<Accessory> GetAccessoriesFromFittingBlock()
		{
			// Returns null when the GATT database item is missing or of another type, when there
			// is no fitting block, or when no GattVariableSynchronizer is registered. The fitting
			// block data are copied into the GATT item before decoding.
			var gd = Blackboard.StorageLayout.LayoutItems["GattDatabase"] as GattDatabaseWithNoBackupItem;
			var fb = Blackboard.StorageLayout.FittingBlock;
			if (gd == null || fb == null)
				return null;
			fb.CopyDataInto(gd);
			var gs = Blackboard.Synchronizers.Values.OfType<GattVariableSynchronizer>().FirstOrDefault();
			if (gs == null)
				return null;
			gs.DecodeGattDB();
			var gattDb = gs.CreateAssembledItems();
			// Both decoders read the same assembled items; the merged table is only returned, and
			// no blackboard property is set.
			var proximity = DecodeProximityPairingTable(gattDb);
			var ble = DecodeBlePairingTable(gattDb);
			Accessory[] pairingTable;
			ConsolidateTemporaryPairingTable(proximity, ble, out pairingTable);
			return pairingTable;
		}

		public static void ConsolidateTemporaryPairingTable(ProximityAccessory[] temporaryProximityPairingTable, BleAccessory[] temporaryBlePairingTable, out Accessory[] temporaryPairingTable)
		{
			// A null table is replaced by a clean default, so the output always has a proximity
			// part followed by a BLE part.
			var tempProx = temporaryProximityPairingTable ?? CreateCleanProximityTable().ToArray();
			var tempBle = temporaryBlePairingTable ?? CreateCleanBleTable().ToArray();
			temporaryPairingTable = tempProx.Cast<Accessory>().Concat(tempBle).ToArray();
		}

		[Hidden()]
		[Trigger("TemporaryPairingTable")]
		// This will do a bit of planning as we go from the master pairing table into the
		// temporary pairing table
		// Accessories must always be matching similar positions in the two pairing tables
		public void TemporaryToMasterTableTrigger(Accessory[] temporaryPairingTable)
		{
			// Falls back to a clean twelve-entry table when no master table is stored.
			var masterPairingTable = Blackboard.Properties["PairingTable"].Value as Accessory[] ??
			         CreateCleanPairingTable().ToArray();
			// Slots are compared by index, so the temporary entries first go through the same sort
			// and limit that PutAccessoriesIntoLayoutItem applies when building the master.
			IEnumerable<ProximityAccessory> tempProximity = AccessoryFormatter.SortAndLimitProximity(temporaryPairingTable.OfType<ProximityAccessory>());
			IEnumerable<BleAccessory> tempBle = AccessoryFormatter.SortAndLimitBle(temporaryPairingTable.OfType<BleAccessory>());
			Accessory[] tempPairingTable = tempProximity.Cast<Accessory>().Concat(tempBle).ToArray();
			
			for (int i = 0; i < temporaryPairingTable.Length; i++)
			{
				// Disabled slots and slots of Unknown type are left as they are, whatever the
				// temporary table holds.
				if (masterPairingTable[i].IsEnabled &&
				    masterPairingTable[i].AccessoryType != AccessoryType.Unknown)
				{
					var before = masterPairingTable[i].PairingAction;
					switch (before)
					{
						// DoNothing, as set by PrepareMasterTable, still fills an unpaired master
						// slot from the temporary entry, so an empty slot picks up whatever the
						// device reports.
						case AccessoryPairingAction.DoNothing:
							{
								if (!masterPairingTable[i].IsPaired)
								{
									masterPairingTable[i] = tempPairingTable[i];
								}
							}
							break;
						// The master slot is replaced only when the device reports it paired, the
						// master does not, and the entry was marked FromRam by
						// GetProximityAccessoriesFromRam or PairingTableReceived.
						case AccessoryPairingAction.Pair:
							{
								Logger.Trace("Action is AccessoryPairingAction.Pair");
								if (tempPairingTable[i].IsPaired && !masterPairingTable[i].IsPaired)
								{
									// only update if it is supposed to come from the ram
									if (tempPairingTable[i].PairingAction == AccessoryPairingAction.FromRam)
									{
										Logger.Trace("Master> " + masterPairingTable[i]);
										Logger.Trace("Temp> " + tempPairingTable[i]);

										masterPairingTable[i] = tempPairingTable[i];
										Logger.Trace("Got a new accessory");
									}
									else
									{
										Logger.Trace("Master> " + masterPairingTable[i]);
										Logger.Trace("Temp> " + tempPairingTable[i]);
										Logger.Trace("Ignore this accessory");
									}
								}
							}
							break;
						// The slot is replaced as soon as the device reports it unpaired.
						case AccessoryPairingAction.UnPair:
							{
								if (!tempPairingTable[i].IsPaired)
								{
									Logger.Trace("Action is AccessoryPairingAction.Unpair");
																		Logger.Trace("Master> " + masterPairingTable[i]);
									Logger.Trace("Temp> " + tempPairingTable[i]);
	
									masterPairingTable[i] = tempPairingTable[i];
								}
							}
							break;
					}

					// The PairingAction is to tell how the firmware should prepare the accessories in masterPairingTable
					// The property PairAction is to remind how the current PairingTable was created when an updated is needed
					if (this.currentProtocol != Protocols.Ble && tempPairingTable[i].PairingAction != AccessoryPairingAction.FromRam)
					{
						// When a slot was replaced, this writes the old action onto the temporary
						// entry that now sits in the master table. For example, on I2C a slot with
						// action UnPair that is replaced by an unpaired entry with action
						// DoNothing keeps UnPair. A FromRam entry keeps FromRam, as does every
						// entry over BLE.
						masterPairingTable[i].PairingAction = before;
					}
				}
			}

			// Stores the changed array, which may be the same instance that was already in the
			// property.
			Blackboard.Properties["PairingTable"].Value = masterPairingTable;
		}

		// We want to make sure we have to plan for all of the devices.
		[Hidden()]
		[RunBefore("FittingBlockHandler.ReadFittingBlock")]
		public void PrepareMasterTable(Channel channel)
		{
			// Marked to run before FittingBlockHandler.ReadFittingBlock, so every slot starts at
			// DoNothing when the trigger merges.
			this.currentProtocol = channel.CurrentProtocol;

			var masterPairingTable =
				Blackboard.Properties["PairingTable"].Value as Accessory[] ??
				CreateCleanPairingTable().ToArray();

			// Resets the entries in place; when PairingTable is null, the reset applies to a fresh
			// clean table that is not stored.
			foreach (var accessory in masterPairingTable)
			{
				accessory.PairingAction = AccessoryPairingAction.DoNothing;
			}
		}

		// This will verify the length of the table supplied.
		[PropertyValidator("PairingTable")]
		public static void ValidatePairingTable(Accessory[] table)
		{
			// With the default tables the required length is 7 + 5 = 12; a null table is not
			// rejected here.
			if (table != null && table.Length != DefaultProximityTable.Length + DefaultBleTable.Length)
			{
				throw new PropertyValidationException("Pairing table must have length " +
				                                      (DefaultProximityTable.Length + DefaultBleTable.Length));
			}
		}

		

		[PropertyDecoder("TemporaryProximityPairingTable")]
		public static ProximityAccessory[] DecodeProximityPairingTable(ReadOnlyCollection<GattVariable> stream)
		{
			// Entries named ProximityPairingTable are ordered by index and decoded with the
			// accessory type of the default slot at that index, or Unknown when the index lies
			// outside the seven slots.
			var proximityArray = stream.Where(vv => vv.Name == "ProximityPairingTable").OrderBy(vv => vv.Index).Select(gv => AccessoryFormatter.GetProximityAccessoryFromGattBytes(gv.Value as byte[], gv.Index >= 0 && gv.Index < DefaultProximityTable.Length ? DefaultProximityTable[gv.Index].AccessoryType : AccessoryType.Unknown)).ToList();
			// For example, five decoded entries need two padding entries, while more than seven
			// are kept without trimming.
			int emptyRequired = DefaultProximityTable.Length - proximityArray.Count;
			// Enumerable.Repeat yields the same ProximityAccessory instance for every padding
			// slot.
			if (emptyRequired > 0)
			{
				// if the array doesn't have enough entries with AccessoryType.Unknown, fill up to emptyRequired entries.
				return proximityArray.Concat(Enumerable.Repeat(new ProximityAccessory(AccessoryType.Unknown, new NetworkAddress(NetworkAddress.ClearedAddress)), emptyRequired)).ToArray();
			}
			return proximityArray.ToArray();
		}

		[PropertyEncoder("ProximityPairingTable", "Os.IsSasPresetEnabled", "Os.IsBtbPresetEnabled")]
		public static IEnumerable<GattVariable> EncodeProximityPairingTable(ProximityAccessory[] proximityPairingTable, bool os_IsSasPresetEnabled, bool os_IsBtbPresetEnabled)
		{
			// At most seven entries are encoded, each with its array position as the GATT index,
			// so indices above 6 are never written.
			return proximityPairingTable.Take(DefaultProximityTable.Length).Select((accessory, index) => new GattVariable("ProximityPairingTable", AccessoryFormatter.ConvertProximityAccessoryToGattBytes(accessory, os_IsSasPresetEnabled, os_IsBtbPresetEnabled), index));
		}

		[PropertyEncoder("PairingTable", "Os.IsSasPresetEnabled", "Os.IsBtbPresetEnabled", "BlePairingKeySize")]
		public static IEnumerable<GattVariable> EncodePairingTable(Accessory[] pairingTable, bool os_IsSasPresetEnabled, bool os_IsBtbPresetEnabled, int blePairingKeySize)
		{
			// Proximity and BLE variables come from the entries of each type in table order,
			// proximity first.
			return EncodeProximityPairingTable(pairingTable.OfType<ProximityAccessory>().ToArray(), os_IsSasPresetEnabled, os_IsBtbPresetEnabled)
				.Concat(EncodeBlePairingTable(pairingTable.OfType<BleAccessory>().ToArray(), blePairingKeySize));
		}

		[PropertyDecoder("BlePairingTable")]
		public static BleAccessory[] DecodeBlePairingTable(ReadOnlyCollection<GattVariable> stream)
		{
			// Keys and names are paired by position after ordering; a count mismatch throws
			// instead of pairing entries from different slots.
			var pairingInfo = stream.Where(vv => vv.Name == "BTLEPairingKeys").OrderBy(vv => vv.Index).Select(gv => gv.Value as byte[]).ToArray();
			var names = GattVariableHelper.DecodeStringArray("BTLEPairedDeviceNames", stream);
			if (pairingInfo.Length != names.Length) {
				throw new ProductException($"Size mismatches between {"BTLEPairingKeys"} and {"BTLEPairedDeviceNames"}.");
			}

			BleAccessory[] blePairingTable = Enumerable.Range(0, pairingInfo.Length).Select(index => new BleAccessory(names[index], pairingInfo[index])).ToArray();
			
			// find the last instance of a master, or paired device
			var lastMaster = Array.FindLastIndex(blePairingTable, entry => entry.PairingStatus == BlePairingStatus.Master);
			var lastPaired = Array.FindLastIndex(blePairingTable, entry => entry.PairingStatus != BlePairingStatus.Empty);
			// Leaves exactly one Master when any entry is paired. Example: statuses Master,
			// Paired, Master, Paired, Empty give lastMaster 2 and lastPaired 3. Entry 0 becomes
			// Paired, and because 2 < 3 and 3 is not the final index, entries 2 and 3 swap, ending
			// as Paired, Paired, Paired, Master, Empty.
			if (lastPaired != -1)
			{
				if (lastMaster == -1)
				{
					// since there are no masters, make the last paired device the master
					blePairingTable[lastPaired].PairingStatus = BlePairingStatus.Master;
				}
				else
				{
					// there is a master, so mark any other masters as paired.  Then confirm the last paired device
					// is a master.  And move the Master to the end of the array.
					for (int i = 0; i < lastMaster; i++)
					{
						if (blePairingTable[i].PairingStatus == BlePairingStatus.Master)
						{
							blePairingTable[i].PairingStatus = BlePairingStatus.Paired;
						}
					}

					// move the master device (or unpaired device) to the end
					if (lastMaster < lastPaired && lastPaired != (blePairingTable.Length - 1))
					{
						// No swap happens when the last paired entry is at the final index: for
						// Paired, Master, Paired, Paired, Paired the Master stays at index 1.
						var temp = blePairingTable[lastPaired];
						blePairingTable[lastPaired] = blePairingTable[lastMaster];
						blePairingTable[lastMaster] = temp;
					}
				}
			}

			return blePairingTable;
		}

		[PropertyEncoder("BlePairingTable", "BlePairingKeySize")]
		public static IEnumerable<GattVariable> EncodeBlePairingTable(BleAccessory[] blePairingTable, int blePairingKeySize)
		{
			// Each entry yields its key bytes and its name under the same index, so
			// DecodeBlePairingTable can match them by position; the iterator runs only when
			// enumerated.
			int index = 0;
			foreach (var ble in blePairingTable)
			{
				yield return new GattVariable("BTLEPairingKeys", ble.GetBytes(), index);
				yield return new GattVariable("BTLEPairedDeviceNames", ble.Name, index);
				++index;
			}
		}

		// This is the master table is different for each protocol
		// I2C and infrared - each proximitity accessory can set its own DfuId
		// BLE keeps all data in the BlePairingTable so the DfuId used to be set in both destinations.
		public bool ShouldReportAccessory(int index, Accessory newAccessory)
		{
			// The entry at the same index of the current master table, or of a clean table when
			// none is stored.
			var oldAccessory = (
				Blackboard.Properties["PairingTable"].Value as Accessory[] ??
				                CreateCleanPairingTable().ToArray())[index];

            // Only logs; the decision below uses both objects either way.
            if (!ReferenceEquals(newAccessory, oldAccessory))
            {
                Logger.Trace("Should never happen.");
                Logger.Trace("The old master accessory> " + oldAccessory);
                Logger.Trace("The new temp accessory> " + newAccessory);
            }

            // Requires a known type on the new entry, a FromRam action on the new entry, and an
            // enabled old master slot.
            bool returnVal = newAccessory.AccessoryType != AccessoryType.Unknown &&
                                  oldAccessory.IsEnabled &&
                                  (newAccessory.PairingAction == AccessoryPairingAction.FromRam);

            // currentProtocol comes from the last channel call. Over BLE the old action may be
            // FromRam or Pair; otherwise it must be Pair.
            if (currentProtocol == Protocols.Ble)
            {
                // Backward jump between BLE78 and BLE55 does not need to set the DfuID for each accessory
                returnVal = returnVal && (oldAccessory.PairingAction == AccessoryPairingAction.FromRam ||
                                          oldAccessory.PairingAction == AccessoryPairingAction.Pair);
            }
            else
            {
                returnVal = returnVal && (oldAccessory.PairingAction == AccessoryPairingAction.Pair);
            }

            if (returnVal)
            {
                Logger.Trace("The old master accessory> " + oldAccessory);
                Logger.Trace("The new temp accessory> " + newAccessory);
            }

            return returnVal;
        }

        // When moved to next generation up (Palpatine 6), there can be 1 RC, 1 BTB and 3 SASs
		internal static int NumberOfRcs = 1;
        internal static int NumberofBtbs = 1;
		internal static int NumberOfSass = 3;

        // Seven proximity slots in type order. Its length sets the symbol buffer sizes, the
        // 32-byte BLE notification size, GetLength and the validation length, and its slot types
        // are used when decoding GATT entries.
        internal static ProximityAccessory[] DefaultProximityTable = new ProximityAccessory[]
        {
            new ProximityAccessory(AccessoryType.RCA, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.FrontBTB, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.SideAccessory, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.SideAccessory, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.SideAccessory, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.Unknown, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.Unknown, new NetworkAddress(0))
        };

        // Five BLE slots; their count sets the BLE part of the twelve-entry table that
        // ValidatePairingTable requires.
        internal static BleAccessory[] DefaultBleTable = new BleAccessory[]
        {
            new BleAccessory("", 0L),
            new BleAccessory("", 0L),
            new BleAccessory("", 0L),
            new BleAccessory("", 0L),
            new BleAccessory("", 0L)
        };

	}
}
