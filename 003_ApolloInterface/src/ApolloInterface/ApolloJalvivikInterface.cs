/*
 * Wraps a USB accessory transport in a command set for a device under test. Most public methods
 * follow one pattern: build a request with the outgoing packet factory, write its payload through
 * transportLayer, read one reply, and parse it with the incoming packet factory. Success is
 * usually judged by whether the parsed reply carries data, and multi-byte values are unpacked by
 * hand from fixed offsets. A caller constructs an instance, calls Open, and then issues commands.
 * Each request is followed directly by its own read on the shared transport. Higher-level routines
 * such as WriteSerialNumber and the two Epson checks chain these single-command methods into
 * read-modify-write or write-and-verify sequences.
 */
using System;
using System.Linq;


namespace ApolloInterface
{
    /// <summary>
    /// provides interface to apolo JALVIVIK
    /// </summary>
    public class ApolloJalvivikInterface
    {
        /// <summary>
        /// Base value for the BLE event numbers below, so the disconnect event is 17 and the
        /// advertising report event is 29.
        /// </summary>
        private const int BLE_GAP_EVT_BASE = 16;

        /// <summary>
        /// Bluetooth Low Energy event types seen by JALVIVIK
        /// </summary>
        public enum BleEvents
        {
            /// <summary>
            /// 16 + 1 = 17.
            /// </summary>
            BLE_GAP_EVT_DISCONNECTED = BLE_GAP_EVT_BASE + 1,
            /// <summary>
            /// 16 + 13 = 29.
            /// </summary>
            BLE_GAP_EVT_ADV_REPORT = BLE_GAP_EVT_BASE + 13,
        };

        /// <summary>
        /// Struct to keep track of BLE events
        /// </summary>
        public struct ConnectionEvents
        {
            /// <summary>
            /// Plain counters for three kinds of BLE activity. No method of this class fills them
            /// in.
            /// </summary>
            public int adv_reports;
            public int connection_events;
            public int disconnection_events;
        };

        /// <summary>
        /// Debug commands supported by JALVIVIK
        /// </summary>
        public enum DebugSubCommand
        {
            /// <summary>
            /// Values in this enum travel as the first data byte of a DEBUG (0xea) request, as
            /// ExecDebug and ExecGetRSSI show.
            /// </summary>
            GET_CHIP_INFO = 1,
            PHOTO_SWITCH = 5,
            LED_STATUS = 7,
            GET_BATTERY_LEVEL = 10,
            GET_CHARGING_MODE = 11,
            GET_PMU_REG = 15,
            SET_PMU_REG = 16,
            DEBUG_SET_PWM_DUTY_CYCLE = 18,
            DEBUG_GET_RHI_BLE_INFO = 19,
            DEBUG_CHANGE_RSSI_THRESHOLD = 20,
            DEBUG_GET_TX_DRV_PWM_INFO = 21,
            DEBUG_SET_HI_PWM_POWER = 22,
            DEBUG_GET_FLASH_RSSI_FILTER_VALUE = 24,
            DEBUG_GET_ACTIVE_RSSI_FILTER_VALUE = 25,
            DEBUG_GET_FSM_INFO = 26,
            DEBUG_READ_SEIKO_EPSON = 27,
            DEBUG_WRITE_SEIKO_EPSON = 28,
            DEBUG_POWER_SEIKO_EPSON = 29,
            DEBUG_SOFT_RESET_SEIKO_EPSON = 30,
            DEBUG_POLL_LOG = 31,
            DEBUG_BLOCK_SEIKO_EPSON = 32,
            DEBUG_WRITE_EPSON_ROUTER = 33,
        }

        /// <summary>
        /// JALVIVIK test commands supported by JALVIVIK
        /// </summary>
        public enum TestSubCommand
        {
            /// <summary>
            /// Values in this enum travel as the first data byte of a COMMAND_TEST (0xeb) request.
            /// Several methods below send the same numbers as hex literals instead of enum members.
            /// </summary>
            TEST_PMU_ENABLE_CHARGING = 19,
            TEST_LED_SEQUENCER_CMD = 34,
            TEST_LED_SEQUENCER_INFO = 35,
            TEST_READ_FLASH_WORD = 65,
            TEST_WRITE_FLASH_WORD = 66,
            TEST_ERASE_FLASH_PAGE = 67,
            TEST_GET_LID_CMD = 82,
            TEST_GET_BLE_IRK_INFO = 145,
            TEST_BLOCK_BLE_EVENTS = 146,
            TEST_GET_BLE_NETWORK_IDS = 147,
            TEST_GET_BLE_CONNECTION_EVENTS = 148,
            TEST_SET_BLE_PEER_ADDRSS = 149,
            TEST_SIM_BLE_EVENT = 150,
            TEST_CLEAR_BLE_NETWORK_ID = 151,
            TEST_EMC_BEGIN = 154,
            TEST_EMC_CONNECTION_STATUS = 155,
            TEST_EMC_REPORT = 156,
            TEST_EMC_END = 157,

            // Config Region Commands
            TEST_CONFIG_VERSION = 225,
            /// <summary>
            /// Implicit numbering continues from 225, so this is 226 (0xE2), and it matches the
            /// literal GetDutId sends.
            /// </summary>
            TEST_CONFIG_REGION_DUT_ID,
            /// <summary>
            /// Implicitly 227 (0xE3), the subcommand ReadSerialNumber sends.
            /// </summary>
            TEST_CONFIG_REGION_SERIAL_NUMBER,
            /// <summary>
            /// Implicitly 228 (0xE4), matching the literal in GetVariantType.
            /// </summary>
            TEST_CONFIG_REGION_VARIANT,
            /// <summary>
            /// Implicitly 229 (0xE5), matching the literal in GetCalibrationValue. The value 230 is
            /// left unassigned because the next member is set explicitly.
            /// </summary>
            TEST_CONFIG_REGION_CALIB_VALUE,
            /// <summary>
            /// 231 is 0xE7, the literal ReadBleAddress sends. GetBleAddress sends the same value
            /// through this member.
            /// </summary>
            TEST_CONFIG_REGION_BLE_ADDRESS = 231
        }

        /// <summary>
        /// Structure containing hardware version ids
        /// </summary>
        public enum HardwareIds
        {
            // AKA serial number = 3018N941W02457.
            // normal, no GEMaFET, high RSSI.
            // Red (!), AccPwr on.
            Apollo6 = 0,

            // AKA serial number = 3018K941101052.
            // Eye region red & 1 missing, AccPwr on does not light power LED.
            // Slot stuck in CFG_ACT_READ_CFG.
            Apollo5_1 = 1,

            // AKA serial number = 3018K941101052.
            Magneto = 2,

            // Serial Number = 3018K941102443.
            // Eyes region red, & 1 missing, AccPwr on does light power LED.
            // Status readout on right side only (odd)
            Apollo5_3 = 3,

            // Serial Number = 3018L941102105.
            // perfect.
            // Main battery voltage reads 13.364V when measured at charger as 16.75V.
            // Main error is of voltage drops as returns from slot state over  a 100ms or so period to original as reads discovery.
            Apollo6v1 = 4,

            /// <summary>
            /// GetHardwareVersion casts the reply byte straight to this enum. A byte with no
            /// matching member passes through as an unnamed enum value rather than being mapped to
            /// Illegal.
            /// </summary>
            Apollo7 = 5,

            // Unknown
            Illegal = 255
        }

        /// <summary>
        /// Light switch status
        /// </summary>
        public enum LidStatus
        {
            /// <summary>
            /// The device reports lid state as a single byte. ExecGetLidStatus casts that byte
            /// through sbyte, so 0x00 and 0x01 land on these two members.
            /// </summary>
            LID_CLOSED = 0x00,
            LID_OPEN = 0x01,
            /// <summary>
            /// -1 can never come from a plain byte, so it serves as the failure result. Through the
            /// sbyte cast in ExecGetLidStatus, a reply byte of 0xFF also maps here.
            /// </summary>
            LID_STATUS_UNKNOWN = -1
        }

        /// <summary>
        /// Modulation types supported by JALVIVIK
        /// </summary>
        public enum Modulation
        {
            /// <summary>
            /// No explicit values are given, so these members number 0 to 7 in order. The start-TX
            /// and start-RX methods send that ordinal as their first data byte; for example,
            /// Bit125K is sent as 4.
            /// </summary>
            Bit1M,
            Bit2M,
            Bit1MBle,
            Bit2MBle,
            Bit125K,
            Bit250K,
            Bit500K,
            None
        }

        /// <summary>
        /// Meta commands supported by pd_dev
        /// </summary>
        public enum Command
        {
            /// <summary>
            /// Each value is the command code handed to outpacket.Create and inpacket.Create. The
            /// in-factory is given the same code, presumably so it can match the reply to its
            /// request.
            /// </summary>
            CONFIGURATION_GET_INFO = 0x90,
            PT_COMMAND_EPSON_COIL_TEST = 0x99,
            PT_COMMAND_RESET_EPSON_CHIP = 0x9a,
            PT_COMMAND_WRITE_IIC_WORD = 0x9b,
            PT_COMMAND_READ_IIC_WORD = 0x9c,
            PT_COMMAND_WRITE_IIC_BYTE = 0x9d,
            PT_COMMAND_READ_IIC_BYTE = 0x9e,
            PT_GET_PMU_TYPE = 0x9f,
            /// <summary>
            /// FLASH_READ and PT_FLASH_READ share 0xa0, so they are the same command under two
            /// names. ExecProductionTestFlashRead uses FLASH_READ.
            /// </summary>
            FLASH_READ = 0xa0,
            PT_FLASH_READ = 0xa0,
            PT_FLASH_WRITE = 0xa1,
            PT_FLASH_ERASE = 0xa3,
            PT_ACTIVATE = 0xb0,
            PT_QUERY = 0xb1,
            PT_SET_LED = 0xb2,
            PT_CLEAR_LED = 0xb3,
            PT_RESET = 0xb4,
            PT_START_CONT_TX = 0xb5,
            PT_STOP_CONT_TX = 0xb6,
            PT_SET_PWM = 0xb7,
            PT_READ_BATTERY_LEVEL = 0xb8,
            PT_READ_LIGHT_SWITCH = 0xb9,
            PT_SET_TX_POWER = 0xba,
            PT_START_CONT_RX = 0xbb,
            PT_STOP_CONT_RX = 0xbc,
            PT_READ_RSSI = 0xbd,
            PT_READ_MIN_MAX_DETECT_VOLTAGE = 0xbe,
            PT_SET_RF = 0xbf,
            LOOPBACK = 0xc1,
            PT_SHIPPING_MODE = 0xc2,
            PT_SET_PWM_FREQ = 0xc4,
            PT_GET_HW_ID = 0xc5,
            PT_ENABLE_INTERNAL_BATTERY_CHARGING = 0xc6,
            PT_GET_LID_STATUS = 0xc7,
            PT_COMMAND_GET_DETECT_VOLTAGE = 0xc8,
            DEBUG = 0xea,
            /// <summary>
            /// COMMAND_TEST and TEST below share 0xeb. The methods in this class use COMMAND_TEST.
            /// </summary>
            COMMAND_TEST = 0xeb,
            REBOOT = 0xf5,
            TEST = 0xeb,
            BOOTLOADER = 0xf6,
            HARDWARE_REVISION = 0xfc,
            SOFTDEVICE_VERSION = 0xfd,
            HARDWARE_VERSION = 0xfe,
            FIRMWARE_VERSION = 0xff
        }

        /// <summary>
        /// Side selector pseudo enum
        /// </summary>
        public enum Side
        {
            /// <summary>
            /// Cast to a byte when sent, so Left is 0, Right is 1 and Both is 2. This is how
            /// ExecProductionTestSetPwm and ExecProductionTestEpsonCoils encode the side.
            /// </summary>
            Left,
            Right,
            Both
        }

        /// <summary>
        /// Charging states
        /// </summary>
        public enum ChargingState
        {
            /// <summary>
            /// Numeric charging state codes 0 to 11. No method in this class reads or sends them.
            /// </summary>
            S_OFF = 0,
            S_SLOT_LOW_POWER = 1,
            S_DISCOVERING = 2,
            S_CHARGING = 3,
            S_MAINTENANCE = 4,
            S_WAIT_BEFORE_IDLE = 5,
            S_RND_WAIT_BEFORE_IDLE = 6,
            S_LED_TIMEOUT = 7,
            S_UNRECOVERABLE = 8,
            S_POWER_DOWN_SIGNALLING = 9,
            S_POWER_SAVING = 10,
            S_LOW_BATT = 11
        }

        /// <summary>
        /// Slave selector passed as the first data byte of every IIC register command in the Epson
        /// routines below.
        /// </summary>
        public const byte IIC_SLAVE_EPSON = 0x01;

        /// <summary>
        /// Shared by every command method. Each request writes to it and then reads the reply from
        /// it, so the write and its read belong together.
        /// </summary>
        public AccessoryTransportLayer transportLayer;   // USB Packet Driver for message transactions

        /// <summary>
        /// Builds outgoing requests. Create(command, n) appears to reserve n bytes in data, which
        /// the methods fill before sending payload.
        /// </summary>
        public OutPacketFactory outpacket { get; private set; }
        /// <summary>
        /// Parses replies. Methods pass the expected data length when they know it, and treat a
        /// null data field as failure.
        /// </summary>
        public InPacketFactory inpacket { get; private set; }

        /// <summary>
        /// Single-byte acknowledgement codes. The command methods shown here check reply status
        /// with the literal 1 rather than these names.
        /// </summary>
        public const byte UsbNack = 0;
        public const byte UsbAck = 1;

        /// <summary>
        /// Flash erase granularity used by WriteSerialNumber. Being a power of two (0x1000) lets
        /// the block start be found by masking: 0x1003 masks to 0x1000.
        /// </summary>
        public const ushort FLASH_BLOCK_SIZE = 4096;
        /// <summary>
        /// Same size as FLASH_BLOCK_SIZE. No method in this class uses it.
        /// </summary>
        public const ushort CONFIG_BLOCK_SIZE = 4096;

        /**************************
         * Configuration Addresses
         **************************/
        public const ushort DUT_ID_ADDRESS = 0x001;
        /// <summary>
        /// Combined with SN_LENGTH of 10, the serial field occupies 0x002 to 0x00B and ends just
        /// before VARIANT_ADDRESS at 0x0C.
        /// </summary>
        public const ushort SN_ADDRESS = 0x002;

        public const ushort VARIANT_ADDRESS = 0x0C;
        public const ushort CALIBRATION_ADDRESS = 0x0D;
        public const ushort RSSI_FILTER_ADDRESS = 0x0E;
        public const ushort CONFIG_HARDWARE_REVISION_ADDRESS = 0x0F;
        public const ushort CONFIG_LED_SETTINGS_ADDRESS = 0x10;
        /// <summary>
        /// With BLE_ADDRESS_SIZE of 6, the address spans 0x15 to 0x1A, which stays below
        /// EPSON_CONFIGURATION at 0x20.
        /// </summary>
        public const ushort BLE_ADDRESS_ADDRESS = 0x15;
        public const ushort BLE_ADDRESS_SIZE = 0x6;
        public const ushort EPSON_CONFIGURATION = 0x20;
        /// <summary>
        /// Starting at 0x20, 70 bytes reach 0x65 inclusive.
        /// </summary>
        public const byte EPSON_CONFIGURATION_LENGTH = 70;

        /// <summary>
        /// Both trace offsets sit below 0x1000, inside the first 4096-byte block, near its end.
        /// </summary>
        public const ushort TRACE_LEVEL = 0x0FEC;
        public const ushort TRACE_OPTION = 0x0FF4;

        /// <summary>
        /// Also used by ReadSerialNumber as the number of reply bytes it expects.
        /// </summary>
        public const byte SN_LENGTH = 10;

        /// <summary>
        /// The guid string is parsed by System.Guid, which throws FormatException if the text is
        /// not a valid GUID. Both constructors attach the same Jalvivik packet factories, so only
        /// the way the transport is located differs.
        /// </summary>
        public ApolloJalvivikInterface(string vid, string pid, string guid)
        {
            transportLayer = new AccessoryTransportLayer(vid, pid, new Guid(guid));

            outpacket = new JalvivikOutPacketFactory();
            inpacket = new JalvivikInPacketFactory();
        }

        /// <summary>
        /// Opens a known device path directly, such as one returned by FindDevices, instead of
        /// matching by vendor and product ids.
        /// </summary>
        public ApolloJalvivikInterface(string devicePath)
        {
            transportLayer = new AccessoryTransportLayer(devicePath);

            outpacket = new JalvivikOutPacketFactory();
            inpacket = new JalvivikInPacketFactory();
        }

        /// <summary>
        /// Static helper that lists device paths for the given interface GUID. No instance or open
        /// connection is needed to call it.
        /// </summary>
        public static string[] FindDevices(string guid)
        {
            return AccessoryTransportLayer.FindDevices(new System.Guid(guid));
        }

        /// <summary>
        /// Exposes the transport so callers can use it directly, for example to set up
        /// LoopbackWorker instances for ExecLoopBack.
        /// </summary>
        public AccessoryTransportLayer Device()
        {
            return transportLayer;
        }

        /// <summary>
        /// Open interface and DUT instance
        /// </summary>
        /// <returns>Result of operation</returns>
        public bool Open()
        {
            // Opening is attempted only when an accessory is attached. Otherwise the method
            // returns false without calling transportLayer.Open.
            if (transportLayer.IsAccessoryAttached())
                return transportLayer.Open();

            return false;
        }

        /// <summary>
        /// Close interface and DUT instance
        /// </summary>
        /// <returns>Result of operation</returns>
        public bool Close()
        {
            // Close is passed straight to the transport, whatever state Open left it in.
            return transportLayer.Close();
        }

        /// <summary>
        /// Issue request to write serial number to EEPROM
        /// </summary>
        /// <param name="address">Physical destination address</param>
        /// <param name="serialNumber">Sting containing serial number</param>
        /// <returns>Result of operation</returns>
        public bool WriteSerialNumber(ushort address, string serialNumber)
        {
            // A null serial number is rejected before any flash traffic takes place.
            if (serialNumber == null)
                return false;

            // Rejects anything that could not fit in one block. The offset check further down does
            // the exact bound against the position inside the block.
            if (serialNumber.Length >= FLASH_BLOCK_SIZE)
                return false;

            // Masking off the low bits gives the start of the flash block that holds address, and
            // offset is the position inside that block. The whole read, erase and rewrite cycle
            // therefore works on the block that contains address.
            ushort baseAddress = (ushort)(address & ~(FLASH_BLOCK_SIZE - 1));
            // Holds a full copy of the block, so that erasing it does not lose the bytes around
            // the serial number.
            byte[] block = new byte[FLASH_BLOCK_SIZE];

            // Example: address 0x1003 gives baseAddress 0x1000 and offset 3.
            ushort offset = (ushort)(address - baseAddress);

            // The read-back and the write run only when the serial number fits inside the block
            // from offset onward. For example, offset 0x002 with 10 characters ends at 0x00B, which
            // is below 4096.
            if (baseAddress + offset + serialNumber.Length - 1 < (baseAddress + FLASH_BLOCK_SIZE))
            {
                // The block is read in 128 chunks of 32 bytes (4096 / 32). Each chunk stays under
                // the 49-byte limit that ExecProductionTestFlashRead enforces.
                int writeSize = 32;

                for (ushort i = 0; i < FLASH_BLOCK_SIZE; i += (ushort)writeSize)
                {
                    // Any failed chunk read aborts before the erase, so the device block is left
                    // untouched.
                    if (ExecProductionTestFlashRead((ushort)(baseAddress + i), (byte)writeSize, out byte[] data))
                        data.CopyTo(block, i);
                    else
                        return false;
                }
            }
            else
                return false;

            // The erase comes only after the whole block has been captured in memory. Past this
            // point a failure returns false with the block erased and possibly only partly
            // rewritten.
            if (ExecProductionTestFlashErase(baseAddress) == false)
                return false;

            // The serial number is stored as ASCII bytes with no terminator or length prefix. Its
            // length is exactly the string length.
            byte[] serial = System.Text.Encoding.ASCII.GetBytes(serialNumber);

            // Overlays the serial bytes on the saved block copy at offset. All other bytes keep
            // the values read back before the erase.
            Buffer.BlockCopy(serial, 0, block, offset, serial.Length);

            // Writes the block back in 128 chunks of 32 bytes, which fits the 48-byte limit of
            // ExecProductionTestFlashWrite. The method stops on the first chunk that fails.
            for (ushort i = 0; i < FLASH_BLOCK_SIZE; i += 32)
            {
                byte[] data = new byte[32];
                Buffer.BlockCopy(block, i, data, 0, data.Length);

                if (ExecProductionTestFlashWrite((ushort)(baseAddress + i), data) == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null if the write fails or the reply carries no data. On success it returns a
        /// new ApolloConfiguration built from a 6-byte reply.
        /// </summary>
        public ApolloConfiguration ExecConfigurationGetInfo()
        {
            Packet p = outpacket.Create(Command.CONFIGURATION_GET_INFO);

            if (transportLayer.Write(p.payload))
            {
                Packet input = inpacket.Create(Command.CONFIGURATION_GET_INFO, 6, transportLayer.Read());

                if (input.data != null)
                {
                    // The 16-bit fields are little-endian: low byte first. Reply bytes 0x02 0x01
                    // give a config version of 0x0102.
                    short configVersion = (short)((input.data[1] << 8) + input.data[0]);
                    short length = (short)((input.data[3] << 8) + input.data[2]);
                    // Bytes 4 and 5 are single-byte fields taken as they are.
                    byte maxCoils = input.data[4];
                    byte chiprev = input.data[5];

                    return new ApolloConfiguration(configVersion, length, maxCoils, chiprev);
                }
            }

            return null;
        }

        /// <summary>
        /// Read flash
        /// </summary>
        /// <param name="address">Physical address to read from</param>
        /// <param name="size">Size in bytes of memory read - bounded by Flash Block Size (4096B)</param>
        /// <returns>Result of operation</returns>
        public byte[] ExecFlashRead(ushort address, byte size)
        {
            // Returns null on any failure. This is a thin wrapper over the out-parameter form
            // below.
            if (ExecProductionTestFlashRead(address, size, out byte[] data))
                return data;

            return null;
        }


        /// <summary>
        /// Read flash but use combined command
        /// </summary>
        /// <param name="address">Physical address to read from</param>
        /// <param name="length">Size in bytes of memory read - bounded by Packet Length (19B - 9B commands)</param>
        /// <param name="data">Data read back from DUT</param>
        /// <returns>Result of operation</returns>
        public bool ExecProductionTestFlashRead(ushort address, byte length, out byte[] data)
        {
            // Set first so that callers see null on every failure path.
            data = null;

            // Lengths of 49 or more are refused without contacting the device, so 48 bytes is the
            // largest single read. WriteSerialNumber reads 32 at a time.
            if (length < 49)
            {
                Packet p = outpacket.Create(Command.FLASH_READ, 3);

                // The address goes big-endian, high byte first: 0x1020 is sent as 0x10, 0x20. The
                // third byte is the byte count.
                p.data[0] = (byte)(address >> 8);
                p.data[1] = (byte)(address);
                p.data[2] = length;

                if (transportLayer.Write(p.payload))
                {
                    // The expected length is passed to the in-factory, and data is only accepted
                    // when parsing yields a data field.
                    Packet input = inpacket.Create(Command.FLASH_READ, length, transportLayer.Read());

                    if (input.data != null)
                    {
                        data = input.data;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The address is sent big-endian, like the read command. WriteSerialNumber passes the
        /// block-aligned base address here.
        /// </summary>
        public bool ExecProductionTestFlashErase(ushort address)
        {
            Packet p = outpacket.Create(Command.PT_FLASH_ERASE, 2);

            p.data[0] = (byte)(address >> 8);
            p.data[1] = (byte)(address);

            if (transportLayer.Write(p.payload))
            {
                // No length is expected. Any reply that parses to non-null data counts as a
                // completed erase.
                if (inpacket.Create(Command.PT_FLASH_ERASE, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Callers can write at most 48 bytes per request, and a null array is refused before
        /// anything is sent.
        /// </summary>
        public bool ExecProductionTestFlashWrite(ushort address, byte[] data)
        {
            if (data == null)
                return false;

            if (data.Length > 48)
                return false;

            // The request body is 3 header bytes plus the data. A 32-byte chunk from
            // WriteSerialNumber gives a 35-byte body.
            Packet p = outpacket.Create(Command.PT_FLASH_WRITE, 3 + data.Length);

            // Header layout: address high byte, address low byte, byte count. The data follows
            // from index 3.
            p.data[0] = (byte)(address >> 8);
            p.data[1] = (byte)(address);
            p.data[2] = (byte)(data.Length);

            Buffer.BlockCopy(data, 0, p.data, 3, data.Length);

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_FLASH_WRITE, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Sends PT_ACTIVATE and reports success only if a reply with data comes back.
        /// </summary>
        public bool ExecProductionTestMode()
        {
            Packet p = outpacket.Create(Command.PT_ACTIVATE);

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_ACTIVATE, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same PT_RESET code as ExecProductionTestReset, but this variant waits for a
        /// reply and requires it to carry data.
        /// </summary>
        public bool ExecExitProductionTestMode()
        {
            Packet p = outpacket.Create(Command.PT_RESET);

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_RESET, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Expects a 38-byte ASCII reply and returns it as a string, or null on failure.
        /// </summary>
        public string ExecProductionTestQuery()
        {
            Packet p = outpacket.Create(Command.PT_QUERY);

            if (transportLayer.Write(p.payload))
            {
                Packet input = inpacket.Create(Command.PT_QUERY, 38, transportLayer.Read());

                if (input.data != null)
                {
                    string answer = System.Text.Encoding.ASCII.GetString(input.data, 0, 38);

                    // If the second-to-last character is above '9', its code minus '0' is appended
                    // as a decimal number in place of the last two characters. For example, an
                    // answer ending ":5" becomes one ending "10", because ':' minus '0' is 10.
                    if (answer[answer.Length - 2] > '9')
                    {
                        byte a = (byte)(answer[answer.Length - 2] - '0');

                        answer = answer.Substring(0, answer.Length - 2) + a.ToString();
                    }

                    return answer;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the raw lid byte as an int on success. On failure it returns -1, the value of
        /// LID_STATUS_UNKNOWN, which no byte can produce.
        /// </summary>
        public int ExecProductionTestGetLidStatus()
        {
            Packet p = outpacket.Create(Command.PT_GET_LID_STATUS);

            if (transportLayer.Write(p.payload))
            {
                Packet input = inpacket.Create(Command.PT_GET_LID_STATUS, 1, transportLayer.Read());

                if (input.data != null)
                {
                    return input.data[0];
                }
            }

            return (int)LidStatus.LID_STATUS_UNKNOWN;
        }

        /// <summary>
        /// Reserves a 2-byte body but sets only the first byte, explicitly to 0 or 1.
        /// ExecProductionEnableBatteryCharging sends the same command with a 1-byte body.
        /// </summary>
        public bool ExecProductionTestEnableCharging(bool enable)
        {
            Packet p = outpacket.Create(Command.PT_ENABLE_INTERNAL_BATTERY_CHARGING, 2);

            p.data[0] = 0;

            if (enable)
                p.data[0] = 1;

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_ENABLE_INTERNAL_BATTERY_CHARGING, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Set status LEDs using bitmask
        /// </summary>
        /// <param name="mask">Bitmask of LEDs to set - bit0 = LED0</param>
        /// <returns>Result of operation</returns>
        public bool ExecProductionTestSetLed(ushort mask)
        {
            Packet p = outpacket.Create(Command.PT_SET_LED, 2);

            // The 16-bit mask goes big-endian: 0x0105 is sent as 0x01, 0x05, so LED0 is the low
            // bit of the second byte.
            p.data[0] = (byte)(mask >> 8);
            p.data[1] = (byte)(0xff & mask);

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_SET_LED, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Clear status LEDs using bitmask
        /// </summary>
        /// <param name="mask">Bitmask of LEDs to clear - bit0 = LED0</param>
        /// <returns>Result of operation</returns>
        public bool ExecProductionTestClearLed(ushort mask)
        {
            Packet p = outpacket.Create(Command.PT_CLEAR_LED, 2);

            // Same big-endian mask encoding as ExecProductionTestSetLed. Bits set here select the
            // LEDs to clear.
            p.data[0] = (byte)(mask >> 8);
            p.data[1] = (byte)(0xff & mask);

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_CLEAR_LED, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Run Epson IIC command sequence to test communnication using expected state machine
        /// </summary>
        /// <returns>Result of operation</returns>
        public bool ExecProductionEpsonCommunication()
        {
            // First check/verify states of status registers
            bool result = true;
            // The three arrays are parallel: register regs[i] is read, ANDed with masks[i], and
            // must equal desired[i]. For example, register 0x40 must have bit 0x8000 set, and
            // register 0x20 must have bit 0x800 clear.
            byte[] regs = { 0x20, 0x78, 0x40, 0x42 };
            ushort[] masks = { (UInt16)0x800, (UInt16)0x7f00, (UInt16)0x8000, (UInt16)0x8000 };
            ushort[] desired = { 0, 0, (UInt16)0x8000, (UInt16)0x8000 };

            ushort reg2PDAT = 0;
            ushort incrementedvalue = 0;

            // The loop stops at the first read failure or mismatch. Each later step also runs only
            // while result is still true.
            for (int i = 0; i < 4 && result != false; i++)
            {
                result = ExecProductionTestReadIICregWord(IIC_SLAVE_EPSON, (byte)regs[i], ref reg2PDAT);

                if (result && (reg2PDAT & masks[i]) != desired[i])
                    result = false;
            }

            // increment/write/verify steps
            reg2PDAT = 0x402;

            if (result)
                result = ExecProductionTestWriteIICregWord(IIC_SLAVE_EPSON, 0x20, reg2PDAT);

            if (result)
                result = ExecProductionTestReadIICregWord(IIC_SLAVE_EPSON, 0x30, ref reg2PDAT);

            if (result)
            {
                // ushort arithmetic wraps in C#'s default unchecked context. A read of 0xF000
                // becomes 0x0234, while a read of 0x0100 becomes 0x1334.
                reg2PDAT += 0x1234;
                incrementedvalue = (ushort)reg2PDAT;

                result = ExecProductionTestWriteIICregWord(IIC_SLAVE_EPSON, 0x30, reg2PDAT);
            }

            // Cleared before the read-back, so a stale value cannot pass the final comparison.
            reg2PDAT = 0;

            if (result)
                result = ExecProductionTestReadIICregWord(IIC_SLAVE_EPSON, 0x30, ref reg2PDAT);

            // final check
            if (reg2PDAT != incrementedvalue)
                result = false;

            return result;
        }

        /// <summary>
        /// Run Epson IIC command sequence to verify chip reset and II was not cut/broken
        /// </summary>
        /// <returns>Result of operation</returns>
        public bool ExecProductionEpsonResetCircuit()
        {
            // Runs the same write, increment and verify steps on register 0x30 as
            // ExecProductionEpsonCommunication, without the initial status-register checks. It
            // then resets the chip and expects the register to have changed.
            bool result = false;
            ushort reg2PDAT = 0;
            ushort writevalue = 0x402;
            ushort incrementedvalue = 0;

            // write i2c 0x30 with value x and read back
            // increase the value by 0x1234
            // write back the new value
            // read the value and make sure that is is the incremented value, should be 0x1234 + x
            result = ExecProductionTestWriteIICregWord(IIC_SLAVE_EPSON, (byte)0x20, writevalue);

            if (result)
                result = ExecProductionTestReadIICregWord(IIC_SLAVE_EPSON, (byte)0x30, ref reg2PDAT);

            if (result)
            {
                // Same wrapping 16-bit addition as in the communication check, for example 0x0100
                // + 0x1234 = 0x1334.
                reg2PDAT += 0x1234;
                incrementedvalue = (ushort)reg2PDAT;
                result = ExecProductionTestWriteIICregWord(IIC_SLAVE_EPSON, (byte)0x30, reg2PDAT);
            }

            reg2PDAT = 0;

            if (result)
                result = ExecProductionTestReadIICregWord(IIC_SLAVE_EPSON, (byte)0x30, ref reg2PDAT);

            // This check runs even after an earlier failure, but it can only set result to false,
            // never true.
            if (reg2PDAT != incrementedvalue)
                result = false;

            // Issue the reset
            if (result)
                result = ExecProductionTestResetEpsonChip();

            // Reread PDAT3 and make sure that the value has not been set to default from incremented value
            if (result)
                result = ExecProductionTestReadIICregWord(IIC_SLAVE_EPSON, 0x30, ref reg2PDAT);

            // After a successful reset, register 0x30 must no longer hold the incremented value.
            // If the reset or the reread fails, reg2PDAT keeps the incremented value and this also
            // yields false.
            if (reg2PDAT == incrementedvalue)
                result = false;

            return result;
        }

        /// <summary>
        /// Sends PT_RESET without reading any reply. Success means only that the write went
        /// through, unlike ExecExitProductionTestMode.
        /// </summary>
        public bool ExecProductionTestReset()
        {
            Packet p = outpacket.Create(Command.PT_RESET);

            if (transportLayer.Write(p.payload))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Start carrier wave transmission on specified channel
        /// </summary>
        /// <param name="channel">Channel to transmit on</param>
        /// <returns>Result of operation</returns>
        public bool ExecProductionTestStartContinuousTx(byte channel, Modulation modulation)
        {
            // Body layout: modulation ordinal, then channel. Bit2M on channel 40 is sent as 0x01,
            // 0x28.
            Packet p = outpacket.Create(Command.PT_START_CONT_TX, 2);

            p.data[0] = (byte)modulation;
            p.data[1] = channel;

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_START_CONT_TX, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Stop carrier wave transmission
        /// </summary>
        /// <returns>Result of operation</returns>
        public bool ExecProductionTestStopContinuousTx()
        {
            // Stops the transmission started by ExecProductionTestStartContinuousTx. Success
            // requires a reply with data.
            Packet p = outpacket.Create(Command.PT_STOP_CONT_TX);

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_STOP_CONT_TX, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Set PWM state for selected side
        /// </summary>
        /// <param name="side">Left or right side selector</param>
        /// <param name="onOff">State to set pwm, true on, false off</param>
        /// <returns>Result of operation</returns>
        public bool ExecProductionTestSetPwm(Side side, bool onOff)
        {
            // Body layout: side byte (0 = Left, 1 = Right, 2 = Both), then 1 for on or 0 for off.
            Packet p = outpacket.Create(Command.PT_SET_PWM, 2);

            p.data[0] = (byte)side;
            p.data[1] = (byte)(onOff ? 1 : 0);

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_SET_PWM, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// level is changed only on success. On failure the caller's value stays as it was.
        /// </summary>
        public bool ExecProductionTestReadBatteryLevel(ref short level)
        {
            Packet p = outpacket.Create(Command.PT_READ_BATTERY_LEVEL);

            if (transportLayer.Write(p.payload))
            {
                Packet input = inpacket.Create(Command.PT_READ_BATTERY_LEVEL, 2, transportLayer.Read());

                if (input.data != null)
                {
                    // Little-endian 16-bit reply cast to short: bytes 0x34, 0x12 give 0x1234. Raw
                    // values above 0x7FFF come out negative.
                    level = (short)((input.data[1] << 8) | input.data[0]);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// type is left unchanged unless a 1-byte reply with data arrives.
        /// </summary>
        public bool ExecProductionTestGetPmuType(ref byte type)
        {
            Packet p = outpacket.Create(Command.PT_GET_PMU_TYPE);

            if (transportLayer.Write(p.payload))
            {
                Packet input = inpacket.Create(Command.PT_GET_PMU_TYPE, 1, transportLayer.Read());
                if (input.data != null)
                {
                    type = input.data[0];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The single reply byte is widened to short, so hwId ends up between 0 and 255 on success.
        /// </summary>
        public bool ExecProductionTestReadHwId(ref short hwId)
        {
            Packet p = outpacket.Create(Command.PT_GET_HW_ID);

            if (transportLayer.Write(p.payload))
            {
                Packet input = inpacket.Create(Command.PT_GET_HW_ID, 1, transportLayer.Read());

                if (input.data != null)
                {
                    hwId = input.data[0];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the one-byte light switch state. status is changed only on success.
        /// </summary>
        public bool ExecProductionTestLightSwitchStatus(ref byte status)
        {
            Packet p = outpacket.Create(Command.PT_READ_LIGHT_SWITCH);

            if (transportLayer.Write(p.payload))
            {
                Packet input = inpacket.Create(Command.PT_READ_LIGHT_SWITCH, 1, transportLayer.Read());
                if (input.data != null)
                {
                    status = input.data[0];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The power value is sent unchanged as the only body byte, with no range check here.
        /// </summary>
        public bool ExecProductionTestSetTxPower(byte txPower)
        {
            Packet p = outpacket.Create(Command.PT_SET_TX_POWER, 1);

            p.data[0] = txPower;

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_SET_TX_POWER, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Start continuous receive on specified channel
        /// </summary>
        /// <param name="channel">Channel to listen on</param>
        /// <returns>Result of operation</returns>
        public bool ExecProductionTestStartContinuousRx(byte channel, Modulation modulation)
        {
            // Same body layout as the TX start command: modulation ordinal, then channel.
            Packet p = outpacket.Create(Command.PT_START_CONT_RX, 2);

            p.data[0] = (byte)modulation;
            p.data[1] = channel;

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_START_CONT_RX, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Stop continuous receive
        /// </summary>
        /// <returns>Result of operation</returns>
        public bool ExecProductionTestStopContinuousRx()
        {
            // Stops the reception started by ExecProductionTestStartContinuousRx.
            Packet p = outpacket.Create(Command.PT_STOP_CONT_RX);

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_STOP_CONT_RX, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reply bytes arrive in this order: left minimum, left maximum, right minimum, right
        /// maximum. The outputs are changed only when all four are parsed.
        /// </summary>
        public bool ExecProductionTestReadDetectionVoltage(ref byte leftMinVolt, ref byte leftMaxVolt, ref byte rightMinVolt, ref byte rightMaxVolt)
        {
            Packet p = outpacket.Create(Command.PT_READ_MIN_MAX_DETECT_VOLTAGE);

            if (transportLayer.Write(p.payload))
            {
                Packet input = inpacket.Create(Command.PT_READ_MIN_MAX_DETECT_VOLTAGE, 4, transportLayer.Read());

                if (input != null && input.data != null)
                {
                    leftMinVolt = input.data[0];
                    leftMaxVolt = input.data[1];
                    rightMinVolt = input.data[2];
                    rightMaxVolt = input.data[3];

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An empty channel list returns false before anything is sent. A null array throws on the
        /// Length access.
        /// </summary>
        public bool ExecProductionTestSetRf(uint onTime, uint offTime, byte[] channels)
        {
            if (channels.Length == 0)
                return false;

            // The body is 9 header bytes plus one per channel. Three channels give a 12-byte body.
            Packet p = outpacket.Create(Command.PT_SET_RF, 9 + channels.Length);

            // 0:3 -- on time
            BitConverter.GetBytes(onTime).CopyTo(p.data, 0);

            // 4:7 -- off time
            BitConverter.GetBytes(offTime).CopyTo(p.data, 4);

            // 8, lenght of hop sequence
            p.data[8] = (byte)channels.Length;

            // 9, hop sequence
            channels.CopyTo(p.data, 9);

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_SET_RF, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The frequency is written with BitConverter, in host byte order. On a little-endian host
        /// 1000 goes out as E8 03.
        /// </summary>
        public bool ExecProductionTestSetPwmFrequency(short frequency)
        {
            Packet p = outpacket.Create(Command.PT_SET_PWM_FREQ, 2);

            // 0:1  PWM frequency
            BitConverter.GetBytes(frequency).CopyTo(p.data, 0);

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_SET_PWM_FREQ, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the int-returning overload, this maps the raw byte: 0 becomes LID_CLOSED and any
        /// other value becomes LID_OPEN. lidStatus stays LID_STATUS_UNKNOWN when false is returned.
        /// </summary>
        public bool ExecProductionTestGetLidStatus(out LidStatus lidStatus)
        {
            lidStatus = LidStatus.LID_STATUS_UNKNOWN;
            Packet p = outpacket.Create(Command.PT_GET_LID_STATUS);

            if (transportLayer.Write(p.payload))
            {
                Packet packet = inpacket.Create(Command.PT_GET_LID_STATUS, 1, transportLayer.Read());

                // case: pd_dev sends 1 byte containing light switch status
                if (packet.data != null)
                {
                    if (packet.data[0] == (byte)LidStatus.LID_CLOSED)
                        lidStatus = LidStatus.LID_CLOSED;
                    else
                        lidStatus = LidStatus.LID_OPEN;

                    return true;
                }
            }

            return false;
        }

        public bool ExecProductionEnableBatteryCharging(bool enable)
        {
            // Only the enable case writes the flag byte. The disable case sends the byte as
            // outpacket.Create left it.
            Packet p = outpacket.Create(Command.PT_ENABLE_INTERNAL_BATTERY_CHARGING, 1);

            // 0 disable, 1 - Enable
            if (enable)
                p.data[0] = 1;

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_ENABLE_INTERNAL_BATTERY_CHARGING, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// side is sent as a raw byte. The reply is a little-endian 16-bit voltage, so bytes 0x10,
        /// 0x27 give 0x2710.
        /// </summary>
        public bool ExecProductionGetDetectVoltage(byte side, ref ushort voltage)
        {
            Packet p = outpacket.Create(Command.PT_COMMAND_GET_DETECT_VOLTAGE, 1);

            p.data[0] = side;

            if (transportLayer.Write(p.payload))
            {
                Packet packet = inpacket.Create(Command.PT_COMMAND_GET_DETECT_VOLTAGE, 2, transportLayer.Read());

                if (packet.data != null)
                {
                    voltage = (ushort)((packet.data[1] << 8) + packet.data[0]);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Read a byte from IIC
        /// </summary>
        /// <param name="reg">Register to read from - 0x00 to 0xff</param>
        /// <returns>Result of operation</returns>
        public bool ExecProductionTestReadIICregByte(int slave, byte reg, ref byte value)
        {
            // Body layout: slave selector (truncated to a byte), then register. value is changed
            // only on success.
            Packet p = outpacket.Create(Command.PT_COMMAND_READ_IIC_BYTE, 2);

            p.data[0] = (byte)slave;
            p.data[1] = reg;

            if (transportLayer.Write(p.payload))
            {
                Packet packet = inpacket.Create(Command.PT_COMMAND_READ_IIC_BYTE, 1, transportLayer.Read());

                if (packet.data != null)
                {
                    value = packet.data[0];

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Write a byte to IIC
        /// </summary>
        /// <param name="reg">Register to write - 0x00 to 0xff</param>
        /// <param name="value">8bit value to be written to register</param>
        /// <returns>Result of operation</returns>
        public bool ExecProductionTestWriteIICregByte(int slave, byte reg, byte value)
        {
            // Body layout: slave, register, value. Success depends only on the reply carrying
            // data.
            Packet p = outpacket.Create(Command.PT_COMMAND_WRITE_IIC_BYTE, 3);

            p.data[0] = (byte)slave;
            p.data[1] = reg;
            p.data[2] = value;

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_COMMAND_WRITE_IIC_BYTE, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Read a word from IIC
        /// </summary>
        /// <param name="reg">Register to read from - 0x00 to 0xff</param>
        /// <returns>Result of operation</returns>
        public bool ExecProductionTestReadIICregWord(int slave, byte reg, ref ushort value)
        {
            // Sends slave and register, then expects a 2-byte reply.
            Packet p = outpacket.Create(Command.PT_COMMAND_READ_IIC_WORD, 2);

            p.data[0] = (byte)slave;
            p.data[1] = reg;

            if (transportLayer.Write(p.payload))
            {
                Packet packet = inpacket.Create(Command.PT_COMMAND_READ_IIC_WORD, 2, transportLayer.Read());

                if (packet.data != null)
                {
                    // The reply is decoded little-endian: bytes 0x02, 0x04 give 0x0402. The write
                    // command below sends its value the other way round.
                    value = (ushort)((packet.data[1] << 8) | packet.data[0]);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Write a word to IIC
        /// </summary>
        /// <param name="reg">Register to write - 0x00 to 0xff</param>
        /// <param name="value">16bit value to be written to register</param>
        /// <returns>Result of operation</returns>
        public bool ExecProductionTestWriteIICregWord(int slave, byte reg, ushort value)
        {
            // Body layout: slave, register, then the 16-bit value high byte first, so 0x0402 goes
            // out as 0x04, 0x02.
            Packet p = outpacket.Create(Command.PT_COMMAND_WRITE_IIC_WORD, 4);

            p.data[0] = (byte)slave;
            p.data[1] = reg;
            p.data[2] = (byte)(value >> 8);
            p.data[3] = (byte)(value & 0xFF);

            if (transportLayer.Write(p.payload))
            {
                Packet input = inpacket.Create(Command.PT_COMMAND_WRITE_IIC_WORD, transportLayer.Read());

                if (input.data != null)
                {
                    if (input.data != null)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sends the side byte and returns the single reply byte in detected. detected is set to 0
        /// whenever false is returned.
        /// </summary>
        public bool ExecProductionTestEpsonCoils(Side side, out short detected)
        {
            Packet p = outpacket.Create(Command.PT_COMMAND_EPSON_COIL_TEST, 1);

            p.data[0] = (byte)side;

            if (transportLayer.Write(p.payload))
            {
                Packet input = inpacket.Create(Command.PT_COMMAND_EPSON_COIL_TEST, 1, transportLayer.Read());

                if (input.data != null)
                {
                    detected = input.data[0];

                    return true;
                }
            }

            detected = 0;

            return false;
        }

        /// <summary>
        /// Issue a Soft Power on reset for the Epson chip using the epson driver GPIO
        /// </summary>
        /// <returns>Result of the reset action</returns>
        public bool ExecProductionTestResetEpsonChip()
        {
            // Takes no body. The Epson reset check relies on this completing before it rereads
            // register 0x30.
            Packet p = outpacket.Create(Command.PT_COMMAND_RESET_EPSON_CHIP);

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.PT_COMMAND_RESET_EPSON_CHIP, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }



        /// <summary>
        /// Starts the writer before the reader. It then spins without sleeping until the writer
        /// completes, or until the reader completes first. Whatever readWorker.Result() gives at
        /// that point is returned.
        /// </summary>
        public byte[] ExecLoopBack(LoopbackWorker writeWorker, LoopbackWorker readWorker)
        {
            writeWorker.Start();
            readWorker.Start();

            while (writeWorker.IsCompleted() == false)
            {
                if (readWorker.IsCompleted() == true)
                    break;
            };

            return readWorker.Result();
        }

        public bool ExecProductionTestEnterShippingMode()
        {
            // Uses ?. so a null packet from the in-factory counts as failure instead of throwing.
            Packet p = outpacket.Create(Command.PT_SHIPPING_MODE);

            if (transportLayer.Write(p.payload))
            {
                Packet input = inpacket.Create(Command.PT_SHIPPING_MODE, transportLayer.Read());
                if (input?.data != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// result stays null unless the reply reports a nonzero result length. It can be filled
        /// even when the status byte makes the method return false.
        /// </summary>
        public bool ExecDebug(DebugSubCommand subcmd, byte[] data, out byte[] result)
        {
            result = null;

            // A null data array sends only the subcommand byte. The length is cast to byte when
            // set.
            byte length = (byte)((data == null) ? 0 : data.Length);

            // The body is the subcommand byte plus the caller's data, so two data bytes give a
            // 3-byte body.
            Packet p = outpacket.Create(Command.DEBUG, (length + 1));

            p.data[0] = (byte)subcmd;

            if (data != null)
                Buffer.BlockCopy(data, 0, p.data, 1, length);

            if (transportLayer.Write(p.payload))
            {
                Packet input = inpacket.Create(Command.DEBUG, transportLayer.Read());

                // This reads the raw payload rather than data: index 1 is the status, index 2 is
                // the result length, and the result bytes start at index 3.
                if (input.payload != null)
                {
                    byte rl = input.payload[2];

                    // Example: a payload of [x, 1, 2, a, b, ...] yields result {a, b} and returns
                    // true.
                    if (rl != 0)
                        result = input.payload.Skip(3).Take(rl).ToArray();

                    // Only a status byte of exactly 1 counts as success.
                    if (input.payload[1] == 1)
                        return true;
                    else
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Same framing and reply parsing as ExecDebug, but sent under COMMAND_TEST with a
        /// TestSubCommand code.
        /// </summary>
        public bool ExecTestCommand(TestSubCommand subcmd, byte[] data, out byte[] result)
        {
            result = null;

            byte length = (byte)((data == null) ? 0 : data.Length);

            Packet p = outpacket.Create(Command.COMMAND_TEST, (length + 1));

            p.data[0] = (byte)subcmd;

            if (data != null)
                Buffer.BlockCopy(data, 0, p.data, 1, length);

            if (transportLayer.Write(p.payload))
            {
                Packet input = inpacket.Create(Command.COMMAND_TEST, transportLayer.Read());

                if (input.payload != null)
                {
                    byte rl = input.payload[2];

                    // Takes at most rl bytes after the 3-byte header. Take stops early if the
                    // payload is shorter.
                    if (rl != 0)
                        result = input.payload.Skip(3).Take(rl).ToArray();

                    // As in ExecDebug, only a status of 1 returns true, even when result bytes
                    // were copied.
                    if (input.payload[1] == 1)
                        return true;
                    else
                        return false;
                }
            }

            return false;
        }

        public bool ExecReboot()
        {
            // Success requires the reboot command to be acknowledged with a reply carrying data.
            Packet p = outpacket.Create(Command.REBOOT);

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.REBOOT, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        public bool ExecBootloader()
        {
            Packet p = outpacket.Create(Command.BOOTLOADER);

            if (transportLayer.Write(p.payload))
            {
                // Checks only that the in-factory returned a packet, not that it carries data,
                // which is looser than the other commands.
                if (inpacket.Create(Command.BOOTLOADER, transportLayer.Read()) != null)
                    return true;
            }

            return false;
        }

        public byte[] ExecSoftDeviceVersion()
        {
            Packet p = outpacket.Create(Command.SOFTDEVICE_VERSION);

            if (transportLayer.Write(p.payload))
            {
                // Returns whatever data the 6-byte parse yields, which may be null. A failed write
                // returns null.
                return inpacket.Create(Command.SOFTDEVICE_VERSION, 6, transportLayer.Read()).data;
            }

            return null;
        }

        public byte[] ReadSerialNumber()
        {
            // Returns the raw 10-byte serial field as stored, without ASCII decoding. It pairs
            // with WriteSerialNumber, which stores ASCII bytes.
            Packet p = outpacket.Create(Command.COMMAND_TEST, 1);
            p.data[0] = (byte)TestSubCommand.TEST_CONFIG_REGION_SERIAL_NUMBER;// 0xE3;
            if (transportLayer.Write(p.payload))
            {
                return inpacket.Create(Command.COMMAND_TEST, SN_LENGTH, transportLayer.Read()).data;
            }

            return null;
        }

        public byte[] ReadBleAddress()
        {
            Packet p = outpacket.Create(Command.COMMAND_TEST, 1);
            // 0xE7 is 231, the value of TestSubCommand.TEST_CONFIG_REGION_BLE_ADDRESS.
            // GetBleAddress sends the same request.
            p.data[0] = 0xE7;
            if (transportLayer.Write(p.payload))
            {
                return inpacket.Create(Command.COMMAND_TEST, 6, transportLayer.Read()).data;
            }
            return null;
        }

        public byte[] GetCalibrationValue()
        {
            Packet p = outpacket.Create(Command.COMMAND_TEST, 1);
            // 0xE5 is 229, the value of TEST_CONFIG_REGION_CALIB_VALUE. The reply is one byte.
            p.data[0] = 0xE5;
            if (transportLayer.Write(p.payload))
            {
                return inpacket.Create(Command.COMMAND_TEST, 1, transportLayer.Read()).data;
            }
            return null;
        }

        public byte[] GetVariantType()
        {
            Packet p = outpacket.Create(Command.COMMAND_TEST, 1);
            // 0xE4 is 228, the value of TEST_CONFIG_REGION_VARIANT.
            p.data[0] = 0xE4;
            if (transportLayer.Write(p.payload))
            {
                return inpacket.Create(Command.COMMAND_TEST, 1, transportLayer.Read()).data;
            }
            return null;
        }

        public byte[] GetDutId()
        {
            Packet p = outpacket.Create(Command.COMMAND_TEST, 1);
            // 0xE2 is 226, the value of TEST_CONFIG_REGION_DUT_ID.
            p.data[0] = 0xE2;
            if (transportLayer.Write(p.payload))
            {
                return inpacket.Create(Command.COMMAND_TEST, 1, transportLayer.Read()).data;
            }
            return null;
        }

        public byte[] GeConfigVersion()
        {
            Packet p = outpacket.Create(Command.COMMAND_TEST, 1);
            // 0xE1 is 225, the value of TEST_CONFIG_VERSION.
            p.data[0] = 0xE1;
            if (transportLayer.Write(p.payload))
            {
                return inpacket.Create(Command.COMMAND_TEST, 1, transportLayer.Read()).data;
            }
            return null;
        }

        public byte[] ExecHardwareVersion()
        {
            // Sends the same request as GetHardwareVersion but returns the raw one-byte data
            // instead of an enum.
            Packet p = outpacket.Create(Command.HARDWARE_VERSION);

            if (transportLayer.Write(p.payload))
            {
                return inpacket.Create(Command.HARDWARE_VERSION, 1, transportLayer.Read()).data;
            }

            return null;
        }

        public HardwareIds GetHardwareVersion()
        {
            Packet p = outpacket.Create(Command.HARDWARE_VERSION);

            if (transportLayer.Write(p.payload))
            {
                Packet input = inpacket.Create(Command.HARDWARE_VERSION, 1, transportLayer.Read());
                // The byte is cast without a range check, so 5 gives Apollo7 and an unlisted value
                // such as 9 gives an unnamed HardwareIds value. Illegal is returned only on
                // failure.
                if (input.data != null)
                    return (HardwareIds)input.data[0];
            }

            return HardwareIds.Illegal;
        }

        public byte[] ExecFirmwareVersion()
        {
            Packet p = outpacket.Create(Command.FIRMWARE_VERSION);

            if (transportLayer.Write(p.payload))
            {
                // The reply is parsed with InPacket directly rather than the in-factory, so no
                // command or expected length is passed in.
                return new InPacket(transportLayer.Read()).data;
            }

            return null;
        }

        public byte[] GetHardwareRevision()
        {
            Packet p = outpacket.Create(Command.HARDWARE_REVISION);

            if (transportLayer.Write(p.payload))
            {
                return inpacket.Create(Command.HARDWARE_REVISION, 1, transportLayer.Read()).data;
            }

            return null;
        }

        public byte[] GetLedInformation(byte led)
        {
            // Sends the LED sequencer info subcommand (35) with the LED number, and returns the
            // raw parsed data.
            Packet p = outpacket.Create(Command.COMMAND_TEST, 2);
            p.data[0] = (byte)TestSubCommand.TEST_LED_SEQUENCER_INFO;
            p.data[1] = led;

            if (transportLayer.Write(p.payload))
            {
                return new InPacket(transportLayer.Read()).data;
            }

            return null;
        }

        public sbyte ExecGetRSSI(byte side)
        {
            // Sends DEBUG_GET_RHI_BLE_INFO with the side byte, using the same framing ExecDebug
            // builds.
            Packet p = outpacket.Create(Command.DEBUG, 2);

            p.data[0] = (byte)DebugSubCommand.DEBUG_GET_RHI_BLE_INFO;
            p.data[1] = side;

            if (transportLayer.Write(p.payload))
            {
                Packet input = inpacket.Create(Command.DEBUG, transportLayer.Read());

                // The reply is accepted only when its length byte is exactly 11. The result then
                // fills payload[3] to payload[13].
                if ((input.payload != null) && (input.payload[2] == 11))
                {
                    // payload[12] is the tenth of those 11 result bytes. It is read as signed, so
                    // 0xC4 gives -60.
                    return (sbyte)input.payload[12];
                }
            }

            // -127 is returned as the failure value.
            return -127;
        }

        public LidStatus ExecGetLidStatus()
        {
            Packet p = outpacket.Create(Command.COMMAND_TEST, 1);
            p.data[0] = (byte)TestSubCommand.TEST_GET_LID_CMD;

            if (transportLayer.Write(p.payload))
            {
                Packet packet = inpacket.Create(Command.COMMAND_TEST, 1, transportLayer.Read());

                if (packet.data != null)
                {
                    // Cast through sbyte so that 0xFF becomes -1, which is LID_STATUS_UNKNOWN.
                    // Other bytes above 0x7F become negative values with no named member.
                    return (LidStatus)((sbyte)packet.data[0]);
                }

            }

            return LidStatus.LID_STATUS_UNKNOWN;
        }

        public byte[] ExecGetBleIrkInfo()
        {
            // Sends TEST_GET_BLE_IRK_INFO (145) and returns the raw parsed data, or null if the
            // write fails.
            Packet p = outpacket.Create(Command.COMMAND_TEST, 1);

            p.data[0] = (byte)TestSubCommand.TEST_GET_BLE_IRK_INFO;

            if (transportLayer.Write(p.payload))
            {
                return new InPacket(transportLayer.Read()).data;
            }

            return null;
        }

        /// <summary>
        /// Get network id
        /// </summary>
        /// <returns>Network ids and Ble events or null on failure</returns>
        public byte[] GetNetworkID()
        {
            Packet p = outpacket.Create(Command.COMMAND_TEST, 1);
            // 0x93 is 147, the value of TEST_GET_BLE_NETWORK_IDS.
            p.data[0] = 0x93;
            if (transportLayer.Write(p.payload))
            {
                return new InPacket(transportLayer.Read()).data;
            }
            return null;
        }

        /// <summary>
        /// Clear network id of active UID
        /// </summary>
        /// <returns>Result of operation</returns>
        public bool ClearNetworkID()
        {
            Packet p = outpacket.Create(Command.COMMAND_TEST, 1);
            
            // TEST_CLEAR_BLE_NETWORK_ID - Test Command
            p.data[0] = (byte)TestSubCommand.TEST_CLEAR_BLE_NETWORK_ID;
            
            if (transportLayer.Write(p.payload))
            {
                // The reply is parsed without the in-factory, and the check reads data[1] rather
                // than the raw payload's status position used by ExecDebug.
                Packet packet = new InPacket(transportLayer.Read());
                
                // Success
                if (packet.data != null)
                {
                    // Success requires data[1] to be exactly 1. Any other value returns false.
                    if (packet.data[1] == 1)
                        return true;

                }
            }

            return false;
        }

        public bool ExecEnableCharging(bool enable)
        {
            // 0x13 is 19, the value of TEST_PMU_ENABLE_CHARGING. The flag goes in data[1], and
            // data[2] is left as created.
            Packet p = outpacket.Create(Command.COMMAND_TEST, 3);

            p.data[0] = 0x13;
            p.data[1] = 0x00;

            if (enable)
                p.data[1] = 0x01;

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.COMMAND_TEST, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        public sbyte ReadActiveRssiValue()
        {
            // Queries the active RSSI filter value through ExecDebug with no extra data.
            var subcmd = DebugSubCommand.DEBUG_GET_ACTIVE_RSSI_FILTER_VALUE;

            byte[] data;
            // A successful reply must carry at least one result byte, since ExecDebug leaves data
            // null when the reported length is zero.
            if (ExecDebug(subcmd, null, out data))
            {
                // Read as signed, so 0xB0 becomes -80. 0 is returned on failure.
                return (sbyte)data[0];
            }
            return 0;
        }

        /// <summary>
        /// Get ble address from config region in FLASH
        /// </summary>
        /// <returns></returns>
        public byte[] GetBleAddress()
        {
            Packet p = outpacket.Create(Command.COMMAND_TEST, 1);
            p.data[0] = (byte)TestSubCommand.TEST_CONFIG_REGION_BLE_ADDRESS; //0xE7;
            if (transportLayer.Write(p.payload))
            {
                // The reply is parsed as 6 bytes, matching BLE_ADDRESS_SIZE. null comes back on
                // any failure.
                Packet packet = inpacket.Create(Command.COMMAND_TEST, 6, transportLayer.Read());

                if (packet.data != null)
                {
                    return packet.data;
                }
            }

            return null;
        }

        /// <summary>
        /// Enable EMC timers on JALVIVIK
        /// Launch the necessary connection events to satisfy room requirements for EMC
        /// </summary>
        /// <returns>Returns whether EMC setup was successful</returns>
        public bool ExecEmcTestBegin()
        {
            // The body is 3 bytes, but only the subcommand byte is set. The EMC commands that
            // follow use the same layout.
            Packet p = outpacket.Create(Command.COMMAND_TEST, 3);
            p.data[0] = (byte)TestSubCommand.TEST_EMC_BEGIN;

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.COMMAND_TEST, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// End EMC test
        /// </summary>
        /// <returns></returns>
        public bool ExecEmcTestEnd()
        {
            // Ends the EMC run started by ExecEmcTestBegin. Success only requires a reply with
            // data.
            Packet p = outpacket.Create(Command.COMMAND_TEST, 3);
            p.data[0] = (byte)TestSubCommand.TEST_EMC_END;

            if (transportLayer.Write(p.payload))
            {
                if (inpacket.Create(Command.COMMAND_TEST, transportLayer.Read()).data != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Has JALVIVIK checked if EMC is complete?
        /// </summary>
        /// <param name="status">out status true if complete</param>
        /// <returns>Result of operation</returns>
        public bool ExecEmcTestStatus(out bool status)
        {
            // Set before sending, so status reads false whenever the method returns false.
            status = false;
            Packet p = outpacket.Create(Command.COMMAND_TEST, 3);

            p.data[0] = (byte)TestSubCommand.TEST_EMC_CONNECTION_STATUS;

            if (transportLayer.Write(p.payload))
            {
                Packet packet = inpacket.Create(Command.COMMAND_TEST, 1, transportLayer.Read());

                if (packet.data != null)
                {
                    // BitConverter.ToBoolean is true for any nonzero byte, so 0x02 also counts as
                    // complete.
                    status = BitConverter.ToBoolean(packet.data, 0);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get EMC report on packets received vs expected
        /// </summary>
        /// <param name="expectedPackets">Expected number of connection events - seed with 0 to generate error</param>
        /// <param name="receivedPackets">Actual number of connection events - seed with 0 to generate error</param>
        /// <returns>Result of operation</returns>
        public bool ExecEmcTestReport(out uint expectedPackets, out uint receivedPackets)
        {
            // Both outputs start at 0 so that a failed call leaves them zeroed.
            expectedPackets = 0; receivedPackets = 0;
            Packet p = outpacket.Create(Command.COMMAND_TEST, 3);
            p.data[0] = (byte)TestSubCommand.TEST_EMC_REPORT;

            if (transportLayer.Write(p.payload))
            {
                // Expects 8 bytes: expected count in bytes 0 to 3, received count in bytes 4 to 7,
                // each decoded in host byte order by BitConverter.ToUInt32.
                Packet packet = inpacket.Create(Command.COMMAND_TEST, 8, transportLayer.Read());

                if (packet.data != null)
                {
                    expectedPackets = BitConverter.ToUInt32(packet.data, 0);
                    receivedPackets = BitConverter.ToUInt32(packet.data, 4);

                    return true;
                }
            }

            return false;
        }
    }
}
