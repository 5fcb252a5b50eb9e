namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The framing of the Coyote5 command-based I2C protocol: a request byte, a location, a word
    /// count and a 3-byte address, answered by the echoed request byte and the ack 0x02 (as on the
    /// Coyote6).
    /// </summary>
    internal static class I2CCoyote5Formatter
    {
        internal const byte I2C_COMMAND = 0x25;

        internal const byte I2C_RDHI_REQUEST = 0x42;
        internal const byte I2C_READ_HOST_I2C_MAX_MESSAGE_SIZE_COMMAND = 0x29;

        internal const byte I2C_WORDRD_REQUEST = 0x42;
        internal const byte I2C_BYTERD_REQUEST = 0x43;
        internal const byte I2C_WORDWR_REQUEST = 0x52;
        internal const byte I2C_BYTEWR_REQUEST = 0x53;

        internal const byte I2C_ACK_DATA = 0x02;
        internal const int I2C_ACK_DATA_START_POSITION = 2;

        internal const int I2C_WORD_COMMAND_HEADER_SIZE = 6;
        internal const int I2C_DATA_PARAMETER_OFFSET = 6;

        internal const int I2C_ADDRESS_PARAMETER_BYTE1_FILTER = 0xFF;
        internal const int I2C_ADDRESS_PARAMETER_BYTE2_FILTER = 0xFF;
        internal const int I2C_ADDRESS_PARAMETER_BYTE3_FILTER = 0xFF;

        /// <summary>
        /// Flash locations: every chunk but the last goes to LOC_XDID (burst mode 1), the last to
        /// LOC_TAPR (burst mode 0).
        /// </summary>
        internal const byte LOC_XDID = 0x23;
        internal const byte LOC_TAPR = 0x24;
    }
}
