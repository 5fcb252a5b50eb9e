/*
 * Maps wireless settings between blackboard properties and HI firmware or GATT variables, and
 * manages the accessory pairing table, which is a fixed set of proximity slots followed by BLE
 * bondings. Static encoder/decoder pairs pack booleans and string choices into short codes and bit
 * masks; the table encoder writes only proximity slots, and the decoder rebuilds the BLE part from
 * the BleBondingShadowTable property. At run time, BLE notifications arrive in fragments that are
 * reassembled in per-flow buffers: completed proximity tables replace a cached array under a lock,
 * and new bondings collect in BleBondingTempTable and BleBondingDictionary.
 * PersistBleBondingChangesToHi later sends deletions, additions and streaming updates to the HI
 * and rewrites the properties, after ReadBleBondingShadow has seeded them from the fitting block.
 * One ManualResetEventSlim serves both the proximity read and the persisting wait, so those two
 * waits must not run at the same time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using NLog;
using CyveZo.OperatingSystem.Dooku3.Controls.BleFitting;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.Algorithm.Dooku3;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    // Declares the blackboard properties this component owns. Os.PairingTableVersion is pinned to
    // PairingTableVersion (5) because its default, minimum and maximum are equal.
    // Os.PairingTableLength is pinned to 7, matching DefaultProximityTable, and the three
    // PairingTableNumberOf properties are pinned to 1, 1 and 3, matching the static slot counts.
    // Os.BlePairingTableLength allows 0 to 8 and caps how many BLE bondings discovery may collect.
    // The last three properties hold BLE bonding state between discovery and persisting.
    [Property("Os.IsMirrorServiceEnabled", typeof(bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram", IsShared = true)]
    [Property("Os.MirrorServiceTransportConfiguration", typeof(string), DefaultValue = "2.4 GHz", AllowedValues = new[] { "2.4 GHz", "MI", "2.4 GHz and MI" }, FromConfiguration = true, IsShared = true, IsVisibleOn = "GlobalPropertiesProgram", Description = "Selection of  transport layer for the mirror service based on HI capabilities")]
    [Property("Os.IsBleEnabled", typeof(bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.IsE2EBLEModeEnabled", typeof(bool), DefaultValue = false, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram", Description = "E2E BLE mode should be enabled(value=true) only when it is a custom device")]
    [Property("Os.IsProximityEnabled", typeof(bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.PairingTableVersion", typeof(int), DefaultValue = PairingTableVersion, MinValue = PairingTableVersion, MaxValue = PairingTableVersion)]
    [Property("PairingTable", typeof(Accessory[]), MustNotBeNull = true, IsVisibleOn = "GlobalPropertiesProgram", IsNotForPreset=true, Description = "A pairing table for all accessories as updated by the end user/JALLERIX.")]
    [Property("IsParingAsymmetric", typeof(bool), DefaultValue = true)]
    [Property("Os.IsMFIV2Enabled", typeof(bool), FromConfiguration = true, DefaultValue = true)]
    [Property("Os.IsMFIV2CallControlButtonEnabled", typeof(bool), FromConfiguration = true, DefaultValue = false, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.IsMFIV2OwnVoicePickupEnabled", typeof(bool), FromConfiguration = true, DefaultValue = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.PairingTableLength", typeof(Int32), DefaultValue = 7, MinValue = 7, MaxValue = 7, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.BlePairingTableLength", typeof(Int32), DefaultValue = 8, MinValue = 0, MaxValue = 8, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.IsTemporaryBondingSupported", typeof(Boolean), DefaultValue = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.WirelessMode", typeof(String), DefaultValue = "Disabled", AllowedValues = new[] { "Disabled", "FlightModeDisabled", "FlightModeNotButtonInitiated", "FlightModeButtonInitiated" }, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.PairingTableNumberOfRC", typeof(int), DefaultValue = 1, MinValue = 1, MaxValue = 1)]
    [Property("Os.PairingTableNumberOfBtb", typeof(int), DefaultValue = 1, MinValue = 1, MaxValue = 1)]
    [Property("Os.PairingTableNumberOfSas", typeof(int), DefaultValue = 3, MinValue = 3, MaxValue = 3, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("BleBondingShadowTable", typeof(BleBondingForFittingData[]), MustNotBeNull = true, Description = "A pairing table for accessories from the BleBondingShadow in the FittingBlock.")]
    [Property("BleBondingTempTable", typeof(Ble2Accessory[]), MustNotBeNull = true, Description = "A temporary BleBonding-table to keep new BleBondings until persisted in HI.")]
    [Property("BleBondingDictionary", typeof(Dictionary<byte[], byte[]>), MustNotBeNull = true, Description = "A dictionary to save Blob's from HI when adding BleBondings. Key is PublicAddress, value is the Blob")]
    [HasManualStateMaintenance]
    public class WirelessConfiguration : BlackboardComponent
    {
        private static readonly NLog.Logger Logger = LogManager.GetLogger("Ratatosk.Pairing.LowLevel");
        // Static flag, so it affects every instance. When set, each LogTrace message is also
        // written to the console.
        public static bool DisplayLogTrace = false;
        // The two sinks are independent: the console gets the message only when DisplayLogTrace is
        // set, and NLog gets it, with a "C " prefix, only when trace level is enabled for this
        // logger.
        private static void LogTrace(string message)
        {
            if (DisplayLogTrace)
            {
                Console.WriteLine(message);
            }
            if (Logger.IsTraceEnabled) Logger.Trace("C " + message);
        }

        // Firmware variable name shared by the Os.BlePairingTableLength encoder and decoder below.
        public const string OsBlePairingTableLengthFirmwareVariableName = "osBlePairingTableLength";
        #region Constants

        #region OS functions

        // Transport choices mapped to the codes written to osWmsTransportConfig. Bit 0, tested
        // with _mirrorServiceIs24GhzEnabledMask, is set for "2.4 GHz" (1) and "2.4 GHz and MI" (3)
        // but not for "MI" (2). Encoders index this dictionary directly, so an unlisted string
        // throws KeyNotFoundException.
        private static readonly Dictionary<string, Int16> MirrorServiceTransportConversion = new Dictionary<string, Int16>
        {
            { "2.4 GHz", 1 },
            { "MI", 2 },
            { "2.4 GHz and MI", 3 }
        };
        #endregion

        // Codes for Os.WirelessMode in osWirelessMode. The values are 0, 1, 2 and 4, so a read
        // code of 3, or any other unlisted code, decodes to null.
        private static readonly Dictionary<string, Int16> WirelessModeConversion = new Dictionary<string, Int16>
        {
            { "Disabled", 0 },
            { "FlightModeNotButtonInitiated", 1 },
            { "FlightModeDisabled", 2 },
            { "FlightModeButtonInitiated", 4 }
        };

        private const string OsWirelessModeFirmwareVariableName = "osWirelessMode";
        private const string OsProtocolsFirmwareVariableName = "osWlProtocols";

        private const string OsWmsTransportConfigFirmwareVariableName = "osWmsTransportConfig";
        private const string OsWlLeaVersion = "osWlLeaVersion";
        private const string OsWlCallCtrlBtnConfig = "osWlCallCtrlBtnConfig";
        private const string LeaMicrophoneInputAvailability = "LEAMicrophoneInputAvailability";
        // Assigned only by SetBleDiscoverabilityStatus. EndBleDiscoverabilityStatus uses it to
        // send the stop event and to unsubscribe from the same channel that was subscribed.
        private Channel _channel;

        private const string OsWirlessE2EModeFirmwareVariableName = "osWlMirrorModulation";

        // The first three masks are bits of osWlProtocols: 4 marks the mirror service on 2.4 GHz,
        // 2 marks proximity and 1 marks BLE. The last two apply to the transport code instead:
        // mask 1 tests for 2.4 GHz use, and 0 means every transport is off.
        static readonly Int16 _protocolsIsMirrorServiceEnabledMask = 4;
        static readonly Int16 _protocolsIsProximityEnabledMask = 2;
        static readonly Int16 _protocolsIsBleEnabledMask = 1;
        static readonly Int16 _mirrorServiceIs24GhzEnabledMask = 1;
        static readonly Int16 _mirrorServiceAllDisabled = 0;

        // Slot counts per accessory type in the proximity table. With seven slots they leave 7 -
        // (1 + 1 + 3) = 2 Unknown slots, which is what GetLimitsForPairingTable reports.
        internal static int NumberOfRcs = 1;
        internal static int NumberofBtbs = 1;
        internal static int NumberOfSass = 3;

        // Template for the seven proximity slots in order: one Rc, one Btb, three Sas and two
        // Unknown, each at address 0. Its length sets the expected packet size, the table length
        // and the padding count. Its per-index type is applied when GATT entries are decoded.
        internal static ProximityAccessory[] DefaultProximityTable = new[]
        {
            new ProximityAccessory(AccessoryType.Rc, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.Btb, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.Sas, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.Sas, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.Sas, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.Unknown, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.Unknown, new NetworkAddress(0)),
        };

        #endregion

        [PropertyDecoder("Os.BlePairingTableLength")]
        public static int BlePairingTableLengthDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // Returns 0, not null, when the variable is absent, so a missing value reads as a BLE
            // table length of zero.
            var bleTableLengthVariable = vars.FirstOrDefault(va => va.Name == OsBlePairingTableLengthFirmwareVariableName);
            if (bleTableLengthVariable != null) return (Int16)bleTableLengthVariable.Value;
            return 0;
        }

        [PropertyEncoder("Os.BlePairingTableLength")]
        public static FirmwareVariable BlePairingTableLengthEncoder(int blePairingTableLength)
        {
            // Narrows to Int16; the property's range of 0 to 8 fits.
            return new FirmwareVariable(OsBlePairingTableLengthFirmwareVariableName, (Int16)blePairingTableLength);
        }
        [PropertyDecoder("Os.IsMirrorServiceEnabled")]
        public static bool? IsMirrorServiceEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // Reads the transport variable, not osWlProtocols, and treats any non-zero code as
            // enabled. For example, code 2 (MI) gives true and code 0 gives false. An absent
            // variable yields false rather than null.
            var mirrorServiceEnabled = vars.FirstOrDefault(va => va.Name == OsWmsTransportConfigFirmwareVariableName);
            return (mirrorServiceEnabled != null) && ((Int16)mirrorServiceEnabled.Value != _mirrorServiceAllDisabled);
        }

        [PropertyDecoder("Os.IsProximityEnabled")]
        public static bool? IsProximityEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // Tests mask 2 of osWlProtocols. An absent variable gives null, so the property is
            // left undecoded.
            var osProtocols = vars.FirstOrDefault(va => va.Name == OsProtocolsFirmwareVariableName);
            if (osProtocols != null)
                return ((Int16)osProtocols.Value & _protocolsIsProximityEnabledMask) != 0;
            return null;
        }

        [PropertyDecoder("Os.IsBleEnabled")]
        public static bool? IsBleEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // Same pattern as the proximity decoder, using mask 1.
            var osProtocols = vars.FirstOrDefault(va => va.Name == OsProtocolsFirmwareVariableName);
            if (osProtocols != null)
                return ((Int16)osProtocols.Value & _protocolsIsBleEnabledMask) != 0;
            return null;
        }

        [PropertyEncoder("Os.IsBleEnabled", "Os.IsProximityEnabled", "Os.IsMirrorServiceEnabled", "Os.MirrorServiceTransportConfiguration")]
        public static FirmwareVariable IsMirrorServiceEnabledEncoder(bool isBleEnabled, bool isProximityEnabled,
                                                                     bool isMirrorServiceEnabled, string mirrorServiceTransportConfiguration)
        {
            // The mirror bit is set only when the service is enabled and the chosen transport
            // includes 2.4 GHz. Because of the short-circuit, the transport string is looked up
            // only when the service is enabled. Example: BLE on, proximity on and mirror on with
            // "2.4 GHz and MI" gives 3 & 1 = 1, so the result is 4 | 2 | 1 = 7. With "MI", 2 & 1 =
            // 0 and the result is 2 | 1 = 3.
            var transportConfigIs24Ghz = (isMirrorServiceEnabled) && ((MirrorServiceTransportConversion[mirrorServiceTransportConfiguration] & _mirrorServiceIs24GhzEnabledMask) != 0);
            return new FirmwareVariable(OsProtocolsFirmwareVariableName,
                                        (Int16)((transportConfigIs24Ghz ? _protocolsIsMirrorServiceEnabledMask : 0) |
                                        (isProximityEnabled ? _protocolsIsProximityEnabledMask : 0) |
                                        (isBleEnabled ? _protocolsIsBleEnabledMask : 0)));
        }

        [PropertyDecoder("Os.MirrorServiceTransportConfiguration")]
        public static string MirrorServiceTransportConfigurationDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var mirrorServiceEnabled = vars.FirstOrDefault(va => va.Name == OsWmsTransportConfigFirmwareVariableName);
            // Reverse lookup by code. When nothing matches, SingleOrDefault returns a default pair
            // whose Key is null. So code 0 (all disabled) or any unlisted code decodes to null, as
            // does an absent variable.
            var stringValue = mirrorServiceEnabled == null ? null
                                  : MirrorServiceTransportConversion.SingleOrDefault(s => s.Value == (Int16)mirrorServiceEnabled.Value).Key;

            return string.IsNullOrEmpty(stringValue) ? null : stringValue;
        }

        [PropertyEncoder("Os.IsMirrorServiceEnabled", "Os.MirrorServiceTransportConfiguration")]
        public static FirmwareVariable MirrorServiceTransportConfigurationEncoder(bool isMirrorServiceEnabled, string mirrorServiceTransportConfiguration)
        {
            // When disabled, 0 is written whatever the transport string is, and the string is not
            // looked up. When enabled with "MI", 2 is written.
            return new FirmwareVariable(OsWmsTransportConfigFirmwareVariableName, (isMirrorServiceEnabled ? MirrorServiceTransportConversion[mirrorServiceTransportConfiguration] : _mirrorServiceAllDisabled));
        }

        [PropertyEncoder("Os.WirelessMode")]
        public static FirmwareVariable OsWirelessModeEncoder(string osWirelessMode)
        {
            // An unlisted mode string throws KeyNotFoundException.
            return new FirmwareVariable(OsWirelessModeFirmwareVariableName, WirelessModeConversion[osWirelessMode]);
        }

        [PropertyDecoder("Os.WirelessMode")]
        public static string OsWirelessModeDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var osWirelessMode = vars.FirstOrDefault(va => va.Name == OsWirelessModeFirmwareVariableName);
            // An unlisted code, such as 3, yields the default pair's null key.
            return osWirelessMode == null ? null
                       : WirelessModeConversion.SingleOrDefault(s => s.Value == (Int16)osWirelessMode.Value).Key;
        }

        [PropertyEncoder("Os.IsMFIV2Enabled")]
        public static FirmwareVariable IsMfiV2EnabledEncoder(bool isMfiV2Enabled)
        {
            // Writes 2 when enabled and 1 otherwise into osWlLeaVersion.
            return new FirmwareVariable(OsWlLeaVersion, (short)(isMfiV2Enabled ? 2 : 1));
        }

        [PropertyDecoder("Os.IsMFIV2Enabled")]
        public static bool? IsMfiV2EnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var osWlLeaVersion = FirmwareLookUp.LookUp(vars, OsWlLeaVersion);
            // True only when the stored value equals Int16 2, so 1 gives false. An absent variable
            // gives null through the null-conditional.
            return osWlLeaVersion?.Value.Equals((Int16)2);
        }

        [PropertyEncoder("Os.IsMFIV2CallControlButtonEnabled")]
        public static FirmwareVariable IsMfiV2CallControlButtonEnabledEncoder(bool isMfiV2CallControlButtonEnabled)
        {
            // Writes 1 when enabled and 0 otherwise.
            return new FirmwareVariable(OsWlCallCtrlBtnConfig, (short)(isMfiV2CallControlButtonEnabled ? 1 : 0));
        }

        [PropertyDecoder("Os.IsMFIV2CallControlButtonEnabled")]
        public static bool? IsMfiV2CallControlButtonEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var osWlCallCtrlBtnConfig = FirmwareLookUp.LookUp(vars, OsWlCallCtrlBtnConfig);
            // True only for Int16 1. Absent gives null.
            return osWlCallCtrlBtnConfig?.Value.Equals((Int16)1);
        }

        [PropertyEncoder("Os.IsMFIV2OwnVoicePickupEnabled")]
        public static GattVariable IsMfiV2OwnVoicePickupEnabledEncoder(bool isMfiV2OwnVoicePickupEnabled)
        {
            // Unlike the settings above, this one goes through a GATT variable holding an int.
            return new GattVariable(LeaMicrophoneInputAvailability, (int)(isMfiV2OwnVoicePickupEnabled ? 1 : 0));
        }

        [PropertyDecoder("Os.IsMFIV2OwnVoicePickupEnabled")]
        public static bool? IsMfiV2OwnVoicePickupEnabledDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            // DecodeNumber yields a nullable int: 1 gives true, any other number gives false, and
            // absent gives null.
            var osWlCallCtrlBtnConfig = GattVariableHelper.DecodeNumber<int>(LeaMicrophoneInputAvailability, stream);
            if (osWlCallCtrlBtnConfig != null)
            {
                return(osWlCallCtrlBtnConfig == 1);
            }
            return null;
        }

        [PropertyEncoder("Os.IsE2EBLEModeEnabled")]
        public static FirmwareVariable IsE2EBLEModeEnabledEncoder(bool isE2EBLEModeEnabled)
        {
            // The flag is stored through the ToBool extension. The decoder below reads the value
            // back as short and maps it with FromBool.
            return new FirmwareVariable(OsWirlessE2EModeFirmwareVariableName, isE2EBLEModeEnabled.ToBool());
        }

        [PropertyDecoder("Os.IsE2EBLEModeEnabled")]
        public static bool? IsE2EBLEModeEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var osWirlessE2EMode = vars.FirstOrDefault(va => va.Name == OsWirlessE2EModeFirmwareVariableName);
            // An absent variable gives null through the null-conditional.
            return osWirlessE2EMode?.Value.Cast<short>().FromBool();
        }

        // Returned by GetVersion and used as the fixed bounds of Os.PairingTableVersion.
        private const int PairingTableVersion = 5;

        // Guards proximityPairingTable, which is replaced both by notification handlers and by
        // PutProximityAccessoriesIntoRam.
        private readonly object proximityPairingLock = new object();
        // Serialises BleBondingUpdateReceived calls made from the add-bonding notification
        // handler.
        private readonly object addBleBondingLock = new object();
        // A single flag for the component, not one per side. GetDiscoverabilityStatus returns it
        // for any channel.
        private bool discoverabilityStatus;
        // True between SetBleDiscoverabilityStatus and EndBleDiscoverabilityStatus; it blocks a
        // second start.
        private bool bleDiscoverabilityStatus;
        // Set when BLE discovery starts and cleared when it ends. BleBondingUpdateReceived throws
        // if the pairer callback is null.
        private EventHandler<Accessory[]> bleEventHandler;
        private EventHandler<bool> stopPairingEventHandler;

        // Byte count expected for the add-bonding message being assembled, taken from that
        // message's first packet.
        private int BleBondingUpdateTotalSize;

        // Proximity table last read, notified or written over BLE. It is null until one of those
        // has happened.
        private ProximityAccessory[] proximityPairingTable;

        // Reassembly buffer for unsolicited proximity table updates. It is null when no message is
        // in progress.
        private byte[] bleNotificationResult;
        // The two side fields are used only to tag log messages.
        private Side currentSide;
        private Side bleCurrentSide;

        // Reassembly buffers for add-bonding and persisting notifications. Each is null when no
        // message is in progress.
        private byte[] bleAddBondingNotificationResult;
        private byte[] blePersistBondingNotificationResult;

        // Reset and waited on by BleReadProximityPairingTableFromRam and by the BLE persisting
        // step. It is set by PairingTableReceived or PersistingUpdateReceived. If both waits were
        // active at once, either handler could release the other's wait.
        private ManualResetEventSlim readRequestDone = new ManualResetEventSlim(false);
        private byte[] bleReadPairingTableResult;

        // Reset to false before persisting. PersistingUpdateReceived treats it like an empty
        // buffer when filtering packets.
        private bool persistingFinished;
        #region New bond/add pairing
        /// <summary>
        /// Returns the current discoverability state
        /// </summary>
        /// <param name="channel">Channel</param>
        /// <returns>Bool</returns>
        public bool GetDiscoverabilityStatus(Channel channel)
        {
            // The channel argument is ignored and the single shared flag is returned.
            return discoverabilityStatus;
        }

        /// <summary>
        /// Enables/disables pairing/discoverability mode
        /// </summary>
        /// <param name="channel">Channel</param> 
        /// <param name="onOff">Activate or deactivate pairing mode</param>
        public void SetDiscoverabilityStatus(Channel channel, bool onOff)
        {
            // Notification handling applies only over BLE. Other protocols just receive the event
            // sent below.
            if (channel.CurrentProtocol == Protocols.Ble)
            {
                if (onOff)
                {
                    // When the mode is already on, the re-read and a duplicate subscription are
                    // skipped, but the event is still sent again.
                    if (discoverabilityStatus == false)
                    {
                        LogTrace($"{channel.Side}'s side subscribing (onOff={onOff})");
                        currentSide = channel.Side;
                        bleNotificationResult = null;
                        // Reads the current table synchronously first. On timeout it throws before
                        // the subscription and before discoverabilityStatus is set, so the mode
                        // stays off.
                        BleReadProximityPairingTableFromRam(channel);
                        // From here on, PairingTableUpdateReceived refreshes proximityPairingTable
                        // whenever the HI reports changes.
                        channel.SubscribeNotification(BleFitCharacteristics.NotifyName, PairingTableUpdateReceived);
                    }
                    else
                    {
                        LogTrace($"!!!! {channel.Side}'s discoverabilityStatus has already been enabled");
                    }
                }
                else
                {
                    LogTrace($"{channel.Side}'s side unsubscribing (onOff={onOff})");
                    // Turning off always unsubscribes, even when the mode was never turned on.
                    channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, PairingTableUpdateReceived);
                }
            }

            LogTrace($"{channel.Side}'s side calling FitProximityPairing (onOff={onOff})");
            // Sends the proximity pairing event with 1 (on) or 0 (off) plus
            // AccessoryPairingTimeOut. The flag is updated only after this call returns, so an
            // exception leaves the previous state.
            Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"].Invoke(channel, (short)OsEventHandler.Events.FitEventProximityPairing, (short)(onOff ? 1 : 0), Blackboard.Properties["AccessoryPairingTimeOut"].Value.Cast<short>());
            discoverabilityStatus = onOff;
        }

        public void SetDiscoverabilityStatusOverride(Channel channel, short value)
        {
            // Only the value 2 is accepted, and it simply turns discoverability on. Any other
            // value throws NotSupportedException before anything is sent.
            if (value != 2)
            {
                throw new NotSupportedException("SetDiscoverabilityStatusOverride(): only value of 2 (infinite discoverable) is supported");
            }
            SetDiscoverabilityStatus(channel, true);
        }

        private void PairingTableUpdateReceived(object sender, BleNotificationEventArgs args)
        {
            var response = args.Value.ToArray();
            // Packet layout: byte 0 is a length, byte 2 is a response code, and data starts at
            // byte 4. The expected total is 7 * 4 + 4 = 32 bytes, which is eight 4-byte ints: the
            // seven slots plus one more that AccessoryFormatter unpacks.
            const int responseCodeIndex = 2;
            const int dataIndex = responseCodeIndex + 2;
            const int headerLength = 4;
            var expectedBleProximityLength = DefaultProximityTable.Length * 4 + headerLength;

            LogTrace(string.Format("PairingTableUpdateReceived, side={0}: {1}", currentSide,
                                   response.ToHexString()));
            LogTrace(string.Format("  expected full size is: {0}, DefaultProximityTable.Length={1}", expectedBleProximityLength, DefaultProximityTable.Length));

            // Continuation: while a message is partly assembled, each packet is appended whole and
            // the result trimmed to 32 bytes, so any trailing bytes are dropped.
            if (bleNotificationResult != null && bleNotificationResult.Length < expectedBleProximityLength)
            {
                LogTrace(string.Format("Getting the rest of data for the pairing table ({0})", currentSide));
                bleNotificationResult = bleNotificationResult.Concat(response).Take(expectedBleProximityLength).ToArray();
            }
            else if (response[0] - responseCodeIndex == expectedBleProximityLength && response[responseCodeIndex] == 18)
            {
                // A first packet must have byte 0 minus 2 equal to 32, so byte 0 is 34, and must
                // carry code 18 in byte 2. Any other packet arriving with nothing buffered is
                // ignored. The 4-byte header is skipped.
                LogTrace(string.Format("Getting the first data packet for the pairing table ({0})", currentSide));

                bleNotificationResult = response.Skip(dataIndex).ToArray();
            }

            // Example: a 20-byte first packet buffers 16 bytes. The next 20-byte packet brings the
            // buffer to 36 bytes, which is trimmed to 32 and completes the table.
            if (bleNotificationResult != null && bleNotificationResult.Length >= expectedBleProximityLength)
            {
                LogTrace(string.Format("Got full data for the pairing table ({0}): {1}", currentSide,
                                       bleNotificationResult.ToHexString()));

                lock (proximityPairingLock)
                {
                    var resultBytes = bleNotificationResult.Take(expectedBleProximityLength).ToArray();
                    var destinationArray = new int[DefaultProximityTable.Length + 1];
                    // Copies 8 * 4 = 32 bytes into eight ints in machine byte order.
                    Buffer.BlockCopy(resultBytes, 0, destinationArray, 0, destinationArray.Length * 4);
                    proximityPairingTable = AccessoryFormatter.UnpackAccessoriesFromSymbol(destinationArray).ToArray();
                }
                // Cleared so that the next notification must again be a first packet.
                bleNotificationResult = null;
            }
            else
            {
                LogTrace(string.Format("DIDN'T get full data for the pairing table, side: {0}", currentSide));
            }
        }

        public void SetBleDiscoverabilityStatus(Channel channel, EventHandler<Accessory[]> pairerCallBack, EventHandler<bool> stopPairingCallBack)
        {
            // The side is recorded before any check so that every log below names it.
            bleCurrentSide = channel.Side;
            // Returns quietly when temporary bonding is off. ReadBleBondingShadow sets that flag
            // from the shadow version.
            if (!Blackboard.Properties["Os.IsTemporaryBondingSupported"].Value.Cast<bool>())
            {
                LogTrace($"Side: {bleCurrentSide} => TemporaryBonding isn't supported in this version");
                return;
            }
            // A second start is ignored rather than rejected.
            if (bleDiscoverabilityStatus)
            {
                LogTrace($"Side: {bleCurrentSide} => BleDiscoverability has already been enabled");
                return;
            }
            // A non-BLE channel is rejected with an exception, unlike the two early returns above.
            if (channel.CurrentProtocol != Protocols.Ble)
            {
                LogTrace($"Side: {bleCurrentSide} => Not Ble, BleDiscoverability is NOT set");
                throw new BlackboardException($"{channel.Side}'s side is not Ble, BleDiscoverability is NOT set");
            }

            // Each session starts with an empty add buffer and a null temp table.
            bleAddBondingNotificationResult = null;
            Blackboard.Properties["BleBondingTempTable"].Value = null;

            // Seeds the temp table with existing BLE entries that are not Unpaired, so new
            // bondings are appended after them and count toward the cap. Example: with
            // BlePairingTableLength 8, eight such entries throw, while seven leave room for one.
            // If the table has no BLE entries, the temp table stays null.
            var table = Blackboard.Properties["PairingTable"].Value as Accessory[];
            if ((table != null) && table.OfType<Ble2Accessory>().Any())
            {
                var blePairingTable =
                    table.OfType<Ble2Accessory>().Where(acc => acc.PairingStatus != BlePairingStatus.Unpaired).ToArray();
                Blackboard.Properties["BleBondingTempTable"].Value = blePairingTable;

                var bleMaxSupportedPairings = (int) Blackboard.Properties["Os.BlePairingTableLength"].Value;
                if (blePairingTable.Count() >= bleMaxSupportedPairings)
                {
                    LogTrace($"Side: {bleCurrentSide} => BleBondings in Pairingtable is at it's maximum, BleDiscoverability is NOT set");
                    throw new BlackboardException($"BleBondings in Pairingtable is at it's maximum, BleDiscoverability is NOT set (side {channel.Side})");
                }
            }

            // State is stored and the subscription made before the start event, so packets that
            // arrive right after the event are handled.
            _channel = channel;
            stopPairingEventHandler = stopPairingCallBack;
            bleEventHandler = pairerCallBack;
            bleDiscoverabilityStatus = true;
            channel.SubscribeNotification(BleFitCharacteristics.NotifyName, AddBleBondingUpdateReceived);

            LogTrace($"Side: {bleCurrentSide} => Calling FitMagicPairing with 1 = start");
            Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"].Invoke(channel,
                                                                          (short)OsEventHandler.Events.FitMagicPairing, (short)0x01,
                                                                          Blackboard.Properties["AccessoryPairingTimeOut"].Value.Cast<short>());
        }

        public void EndBleDiscoverabilityStatus()
        {
            // Ending an inactive session only logs, so calling this twice is harmless.
            if (!bleDiscoverabilityStatus)
            {
                LogTrace($"Side: {bleCurrentSide} => BleDiscoverability is already disabled");
                return;
            }
            LogTrace($"Side: {bleCurrentSide} => Disabling BleDiscoverability");
            // Callbacks and the flag are cleared before the stop event, so a failing event cannot
            // leave the session marked active.
            bleEventHandler = null;
            stopPairingEventHandler = null;
            bleDiscoverabilityStatus = false;

            LogTrace($"Side: {bleCurrentSide} => Calling FitMagicPairing with 0 = stop");
            // Errors from the stop event, including the inner message, are logged and swallowed so
            // that the unsubscribe below still runs.
            try
            {
                Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"].Invoke(_channel, (short)OsEventHandler.Events.FitMagicPairing, (short)0x00, Blackboard.Properties["AccessoryPairingTimeOut"].Value.Cast<short>());
            }
            catch (Exception ex)
            {
                LogTrace($"ERROR ({bleCurrentSide}) calling FitMagicPairing with 0 = stop");
                LogTrace($"  {bleCurrentSide} => Error: {ex.Message})");
                if (ex.InnerException!=null)
                {
                    LogTrace($"  {bleCurrentSide} => Error: {ex.InnerException.Message})");
                }
            }

            _channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, AddBleBondingUpdateReceived);
        }

        private void AddBleBondingUpdateReceived(object sender, BleNotificationEventArgs args)
        {
            LogTrace($"Side: {bleCurrentSide} => AddBleBondingUpdateReceived called");
            var response = args.Value.ToArray();
            const int dataIndex = 4;

            LogTrace($"Side: {bleCurrentSide} =>    Response-length: {response.Length}");
            LogTrace($"Side: {bleCurrentSide} =>    Response: {BitConverter.ToString(response)}");

            // With no message in progress, a 6-byte packet is treated as a start notice and
            // dropped.
            if ((bleAddBondingNotificationResult == null) && (response.Length == 6))
            {
                LogTrace($"Side: {bleCurrentSide} =>    Notification-start");
                return;
            }

            // A new message must carry the values 18 and 58 in bytes 2 and 3. Other notifications
            // on the shared characteristic are ignored.
            if ((bleAddBondingNotificationResult == null) &&
                (response[2] != 18 ||
                 response[3] != 58))
            {
                LogTrace($"Side: {bleCurrentSide} =>    Notification not related to Magic Pairing (new BleBonding)");
                return;
            }

            if (bleAddBondingNotificationResult == null)
            {
                // Bytes 0-1 hold an Int16 length that is two more than the byte count kept.
                // Example: length 100 means 98 bytes are expected. A 20-byte first packet keeps 16
                // after the header, later packets are appended whole, and the total is trimmed to
                // 98.
                var lengthFromResponse = BitConverter.ToInt16(response, 0);
                BleBondingUpdateTotalSize = lengthFromResponse - 2;
                LogTrace($"Side: {bleCurrentSide} =>    Expected full size is: totalsize={BleBondingUpdateTotalSize}, lengthFromResponse={lengthFromResponse}");
                LogTrace($"Side: {bleCurrentSide} =>    Getting the first data packet for the new Ble-bonding (Notificationtype (response[2]) = {response[2]})");
                bleAddBondingNotificationResult = response.Skip(dataIndex).ToArray();
            }
            else
            {
                LogTrace($"Side: {bleCurrentSide} =>    Getting the rest of data for the new Ble-bonding (bleAddBondingNotificationResult.Length={bleAddBondingNotificationResult.Length})");
                bleAddBondingNotificationResult = bleAddBondingNotificationResult.Concat(response).Take(BleBondingUpdateTotalSize).ToArray();
            }

            // When the message is complete it holds the bonding record followed by its blob. It is
            // handled under addBleBondingLock, and the buffer is then cleared for the next
            // message.
            if (bleAddBondingNotificationResult != null && bleAddBondingNotificationResult.Length >= BleBondingUpdateTotalSize)
            {
                LogTrace($"Side: {bleCurrentSide} =>    Got full data for the new Ble-bonding");
                LogTrace($"Side: {bleCurrentSide} =>    Result: {BitConverter.ToString(bleAddBondingNotificationResult)}");

                lock (addBleBondingLock)
                {
                    BleBondingUpdateReceived(bleAddBondingNotificationResult);
                }

                bleAddBondingNotificationResult = null;
            }
            else
            {
                LogTrace($"Side: {bleCurrentSide} =>    More data to come");
            }
        }

        private void BleBondingUpdateReceived(byte[] bondingAndBlob)
        {
            // Requires an active session; without the pairer callback this throws.
            if (bleEventHandler == null)
            {
                throw new BlackboardException($"Side: {bleCurrentSide} => Eventhandler BleDiscoverability is not set");
            }

            var newBleBondingForFittingData = new BleBondingForFittingData();
            // The first 42 bytes are the bonding record, parsed by FromBytes with offset argument
            // 2. Everything after byte 42 is kept as the blob.
            newBleBondingForFittingData.FromBytes(bondingAndBlob.Take(42).ToArray(), 2);
            // The same placeholder Id that ConvertBle2AccessoryToBleBondingShadow gives to entries
            // not yet persisted.
            newBleBondingForFittingData.Id = 0xeeee;
            // An empty name is replaced with the device type in parentheses so that the entry
            // still has a label.
            if (newBleBondingForFittingData.BondedDeviceName.IsNullOrEmpty())
            {
                newBleBondingForFittingData.BondedDeviceName = '(' + newBleBondingForFittingData.TypeOfDevice.ToString() + ')';
            }

            // Marked PairedInFitMode, which is the status PersistBleBondingChangesToHi looks for
            // when choosing bondings to add.
            var ble2Accessory = new Ble2Accessory(newBleBondingForFittingData.BondedDeviceName,
                                                  newBleBondingForFittingData.TypeOfDevice,
                                                  newBleBondingForFittingData.PublicAddress,
                                                  BlePairingStatus.PairedInFitMode,
                                                  newBleBondingForFittingData.SerialNumber)
            {
                IsAutomaticStreamingEnabled = newBleBondingForFittingData.IsAutomaticStreamingEnabled
            };

            var valueForDictionary = bondingAndBlob.Skip(42).ToArray();
            // Byte-array keys compare by reference, so an existing key is found with SequenceEqual
            // and its blob replaced; otherwise the same address would get a second key. The
            // dictionary is written back even if it was created here.
            var dict = Blackboard.Properties["BleBondingDictionary"].Value as Dictionary<byte[], byte[]> ?? new Dictionary<byte[], byte[]>();
            var existingKey = dict.Keys.FirstOrDefault(k => k.SequenceEqual(newBleBondingForFittingData.PublicAddress));
            if (existingKey != null)
            {
                dict[existingKey] = valueForDictionary;
            }
            else
            {
                dict.Add(newBleBondingForFittingData.PublicAddress, valueForDictionary);
            }
            Blackboard.Properties["BleBondingDictionary"].Value = dict;

            int bleMaxSupportedPairings = (int) Blackboard.Properties["Os.BlePairingTableLength"].Value;

            // Temp table rules: null becomes a new one-slot array; an address already present
            // keeps only the blob update and fires no callback; a full table drops the new entry;
            // otherwise the array grows by one and the accessory goes in the last slot.
            var blePairingTable = Blackboard.Properties["BleBondingTempTable"].Value as Ble2Accessory[];
            if (blePairingTable == null)
            {
                blePairingTable = new Ble2Accessory[1];
            }
            else
            {
                if (blePairingTable.Where(acc => acc.PublicAddress.SequenceEqual(newBleBondingForFittingData.PublicAddress)).ToArray().Length != 0)
                {
                    LogTrace($"Side: {bleCurrentSide} => Entry with this Publicaddress ({string.Join<byte>("-", newBleBondingForFittingData.PublicAddress)}) is already added to BleBondingTempTable, replacing Blob only");
                    return;
                }

                if (blePairingTable.Count() >= bleMaxSupportedPairings)
                {
                    LogTrace($"Side: {bleCurrentSide} => The BleBondingTempTable already consists of max. number of BleBondings ({bleMaxSupportedPairings}), " +
                             "adding one more is denied");
                    return;
                }

                Array.Resize(ref blePairingTable, blePairingTable.Count() + 1);
            }

            blePairingTable[blePairingTable.Count() - 1] = ble2Accessory;
            Blackboard.Properties["BleBondingTempTable"].Value = blePairingTable;

            // The callback receives the whole temp table. When the table reaches
            // BlePairingTableLength, the stop callback fires with true and discovery ends.
            // Example: with a cap of 8, seven entries plus this one make 8, which stops discovery.
            bleEventHandler(null, blePairingTable);
            if (blePairingTable.Count() >= bleMaxSupportedPairings)
            {
                stopPairingEventHandler(null, true);
                EndBleDiscoverabilityStatus();
            }
        }
        #endregion

        #region Backwards compatible pairing table
        public int GetVersion()
        {
            return PairingTableVersion;
        }

        public int GetLength()
        {
            // Always seven, the number of DefaultProximityTable slots.
            return DefaultProximityTable.Length;
        }

        public IEnumerable<Pair<AccessoryType, int>> GetLimitsForPairingTable()
        {
            yield return new Pair<AccessoryType, int>(AccessoryType.Rc, NumberOfRcs);
            yield return new Pair<AccessoryType, int>(AccessoryType.Btb, NumberofBtbs);
            yield return new Pair<AccessoryType, int>(AccessoryType.Sas, NumberOfSass);
            // Unknown gets the remaining slots: 7 - (1 + 1 + 3) = 2.
            yield return new Pair<AccessoryType, int>(AccessoryType.Unknown, DefaultProximityTable.Length - (NumberOfRcs + NumberofBtbs + NumberOfSass));
        }

        public IEnumerable<Accessory> CreateCleanPairingTable()
        {
            // A clean table has the seven default proximity slots and no BLE entries.
            return CreateCleanProximityTable().Cast<Accessory>().Concat(CreateCleanBleTable());
        }

        private static IEnumerable<ProximityAccessory> CreateCleanProximityTable()
        {
            // Builds new instances, so callers can change them without touching
            // DefaultProximityTable.
            return DefaultProximityTable.Select(acc => new ProximityAccessory(acc.AccessoryType, acc.NetworkAddress, acc.SuperType));
        }

        private static IEnumerable<Ble2Accessory> CreateCleanBleTable()
        {
            return new Ble2Accessory[0];
        }

        private void BleReadProximityPairingTableFromRam(Channel channel)
        {
            currentSide = channel.Side;
            // Clears the buffer, subscribes and resets the signal before writing the request, so a
            // quick reply cannot be missed.
            bleReadPairingTableResult = null;
            channel.SubscribeNotification(BleFitCharacteristics.NotifyName, PairingTableReceived);
            readRequestDone.Reset();
            try
            {
                // Read request whose first byte, 52, reappears as byte 3 of the expected reply's
                // first packet.
                var bleReadRequestData = new[] { (byte)52, (byte)0, (byte)0, (byte)0 };
                LogTrace($"{channel.Side} is sending proximity pairing table read request: {bleReadRequestData.ToHexString()}");
                channel.WriteGatt(BleFitCharacteristics.EventName, bleReadRequestData);
                LogTrace($"{channel.Side} has sent the proximity pairing table read request.");
                // After a timeout without the table, a ProductException is thrown.
                if (!readRequestDone.Wait(Blackboard.Properties["AccessoryPairingTimeOut"].Value.Cast<short>()))
                {
                    throw new ProductException($"{channel.Side} did not receive the proximity pairing table in time.");
                }
                LogTrace($"{channel.Side} has receieved the proximity pairing table.");
            }
            finally
            {
                // Unsubscribes on success, on timeout and on write failure alike.
                channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, PairingTableReceived);
            }
        }

        private void PairingTableReceived(object sender, BleNotificationEventArgs args)
        {
            var response = args.Value.ToArray();

            const int headerLength = 4;
            var expectedBleProximityLength = DefaultProximityTable.Length * 4 + headerLength;

            LogTrace($"PairingTableReceived, side={currentSide}: {response.ToHexString()}");
            LogTrace($"  expected full size is: {expectedBleProximityLength}, DefaultProximityTable.Length={DefaultProximityTable.Length}");

            // While a read is in progress, any packet is appended and the result trimmed to 32
            // bytes.
            if (bleReadPairingTableResult != null)
            {
                LogTrace($"Getting the rest of data for the pairing table({currentSide}) read");
                bleReadPairingTableResult = bleReadPairingTableResult.Concat(response).Take(expectedBleProximityLength).ToArray();
            }
            else if (BitConverter.ToUInt16(response, 0) - 2 == expectedBleProximityLength
                     && response[2] == 19
                     && response[3] == 52)
            {
                // This first packet passed the check above: the UInt16 in bytes 0-1 minus 2 equals
                // 32, and bytes 2 and 3 hold 19 and 52. The 4-byte header is dropped.
                LogTrace($"Getting the first data packet for the pairing table ({currentSide})");
                bleReadPairingTableResult = response.Skip(4).ToArray();
            }
            else
            {
                LogTrace($"Ignore the garbage data for {currentSide}");
            }

            if (bleReadPairingTableResult != null && bleReadPairingTableResult.Length >= expectedBleProximityLength)
            {
                LogTrace($"Got full data for the pairing table ({currentSide}): {bleReadPairingTableResult.ToHexString()}");

                // Same unpacking as PairingTableUpdateReceived: 32 bytes become eight ints, which
                // are unpacked into accessories under the lock.
                lock (proximityPairingLock)
                {
                    var resultBytes = bleReadPairingTableResult.Take(expectedBleProximityLength).ToArray();
                    var destinationArray = new int[DefaultProximityTable.Length + 1];
                    Buffer.BlockCopy(resultBytes, 0, destinationArray, 0, destinationArray.Length * 4);
                    proximityPairingTable = AccessoryFormatter.UnpackAccessoriesFromSymbol(destinationArray).ToArray();
                }
                bleReadPairingTableResult = null;
                LogTrace("Notifiy the requester that the read is done");
                // Releases the Wait in BleReadProximityPairingTableFromRam.
                readRequestDone.Set();
            }
            else
            {
                LogTrace($"DIDN'T get full data for the pairing table, side: {currentSide}");
            }
        }

        private IEnumerable<ProximityAccessory> GetProximityAccessoriesFromRam(Channel channel)
        {
            // Wico reads the osWicoNetworkTable variable directly: 8 * 4 = 32 bytes of its short[]
            // value are copied into eight ints.
            if (channel.CurrentProtocol == Protocols.Wico)
            {
                var destinationLength = DefaultProximityTable.Length + 1;
                var destinationArray = new int[destinationLength];
                var symbol = Blackboard.Firmware.Variables["osWicoNetworkTable"];
                symbol.Read(channel);
                Buffer.BlockCopy((short[])symbol.Value, 0, destinationArray, 0, destinationLength * 4);
                LogTrace(
                    $"Get pairing table from RAM ({channel.Side}): {destinationArray.GetValueInBytes(0, 4).ToHexString()}");
                return AccessoryFormatter.UnpackAccessoriesFromSymbol(destinationArray).ToArray();
            }
            // Over BLE, a fresh read happens only while discoverability is off. While it is on,
            // the cache kept current by PairingTableUpdateReceived is returned instead of issuing
            // a read that would compete with that subscription.
            if (!discoverabilityStatus)
            {
                BleReadProximityPairingTableFromRam(channel);
            }
            return proximityPairingTable;
        }

        public IEnumerable<Accessory> GetAccessoriesFromRam(Channel channel)
        {
            var proximityTable = GetProximityAccessoriesFromRam(channel);

            var table = Blackboard.Properties["PairingTable"].Value as Accessory[];
            // A null PairingTable property throws ArgumentNullException, with the message text
            // passed as the parameter name.
            if (table == null) throw new ArgumentNullException("PairingTable must not be null");
            var bleTable = table.OfType<Ble2Accessory>();
            // Proximity slots come from the HI and BLE entries from the property, because this
            // path reads no BLE bondings from RAM. A null proximity result falls back to a clean
            // table.
            return (proximityTable ?? CreateCleanProximityTable()).Cast<Accessory>().Concat(bleTable);
        }

        public void PutProximityAccessoriesIntoRam(Channel channel, IEnumerable<Accessory> accessories)
        {
            var sortedAccessories = AccessoryFormatter.SortAndLimitProximity(accessories).ToArray();
            // Each packed int becomes 4 bytes through BitConverter, in machine byte order.
            var destinationArray = AccessoryFormatter.FormatAsSymbol(sortedAccessories).SelectMany(a => BitConverter.GetBytes(a)).ToArray(); // Block Copy destination array
            LogTrace(string.Format("Writing pairing table into HI({0}) ram: {1}", channel.Side, destinationArray.ToHexString()));


            // Wico: the bytes go into the variable's short[] buffer, which is then written. Other
            // protocols: the bytes go to large buffer 7 over GATT, and the cache is replaced under
            // the lock so that later reads during discoverability return what was written.
            if (channel.CurrentProtocol == Protocols.Wico)
            {
                var symbol = Blackboard.Firmware.Variables["osWicoNetworkTable"];
                Buffer.BlockCopy(destinationArray, 0, (short[])symbol.Value, 0, destinationArray.Length);
                symbol.Write(channel);
            }
            else
            {
                channel.WriteGattLargeBuffer((short)7,
                                             destinationArray);
                lock (proximityPairingLock)
                {
                    proximityPairingTable = sortedAccessories;
                }
            }
        }

        public IEnumerable<Accessory> PutAccessoriesIntoRam(Channel channel, IEnumerable<Accessory> accessories)
        {
            // Materialises the input once so that it is not enumerated twice.
            var accessoryArray = accessories as Accessory[] ?? accessories.ToArray();
            PutProximityAccessoriesIntoRam(channel, AccessoryFormatter.SortAndLimitProximity(accessoryArray));
            // Only proximity entries are written. The input sequence is returned unchanged, BLE
            // entries included.
            return accessories;
        }

        [RunAfter("BtleConfiguration.LoadGattDBFromFittingBlock")]
        [Hidden]
        public virtual void ReadBleBondingShadow(Channel channel)
        {
            // Must run before the check below, because it also sets
            // Os.IsTemporaryBondingSupported, which that check reads.
            var bleTable = GetBleBondingFromShadow().ToArray();

            // Needs temporary bonding and a channel with a live protocol. FitBondingStorage 1 is
            // sent; the log records it as disabling persisting and meant to come first.
            if ((channel != null) && Blackboard.Properties["Os.IsTemporaryBondingSupported"].Value.Cast<bool>() && (channel.CurrentProtocol != Protocols.None))
            {
                LogTrace(string.Format("Side: {0} => FitBondingStorage called with 1 (will disable persisting of bonding, should be called first)", channel.Side));
                Blackboard.Commands.ExecuteEventWithParameter(channel,
                                                              OsEventHandler.Events.FitBondingStorage,
                                                              1,
                                                              Blackboard.Properties["NormalEventTimeout"].Value.Cast<short>());
            }

            // Keeps the existing proximity entries, or a clean seven-slot set when there are none,
            // and replaces all BLE entries with those from the shadow.
            var table = Blackboard.Properties["PairingTable"].Value as Accessory[];
            var proximityTable = (table != null) ? table.OfType<ProximityAccessory>().ToArray() : null;
            if (proximityTable == null || proximityTable.Length == 0)
            {
                proximityTable = CreateCleanProximityTable().ToArray();
            }

            table = proximityTable.Concat(bleTable).ToArray();
            Blackboard.Properties["PairingTable"].Value = table;
        }

        [RunBefore("StartHandler.FinalizeHearingInstrument")]
        [Hidden]
        public virtual void PersistBleBondingChangesToHi(Channel channel)
        {
            // The early returns for a null channel, protocol None, no BLE entries or a null shadow
            // table change no properties, so the temp table and dictionary survive.
            if (channel == null)
            {
                LogTrace($"Channel is null, PersistBleBondingChangesToHi is cancelled");
                return;
            }
            if (channel.CurrentProtocol == Protocols.None)
            {
                LogTrace($"CurrentProtocol on channel is None, PersistBleBondingChangesToHi is cancelled");
                return;
            }
            bleCurrentSide = channel.Side;
            LogTrace($"Side: {bleCurrentSide} => PersistBleBondingChangesToHi started");
            bool somethingHasChanged = false;
            
            var pairingTable = Blackboard.Properties["PairingTable"].Value as Accessory[];
            if (pairingTable == null || !pairingTable.OfType<Ble2Accessory>().Any())
            {
                LogTrace($"PairingTable is null or empty, PersistBleBondingChangesToHi is cancelled");
                return;
            }

            var bleBondingShadowTable = Blackboard.Properties["BleBondingShadowTable"].Value as BleBondingForFittingData[];
            if (bleBondingShadowTable == null)
            {
                LogTrace($"Property BleBondingShadowTable is null, PersistBleBondingChangesToHi is cancelled");
                LogTrace($"=> But PairingTable is NOT empty (count={pairingTable.OfType<Ble2Accessory>().Count()})!");
                return;
            }

            // nextPairingTable collects the BLE entries to keep. Proximity entries are carried
            // over unchanged.
            var proximityPairing = pairingTable.OfType<ProximityAccessory>().ToArray();
            var bleBondings = pairingTable.OfType<Ble2Accessory>().ToArray();
            var nextPairingTable = new List<Ble2Accessory>();

            #region Remove bondings that has been "removed / set to Unpaired" or are not "PairedInFitMode"
            foreach (var bleAcc in bleBondings)
            {
                // Unpaired with exactly one shadow match: FitEventBond with the shadow Id deletes
                // it. Success removes it from the shadow; failure keeps a clone in the table.
                // Unpaired with zero or several matches is dropped without an event.
                // PairedInFitMode is left to the add step, and every other status is kept as a
                // clone.
                switch (bleAcc.PairingStatus)
                {
                    case BlePairingStatus.Unpaired:
                        var bleShadowAccessory = bleBondingShadowTable.Where(acc => acc.PublicAddress.SequenceEqual(bleAcc.PublicAddress)).ToArray();
                        if (bleShadowAccessory.Length == 1)
                        {
                            var idOld = (short)bleShadowAccessory[0].Id;
                            try
                            {
                                Blackboard.Commands.ExecuteEventWithParameter(channel,
                                                                              OsEventHandler.Events.FitEventBond,
                                                                              idOld,
                                                                              Blackboard.Properties["NormalEventTimeout"].Value.Cast<short>());
                                LogTrace(
                                    $"Side: {bleCurrentSide} => Deleting BleBond with PublicAddress={BitConverter.ToString(bleShadowAccessory[0].PublicAddress)} and Id={idOld} succeeded");
                                bleBondingShadowTable =
                                    bleBondingShadowTable.Where(acc => !acc.PublicAddress.SequenceEqual(bleAcc.PublicAddress)).ToArray();
                                somethingHasChanged = true;
                            }
                            catch (Exception e)
                            {
                                LogTrace(
                                    $"Side: {bleCurrentSide} => Deleting BleBond with PublicAddress={BitConverter.ToString(bleShadowAccessory[0].PublicAddress)} and Id={idOld} failed ({(e.InnerException ?? e).Message})");

                                nextPairingTable.Add(bleAcc.Clone() as Ble2Accessory);
                            }
                        }

                        break;

                    case BlePairingStatus.PairedInFitMode:
                        break;

                    default:
                        nextPairingTable.Add(bleAcc.Clone() as Ble2Accessory);
                        break;
                }
            }
            #endregion

            // When temporary bonding is off, the add and update steps are skipped, so
            // PairedInFitMode entries do not reach the new table.
            if (Blackboard.Properties["Os.IsTemporaryBondingSupported"].Value.Cast<bool>())
            {
                var bleBondingDictionary = Blackboard.Properties["BleBondingDictionary"].Value as Dictionary<byte[], byte[]>;

                #region Add bondings
                if (bleBondingDictionary != null)
                {
                    // Each fit-mode bonding needs exactly one blob in the dictionary; otherwise it
                    // is skipped and left out of the new table.
                    foreach (var bleAcc in bleBondings.Where(acc => acc.PairingStatus == BlePairingStatus.PairedInFitMode))
                    {
                        var keyValuePair = bleBondingDictionary.Where(acc => acc.Key.SequenceEqual(bleAcc.PublicAddress)).ToArray();
                        if (keyValuePair.Length != 1)
                        {
                            LogTrace($"Side: {bleCurrentSide} => BleBonding with PublicAddress: {BitConverter.ToString(bleAcc.PublicAddress)} not found in BleBondingDictionary (Blobs)");
                            continue;
                        }

                        LogTrace($"Side: {bleCurrentSide} => Write BleBond to RAM: {bleAcc}");
                        // The payload is the blob followed by the streaming flag as a two-byte
                        // UInt16; on a little-endian machine that appends 01-00 when streaming is
                        // enabled.
                        var valueForDictionary = keyValuePair[0].Value.Concat(BitConverter.GetBytes(Convert.ToUInt16(bleAcc.IsAutomaticStreamingEnabled))).ToArray();
                        LogTrace($"Side: {bleCurrentSide} => Blob={BitConverter.ToString(valueForDictionary)}");
                        try
                        {
                            // Write errors are only logged. The bonding is still added below as
                            // PairedInCurrentSession with a shadow entry whose Id is 0xEEEE.
                            channel.WriteGattLargeBuffer((short)9, valueForDictionary);
                            LogTrace($"Side: {bleCurrentSide} =>   BleBond written succesfully to RAM");
                        }
                        catch (Exception ex)
                        {
                            LogTrace($"Side: {bleCurrentSide} => ERROR: Writing BleBonding with WriteGattLargeBuffer failed");
                            LogTrace($"Side: {bleCurrentSide} =>   {ex.Message}");
                        }

                        LogTrace($"Side: {bleCurrentSide} =>   Add BleBond to PairingTable");
                        var bleNew = new Ble2Accessory(bleAcc, BlePairingStatus.PairedInCurrentSession);
                        nextPairingTable.Add(bleNew);
                        var shadowAcc = ConvertBle2AccessoryToBleBondingShadow(bleNew);

                        var newlist = bleBondingShadowTable.ToList();
                        newlist.Add(shadowAcc);
                        bleBondingShadowTable = newlist.ToArray();
                        somethingHasChanged = true;
                    }
                }
                #endregion

                #region Update bondings
                // Only entries with exactly one shadow match whose streaming flag differs are
                // updated, and only when the shadow Id is not the placeholder 0xEEEE.
                foreach (var bleAcc in nextPairingTable)
                {
                    var bleShadowAccessory = bleBondingShadowTable.Where(acc => acc.PublicAddress.SequenceEqual(bleAcc.PublicAddress)).ToArray();
                    if (bleShadowAccessory.Length == 1 &&
                        bleShadowAccessory[0].IsAutomaticStreamingEnabled != bleAcc.IsAutomaticStreamingEnabled)
                    { // exists as bonding but need an update (only AutomaticStreaming can be changed)
                        if (bleShadowAccessory[0].Id != 0xEEEE)
                        {
                            // Packs the Id into the low byte and the flag into the high byte. For
                            // Id 3 with streaming on, the bytes are 03 01, which gives 0x0103 =
                            // 259 on a little-endian machine.
                            var param = BitConverter.ToInt16(new[] { Convert.ToByte(bleShadowAccessory[0].Id), Convert.ToByte(bleAcc.IsAutomaticStreamingEnabled) }, 0);
                            try
                            {
                                LogTrace($"Side: {bleCurrentSide} => Updating BleBond with PublicAddress={BitConverter.ToString(bleShadowAccessory[0].PublicAddress)}, Id={bleShadowAccessory[0].Id} and IsAutomaticStreamingEnabled={bleAcc.IsAutomaticStreamingEnabled} (param={param}) succeeded");
                                Blackboard.Commands.ExecuteEventWithParameter(channel,
                                                                              OsEventHandler.Events.AccessoryAutoStream,
                                                                              param,
                                                                              Blackboard.Properties["NormalEventTimeout"].Value.Cast<short>());
                                // The shadow flag changes only after the event returns without
                                // throwing, so a failed update is attempted again next time.
                                bleShadowAccessory[0].IsAutomaticStreamingEnabled = bleAcc.IsAutomaticStreamingEnabled;
                                somethingHasChanged = true;
                            }
                            catch (Exception ex)
                            {
                                LogTrace($"Side: {bleCurrentSide} => ERROR: Updating BleBond with PublicAddress={BitConverter.ToString(bleShadowAccessory[0].PublicAddress)}, Id={bleShadowAccessory[0].Id} and IsAutomaticStreamingEnabled={bleAcc.IsAutomaticStreamingEnabled} (param={param})  failed ({(ex.InnerException ?? ex).Message})");
                            }
                        }
                    }
                }
                #endregion

                // Storage commands are sent only if a delete, add or update took place above.
                if (somethingHasChanged)
                {
                    if (channel.CurrentProtocol == Protocols.Ble)
                    {
                        LogTrace($"Side: {bleCurrentSide} => There has been changes, we are Wireless/Ble and TemporaryBonding is Supported, start persisting in HI");

                        // BLE path: storage mode 2, then a 4-byte request on the event
                        // characteristic, then a wait for PersistingUpdateReceived to gather the
                        // bond table returned by the HI.
                        Blackboard.Commands.ExecuteEventWithParameter(channel,
                                                                      OsEventHandler.Events.FitBondingStorage,
                                                                      2,
                                                                      Blackboard.Properties["NormalEventTimeout"].Value.Cast<short>());
                        LogTrace($"Side: {bleCurrentSide} =>   FitBondingStorage called with 2 / EnableStorageAndNotify (should be used when the fitting is done and before the PC starts to delete/add bonds)");

                        persistingFinished = false;
                        blePersistBondingNotificationResult = null;

                        LogTrace($"Side: {bleCurrentSide} =>   SubscribeNotification");
                        channel.SubscribeNotification(BleFitCharacteristics.NotifyName, PersistingUpdateReceived);
                        readRequestDone.Reset();
                        var setPersistingStorage = new[] { (byte)54, (byte)0x00, Convert.ToByte(BondingStorageEvent.PersistStorage), (byte)0x00 }; // persist the storage (when the function returns the storage will be persisted and the PC will be free to delete/update the bonding

                        LogTrace($"Side: {bleCurrentSide} =>   FitBondingStorage called with 3 (start persisting and return BleBondingTable)");
                        var timeoutDuration = DateTime.Now;
                        channel.WriteGatt(BleFitCharacteristics.EventName, setPersistingStorage);

                        // Waits NormalEventTimeout milliseconds. On success, the buffer of 340 or
                        // more bytes is loaded into a BleBondingShadowLayoutItem, and each shadow
                        // entry takes the Id of the bond with the same address, replacing 0xEEEE.
                        // Entries that are not found keep their Id. On timeout, the Ids stay
                        // unchanged.
                        if (readRequestDone.Wait(Blackboard.Properties["NormalEventTimeout"].Value.Cast<short>()))
                        {
                            LogTrace($"Side: {bleCurrentSide} =>   The persisting is done and BleBondingTable returned, update BleBondingShadowTable Id's");
                            var allBondingsList = new BleBondingShadowLayoutItem();
                            allBondingsList.SetRange(0, blePersistBondingNotificationResult);
                            allBondingsList.AfterRead();

                            foreach (var item in bleBondingShadowTable)
                            {
                                var shadowAccessory = allBondingsList.Bonds.Where(acc => acc.PublicAddress.SequenceEqual(item.PublicAddress)).ToArray();
                                if (shadowAccessory.Length != 1)
                                {
                                    LogTrace($"Side: {bleCurrentSide} =>   A BleBonding with Publicaddress {BitConverter.ToString(item.PublicAddress)} wasn't found in persisted Bond-table from Hi");
                                    continue;
                                }
                                LogTrace($"Side: {bleCurrentSide} =>   BleBonding with Publicaddress {BitConverter.ToString(item.PublicAddress)} change Id from {item.Id} to {shadowAccessory[0].Id}");
                                item.Id = shadowAccessory[0].Id;
                            }
                            LogTrace($"Side: {bleCurrentSide} =>   Finished with actual deleting, adding and updating, now end it");
                        }
                        else
                        {
                            // Only the seconds component of the elapsed time is logged.
                            var span = DateTime.Now - timeoutDuration;
                            LogTrace($"Side: {bleCurrentSide} => ERROR: FitBondingStorage-call ended after {span.Seconds} seconds");
                            LogTrace($"Side: {bleCurrentSide} => ERROR: Never got the BleBondingTable returned after persisting");
                        }

                        blePersistBondingNotificationResult = null;
                        LogTrace($"Side: {bleCurrentSide} => UnsubscribeNotification");
                        channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, PersistingUpdateReceived);
                    }
                    else
                    {
                        LogTrace($"Side: {bleCurrentSide} => There has been changes, we are NOT Wireless/Ble and TemporaryBonding is Supported, start persisting in HI");

                        // Non-BLE path: modes 4 then 3. No table comes back, so Ids are not
                        // refreshed and new entries keep 0xEEEE.
                        Blackboard.Commands.ExecuteEventWithParameter(channel,
                                                                      OsEventHandler.Events.FitBondingStorage,
                                                                      4,
                                                                      Blackboard.Properties["NormalEventTimeout"].Value.Cast<short>());
                        LogTrace($"Side: {bleCurrentSide} =>   FitBondingStorage called with 4 / EnableStorage (should be used when the fitting is done and before the PC starts to delete/add bonds)");

                        try
                        {
                            LogTrace($"Side: {bleCurrentSide} =>   FitBondingStorage called with 3 (start persisting but no return of BleBondingTable)");
                            Blackboard.Commands.ExecuteEventWithParameter(channel,
                                                                          OsEventHandler.Events.FitBondingStorage,
                                                                          3,
                                                                          Blackboard.Properties["NormalEventTimeout"].Value.Cast<short>());
                            LogTrace("Finished with actual deleting, adding and updating, now end it");
                        }
                        catch (Exception ex)
                        {
                            LogTrace($"Side: {bleCurrentSide} => ERROR: Calling Event FitBondingStorage with PersistStorage (3)");
                            LogTrace($"Side: {bleCurrentSide} =>   {ex.Message}");
                        }

                        // No notification is awaited here; a fixed two-second pause comes before
                        // the disable call.
                        Thread.Sleep(2000);
                    }

                    LogTrace($"Side: {bleCurrentSide} => FitBondingStorage called with 1 (will disable persisting of bonding)");
                    // Mode 1 is sent at the end of both paths. A failure is logged and ignored.
                    try
                    {
                        Blackboard.Commands.ExecuteEventWithParameter(channel,
                                                                      OsEventHandler.Events.FitBondingStorage,
                                                                      1,
                                                                      Blackboard.Properties["NormalEventTimeout"].Value.Cast<short>());
                    }
                    catch (Exception ex)
                    {
                        LogTrace($"Side: {bleCurrentSide} => ERROR: Calling Event FitBondingStorage with DisableStorage (1) (side: {bleCurrentSide})");
                        LogTrace($"Side: {bleCurrentSide} =>   {ex.Message}");
                    }
                }
            }

            // Runs whether or not anything changed. It updates the fitting block, rebuilds
            // PairingTable as proximity entries plus the kept BLE entries, stores the shadow, and
            // clears the dictionary and temp table for the next session.
            LogTrace($"Side: {bleCurrentSide} => Updating Pairing-properties");
            UpdateBleBondingShadowLayoutItem(bleBondingShadowTable);
            pairingTable = proximityPairing.Cast<Accessory>().Concat(nextPairingTable.ToArray()).ToArray();
            Blackboard.Properties["PairingTable"].Value = pairingTable;
            Blackboard.Properties["BleBondingShadowTable"].Value = bleBondingShadowTable.ToArray();
            Blackboard.Properties["BleBondingDictionary"].Value = null;
            Blackboard.Properties["BleBondingTempTable"].Value = null;
        }

        private void UpdateBleBondingShadowLayoutItem(BleBondingForFittingData[] bleBondingShadowTable)
        {
            // Looks up the layout item by display name, compares its bonds with the given table,
            // and when they differ replaces the bonds, runs AfterRead and copies the item into the
            // fitting block.
            var item = Blackboard.StorageLayout.GetLayoutItemByDisplayName<BleBondingShadowLayoutItem>("BleBondingShadow");
            var currenctbleBondingShadowTable = item.Bonds.ToArray();
            if (currenctbleBondingShadowTable.Equals(bleBondingShadowTable))
            {
                LogTrace($"Side: {bleCurrentSide} =>   Layoutitem 'BleBondingShadow' in FittingBlock does NOT need to be updated");
                return;
            }
            LogTrace($"Side: {bleCurrentSide} =>   Layoutitem 'BleBondingShadow' in FittingBlock needs to be updated");
            LogTrace($"Side: {bleCurrentSide} =>     BleBondingShadowTable-property: {bleBondingShadowTable.Count()} elements");
            LogTrace($"Side: {bleCurrentSide} =>     BleBondingShadow-layoutitem   : {currenctbleBondingShadowTable.Count()} elements");
            item.UpdateBonds(bleBondingShadowTable.ToList());

            item.AfterRead();
            Blackboard.StorageLayout.FittingBlock.CopyDataFrom(item);
        }

        private void PersistingUpdateReceived(object sender, BleNotificationEventArgs args)
        {
            // After its 4-byte header is skipped, the reply is complete once 340 bytes are
            // gathered.
            const int responseCodeIndex = 2;
            const int dataIndex = responseCodeIndex + 2;
            const int expectedTotalNameLength = 340;

            LogTrace($"Side: {bleCurrentSide} => PersistingUpdateReceived");
            var response = args.Value.ToArray();

            // With nothing buffered, 6-byte packets are start notices and are ignored.
            if ((blePersistBondingNotificationResult == null) || persistingFinished)
            {
                if (response.Length == 6)
                {
                    LogTrace($"Side: {bleCurrentSide} =>    Notification-start, Notificationtype (response[2])={response[2]}, response[3]={response[3]}");
                    return;
                }
            }

            // Packets shorter than 3 bytes are dropped.
            if (response.Length < 3)
            {
                LogTrace($"Side: {bleCurrentSide} =>    Notification to short to PersistingUpdateReceived");
                return;
            }

            // A first packet must carry 18 and 54 in bytes 2 and 3. Non-matching packets are
            // ignored only while nothing is buffered.
            if ((blePersistBondingNotificationResult == null) || persistingFinished)
            {
                if ((response[2] != 18) ||
                    (response[3] != 54))
                {
                    if (blePersistBondingNotificationResult == null)
                    {
                        LogTrace($"Side: {bleCurrentSide} =>    Notification not related to PersistingUpdateReceived, Notificationtype (response[2])={response[2]}, response[3]={response[3]}");
                        return;
                    }
                }
            }

            // The first packet loses its 4-byte header. Later packets are appended whole and not
            // trimmed, so the buffer can exceed 340 bytes.
            if (blePersistBondingNotificationResult == null)
            {
                LogTrace($"Side: {bleCurrentSide} =>    Getting the first data packet for the new Ble-bonding, Expected full size is: totalsize={expectedTotalNameLength}, response.length={response.Length}");
                LogTrace($"Side: {bleCurrentSide} =>    Length From Response={BitConverter.ToInt16(response, 0)}, response.length={response.Length}");

                blePersistBondingNotificationResult = response.Skip(dataIndex).ToArray();
            }
            else
            {
                LogTrace($"Side: {bleCurrentSide} =>    Getting the rest of data for the new Ble-bonding, blePersistBondingNotificationResult.Length={blePersistBondingNotificationResult.Length}");

                blePersistBondingNotificationResult = blePersistBondingNotificationResult.Concat(response).ToArray();
            }

            // At 340 bytes or more the wait in PersistBleBondingChangesToHi is released. Any
            // further packets keep appending until that method clears the buffer.
            if ((blePersistBondingNotificationResult != null) && blePersistBondingNotificationResult.Length >= expectedTotalNameLength)
            {
                LogTrace($"Side: {bleCurrentSide} =>    Got the hole BleBondingTable, blePersistBondingNotificationResult.Length={blePersistBondingNotificationResult.Length}");
                readRequestDone.Set();
            }
            else
            {
                LogTrace($"Side: {bleCurrentSide} =>    Didn't get full data for the Add Bonding-notification, blePersistBondingNotificationResult.Length={blePersistBondingNotificationResult.Length}");
            }
        }

        public bool UnpairBondingById(Int16 id)
        {
            var bleBondingShadowTable = Blackboard.Properties["BleBondingShadowTable"].Value as BleBondingForFittingData[];
            var pairingTable = Blackboard.Properties["PairingTable"].Value as Accessory[];
            // Returns false when PairingTable has no BLE entries or when no shadow entry has this
            // Id.
            if ((pairingTable == null) || !pairingTable.OfType<Ble2Accessory>().Any()) return false;

            var ble2ShadowAccessory = bleBondingShadowTable.Where(acc => acc.Id == id).ToArray();
            if (ble2ShadowAccessory.Length == 0) return false;

            var proximityPairing = pairingTable.OfType<ProximityAccessory>().ToArray();
            var bleBondings = pairingTable.OfType<Ble2Accessory>().ToArray();

            // Only marks the matching accessory with UnPair. The deletion on the HI happens in the
            // next PersistBleBondingChangesToHi, which sends FitEventBond for Unpaired entries.
            bleBondings.First(acc => acc.PublicAddress.SequenceEqual(ble2ShadowAccessory[0].PublicAddress)).UnPair();
            // The rebuilt array holds the same accessory objects, so it carries the unpaired state
            // into the property.
            pairingTable = proximityPairing.Cast<Accessory>().Concat(bleBondings.ToArray()).ToArray();
            Blackboard.Properties["PairingTable"].Value = pairingTable;
            return true;
        }

        private IEnumerable<Ble2Accessory> GetBleBondingFromShadow()
        {
            var bleBondingShadow = (BleBondingShadowLayoutItem)Blackboard.LayoutItems["BleBondingShadow"];
            // Copies the fitting-block bytes into the layout item before its bonds are read.
            Blackboard.StorageLayout.FittingBlock.CopyDataInto(bleBondingShadow);
            Blackboard.Properties["BleBondingShadowTable"].Value = bleBondingShadow.Bonds.ToArray();
            // Temporary bonding is on only for shadow versions above 1; for example, version 2
            // enables it and version 1 disables it.
            Blackboard.Properties["Os.IsTemporaryBondingSupported"].Value = (bleBondingShadow.Version > 1); // version 2 is the FitBondings version - 'FirstTable' is version 1
            return ConvertBleBondingShadowTableToBle2AccessoryArray(bleBondingShadow.Bonds.ToArray());
        }

        private static IEnumerable<Ble2Accessory> ConvertBleBondingShadowTableToBle2AccessoryArray(BleBondingForFittingData[] bleBondingShadowTable)
        {
            // An empty shadow gives an empty array.
            if (bleBondingShadowTable.Length == 0) return new Ble2Accessory[0];

            var myBle2Accessories = new List<Ble2Accessory>();
            foreach (var bleBonding in bleBondingShadowTable)
            {
                // Name, type, address, serial and streaming flag are carried over; no pairing
                // status is passed.
                var acc = new Ble2Accessory(bleBonding.BondedDeviceName, bleBonding.TypeOfDevice, bleBonding.PublicAddress, bleBonding.SerialNumber)
                {
                    IsAutomaticStreamingEnabled = bleBonding.IsAutomaticStreamingEnabled
                };
                myBle2Accessories.Add(acc);
            }
            return myBle2Accessories.ToArray();
        }

        private static BleBondingForFittingData ConvertBle2AccessoryToBleBondingShadow(Ble2Accessory ble2Accessory)
        {
            // New shadow entries get Id 0xEEEE until the persisting reply supplies the HI's Id.
            return new BleBondingForFittingData()
            {
                BondedDeviceName = ble2Accessory.Name,
                Id = 0xEEEE,
                PublicAddress = ble2Accessory.PublicAddress,
                SerialNumber = ble2Accessory.SerialNumber,
                TypeOfDevice = ble2Accessory.AccessoryType,
                IsAutomaticStreamingEnabled = ble2Accessory.IsAutomaticStreamingEnabled
            };
        }

        public IEnumerable<Accessory> PutAccessoriesIntoNvram(Channel channel, IEnumerable<Accessory> accessories)
        {
            // The channel is ignored; only the PairingTable property is written.
            return PutAccessoriesIntoLayoutItem(accessories);
        }

        public IEnumerable<Accessory> PutAccessoriesIntoLayoutItem(IEnumerable<Accessory> accessories)
        {
            var accessoryArray = accessories as Accessory[] ?? accessories.ToArray();
            // Proximity entries are sorted and limited, then the BLE entries sorted and limited,
            // proximity first. The result is stored and also returned.
            var pairingTable = AccessoryFormatter.SortAndLimitProximity(accessoryArray).Cast<Accessory>()
                                 .Concat(AccessoryFormatter.SortAndLimitBle(accessoryArray.OfType<Ble2Accessory>())).ToArray();
            Blackboard.Properties["PairingTable"].Value = pairingTable;
            return pairingTable;
        }

        public IEnumerable<Accessory> GetAccessoriesFromNvram(Channel channel)
        {
            // Returns the property, which is null when unset or when it does not hold an
            // Accessory[].
            return Blackboard.Properties["PairingTable"].Value as Accessory[];
        }

        public IEnumerable<Accessory> GetAccessoriesFromFittingBlock()
        {
            // Proximity slots come from the read-only GATT stream, and BLE entries from the shadow
            // property.
            var proximityTable = ReadProximityPairingsFromFittingblockGatt() as Accessory[];
            var bleTable = ConvertBleBondingShadowTableToBle2AccessoryArray(Blackboard.Properties["BleBondingShadowTable"].Value as BleBondingForFittingData[]);
            return proximityTable.Concat(bleTable).ToArray();
        }

        private IEnumerable<Accessory> ReadProximityPairingsFromFittingblockGatt()
        { 
            var stream = OsFunctions.ReadOnlyGattStream(Blackboard);
            // With no GATT stream available, null is returned.
            if (stream == null) return null;

            return DecodeProximityPairingTable(stream);
        }

        public static void ConsolidatePairingTable(ProximityAccessory[] proximityPairingTable, Ble2Accessory[] blePairingTable, out Accessory[] PairingTable)
        {
            // A null proximity table becomes a clean seven-slot set. BLE entries are ordered
            // paired first, because OrderByDescending on bool puts true first.
            Accessory[] tmpProximityPairingTable = proximityPairingTable ?? CreateCleanProximityTable().ToArray();
            Ble2Accessory[] tmpBlePairingTable = blePairingTable.OrderByDescending(acc => acc.IsPaired).ToArray() ?? new Ble2Accessory[0];

            PairingTable = tmpProximityPairingTable.Concat(tmpBlePairingTable).ToArray();
        }

        [PropertyValidator("PairingTable")]
        public static void ValidatePairingTable(Accessory[] table)
        {
            // Only logs a table with fewer than 7 entries. It never throws, and null passes.
            if (table != null && table.Length < 7)
            {
                LogTrace("invalid pairingtable-length: " + table.Length);
            }
        }

        public static ProximityAccessory[] DecodeProximityPairingTable(ReadOnlyCollection<GattVariable> stream)
        {
            // Entries are ordered by Index, and each takes the type of the default slot at that
            // index. An index outside 0 to 6 gets default(AccessoryType).
            var tableEntries = stream.Where(vv => vv.Name == "ProximityPairingTable").OrderBy(vv => vv.Index).
                Select(gv => AccessoryFormatter.GetProximityAccessoryFromGattBytes(gv.Value as byte[], gv.Index < DefaultProximityTable.Length && gv.Index >= 0 ? DefaultProximityTable[gv.Index].AccessoryType : default(AccessoryType))).
                ToList();

            // Fewer than seven entries are padded with Unknown entries at the cleared address; for
            // example, 5 decoded gives 2 padded. Enumerable.Repeat reuses one instance for all
            // padding. More than seven entries are kept as they are.
            var missingEntries = DefaultProximityTable.Length - tableEntries.Count;
            if (missingEntries > 0)
            {
                return tableEntries.Concat(Enumerable.Repeat(new ProximityAccessory(AccessoryType.Unknown, new NetworkAddress(NetworkAddress.ClearedAddress)), missingEntries)).ToArray();
            }
            return tableEntries.ToArray();
        }

        public static IEnumerable<GattVariable> EncodeProximityPairingTable(ProximityAccessory[] proximityPairingTable)
        {
            // Writes at most seven entries, each indexed by its position, so indexes 0 to 6 line
            // up with the decoder.
            return proximityPairingTable.Take(DefaultProximityTable.Length)
                 .Select((accessory, index) => new GattVariable("ProximityPairingTable", AccessoryFormatter.ConvertProximityAccessoryToGattBytes(accessory), index));
        }

        [PropertyEncoder("PairingTable")]
        public static IEnumerable<GattVariable> EncodePairingTable(Accessory[] pairingTable)
        {
            // Only proximity entries go to the GATT stream. BLE bondings live in the shadow, which
            // DecodePairingTable reads back through its declared dependency.
            return EncodeProximityPairingTable(pairingTable.OfType<ProximityAccessory>().ToArray());
        }

        [PropertyDecoder("PairingTable")]
        [PropertyDecoderDependencies("BleBondingShadowTable")]
        public static Accessory[] DecodePairingTable(ReadOnlyCollection<GattVariable> stream, BleBondingForFittingData[] bleBondingShadowTable)
        {
            // Without a shadow table, only the proximity slots are returned.
            if (bleBondingShadowTable == null)
            {
                return DecodeProximityPairingTable(stream);
            }
            var bleTable = ConvertBleBondingShadowTableToBle2AccessoryArray(bleBondingShadowTable).Cast<Accessory>().ToArray();
            return DecodeProximityPairingTable(stream).Concat(bleTable).ToArray();
        }

        [Adapter("PairingTable")]
        public IEnumerable<Accessory> PairingTableAdapter(IEnumerable<Accessory> accessories)
        {
            // Normalises assigned tables: proximity entries are sorted and limited, while BLE
            // entries are all kept but ordered paired first, with the existing order preserved
            // among equals.
            var onlyProximity = AccessoryFormatter.SortAndLimitProximity(accessories).Cast<Accessory>().ToArray();
            var onlyBle = accessories.OfType<Ble2Accessory>().ToArray();
            return onlyProximity.Concat(onlyBle.OrderByDescending(acc => acc.IsPaired)).ToArray();
        }
        #endregion
    }
}
