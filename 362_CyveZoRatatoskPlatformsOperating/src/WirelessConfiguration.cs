/*
 * Maps wireless settings and accessory pairing tables between blackboard properties, firmware
 * variables and GATT variables. It also reads and writes the device's proximity pairing table over
 * either the HI protocol or BLE. Static encoders and decoders pack three protocol switches into
 * one bitmask variable, map wireless mode names to numbers, and split the pairing table into a
 * 7-entry proximity part and a 5-entry BLE part. Over BLE, a table read sends a request and blocks
 * until PairingTableReceived has assembled the reply from notifications. While discoverable,
 * PairingTableUpdateReceived keeps the cached proximityPairingTable current, so RAM reads skip the
 * request. The BLE part is not read from or written to device RAM and is taken from the
 * PairingTable property instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyveZo.Algorithm.Dooku1;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    // Every integer property below has equal MinValue and MaxValue, so its value is fixed. The
    // proximity length 7 and BLE length 5 match DefaultProximityTable and DefaultBleTable, the
    // counts 1, 1 and 3 match the NumberOf fields, and 7 + 5 = 12 is the length
    // ValidatePairingTable checks.
    [Property("Os.IsMirrorServiceEnabled", typeof(bool), FromConfiguration = true, DefaultValue = true, IsVisibleOn = "GlobalPropertiesProgram", IsShared = true)]
    [Property("Os.IsBleEnabled", typeof(bool), FromConfiguration = true, DefaultValue = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.IsE2EBLEModeEnabled", typeof(bool), FromConfiguration = true, DefaultValue = false, IsVisibleOn = "GlobalPropertiesProgram", Description = "E2E BLE mode should be enabled(value=true) only when it is a custom device")]
    [Property("Os.IsProximityEnabled", typeof(bool), FromConfiguration = true, DefaultValue = true, IsVisibleOn = "GlobalPropertiesProgram")]

    [Property("Os.PairingTableVersion", typeof(int), DefaultValue = PairingTableVersion, MinValue = PairingTableVersion, MaxValue = PairingTableVersion)]
    [Property("PairingTable", typeof(Accessory[]), MustNotBeNull = true, IsVisibleOn = "GlobalPropertiesProgram", IsNotForPreset = true, Description = "A pairing table for all accessories as updated by the end user/JALLERIX.")]
    [Property("BlePairingKeySize", typeof(int), DefaultValue = 28, MinValue = 28, MaxValue = 28)]
    [Property("IsParingAsymmetric", typeof(bool), DefaultValue = true)]
    [Property("Os.WirelessMode", typeof(string), AllowedValues = new[] { "Disabled", "FlightModeDisabled", "FlightModeNotButtonInitiated", "FlightModeButtonInitiated" }, DefaultValue = "Disabled", IsVisibleOn = "GlobalPropertiesProgram", FromConfiguration = true)]
    [Property("Os.PairingTableNumberOfRC", typeof(int), DefaultValue = 1, MinValue = 1, MaxValue = 1)]
    [Property("Os.PairingTableNumberOfBtb", typeof(int), DefaultValue = 1, MinValue = 1, MaxValue = 1)]
    [Property("Os.PairingTableNumberOfSas", typeof(int), DefaultValue = 3, MinValue = 3, MaxValue = 3, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.PairingTableLength", typeof(int), DefaultValue = 7, MinValue = 7, MaxValue = 7)]
    [Property("Os.BlePairingTableLength", typeof(int), DefaultValue = 5, MinValue = 5, MaxValue = 5)]
    [HasManualStateMaintenance]
    public class WirelessConfiguration : BlackboardComponent
    {
        // One flag shared by all channels and sides; GetDiscoverabilityStatus ignores its channel
        // argument. While true, BLE RAM reads use the cached proximityPairingTable instead of
        // sending a read request.
        private bool discoverabilityStatus;
        private const string OsWirelessModeFirmwareVariableName = "osWirelessMode";
        private const string OsProtocolsFirmwareVariableName = "osWlProtocols";
        private const string OsWirlessE2EModeFirmwareVariableName = "VX_MirrorModulation";

        // Also serves as the fixed value of the Os.PairingTableVersion property and is what
        // GetVersion returns.
        private const int PairingTableVersion = 4;
        // Last proximity table seen over BLE. Both notification handlers and
        // PutProximityAccessoriesIntoRam write it under proximityPairingLock; it is null until the
        // first BLE table arrives.
        private ProximityAccessory[] proximityPairingTable;
        private readonly object proximityPairingLock = new object();
        // Partial payload of a pairing-table update sequence; null between sequences.
        private byte[] bleNotificationResult;
        // Side of the channel last used for a BLE read or subscription; only used in log text.
        private Side currentSide;
        // Partial payload of a read-request reply; reset to null before each request and after
        // each complete table.
        private byte[] bleReadPairingTableResult;
        // Set by PairingTableReceived once a full table is decoded;
        // BleReadProximityPairingTableFromRam resets it and waits on it.
        private ManualResetEventSlim readRequestDone = new ManualResetEventSlim(false);

        private static void LogTrace(string message)
        {
            Logger.Trace("I " + message);
        }

        [PropertyDecoder("Os.IsMirrorServiceEnabled")]
        public static Boolean? IsMirrorServiceEnabledDecoder(System.Collections.ObjectModel.ReadOnlyCollection<FirmwareVariable> vars)
        {
            // The three protocol switches share one firmware variable as a bitmask. A missing
            // variable decodes as null rather than false.
            var mirrorVar = vars.FirstOrDefault(va => va.Name == OsProtocolsFirmwareVariableName);

            if (mirrorVar == null) return null;
            return ((short) mirrorVar.Value & _isMirrorServiceEnabledMask) != 0;
        }

        [PropertyDecoder("Os.IsProximityEnabled")]
        public static Boolean? IsProximityEnabledDecoder(System.Collections.ObjectModel.ReadOnlyCollection<FirmwareVariable> vars)
        {
            var proximityVar = vars.FirstOrDefault(va => va.Name == OsProtocolsFirmwareVariableName);

            if (proximityVar == null) return null;
            return ((short) proximityVar.Value & _isProximityEnabledMask) != 0;
        }

        [PropertyDecoder("Os.IsBleEnabled")]
        public static Boolean? IsBleEnabledDecoder(System.Collections.ObjectModel.ReadOnlyCollection<FirmwareVariable> vars)
        {
            var bleVar = vars.FirstOrDefault(va => va.Name == OsProtocolsFirmwareVariableName);

            if (bleVar == null) return null;
            return ((short) bleVar.Value & _isBleEnabledMask) != 0;
        }

        [PropertyEncoder("Os.IsBleEnabled", "Os.IsProximityEnabled", "Os.IsMirrorServiceEnabled")]
        public static FirmwareVariable IsMirrorServiceEnabledEncoder(bool isBleEnabled, bool isProximityEnabled, bool isMirrorServiceEnabled)
        {
            // All three flags must be encoded together because they share one variable; e.g. BLE
            // on, proximity off and mirror on gives 1 | 4 = 5.
            return new FirmwareVariable(OsProtocolsFirmwareVariableName, (short)((isMirrorServiceEnabled ? _isMirrorServiceEnabledMask : 0) | (isProximityEnabled ? _isProximityEnabledMask : 0) | (isBleEnabled ? _isBleEnabledMask : 0)));
        }

        [PropertyEncoder("Os.WirelessMode")]
        public static FirmwareVariable OsWirelessModeEncoder(string osWirelessMode)
        {
            // The dictionary indexer throws KeyNotFoundException for a name not in
            // WirelessModeConversion, so only the four listed names can be encoded.
            return new FirmwareVariable(OsWirelessModeFirmwareVariableName, WirelessModeConversion[osWirelessMode]);
        }

        [PropertyDecoder("Os.WirelessMode")]
        public static String OsWirelessModeDecoder(System.Collections.ObjectModel.ReadOnlyCollection<FirmwareVariable> vars)
        {
            var wlModeVar = vars.FirstOrDefault(va => va.Name == OsWirelessModeFirmwareVariableName);

            if (wlModeVar == null) return null;
            // A value with no matching entry yields the default pair, whose Key is null, so an
            // unknown firmware value decodes like a missing variable.
            return WirelessModeConversion.SingleOrDefault(s => s.Value == (Int16)wlModeVar.Value).Key;
        }

        [PropertyEncoder("Os.IsE2EBLEModeEnabled")]
        public static FirmwareVariable IsE2EBLEModeEnabledEncoder(bool isE2EBLEModeEnabled)
        {
            // Kept in its own firmware variable, independent of the osWlProtocols bitmask.
            return new FirmwareVariable(OsWirlessE2EModeFirmwareVariableName, isE2EBLEModeEnabled.ToBool());
        }

        [PropertyDecoder("Os.IsE2EBLEModeEnabled")]
        public static Boolean? IsE2EBLEModeEnabledDecoder(System.Collections.ObjectModel.ReadOnlyCollection<FirmwareVariable> vars)
        {
            var e2EBLE = vars.FirstOrDefault(va => va.Name == OsWirlessE2EModeFirmwareVariableName);

            if (e2EBLE == null) return null;
            return ((short)e2EBLE.Value).FromBool();
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("Ratatosk.Pairing.LowLevel");
        // Bit values within osWlProtocols: each decoder tests one bit and the encoder ORs them.
        private static readonly short _isMirrorServiceEnabledMask = (short)4;
        private static readonly short _isProximityEnabledMask = (short)2;
        private static readonly short _isBleEnabledMask = (short)1;

        // The values are distinct, so the decoder's SingleOrDefault finds at most one match. Their
        // numeric order differs from the order of the property's AllowedValues.
        private static readonly Dictionary<String, Int16> WirelessModeConversion = new Dictionary<String, Int16>
        {
            { "Disabled", 0 },
            { "FlightModeNotButtonInitiated", 1 },
            { "FlightModeDisabled", 2 },
            { "FlightModeButtonInitiated", 4 },
        };

        public Boolean GetDiscoverabilityStatus(Channel channel)
        {
            return discoverabilityStatus;
        }

        public void SetDiscoverabilityStatus(Channel channel, Boolean onOff)
        {    
            // Only BLE channels need the notification subscriptions; the discoverable event below
            // is sent for every protocol.
            if (channel.CurrentProtocol == Protocols.BTE)
            {
                if (onOff)
                {
                    // The table is read first, and only then is the update handler subscribed.
                    // Because of this order, the read reply is not also fed to
                    // PairingTableUpdateReceived. The read blocks for up to 5 s; if it throws
                    // ProductException, nothing below runs and the flag stays false.
                    if (!discoverabilityStatus)
                    {
                        currentSide = channel.Side;
                        // Drops any half-assembled update left over from an earlier discoverable
                        // period.
                        bleNotificationResult = null;
                        BleReadProximityPairingTableFromRam(channel);
                        channel.SubscribeNotification(BleFitCharacteristics.NotifyName, PairingTableUpdateReceived);
                    }
                    else
                    {
                        LogTrace(string.Format("!!!! {0}'s discoverabilityStatus has already been enabled", channel.Side));
                    }
                }
                else
                {
                    channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, PairingTableUpdateReceived);
                }
            }

            // Sends the SetDiscoverable event with 1 or 0, passing the LoadPresetTimeOut property
            // as an extra parameter. The flag changes only after this command returns.
            Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"]((object) channel, (Int16)EventsymbolId.SetDiscoverable, (Int16)(onOff ? 1 : 0), (Int16)Blackboard.Properties["LoadPresetTimeOut"].Value);
            discoverabilityStatus = onOff;
        }

        public void SetDiscoverabilityStatusOverride(Channel channel, short value)
        {
            // Only 2 is accepted, and it becomes an ordinary enable through
            // SetDiscoverabilityStatus.
            if (value != 2)
            {
                throw new NotSupportedException("SetDiscoverabilityStatusOverride(): only value of 2 (infinite discoverable) is supported");
            }
            SetDiscoverabilityStatus(channel, true);
        }

        public int GetVersion()
        {
            return PairingTableVersion;
        }

        public int GetLength()
        {
            // Always 7, the size of the default proximity table.
            return DefaultProximityTable.Length;
        }

        // Slot counts per accessory type in the proximity table; GetLimitsForPairingTable derives
        // the Other count from them.
        internal static int NumberOfRcs = 1;
        internal static int NumberofBtbs = 1;
        internal static int NumberOfSass = 3;

        public IEnumerable<Pair<AccessoryType, Int32>> GetLimitsForPairingTable()
        {
            yield return new Pair<AccessoryType, Int32>(AccessoryType.RemoteControl, NumberOfRcs);
            yield return new Pair<AccessoryType, Int32>(AccessoryType.BatteryCase, NumberofBtbs);
            yield return new Pair<AccessoryType, Int32>(AccessoryType.SAS, NumberOfSass);
            // The remaining slots go to Other: 7 - (1 + 1 + 3) = 2.
            yield return new Pair<AccessoryType, Int32>(AccessoryType.Other, DefaultProximityTable.Length - (NumberOfRcs + NumberofBtbs + NumberOfSass));
        }

        // Template for the proximity table, in which the slot index fixes the accessory type.
        // DecodeProximityPairingTable uses it to assign types by index, and its length drives
        // every buffer size below.
        internal static ProximityAccessory[] DefaultProximityTable = new[]
                                                            {
                                                                new ProximityAccessory(AccessoryType.RemoteControl, new NetworkAddress(0)),
                                                                new ProximityAccessory(AccessoryType.BatteryCase, new NetworkAddress(0)),
                                                                new ProximityAccessory(AccessoryType.SAS, new NetworkAddress(0)),
                                                                new ProximityAccessory(AccessoryType.SAS, new NetworkAddress(0)),
                                                                new ProximityAccessory(AccessoryType.SAS, new NetworkAddress(0)),
                                                                new ProximityAccessory(AccessoryType.Other, new NetworkAddress(0)),
                                                                new ProximityAccessory(AccessoryType.Other, new NetworkAddress(0)),
                                                            };

        // Template for the five BLE slots, all empty.
        internal static BleAccessory[] DefaultBleTable = new[]
                                                         {
												new BleAccessory("", 0),
												new BleAccessory("", 0),
												new BleAccessory("", 0),
												new BleAccessory("", 0), 
												new BleAccessory("", 0), 
		};

        public IEnumerable<Accessory> CreateCleanPairingTable()
        {
            // Clean table of 12 entries, seven proximity then five BLE, in the same order
            // ConsolidatePairingTable uses.
            return CreateCleanProximityTable().Cast<Accessory>().Concat(CreateCleanBleTable());
        }

        private static IEnumerable<ProximityAccessory> CreateCleanProximityTable()
        {
            // Builds new accessory objects, so callers can change entries without altering the
            // shared templates.
            return DefaultProximityTable.Select(acc => new ProximityAccessory(acc.AccessoryType, acc.NetworkAddress, acc.SuperType));
        }

        private static IEnumerable<BleAccessory> CreateCleanBleTable()
        {
            return DefaultBleTable.Select(acc => new BleAccessory(acc.Name, acc.BleAddress));
        }

        #region ReadProximityPairingTableFromRam

        private void BleReadProximityPairingTableFromRam(Channel channel)
        {
            currentSide = channel.Side;
            bleReadPairingTableResult = null;
            // Subscribes before sending the request so a reply arriving right after the write is
            // not missed. The finally block removes the subscription even on timeout or error.
            channel.SubscribeNotification(BleFitCharacteristics.NotifyName, PairingTableReceived);

            // Reset before the write; PairingTableReceived sets it when the table is complete.
            readRequestDone.Reset();
            try
            {
                // Four-byte read request. PairingTableReceived recognises the reply by its fourth
                // byte matching this first byte.
                var request = new byte[]
                                {
                                    0x34,     
                                    0x00,   
                                    0x00,                         
                                    0x00                      
                                };

                Logger.Trace("I {0} is sending proximity pairing table read request: {1}", channel.Side, request.ToHexString());
                channel.WriteGatt(BleFitCharacteristics.EventName, request);
                Logger.Trace("I {0} has sent the proximity pairing table read request.", channel.Side);
                // The wait gives up after 5000 ms. If the table has not arrived by then, a
                // ProductException is thrown.
                if (!readRequestDone.Wait(5000))
                {
                    throw new ProductException(String.Format("{0} did not receive the proximity pairing table in time.", channel.Side));
                }
                Logger.Trace("I {0} has receieved the proximity pairing table.", channel.Side);
            }
            finally
            {
                channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, PairingTableReceived);
            }
        }

        // Notification handler that assembles a read reply, which may span several notifications,
        // into proximityPairingTable.
        private void PairingTableReceived(object sender, BleNotificationEventArgs args)
        {
            var notifyBuffer = (args.Value).ToArray();
            // Seven accessory words of 4 bytes plus one extra 4-byte word gives 32 bytes, the
            // amount unpacked into tableVals below.
            var expectedFulLength = DefaultProximityTable.Length*4 + 4; //sync, packet type, rest of the packet array lenght
            LogTrace(String.Format("PairingTableReceived({0}): {1}, expected full size is: {2:X}", currentSide, notifyBuffer.ToHexString(), expectedFulLength));

            // Once a first packet has been accepted, every later notification is appended without
            // any header check, and the total is cut at 32 bytes.
            if (bleReadPairingTableResult != null)
            {
                LogTrace(String.Format("Getting the rest of data for the pairing table({0}) read", currentSide));

                bleReadPairingTableResult = bleReadPairingTableResult.Concat(notifyBuffer).Take(expectedFulLength).ToArray();
            }
            else if ((BitConverter.ToUInt16(notifyBuffer, 0) - 2) == expectedFulLength && notifyBuffer[2] == 0x13 && notifyBuffer[3] == 0x34)
            {
                LogTrace(String.Format("Getting the first data packet for the pairing table ({0})", currentSide));

                bleReadPairingTableResult = notifyBuffer.Skip(4).ToArray();
            }
            else
            {
                // Notifications arriving before a valid first packet are dropped.
                LogTrace(String.Format("Ignore the garbage data for {0}", currentSide));
            }

            // Example: a 20-byte first packet keeps 16 payload bytes, and a second 20-byte packet
            // brings the buffer to 36, cut to 32, which completes the table. A first packet of 36
            // bytes or more completes it at once.
            if (bleReadPairingTableResult != null && bleReadPairingTableResult.Length >= expectedFulLength)
            {
                LogTrace(String.Format("Got full data for the pairing table({0}): {1} ", currentSide, bleReadPairingTableResult.ToHexString()));

                lock (proximityPairingLock)
                {
                    var pairingTa = bleReadPairingTableResult.Take(expectedFulLength).ToArray();
                    // 7 + 1 ints = 32 bytes, exactly expectedFulLength, so BlockCopy reads the
                    // whole payload.
                    var tableVals = new int[DefaultProximityTable.Length + 1];                  
                    Buffer.BlockCopy(pairingTa, 0, tableVals, 0, tableVals.Length * 4);                    
                    proximityPairingTable = AccessoryFormatter.UnpackAccessoriesFromSymbol(tableVals).ToArray();
                }

                // Cleared so the next notification is again checked as a first packet.
                bleReadPairingTableResult = null;

                Logger.Trace("I Notifiy the requester that the read is done");
                // Releases the Wait in BleReadProximityPairingTableFromRam.
                readRequestDone.Set();          
            }
        }


        // Notification handler active while discoverable. It assembles table updates sent by the
        // device into proximityPairingTable.
        private void PairingTableUpdateReceived(object sender, BleNotificationEventArgs args)
        {
            var notifyBuffer = (args.Value).ToArray();
            var syncLength = 2; //size of the messge type and packet length
            var headerSize = syncLength + 2; //size of the message type, packet size and packet type
            var type = 4; // setpairingtable
            // Same 32-byte payload as a read reply: 7 * 4 + 4.
            var expectedFinalPacketSize = DefaultProximityTable.Length * 4 + type; //type + packet type + rest of the packet
            //NetworkAddress contribute 4 bytes in Bt

            LogTrace(String.Format("PairingTableUpdateReceived({0}): {1}, expected full size is: {2:X}", currentSide, notifyBuffer.ToHexString(), expectedFinalPacketSize));

           // Continuation packets are appended while the buffer is still short, without any header
           // check, and cut at 32 bytes.
           if (bleNotificationResult != null && bleNotificationResult.Length < expectedFinalPacketSize)
           {
               LogTrace(String.Format("Getting the rest of data for the pairing table ({0})", currentSide));
               bleNotificationResult = bleNotificationResult.Concat(notifyBuffer).Take(expectedFinalPacketSize).ToArray();
           }
           else if (((notifyBuffer[0] - syncLength) == expectedFinalPacketSize) && notifyBuffer[2] == 0x12)
           {
               LogTrace(String.Format("Getting the first data packet for the pairing table ({0})", currentSide));

               bleNotificationResult = notifyBuffer.Skip(headerSize).ToArray();
           }          

            // A complete update replaces the cached table; unlike a read reply, it signals no
            // waiter.
            if (bleNotificationResult != null && bleNotificationResult.Length >= expectedFinalPacketSize)
            {
                LogTrace(String.Format("Got full data for the pairing table({0}): ", currentSide, bleNotificationResult.ToHexString()));

                lock (proximityPairingLock)
                {
                    var packageTest = bleNotificationResult.Take(expectedFinalPacketSize).ToArray();
                    var tableVals = new int[DefaultProximityTable.Length + 1];
                    Buffer.BlockCopy(packageTest, 0, tableVals, 0, tableVals.Length * 4);
                    proximityPairingTable = AccessoryFormatter.UnpackAccessoriesFromSymbol(tableVals).ToArray();
                }
                
                bleNotificationResult = null;
            }
        }
        #endregion
        #region Accessory table managment in RAM

        #region Importing

        private IEnumerable<ProximityAccessory> GetProximityAccessoriesFromRam(Channel channel)
        {
            // Over HI the table is read directly from the osWicoNetworkTable firmware variable.
            // Over BLE it comes from a read request or from the cache.
            if (channel.CurrentProtocol == Protocols.HI)
            {
                var numEntries = DefaultProximityTable.Length + 1;
                var values = new int[numEntries];

                var sym = Blackboard.Firmware.Variables["osWicoNetworkTable"];
                sym.Read(channel);
                // Only the first 8 ints (32 bytes) of the variable are used: seven accessory words
                // plus one extra word, as in the BLE reply.
                Buffer.BlockCopy((Array)sym.Value, 0, values, 0, numEntries * 4);
                LogTrace(String.Format("Get pairing table from RAM ({0}): {1}", channel.Side, ExArray.GetValueInBytes(values, 0, 4).ToHexString()));
                return AccessoryFormatter.UnpackAccessoriesFromSymbol(values).ToArray();
            }

            // While discoverable, update notifications keep proximityPairingTable current, so no
            // request is sent. Otherwise a blocking read refreshes it, throwing ProductException
            // after 5 s without a reply.
            if (!discoverabilityStatus)
            {
                BleReadProximityPairingTableFromRam(channel);
            }
            // May be null over BLE if no table has been received yet; GetAccessoriesFromRam then
            // substitutes a clean table.
            return proximityPairingTable;
        }

        public IEnumerable<Accessory> GetAccessoriesFromRam(Channel channel)
        {
            var proximitytable = GetProximityAccessoriesFromRam(channel);
            // BLE entries come from the stored PairingTable property, or from a clean five-entry
            // table if the property holds no Accessory array.
            var tmpBlePairingtable = Blackboard.Properties["PairingTable"].Value as Accessory[];
            var blePairingtable = (tmpBlePairingtable != null) ? tmpBlePairingtable.OfType<BleAccessory>() : CreateCleanBleTable();

            // The result lists proximity entries and then BLE entries, matching the PairingTable
            // layout.
            return (proximitytable ?? CreateCleanProximityTable()).Cast<Accessory>().Concat(blePairingtable);
        }
        #endregion

        #region Exporting

        public void PutProximityAccessoriesIntoRam(Channel channel, IEnumerable<Accessory> accessories)
        {
            // Sorted and limited to the proximity layout, then each symbol int is turned into its
            // bytes for writing.
            var proximityAccessories = AccessoryFormatter.SortAndLimitProximity(accessories).ToArray();
            var values = AccessoryFormatter.FormatAsSymbol(proximityAccessories).SelectMany(a => BitConverter.GetBytes(a)).ToArray();

            Logger.Trace("Writting pairing table into HI({0}) ram: {1}", channel.Side, values.ToHexString());
            // Over HI the bytes overwrite the start of the variable's value array before Write
            // sends it.
            if (channel.CurrentProtocol == Protocols.HI)
            {
                var variable = Blackboard.Firmware.Variables["osWicoNetworkTable"];
                Buffer.BlockCopy(values, 0, (Array)variable.Value, 0, values.Length);
                variable.Write(channel);
            }
            else
            {
                // Over BLE the bytes go out through WriteGattLargeBuffer. The cache is then
                // replaced with the written entries, so reads served from it while discoverable
                // return them.
                channel.WriteGattLargeBuffer(7, values);
                lock(proximityPairingLock)
                {
                    proximityPairingTable = proximityAccessories;
                }
            }
        }


        public IEnumerable<Accessory> PutAccessoriesIntoRam(Channel channel, IEnumerable<Accessory> accessories)
        {
            // Materialises the input once, so it is not enumerated twice.
            var accessoriesArray = accessories as Accessory[] ?? accessories.ToArray();
            // PutProximityAccessoriesIntoRam applies SortAndLimitProximity again to this already
            // sorted list.
            var proximityAccessories = AccessoryFormatter.SortAndLimitProximity(accessoriesArray);
            //Writing BLE table to RAM is not supported for now
            PutProximityAccessoriesIntoRam(channel, proximityAccessories);
            // Returns the caller's original sequence, not the sorted proximity entries that were
            // written.
            return accessories;
        }

        // Adapter applied to values of the PairingTable property. Proximity entries are sorted and
        // limited, BLE entries are reordered against the stored table, and ToArray materialises
        // the lazy reordering result.
        [Adapter("PairingTable")]
        public IEnumerable<Accessory> PairingTableAdapter(IEnumerable<Accessory> accessories)
        {
            var accessoriesArray = accessories as Accessory[] ?? accessories.ToArray();
            var blePairingtable = ReorderBleAccessories(AccessoryFormatter.SortAndLimitBle(accessoriesArray));
            return AccessoryFormatter.SortAndLimitProximity(accessoriesArray).Cast<Accessory>().Concat(blePairingtable).ToArray();            
        }

        private IEnumerable<BleAccessory> ReorderBleAccessories(IEnumerable<BleAccessory> accessories)
        {
            var accessoryArray = accessories as BleAccessory[] ?? accessories.ToArray();
            var oldPairingTable = Blackboard.Properties["PairingTable"].Value as Accessory[];
            // Without a stored table, the incoming entries are reordered themselves. Otherwise the
            // stored table's entries are reordered and returned, and the incoming list only
            // decides which of them get unpaired.
            var oldBleTable = (oldPairingTable == null)? accessoryArray : oldPairingTable.OfType<BleAccessory>().ToArray();            
            var index = 0;
            // Works position by position: an unpaired incoming entry unpairs the stored entry at
            // the same index, changing the object held by the current PairingTable value. The
            // stored BLE table must be at least as long as the incoming one.
            foreach (var btbAce in accessoryArray)
            {
                if (!btbAce.IsPaired)
                {
                    oldBleTable[index].UnPair();
                }
                index++;
            }

            // Entries with any status except NotPaired come first, ordered by their encoded
            // pairing status, followed by the NotPaired ones. The last paired entry is then marked
            // Reserved.
            var pairedElements = oldBleTable.Where(e => e.PairingStatus != BlePairingStatus.NotPaired).OrderBy(e => BleAccessory.EncodeBlePairingStatus(e.PairingStatus));
            var nonPairedElements = oldBleTable.Where(e => e.PairingStatus == BlePairingStatus.NotPaired);

            if (pairedElements.Count() != 0)
            {
                var lastElement = pairedElements.Last();
                if (lastElement.PairingStatus != BlePairingStatus.Reserved)
                {
                    lastElement.PairingStatus = BlePairingStatus.Reserved;
                }
            }
            return pairedElements.Concat(nonPairedElements);
        }

        public IEnumerable<Accessory> PutAccessoriesIntoNvram(Channel channel, IEnumerable<Accessory> accessories)
        {
            // The NVRAM copy is kept in the PairingTable property, so this delegates to
            // PutAccessoriesIntoLayoutItem.
            return PutAccessoriesIntoLayoutItem(accessories);
        }

        public IEnumerable<Accessory> PutAccessoriesIntoLayoutItem(IEnumerable<Accessory> accessories)
        {
            var tempAccessories = accessories as Accessory[] ?? accessories.ToArray();
            // Proximity entries come first, then BLE entries, each sorted and limited to its own
            // layout.
            var combinedAccessories = AccessoryFormatter.SortAndLimitProximity(tempAccessories).Cast<Accessory>().Concat(AccessoryFormatter.SortAndLimitBle(tempAccessories)).ToArray();
            
            Blackboard.Properties["PairingTable"].Value = combinedAccessories;
            return combinedAccessories;
        }

        #endregion

        #endregion

        #region export nvram

        public IEnumerable<Accessory> GetAccessoriesFromNvram(Channel channel)
        {
            // Returns null when the property does not hold an Accessory array.
            return Blackboard.Properties["PairingTable"].Value as Accessory[];
        }


        #endregion

        #region Import Fitting block

        public IEnumerable<Accessory> GetAccessoriesFromFittingBlock()
        {
            // Returns null when the GATT database item, the fitting block or a
            // GattVariableSynchronizer is missing. The fitting block is copied into the GATT
            // database before the synchronizer is looked up, so the copy happens even when null is
            // returned.
            var gattDB = Blackboard.StorageLayout.LayoutItems["GattDatabase"] as GattDatabaseWithNoBackupItem;
            var fittingBlock = Blackboard.StorageLayout.FittingBlock;

            if (gattDB == null || fittingBlock == null)
                return null;

            fittingBlock.CopyDataInto(gattDB);

            var synchronizer = Blackboard.Synchronizers.Values.OfType<GattVariableSynchronizer>().FirstOrDefault();
            if (synchronizer == null)
                return null;

            // Decodes the GATT database just filled from the fitting block and assembles named
            // variables. Both tables are then decoded from those variables as in
            // DecodePairingTable.
            synchronizer.DecodeGattDB();
            var gattDbVariables = synchronizer.CreateAssembledItems();
            var proximityPairingTable = DecodeProximityPairingTable(gattDbVariables);
            var blePairingTable = DecodeBlePairingTable(gattDbVariables);

            Accessory[] PairingTable;
            ConsolidatePairingTable(proximityPairingTable, blePairingTable, out PairingTable);

            return PairingTable;
        }

        #endregion

        public static void ConsolidatePairingTable(ProximityAccessory[] proximityPairingTable, BleAccessory[] blePairingTable, out Accessory[] PairingTable)
        {
            // A null part is replaced by a fresh clean table, and the result is the proximity
            // entries followed by the BLE entries.
            var proximityPairingTableToUse = proximityPairingTable ?? CreateCleanProximityTable().ToArray();
            var blePairingTableToUse = blePairingTable ?? CreateCleanBleTable().ToArray();
            PairingTable = proximityPairingTableToUse.Cast<Accessory>().Concat(blePairingTableToUse).ToArray();
        }
        #region pairingtable

        [PropertyValidator("PairingTable")]
        public static void ValidatePairingTable(Accessory[] table)
        {
            // A length other than 7 + 5 = 12 is only logged: the table is not rejected, and null
            // passes.
            if (table != null && table.Length != 12)
                LogTrace("invalid length: " + table.Length);
        }

        [PropertyEncoder("PairingTable", "Os.IsSasPresetEnabled", "BlePairingKeySize")]
        public static IEnumerable<GattVariable> EncodePairingTable(Accessory[] pairingTable, bool os_IsSasPresetEnabled, int blePairingKeySize)
        {
            // Splits the table by entry type. The order within each type is kept and becomes the
            // GATT index.
            return EncodeProximityPairingTable(pairingTable.OfType<ProximityAccessory>().ToArray(), os_IsSasPresetEnabled).Concat(EncodeBlePairingTable(pairingTable.OfType<BleAccessory>().ToArray(), blePairingKeySize));
        }

        [PropertyDecoder("PairingTable")]
        public static Accessory[] DecodePairingTable(System.Collections.ObjectModel.ReadOnlyCollection<GattVariable> stream)
        {
            var proximityPairingTable = DecodeProximityPairingTable(stream);
            var blePairingTable = DecodeBlePairingTable(stream);
            
            Accessory[] PairingTable;

            ConsolidatePairingTable(proximityPairingTable, blePairingTable, out PairingTable);

            return PairingTable;
        }
        #endregion
        #region proximitypairingtable

        public static ProximityAccessory[] DecodeProximityPairingTable(System.Collections.ObjectModel.ReadOnlyCollection<GattVariable> stream)
        {
            // Entries are ordered by GATT index. Indexes 0 to 6 take their accessory type from
            // DefaultProximityTable, and any other index gets Other.
            var accessoryList = stream.Where(vv => vv.Name == "ProximityPairingTable").OrderBy(vv => vv.Index).
                                            Select(gv => AccessoryFormatter.GetProximityAccessoryFromGattBytes(gv.Value as byte[], gv.Index >= 0 && gv.Index < DefaultProximityTable.Length ? DefaultProximityTable[gv.Index].AccessoryType : AccessoryType.Other)).ToList();
            //add missing elements
            var accessoriesLeft = DefaultProximityTable.Length - accessoryList.Count;
            // Pads up to 7 entries with Other entries holding a cleared address; e.g. 5 stored
            // variables give 2 padded entries. Enumerable.Repeat yields the same instance for
            // every padded slot, and more than 7 stored entries are all kept.
            return accessoriesLeft <= 0 ? accessoryList.ToArray() : accessoryList.Concat(Enumerable.Repeat(new ProximityAccessory(AccessoryType.Other, new NetworkAddress(NetworkAddress.ClearedAddress)), accessoriesLeft)).ToArray();
        }

        public static IEnumerable<GattVariable> EncodeProximityPairingTable(ProximityAccessory[] proximityPairingTable, bool os_IsSasPresetEnabled)
        {
            // At most 7 entries are encoded, and an entry's position in the array is its GATT
            // index.
            return proximityPairingTable.Take(DefaultProximityTable.Length).Select((accessory, index) => new GattVariable("ProximityPairingTable", AccessoryFormatter.ConvertProximityAccessoryToGattBytes(accessory, os_IsSasPresetEnabled), index));
        }
        #endregion

        #region blepairingtable

        public static BleAccessory[] DecodeBlePairingTable(System.Collections.ObjectModel.ReadOnlyCollection<GattVariable> stream)
        {
            // Keys and names are matched by position, so their counts must agree or a
            // ProductException is thrown.
            var pairingInfo = stream.Where(vv => vv.Name == "BTLEPairingKeys").OrderBy(vv => vv.Index).Select(gv => gv.Value as byte[]).ToArray();
            var names = GattVariableHelper.DecodeStringArray("BTLEPairedDeviceNames", stream);

            if (pairingInfo.Length != names.Length)
            {
                throw new ProductException(String.Format("Size mismatches between {0} and {1}.", "BTLEPairingKeys", "BTLEPairedDeviceNames"));
            }

            var accessoryList = Enumerable.Range(0, pairingInfo.Length).Select(index => new BleAccessory(names[index], pairingInfo[index]));

            var accessories = accessoryList as BleAccessory[] ?? accessoryList.ToArray();
            // The steps below leave the last Reserved entry as the only Reserved one and may move
            // it to the last position in use.
            var lastBondedAccessoryIndex = Array.FindLastIndex(accessories, entry => entry.PairingStatus == BlePairingStatus.Reserved);
            var lastExistingAccessoryIndex = Array.FindLastIndex(accessories, entry => entry.PairingStatus != BlePairingStatus.NotPaired);

            //in this case the rule is not saturated since the last reserved accesory is not the last one existing
            if (lastExistingAccessoryIndex != -1)
            {
                // If no entry is Reserved, the last entry in use becomes Reserved.
                if (lastBondedAccessoryIndex == -1)
                {
                    accessories[lastExistingAccessoryIndex].PairingStatus = BlePairingStatus.Reserved;
                }
                else
                {
                    //setting all entries as Paired in memory
                    for (var index = 0; index < lastBondedAccessoryIndex; index++)
                    {
                        // Every Reserved entry before the last one becomes PairedInMemory.
                        if (accessories[index].PairingStatus == BlePairingStatus.Reserved)
                        {
                            accessories[index].PairingStatus = BlePairingStatus.PairedInMemory;
                        }
                    }

                    // Swaps the Reserved entry into the last position in use, unless that position
                    // is the final slot. Example with five slots [Reserved, PairedInMemory,
                    // Reserved, PairedInMemory, NotPaired]: slot 0 becomes PairedInMemory, then
                    // slots 2 and 3 swap, leaving the Reserved entry at slot 3.
                    if (lastBondedAccessoryIndex < lastExistingAccessoryIndex && lastExistingAccessoryIndex != (accessories.Length - 1))
                    {
                        var swapAccessory = accessories[lastExistingAccessoryIndex];
                        accessories[lastExistingAccessoryIndex] = accessories[lastBondedAccessoryIndex];
                        accessories[lastBondedAccessoryIndex] = swapAccessory;
                    }
                }
            }
            // When no entry is in use, the array is returned unchanged.
            return accessories;
        }

        public static IEnumerable<GattVariable> EncodeBlePairingTable(BleAccessory[] blePairingTable, int blePairingKeySize)
        {
            // Lazy iterator in which each entry yields a key variable and a name variable with the
            // same index. DecodeBlePairingTable matches them back by that position.
            var index = 0;
            foreach (var ble in blePairingTable)
            {
                yield return new GattVariable("BTLEPairingKeys", ble.GetBytes(), index);
                yield return new GattVariable("BTLEPairedDeviceNames", ble.Name, index);
                index++;
            }
        }
        #endregion
    }
}
