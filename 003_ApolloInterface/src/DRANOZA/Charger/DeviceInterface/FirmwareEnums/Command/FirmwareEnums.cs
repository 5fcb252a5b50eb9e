/*
 * Defines one-byte command codes for two firmware command sets, a debug set and a test set. Each
 * enum is backed by byte, so every code fits in a single byte, and each member's value is given
 * explicitly instead of by position. The two sets reuse the same numbers: 0x01 is both
 * DEBUG_GET_CHIP_INFO and TEST_LOW_BATT_SETTING, so only the enum type tells them apart.
 */
namespace DRANOZA.Charger.DeviceInterface.FirmwareEnums.Command
{
    /// <summary>
    /// The codes are sparse. No member has a value from 0x02 to 0x04, so casting an arbitrary byte
    /// to Debug can give a value with no name.
    /// </summary>
    public enum Debug : byte
    {
            DEBUG_GET_CHIP_INFO = 0x01,
            DEBUG_PHOTO_SWITCH = 0x05,
            DEBUG_LED = 0x07,
            DEBUG_BATTERY_LEVEL = 0x0A,
            DEBUG_GET_CHARGING_MODE = 0x0B,
            DEBUG_GET_PMU_REG = 0x0F,
            DEBUG_SET_PMU_REG = 0x10,
            DEBUG_ENABLE_EVENTS = 0x11,
            DEBUG_SET_PWM_DUTY_CYCLE = 0x12,
            DEBUG_GET_RHI_BLE_INFO = 0x13,
            DEBUG_CHANGE_RSSI_THRESHOLD = 0x14,
            DEBUG_GET_TX_DRV_PWM_INFO = 0x15,
            DEBUG_SET_HI_PWM_POWER = 0x16,
            DEBUG_GET_FSM_INFO = 0x17,
            DEBUG_GET_FLASH_RSSI_THRESHOLD = 0x18,
            DEBUG_GET_ACTIVE_RSSI_THRESHOLD = 0x19,
            DEBUG_READ_SEIKO_EPSON = 0x1B,
            DEBUG_WRITE_SEIKO_EPSON = 0x1C,
            DEBUG_POWER_SEIKO_EPSON = 0x1D,
            DEBUG_SOFT_RESET_SEIKO_EPSON = 0x1E,
            DEBUG_POLL_LOG = 0x1F,
            DEBUG_BLOCK_SEIKO_EPSON = 0x20,
            DEBUG_WRITE_EPSON_ROUTER = 0x21,
    }

    /// <summary>
    /// Test codes are grouped by their high nibble: 0x1_ for PMU, 0x2_ for LED, 0x4_ for flash and
    /// FDS, 0x9_ for BLE and 0xE_ for configuration region entries. A new code placed in the
    /// matching group keeps this layout.
    /// </summary>
    public enum Test : byte
    {
        TEST_LOW_BATT_SETTING = 0x01,
            TEST_PMU_GET_CHARGING_MODE = 0x11,
            TEST_PMU_SET_INPUT_CURRENT_LIMIT = 0x12,
            TEST_PMU_ENABLE_CHARGING = 0x13,
            TEST_PMU_ENTER_SHIPPING_MODE = 0x14,
            TEST_LED_SEQUENCER_CMD = 0x22,
            TEST_LED_SEQUENCER_INFO = 0x23,
            TEST_LED_COLOR_BALANCE = 0x24,
            TEST_LED_COLOR_INTENSITY = 0x25,
            TEST_LED_COLOR_GET_SETTINGS = 0x26,
            TEST_GET_TICK_COUNT = 0x31,
            TEST_READ_FLASH_WORD = 0x41,
            TEST_WRITE_FLASH_WORD = 0x42,
            TEST_ERASE_FLASH_PAGE = 0x43,
            TEST_PROTECT_FLASH = 0x44,
            TEST_READ_FDS_WORD = 0x45,
            TEST_WRITE_FDS_WORD = 0x46,
            TEST_DELETE_FDS_RECORD = 0x47,
            TEST_SET_LID_CMD = 0x51,
            TEST_GET_LID_CMD = 0x52,
            TEST_FSM_DATA = 0x71,
            TEST_FSM_SET_MAINTENANCE_TIMEOUT = 0x72,
            TEST_CHARGER_CHARGING_RHI = 0x81,
            TEST_RHI_CHARGING_ENABLED = 0x82,
            TEST_GET_BLE_IRK_INFO = 0x91,
            TEST_BLOCK_BLE_EVENTS = 0x92,
            TEST_GET_BLE_NETWORK_IDS = 0x93,
            TEST_GET_BLE_CONNECTION_EVENTS = 0x94,
            TEST_SET_BLE_PEER_ADDRESS = 0x95,
            TEST_SIM_BLE_EVENT = 0x96,
            TEST_HIJACK_DEVICE = 0xA1,
            TEST_ACCELERATE_24HOUR_TIMER = 0xB1,
            TEST_AUTOMATED_TEST_SUPPORT = 0xC1,
            TEST_ADC_RELATED_FUNCTIONS = 0xD1,
            TEST_CONFIG_VERSION = 0xE1,
            TEST_CONFIG_REGION_DUT_ID = 0xE2,
            TEST_CONFIG_REGION_SERIAL_NUMBER = 0xE3,
            TEST_CONFIG_REGION_VARIANT = 0xE4,
            TEST_CONFIG_REGION_CALIB_VALUE = 0xE5,
            TEST_CONFIG_REGION_RSSI_THRESHOLD = 0xE6,
            TEST_CONFIG_REGION_BLE_ADDRESS = 0xE7,
    }
} // End Namespace Command
