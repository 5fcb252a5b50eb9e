/*
 * Maps wireless product properties to firmware variables and GATT variables through static
 * encoder, decoder and validator methods that the attributes bind to property names. It also keeps
 * the accessory pairing table, which holds seven proximity entries followed by five BLE entries.
 * Over the Wideband24 protocol the proximity table is read and written through the
 * osWicoNetworkTable firmware variable. Over BLE a GATT write requests the table, notification
 * packets are reassembled into proximityPairingTable, and readRequestDone wakes the waiting
 * reader. While discoverability is on, update notifications keep that cached table current, and
 * the stored copy lives in the PairingTable blackboard property as ProximityPairingTable,
 * BLEBondingKeys and BTLEPairedDeviceNames GATT variables.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using NLog;
using CyveZo.Algorithm.Dooku2;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    // Properties whose DefaultValue, MinValue and MaxValue are equal, such as the table version,
    // key size and table lengths, can hold one value only; the lengths 7 and 5 match
    // DefaultProximityTable and DefaultBleTable.
    [Property("Os.IsMirrorServiceEnabled", typeof (bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram", IsShared = true)]
    [Property("Os.MirrorServiceTransportConfiguration", typeof (string), DefaultValue = "2.4 GHz", AllowedValues = new[] { "2.4 GHz", "MI", "2.4 GHz and MI" }, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram", IsShared = true,
         Description = "Selection of  transport layer for the mirror service based on HI capabilities")]
    [Property("Os.IsBleEnabled", typeof (bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.IsE2EBLEModeEnabled", typeof (bool), DefaultValue = false, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram", Description="E2E BLE mode should be enabled(value=true) only when it is a custom device")]
    [Property("Os.IsProximityEnabled", typeof (bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.PairingTableVersion", typeof (int), DefaultValue = PairingTableVersion, MinValue = PairingTableVersion, MaxValue = PairingTableVersion)]
    [Property("PairingTable", typeof (Accessory[]), MustNotBeNull = true, IsVisibleOn = "GlobalPropertiesProgram", IsNotForPreset = true, Description = "A pairing table for all accessories as updated by the end user/JALLERIX.")]
    [Property("BlePairingKeySize", typeof (int), DefaultValue = BleBondingkeySize, MinValue = BleBondingkeySize, MaxValue = BleBondingkeySize)]
    [Property("IsParingAsymmetric", typeof (bool), DefaultValue = true)]
    [Property("Os.IsMFIV2Enabled", typeof (bool), FromConfiguration = true, DefaultValue = false, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.IsMFIV2CallControlButtonEnabled", typeof(bool), FromConfiguration = true, DefaultValue = false, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.IsMFIV2OwnVoicePickupEnabled", typeof(bool), FromConfiguration = true, DefaultValue = false, IsVisibleOn = "")]
    [Property("Os.WirelessMode", typeof(string), DefaultValue = "Disabled", AllowedValues = new[] { "Disabled", "FlightModeDisabled", "FlightModeNotButtonInitiated", "FlightModeButtonInitiated" }, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.PairingTableNumberOfRC", typeof(int), DefaultValue = 1, MinValue=1,MaxValue=1)]
    [Property("Os.PairingTableNumberOfBtb", typeof(int), DefaultValue = 1, MinValue = 1, MaxValue = 1)]
    [Property("Os.PairingTableNumberOfSas", typeof(int), DefaultValue = 3, MinValue = 3, MaxValue = 3, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.PairingTableLength", typeof(int), DefaultValue = 7, MinValue = 7, MaxValue = 7)]
    [Property("Os.BlePairingTableLength", typeof(int), DefaultValue = 5, MinValue = 5, MaxValue = 5)]
    [HasManualStateMaintenance]
    public class WirelessConfiguration : BlackboardComponent
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Pairing.LowLevel");

        // Names looked up in the firmware variable collections passed to the decoders and used for
        // the variables the encoders build; LeaMicrophoneInputAvailability is instead a GATT
        // variable name.
        private const string OsWirelessModeFirmwareVariableName = "osWirelessMode";
        private const string OsProtocolsFirmwareVariableName = "osWlProtocols";
        private const string OsWmsTransportConfigFirmwareVariableName = "osWmsTransportConfig";
        private const string OsWlLeaVersion = "osWlLeaVersion";
        private const string OsWlCallCtrlBtnConfig = "osWlCallCtrlBtnConfig";
        private const string LeaMicrophoneInputAvailability = "LEAMicrophoneInputAvailability";
        private const string OsWirlessE2EModeFirmwareVariableName = "osWlMirrorModulation";


        // Returned by GetVersion and fixed as default, minimum and maximum of
        // Os.PairingTableVersion.
        private const int PairingTableVersion = 4;

        // Taken around each assignment of proximityPairingTable, which happens in the two
        // notification handlers and in PutProximityAccessoriesIntoRam.
        private readonly object proximityPairingLock = new object();

        // Byte length of the zeroed bonding key buffer in each default BLE entry, and the only
        // allowed value of BlePairingKeySize.
        public const int BleBondingkeySize = 46;
        public const string BleBondingkeys = "BLEBondingKeys";
        public const string BtlePairedDeviceNames = "BTLEPairedDeviceNames";

        // One flag for the whole component, written as the last step of SetDiscoverabilityStatus;
        // GetDiscoverabilityStatus returns it whatever channel is asked.
        private bool discoverabilityStatus;
        // Last proximity table decoded from a BLE notification or written over BLE; null until one
        // of those happens.
        private ProximityAccessory[] proximityPairingTable;
        // Accumulates the payload of a multi-packet update notification; null means no update
        // message is in progress.
        private byte[] bleNotificationResult;
        // Side of the last channel used for a BLE read or subscription; the handlers use it only
        // in log text.
        private Side currentSide;
        // Accumulates the payload of the read response; null until a packet with the expected
        // header arrives.
        private byte[] bleReadPairingTableResult;
        // Reset before each read request and set by PairingTableReceived once the whole table is
        // decoded.
        private ManualResetEventSlim readRequestDone = new ManualResetEventSlim(false);

        private static void LogTrace(string message)
        {
            Logger.Trace("I " + message);
        }

        // Bit layout of osWlProtocols: bit 0 BLE, bit 1 proximity, bit 2 mirror service; all three
        // on gives 0b111 = 7.
        private static readonly short _protocolsIsMirrorServiceEnabledMask = 1 << 2;
        private static readonly short _protocolsIsProximityEnabledMask = 1 << 1;
        private static readonly short _protocolsIsBleEnabledMask = 1 << 0;

        // Bit 0 of a transport code marks 2.4 GHz: codes 1 (2.4 GHz) and 3 (2.4 GHz and MI) have
        // it, code 2 (MI) does not. Zero means the mirror service is off.
        private static readonly short _mirrorServiceIs24GhzEnabledMask = 1 << 0;
        private static readonly short _mirrorServiceAllDisabled = 0;
        private static readonly Dictionary<string, short> MirrorServiceTransportConversion = new Dictionary<string, short> { { "2.4 GHz", 1 }, { "MI", 2 }, { "2.4 GHz and MI", 3 } };
        // Code 3 has no entry, so OsWirelessModeDecoder returns null for it.
        private static readonly Dictionary<string, short> WirelessModeConversion = new Dictionary<string, short> { { "Disabled", 0 }, { "FlightModeNotButtonInitiated", 1 }, { "FlightModeDisabled", 2 }, { "FlightModeButtonInitiated", 4 } };

        [PropertyDecoder("Os.IsMirrorServiceEnabled")]
        public static bool? IsMirrorServiceEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // Enabled is read from the transport variable, not from the osWlProtocols bit: any
            // nonzero transport code counts as enabled, and a missing variable gives false rather
            // than null.
            var mirrorServiceTransportConversion = vars.FirstOrDefault(va => va.Name == OsWmsTransportConfigFirmwareVariableName);
            return mirrorServiceTransportConversion != null && (short)mirrorServiceTransportConversion.Value != _mirrorServiceAllDisabled;
        }

        [PropertyDecoder("Os.IsProximityEnabled")]
        public static bool? IsProximityEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var os_protocols_value = vars.FirstOrDefault(va => va.Name == OsProtocolsFirmwareVariableName);
            // Null when osWlProtocols is absent; otherwise bit 1 decides, so 6 (0b110) gives true
            // and 5 (0b101) gives false.
            return os_protocols_value != null ? ((short)os_protocols_value.Value & _protocolsIsProximityEnabledMask) != 0 : (bool?) null;
        }

        [PropertyDecoder("Os.IsBleEnabled")]
        public static bool? IsBleEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var os_protocols_value = vars.FirstOrDefault(va => va.Name == OsProtocolsFirmwareVariableName);
            // Same as the proximity decoder but tests bit 0, so 5 gives true and 6 gives false.
            return os_protocols_value != null ? ((short)os_protocols_value.Value & _protocolsIsBleEnabledMask) != 0 : (bool?) null;
        }

        [PropertyEncoder("Os.IsBleEnabled", "Os.IsProximityEnabled", "Os.IsMirrorServiceEnabled", "Os.MirrorServiceTransportConfiguration")]
        public static FirmwareVariable IsMirrorServiceEnabledEncoder(bool isBleEnabled, bool isProximityEnabled, bool isMirrorServiceEnabled, string mirrorServiceTransportConfiguration)
        {
            // The protocols mirror bit is set only when the service is enabled and the chosen
            // transport includes 2.4 GHz: with MI alone, 2 & 1 = 0, so bit 2 stays clear. A
            // transport string outside the table throws KeyNotFoundException.
            var mirrorserviceProtocolValue = isMirrorServiceEnabled && (MirrorServiceTransportConversion[mirrorServiceTransportConfiguration] & _mirrorServiceIs24GhzEnabledMask) != 0;
            // Example: BLE on, proximity off, mirror on with 2.4 GHz and MI gives 4 | 0 | 1 = 5.
            var protocolsValue = (short)((mirrorserviceProtocolValue ? _protocolsIsMirrorServiceEnabledMask : 0) | (isProximityEnabled ? _protocolsIsProximityEnabledMask : 0)
                | (isBleEnabled ? _protocolsIsBleEnabledMask : 0));
            return new FirmwareVariable(OsProtocolsFirmwareVariableName, protocolsValue);
        }

        [PropertyDecoder("Os.MirrorServiceTransportConfiguration")]
        public static string MirrorServiceTransportConfigurationDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var mirrorServiceTransportConversion = vars.FirstOrDefault(va => va.Name == OsWmsTransportConfigFirmwareVariableName);
            // SingleOrDefault on the pairs yields a default KeyValuePair whose Key is null when no
            // code matches, so unknown codes, and 0 for all disabled, decode to null.
            var result = mirrorServiceTransportConversion == null ? null : MirrorServiceTransportConversion.SingleOrDefault(s => s.Value == (short) mirrorServiceTransportConversion.Value).Key;
            return (string.IsNullOrEmpty(result)) ? null : result;
        }

        [PropertyEncoder("Os.IsMirrorServiceEnabled", "Os.MirrorServiceTransportConfiguration")]
        public static FirmwareVariable MirrorServiceTransportConfigurationEncoder(bool isMirrorServiceEnabled, string mirrorServiceTransportConfiguration)
        {
            // Disabled writes 0 whatever transport is selected, which
            // IsMirrorServiceEnabledDecoder reads back as false; enabled with MI writes 2.
            var mirrorServiceTransportConversion = isMirrorServiceEnabled ? MirrorServiceTransportConversion[mirrorServiceTransportConfiguration] : _mirrorServiceAllDisabled;
            return new FirmwareVariable(OsWmsTransportConfigFirmwareVariableName, mirrorServiceTransportConversion);
        }

        [PropertyEncoder("Os.WirelessMode")]
        public static FirmwareVariable OsWirelessModeEncoder(string osWirelessMode)
        {
            // Example: FlightModeButtonInitiated writes 4; a string missing from the table throws
            // KeyNotFoundException.
            return new FirmwareVariable(OsWirelessModeFirmwareVariableName, WirelessModeConversion[osWirelessMode]);
        }

        [PropertyDecoder("Os.WirelessMode")]
        public static string OsWirelessModeDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var os_WirelessMode = vars.FirstOrDefault(va => va.Name == OsWirelessModeFirmwareVariableName);
            // An unmatched code gives a default pair and so a null key, as in the transport
            // decoder.
            return os_WirelessMode != null ? WirelessModeConversion.SingleOrDefault(s => s.Value == (short) os_WirelessMode.Value).Key : null;
        }

        [PropertyEncoder("Os.IsMFIV2Enabled")]
        public static FirmwareVariable IsMfiV2EnabledEncoder(bool isMfiV2Enabled)
        {
            // Enabled writes 2 and disabled writes 1.
            return new FirmwareVariable(OsWlLeaVersion, isMfiV2Enabled ? (short)0x0002 : (short)0x0001);
        }

        [PropertyDecoder("Os.IsMFIV2Enabled")]
        public static bool? IsMfiV2EnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var isMfiV2Enabled = FirmwareLookUp.LookUp(vars, OsWlLeaVersion);
            // Only 2 decodes as enabled; 1 or any other value gives false, and a missing variable
            // gives null.
            return isMfiV2Enabled != null ? (short) isMfiV2Enabled.Value == 2 : (bool?) null;
        }

        [PropertyEncoder("Os.IsMFIV2CallControlButtonEnabled")]
        public static FirmwareVariable IsMfiV2CallControlButtonEnabledEncoder(bool isMfiV2CallControlButtonEnabled)
        {
            // Writes 1 when enabled and 0 when disabled.
            return new FirmwareVariable(OsWlCallCtrlBtnConfig, (short)(isMfiV2CallControlButtonEnabled == false ? 0 : 1));
        }

        [PropertyDecoder("Os.IsMFIV2CallControlButtonEnabled")]
        public static bool? IsMfiV2CallControlButtonEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var isMfiV2CallControlButtonEnabled = FirmwareLookUp.LookUp(vars, OsWlCallCtrlBtnConfig);
            // Only 1 decodes as enabled; 0 or any other value gives false, and a missing variable
            // gives null.
            return isMfiV2CallControlButtonEnabled != null ? (short)isMfiV2CallControlButtonEnabled.Value == 1 : (bool?)null;
        }

        [PropertyEncoder("Os.IsMFIV2OwnVoicePickupEnabled")]
        public static GattVariable IsMfiV2OwnVoicePickupEnabledEncoder(bool isMfiV2OwnVoicePickupEnabled)
        {
            // Unlike its neighbours this encoder produces a GATT variable, not a firmware
            // variable, with 1 for on and 0 for off.
            return new GattVariable(LeaMicrophoneInputAvailability, isMfiV2OwnVoicePickupEnabled == false ? 0 : 1);
        }

        [PropertyDecoder("Os.IsMFIV2OwnVoicePickupEnabled")]
        public static bool? IsMfiV2OwnVoicePickupEnabledDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            // MFIv2 own voice pickup is either ON or OFF.  
            // Product side bool : MFIV2.OwnVoicePickUp = 1 => Bluetooth: 0x01 
            //                     MFIV2.OwnVoicePickUp = 0 => Bluetooth: 0x00 
            int? leaMicrophoneInputAvailability = GattVariableHelper.DecodeNumber<int>(LeaMicrophoneInputAvailability, stream);
            // Null when DecodeNumber yields no value; otherwise the number is compared against
            // MfiV2OwnVoicePickupEnum.On.
            return (leaMicrophoneInputAvailability.HasValue) ? leaMicrophoneInputAvailability == (int)MfiV2OwnVoicePickupEnum.On : (bool?)null;
        }


        [PropertyEncoder("Os.IsE2EBLEModeEnabled")]
        public static FirmwareVariable IsE2EBLEModeEnabledEncoder(bool isE2EBLEModeEnabled)
        {
            // The bool is converted by the ToBool extension, and the decoder below reverses it
            // with FromBool on the stored short.
            return new FirmwareVariable(OsWirlessE2EModeFirmwareVariableName, isE2EBLEModeEnabled.ToBool());
        }

        [PropertyDecoder("Os.IsE2EBLEModeEnabled")]
        public static bool? IsE2EBLEModeEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var protocols_value = vars.FirstOrDefault(va => va.Name == OsWirlessE2EModeFirmwareVariableName);
            // Null when the osWlMirrorModulation variable is absent.
            return protocols_value != null ? ((short)protocols_value.Value).FromBool() : (bool?)null;
        }

        // Each validator pairs Os.IsMFIV2Enabled with one button event property and delegates to
        // PushButton.ValidateEventAndIsMfiV2Enabled, passing the property name without its Os.
        // prefix.
        [PropertyValidator("Os.IsMFIV2Enabled", "Os.ButtonShortEvent")]
        public static void IsMfiV2EnabledButtonShortEventValidator(bool isMfiV2Enabled, string buttonShortEvent)
        {
            PushButton.ValidateEventAndIsMfiV2Enabled(isMfiV2Enabled, buttonShortEvent, "ButtonShortEvent");
        }

        [PropertyValidator("Os.IsMFIV2Enabled", "Os.ButtonLongEvent")]
        public static void IsMfiV2EnabledButtonLongEventValidator(bool isMfiV2Enabled, string buttonLongEvent)
        {
            PushButton.ValidateEventAndIsMfiV2Enabled(isMfiV2Enabled, buttonLongEvent, "ButtonLongEvent");
        }

        [PropertyValidator("Os.IsMFIV2Enabled", "Os.VolumeDownShortEvent")]
        public static void IsMfiV2EnabledVolumeDownShortEventValidator(bool isMfiV2Enabled, string volumeDownShortEvent)
        {
            PushButton.ValidateEventAndIsMfiV2Enabled(isMfiV2Enabled, volumeDownShortEvent, "VolumeDownShortEvent");
        }

        [PropertyValidator("Os.IsMFIV2Enabled", "Os.VolumeDownLongEvent")]
        public static void IsMfiV2EnabledVolumeDownLongEventValidator(bool isMfiV2Enabled, string volumeDownLongEvent)
        {
            PushButton.ValidateEventAndIsMfiV2Enabled(isMfiV2Enabled, volumeDownLongEvent, "VolumeDownLongEvent");
        }

        [PropertyValidator("Os.IsMFIV2Enabled", "Os.VolumeUpShortEvent")]
        public static void IsMfiV2EnabledVolumeUpShortEventValidator(bool isMfiV2Enabled, string volumeUpShortEvent)
        {
            PushButton.ValidateEventAndIsMfiV2Enabled(isMfiV2Enabled, volumeUpShortEvent, "VolumeUpShortEvent");
        }

        [PropertyValidator("Os.IsMFIV2Enabled", "Os.VolumeUpLongEvent")]
        public static void IsMfiV2EnabledVolumeUpLongEventValidator(bool isMfiV2Enabled, string volumeUpLongEvent)
        {
            PushButton.ValidateEventAndIsMfiV2Enabled(isMfiV2Enabled, volumeUpLongEvent, "VolumeUpLongEvent");
        }

        public bool GetDiscoverabilityStatus(Channel channel)
        {
            return discoverabilityStatus;
        }

        // On BLE, switching on from off first reads the table synchronously, then subscribes
        // PairingTableUpdateReceived so later pushes refresh proximityPairingTable; switching off
        // unsubscribes. For every protocol the NewPairingInformation event then runs with 1 or 0
        // and the AccessoryPairingTimeOut value. The flag is stored last, so a read that times out
        // throws before the flag changes and it stays false.
        public void SetDiscoverabilityStatus(Channel channel, bool onOff)
        {
            if (channel.CurrentProtocol == Protocols.Ble)
            {
                if (onOff)
                {
                    if (discoverabilityStatus == false)
                    {
                        //add these statements in order to avoid a bug 
                        currentSide = channel.Side;
                        // Clears any half-collected update so the first packet after subscribing
                        // starts a new message.
                        bleNotificationResult = null;
                        // This read attaches and detaches its own handler before the update
                        // handler is attached, so the read response is not also fed to
                        // PairingTableUpdateReceived.
                        BleReadProximityPairingTableFromRam(channel);
                        channel.SubscribeNotification(BleFitCharacteristics.NotifyName, PairingTableUpdateReceived);
                    }
                    else
                        LogTrace($"!!!! {channel.Side}'s {nameof(discoverabilityStatus)} has already been enabled");
                }
                else
                {
                    channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, PairingTableUpdateReceived);
                }
            }

            // Both values are cast to short, so AccessoryPairingTimeOut must hold a boxed short or
            // the unboxing throws InvalidCastException.
            Blackboard.Commands["OsEventHandler.ExecuteEventWithParameter"](channel, OsEvents.NewPairingInformation, (short)(onOff ? 0x0001 : 0x0000), (short)Blackboard.Properties["AccessoryPairingTimeOut"].Value);
            discoverabilityStatus = onOff;
        }

        public void SetDiscoverabilityStatusOverride(Channel channel, short value)
        {
            // Any value other than 2 throws NotSupportedException; 2 does the same as
            // SetDiscoverabilityStatus with true.
            if (value != 0x2)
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
            // Counts proximity slots only, 7, not the five BLE entries.
            return DefaultProximityTable.Length;
        }

        // Slot counts matching the layout of DefaultProximityTable: one Rc, one Btb, three Sas.
        internal static int NumberOfRcs = 1;
        internal static int NumberofBtbs = 1;
        internal static int NumberOfSass = 3;

        public IEnumerable<Pair<AccessoryType, int>> GetLimitsForPairingTable()
        {
            yield return new Pair<AccessoryType, int>(AccessoryType.Rc, NumberOfRcs);
            yield return new Pair<AccessoryType, int>(AccessoryType.Btb, NumberofBtbs);
            yield return new Pair<AccessoryType, int>(AccessoryType.Sas, NumberOfSass);
            // The rest of the proximity slots are Unknown: 7 - (1 + 1 + 3) = 2.
            yield return new Pair<AccessoryType, int>(AccessoryType.Unknown, DefaultProximityTable.Length - (NumberOfRcs + NumberofBtbs + NumberOfSass));
        }

        // Template for the proximity table in slot order, every address 0.
        // DecodeProximityPairingTable takes an entry's type from the slot at its index, so index 2
        // decodes as Sas and index 5 as Unknown.
        internal static ProximityAccessory[] DefaultProximityTable = new[]
        {
            new ProximityAccessory(AccessoryType.Rc, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.Btb, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.Sas, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.Sas, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.Sas, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.Unknown, new NetworkAddress(0)),
            new ProximityAccessory(AccessoryType.Unknown, new NetworkAddress(0))
        };

        // Template for the five BLE entries: empty name, address 0 and a zeroed key buffer of
        // BleBondingkeySize bytes.
        internal static SimpleBleAccessory[] DefaultBleTable = new[]
        {
            new SimpleBleAccessory("", 0, new byte[BleBondingkeySize]),
            new SimpleBleAccessory("", 0, new byte[BleBondingkeySize]),
            new SimpleBleAccessory("", 0, new byte[BleBondingkeySize]),
            new SimpleBleAccessory("", 0, new byte[BleBondingkeySize]),
            new SimpleBleAccessory("", 0, new byte[BleBondingkeySize])
        };

        public IEnumerable<Accessory> CreateCleanPairingTable()
        {
            // Yields 7 proximity entries followed by 5 BLE entries, the 12 that
            // ValidatePairingTable expects.
            return CreateCleanProximityTable().Cast<Accessory>().Concat(CreateCleanBleTable());
        }

        private static IEnumerable<ProximityAccessory> CreateCleanProximityTable()
        {
            // Builds new instances from the template's type, address and super type, so callers
            // get objects separate from the shared static array.
            return DefaultProximityTable.Select(acc => new ProximityAccessory(acc.AccessoryType, acc.NetworkAddress, acc.SuperType));
        }

        private static IEnumerable<SimpleBleAccessory> CreateCleanBleTable()
        {
            // BLE entries are copied through Clone instead of a constructor.
            return DefaultBleTable.Select(acc => acc.Clone() as SimpleBleAccessory);
        }

        // Runs a blocking request and response: the handler and the wait event are prepared before
        // the GATT write so a fast reply is caught, and Reset discards a signal left from an
        // earlier read. Wait takes the timeout in milliseconds.
        private void BleReadProximityPairingTableFromRam(Channel channel)
        {
            currentSide = channel.Side;
            bleReadPairingTableResult = null;
            channel.SubscribeNotification(BleFitCharacteristics.NotifyName, PairingTableReceived);
            readRequestDone.Reset();
            try
            {
                var cmdBytes = new byte[] { 0x34, 0x00, 0x00, 0x00 };

                Logger.Trace("I {0} is sending proximity pairing table read request: {1}", channel.Side, cmdBytes.ToHexString());
                channel.WriteGatt(BleFitCharacteristics.EventName, cmdBytes);
                Logger.Trace("I {0} has sent the proximity pairing table read request.", channel.Side);

                // The wait uses the AccessoryPairingTimeOut property. If the table has not
                // arrived by then, a ProductException is thrown.
                if (!readRequestDone.Wait((short)Blackboard.Properties["AccessoryPairingTimeOut"].Value))
                {
                    throw new ProductException(String.Format("{0} did not receive the proximity pairing table in time.", channel.Side));
                }
                Logger.Trace("I {0} has receieved the proximity pairing table.", channel.Side);
            }
            finally
            {
                // Runs on success, timeout or any exception, so the read handler is detached in
                // every case before the method returns.
                channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, PairingTableReceived);
            }
        }

        // Reassembles the read response. fullSize is 7 × 4 + 4 = 32 bytes, eight 32-bit values
        // holding seven accessories and one extra integer. A first packet is recognised by a
        // 16-bit length of 34 (32 plus 2) read with BitConverter from bytes 0–1, and by rspId and
        // rspInst in bytes 2 and 3; its four header bytes are dropped.
        private void PairingTableReceived(object sender, BleNotificationEventArgs args)
        {
            const int preStatus = 2;
            const int rspId = 0x13;
            const int rspInst = 0x34;
            byte[] resultPart = args.Value.ToArray();
            int fullSize = DefaultProximityTable.Length * 4 + 4;

            LogTrace($"PairingTableReceived({currentSide}): {resultPart.ToHexString()}, expected full size is: {fullSize:X}");

            if (bleReadPairingTableResult != null)
            {
                LogTrace($"Getting the rest of data for the pairing table({currentSide}) read");
                // Once a start has been seen, every later packet is appended without a header
                // check and the total is cut to 32. Example: a 20-byte first packet leaves 16 data
                // bytes; a second 20-byte packet makes 36, cut to 32, which completes the table.
                bleReadPairingTableResult = bleReadPairingTableResult.Concat(resultPart).Take(fullSize).ToArray();
            }
            else if (BitConverter.ToUInt16(resultPart, 0) - preStatus == fullSize && resultPart[2] == rspId && resultPart[3] == rspInst)
            { // check to see if it is the beginning of the response message 
                LogTrace($"Getting the first data packet for the pairing table ({currentSide})");
                bleReadPairingTableResult = resultPart.Skip(4).ToArray();
            }
            else
            {
                // Packets that arrive while no response is in progress and lack the header are
                // dropped.
                LogTrace($"Ignore the garbage data for {currentSide}");
            }

            if (bleReadPairingTableResult != null && bleReadPairingTableResult.Length >= fullSize)
            {
                LogTrace($"Got full data for the pairing table({currentSide}): {bleReadPairingTableResult.ToHexString()} ");
                lock (proximityPairingLock)
                {
                    var formattedResult = bleReadPairingTableResult.Take(fullSize).ToArray();
                    // Eight ints take exactly the 32 bytes; BlockCopy copies raw bytes, so each
                    // int is read in host byte order.
                    var symbols = new int[DefaultProximityTable.Length + 1];
                    Buffer.BlockCopy(formattedResult, 0, symbols, 0, symbols.Length * sizeof(int));
                    proximityPairingTable = AccessoryFormatter.UnpackAccessoriesFromSymbol(symbols).ToArray();
                }
                // Cleared before signalling so the next read starts from a header again.
                bleReadPairingTableResult = null;
                Logger.Trace("I Notifiy the requester that the read is done");
                // Wakes BleReadProximityPairingTableFromRam, which is blocked in Wait.
                readRequestDone.Set();
            }
        }

        // Reassembles pushes of the table while discoverability is on. Unlike
        // PairingTableReceived, the start test reads only byte 0 as the length, so it must be 34,
        // and byte 2 must equal rspInst; bytes 1 and 3 are not checked. fullSize is again 7 × 4 +
        // 4 = 32, and the four header bytes are skipped.
        private void PairingTableUpdateReceived(object sender, BleNotificationEventArgs args)
        {
            const int preStatus = 2;
            const int preStatus2 = 4;
            const int rspInst = 0x12;
            byte[] resultPart = args.Value.ToArray();
            int fullSize = DefaultProximityTable.Length * 4 + preStatus2;

            LogTrace($"PairingTableUpdateReceived({currentSide}): {resultPart.ToHexString()}, expected full size is: {fullSize:X}");

            // Continuation packets are appended only while fewer than 32 bytes are held; a packet
            // that is neither a continuation nor a valid start is ignored, as there is no else
            // branch.
            if (bleNotificationResult != null && bleNotificationResult.Length < fullSize)
            {
                LogTrace($"Getting the rest of data for the pairing table ({currentSide})");
                bleNotificationResult = bleNotificationResult.Concat(resultPart).Take(fullSize).ToArray();
            }
            else if (resultPart[0] - preStatus == fullSize && resultPart[2] == rspInst)
            { // check to see if it is the beginning of the response message 
                LogTrace($"Getting the first data packet for the pairing table ({currentSide})");
                bleNotificationResult = resultPart.Skip(preStatus2).ToArray();
            }

            // Once complete, the table is replaced under the lock and the buffer reset to null; no
            // waiter is signalled on this path.
            if (bleNotificationResult != null && bleNotificationResult.Length >= fullSize)
            {
                LogTrace($"Got full data for the pairing table({currentSide}): ");
                lock (proximityPairingLock)
                {
                    var formattedResult = bleNotificationResult.Take(fullSize).ToArray();
                    var symbols = new int[DefaultProximityTable.Length + 1];
                    Buffer.BlockCopy(formattedResult, 0, symbols, 0, symbols.Length * sizeof(int));
                    proximityPairingTable = AccessoryFormatter.UnpackAccessoriesFromSymbol(symbols).ToArray();
                }
                bleNotificationResult = null;
            }
        }

        // Over Wideband24 the table is read from the device on every call. Over BLE a fresh read
        // is made only when discoverability is off; when it is on, the table kept current by
        // update notifications is returned, which is null if nothing has been received or written
        // yet.
        private IEnumerable<ProximityAccessory> GetProximityAccessoriesFromRam(Channel channel)
        {
            if (channel.CurrentProtocol == Protocols.Wideband24)
            {
                const int symbolCount = 7 + 1; // 7 accessories + 1 integer representing the unclaimed region
                var symbols = new int[symbolCount];
                var networkTableVariable = Blackboard.Firmware.Variables["osWicoNetworkTable"];
                networkTableVariable.Read(channel);
                // The variable holds shorts; its first 32 bytes, 16 shorts, become 8 ints in host
                // byte order.
                Buffer.BlockCopy((short[])networkTableVariable.Value, 0, symbols, 0, symbolCount * sizeof(int));
                LogTrace($"Get pairing table from RAM ({channel.Side}): {symbols.GetValueInBytes(0, 4).ToHexString()}");
                return AccessoryFormatter.UnpackAccessoriesFromSymbol(symbols).ToArray();
            }
            
            if (discoverabilityStatus == false)
            {
                //add these statements in order to avoid a bug 
                BleReadProximityPairingTableFromRam(channel);
            }
            return proximityPairingTable;
        }

        // Only the proximity part comes from device RAM; the BLE part is taken from the stored
        // PairingTable property, or from the clean template when the property is null or not an
        // Accessory array.
        public IEnumerable<Accessory> GetAccessoriesFromRam(Channel channel)
        {
            var proximityAccessories = GetProximityAccessoriesFromRam(channel);
            var accessories = Blackboard.Properties["PairingTable"].Value as Accessory[];
            IEnumerable<SimpleBleAccessory> bleAccessories;
            // Handles the case where PairingTable has not been initialized.
            if (accessories != null)
            {
                bleAccessories = accessories.OfType<SimpleBleAccessory>();
            }
            else
            {
                bleAccessories = CreateCleanBleTable();
            }

            // A null proximity result, possible on BLE before any table has arrived, falls back to
            // the clean template.
            return (proximityAccessories ?? CreateCleanProximityTable()).Cast<Accessory>().Concat(bleAccessories);
        }

        // Sorts and limits the proximity entries, then packs them into ints with
        // AccessoryFormatter and into bytes with BitConverter in host order. Over Wideband24 the
        // bytes overwrite the start of the firmware variable's existing array before it is
        // written. Over BLE they go out as one large GATT write and the cache is updated; the
        // cache is left unchanged on the Wideband24 path.
        public void PutProximityAccessoriesIntoRam(Channel channel, IEnumerable<Accessory> accessories)
        {
            // sort accessories
            var proximityAccessories = accessories.SortAndLimitProximity().ToArray();

            var symbols = AccessoryFormatter.FormatAsSymbol(proximityAccessories).SelectMany(a => BitConverter.GetBytes(a)).ToArray();

            Logger.Trace("Writting pairing table into HI({0}) ram: {1}", channel.Side, symbols.ToHexString());
            if (channel.CurrentProtocol == Protocols.Wideband24)
            {
                var networkTableVariable = Blackboard.Firmware.Variables["osWicoNetworkTable"];
                // BlockCopy throws ArgumentException if symbols is longer than the variable's
                // array in bytes.
                Buffer.BlockCopy(symbols, 0, (Array)networkTableVariable.Value, 0, symbols.Length);
                networkTableVariable.Write(channel);

                return;
            }

            //we're using BLE protocol
            channel.WriteGattLargeBuffer(OsBleEvents.NewPairingInformationFromProducttoFw, symbols);
            // Caching on BLE lets GetProximityAccessoriesFromRam return this table while
            // discoverability is on, without another read.
            lock (proximityPairingLock)
            {
                proximityPairingTable = proximityAccessories;
            }
            return;
        }

        public IEnumerable<Accessory> PutAccessoriesIntoRam(Channel channel, IEnumerable<Accessory> accessories)
        {
            // The input is materialised once so it is not enumerated twice; only proximity entries
            // reach RAM, and the original sequence object is returned, BLE entries included.
            var accessoriesArray = accessories as Accessory[] ?? accessories.ToArray();
            PutProximityAccessoriesIntoRam(channel, accessoriesArray.SortAndLimitProximity());

            // return the rest as is
            return accessories;
        }

        // Normalises a table assigned to PairingTable into one array. Sorted and limited proximity
        // entries come first, then BLE entries that have been sorted, limited and passed through
        // ReorderBleAccessories.
        [Adapter("PairingTable")]
        public IEnumerable<Accessory> PairingTableAdapter(IEnumerable<Accessory> accessories)
        {
            var accessoriesArray = accessories as Accessory[] ?? accessories.ToArray();
            var ble = ReorderBleAccessories(accessoriesArray.OfType<SimpleBleAccessory>().SortAndLimitBle()).ToArray();

            return accessoriesArray.SortAndLimitProximity()
                     .Cast<Accessory>()
                     .Concat(ble)
                     .ToArray();
        }

        // this is a hack that is here to circumvent firmware ordering the the paired BLE items first.
        // because of this the name/bleAddress might not conform to what is on disk. so we swap around all the names/bleAddresses.
        private IEnumerable<BleAccessory> ReorderBleAccessories(IEnumerable<SimpleBleAccessory> accessories)
        {
            // Returns the stored entries, not the incoming ones; the incoming list contributes
            // only its paired flags. Each incoming entry at position i that is not paired makes
            // the stored entry at i call UnPair, and the stored entries are then ordered paired
            // first, keeping their relative order. Example: incoming [paired, unpaired, paired]
            // and stored [A, B, C] give B.UnPair() and, if A and C are paired, [A, C, B].
            var accessoriesArray = (accessories as SimpleBleAccessory[]) ?? accessories.ToArray();
            var pairingTable = Blackboard.Properties["PairingTable"].Value as Accessory[];
            // With no stored table, the incoming entries stand in for the stored ones.
            var pairingEntries = pairingTable == null ? accessoriesArray : pairingTable.OfType<SimpleBleAccessory>().ToArray();
            int i = 0;
            foreach (var entry in accessoriesArray)
            {
                if (entry.IsPaired == false)
                {
                    pairingEntries[i].UnPair();
                }
                i++;
            }
            return pairingEntries.OrderByDescending(bleEntry => bleEntry.IsPaired).ToArray();
        }

        public IEnumerable<Accessory> PutAccessoriesIntoNvram(Channel channel, IEnumerable<Accessory> accessories)
        {
            // Writes nothing through the channel; the NVRAM path only updates the PairingTable
            // property via PutAccessoriesIntoLayoutItem.
            return PutAccessoriesIntoLayoutItem(accessories);
        }
        public IEnumerable<Accessory> PutAccessoriesIntoLayoutItem(IEnumerable<Accessory> accessories)
        {
            var accessoriesArray = accessories as Accessory[] ?? accessories.ToArray();
            // Proximity entries come first, then BLE entries after SortAndLimitBle; unlike
            // PairingTableAdapter, no ReorderBleAccessories step is applied here.
            var returnedList = accessoriesArray.SortAndLimitProximity().Cast<Accessory>().Concat(accessoriesArray.OfType<SimpleBleAccessory>().SortAndLimitBle()).ToArray();
            Blackboard.Properties["PairingTable"].Value = returnedList;
            return returnedList;
        }

        public IEnumerable<Accessory> GetAccessoriesFromNvram(Channel channel)
        {
            // Null when the property is unset or holds something other than an Accessory array.
            return Blackboard.Properties["PairingTable"].Value as Accessory[];
        }

        public IEnumerable<Accessory> GetAccessoriesFromFittingBlock()
        {
            // Returns null when the GattDatabase layout item or the fitting block is missing, or
            // when no GattVariableSynchronizer is registered; in the last case the fitting block
            // has already been copied into the layout item.
            var gattDatabaseWithNoBackupItem = Blackboard.StorageLayout.LayoutItems["GattDatabase"] as GattDatabaseWithNoBackupItem;
            var fittingBlock = Blackboard.StorageLayout.FittingBlock;
            if (gattDatabaseWithNoBackupItem == null || fittingBlock == null)
            {
                return null;
            }
            fittingBlock.CopyDataInto(gattDatabaseWithNoBackupItem);
            var NVMsynchronizer = Blackboard.Synchronizers.Values.OfType<GattVariableSynchronizer>().FirstOrDefault();
            if (NVMsynchronizer == null)
            {
                return null;
            }
            // The first synchronizer decodes the GATT database and assembles the variable stream
            // that both table decoders read.
            NVMsynchronizer.DecodeGattDB();
            var streamItems = NVMsynchronizer.CreateAssembledItems();

            var proximityParingTableArray = DecodeProximityPairingTable(streamItems);
            var blePairingTableArray = DecodeBlePairingTable(streamItems);

            Accessory[] pairingTable;
            ConsolidatePairingTable(proximityParingTableArray, blePairingTableArray, out pairingTable);

            return pairingTable;
        }

        public static void ConsolidatePairingTable(ProximityAccessory[] proximityPairingTable, SimpleBleAccessory[] blePairingTable, out Accessory[] PairingTable)
        {
            // Either part may be null and is then replaced by the clean template, so two null
            // parts give 7 + 5 = 12 entries; proximity entries come first in every case.
            var proximityAccessory = proximityPairingTable ?? CreateCleanProximityTable().ToArray();
            var bleAccessory = blePairingTable ?? CreateCleanBleTable().ToArray();
            PairingTable = proximityAccessory.Cast<Accessory>().Concat(bleAccessory).ToArray();
        }

        [PropertyValidator("PairingTable")]
        public static void ValidatePairingTable(Accessory[] table)
        {
            if (table != null)
            {
                // A wrong length is only logged, so the table is still accepted; a null table is
                // not checked.
                if (table.Length != 12)
                {
                    LogTrace("invalid length: " + table.Length);
                }
            }
        }

        public static ProximityAccessory[] DecodeProximityPairingTable(ReadOnlyCollection<GattVariable> stream)
        {
            // ProximityPairingTable variables are taken in Index order; indexes 0 to 6 get the
            // type of that slot in DefaultProximityTable, and any other index gets Unknown.
            var accessories = stream
                .Where(vv => vv.Name == "ProximityPairingTable")
                .OrderBy(vv => vv.Index)
                .Select(gv => AccessoryFormatter.GetProximityAccessoryFromGattBytes(
                    gv.Value as byte[], 
                    gv.Index < DefaultProximityTable.Length && gv.Index >= 0 ? DefaultProximityTable[gv.Index].AccessoryType : AccessoryType.Unknown))
                .ToList();

            // Short streams are padded with Unknown entries at the cleared address, so 5 variables
            // give 2 padding entries; more than 7 are returned as they are.
            var missing = DefaultProximityTable.Length - accessories.Count;
            if (missing > 0)
            {
                return accessories.Concat(Enumerable.Repeat(new ProximityAccessory(AccessoryType.Unknown, new NetworkAddress(NetworkAddress.ClearedAddress)), missing)).ToArray();
            }
            return accessories.ToArray();
        }

        public static IEnumerable<GattVariable> EncodeProximityPairingTable(ProximityAccessory[] proximityPairingTable, bool os_IsSasPresetEnabled)
        {
            // At most 7 entries are encoded, each tagged with its position as the GATT index, so
            // DecodeProximityPairingTable can restore the order and slot type.
            return proximityPairingTable.Take(DefaultProximityTable.Length).Select((accessory, index) => new GattVariable("ProximityPairingTable", accessory.ConvertProximityAccessoryToGattBytes(os_IsSasPresetEnabled), index));

        }

        [PropertyEncoder("PairingTable", "Os.IsSasPresetEnabled", "BlePairingKeySize")]
        public static IEnumerable<GattVariable> EncodePairingTable(Accessory[] pairingTable, bool os_IsSasPresetEnabled, int blePairingKeySize)
        {
            // Entries are split by type, so the proximity variables come before the BLE variables
            // in the result.
            var proximityGattVariables = EncodeProximityPairingTable(pairingTable.OfType<ProximityAccessory>().ToArray(), os_IsSasPresetEnabled);
            var bleGattVariables = EncodeBlePairingTable(pairingTable.OfType<SimpleBleAccessory>().ToArray(), blePairingKeySize);

            return proximityGattVariables.Concat(bleGattVariables);
        }

        [PropertyDecoder("PairingTable")]
        public static Accessory[] DecodePairingTable(ReadOnlyCollection<GattVariable> stream)
        {
            // This is the PairingTable (Doesn't contain pro 4 ble info)
            var proximityPairingTableArray = DecodeProximityPairingTable(stream);
            // physical PairingTable special handling
            var blePairingTableArray = DecodeBlePairingTable(stream);
            Accessory[] pairingTable;
            ConsolidatePairingTable(proximityPairingTableArray, blePairingTableArray, out pairingTable);
            return pairingTable;
        }

        public static SimpleBleAccessory[] DecodeBlePairingTable(ReadOnlyCollection<GattVariable> gattVariables)
        {
            // Bonding key buffers are taken in Index order, and names from BTLEPairedDeviceNames
            // are paired with them by position.
            var pairingInfoByteArrays = gattVariables
                .Where(gattVariable => gattVariable.Name == BleBondingkeys)
                .OrderBy(gattVariable => gattVariable.Index)
                .Select(gattVariable => gattVariable.Value as byte[])
                .ToArray();
            // The address is read from the 7 bytes at offset 33, most significant first: bytes 00
            // 00 00 00 00 01 02 give 0x0102 = 258.
            var bleAddresses = pairingInfoByteArrays.Select(
                pairingInfo => pairingInfo.SubArray(33, 7).Aggregate(0L, (accumulated, value) => (accumulated << 8) + value))
                    .ToArray();

            var names = GattVariableHelper.DecodeStringArray(BtlePairedDeviceNames, gattVariables);

            // A count mismatch throws ProductException instead of pairing names with the wrong
            // keys.
            if (pairingInfoByteArrays.Length != names.Length)
            {
                throw new ProductException("Size mismatches between BLEBondingKeys and BTLEPairedDeviceNames.");
            }

            // Paired entries are moved to the front; OrderByDescending keeps the stored order
            // within each group.
            var blePairingTable = Enumerable.Range(0, pairingInfoByteArrays.Length).Select(
                index => new SimpleBleAccessory(names[index], bleAddresses[index], pairingInfoByteArrays[index]))
                .OrderByDescending(accessory => accessory.IsPaired).ToArray();
            return blePairingTable;

        }
        public static IEnumerable<GattVariable> EncodeBlePairingTable(SimpleBleAccessory[] blePairingTable, int blePairingKeySize)
        {
            // Lazy iterator: for each entry it yields two variables sharing one index, the key
            // bytes and then the name, numbered by position in the array.
            int index = 0;
            foreach (var ble in blePairingTable)
            {
                yield return new GattVariable(BleBondingkeys, ble.GetBytes(), index);
                yield return new GattVariable(BtlePairedDeviceNames, ble.Name, index);
                index++;
            }
        } 
    }
}
