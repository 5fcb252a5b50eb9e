/*
 * Groups fixed I2C device addresses, header sizes and command bytes as constants. The class has no
 * state and no methods, so callers use these values directly when they build I2C messages.
 */
namespace CyveZo.Ratatosk
{
    class I2CCommandsC7
    {
        /// <summary>
        /// The I2C address of the PMAD chip.
        /// </summary>
        public const byte PMADChipI2CAddress = 0x2B;
        public const byte I2CSpecialAddress = 0x2F;

        public const byte HostI2CAddress = 0x28;
        public const byte HostI2CBufAddress = 0x25;

        //to read/write on host i2c:
        public const int HostI2CCmdWriteHeaderSize = 6;
        public const int HostI2CCmdReadHeaderSize = 2;

        /// <summary>
        /// Several command bytes are written as character literals, so each value is that
        /// character's code. For example, 'B' is 0x42, 'R' is 0x52 and '!' is 0x21.
        /// </summary>
        public const byte CmdRead = (byte)'B';
        public const byte CmdWrite = (byte)'R';
        public const byte CmdRead24 = (byte)'C';
        public const byte CmdWrite24 = (byte)'S';
        public const byte CmdXmem = (byte)'!';
        public const byte CmdYmem = (byte)'"';
        /// <summary>
        /// CmdDmem has the value 0x28, the same as HostI2CAddress. CmdEnableLdo, 0x2B, equals
        /// PMADChipI2CAddress. A search by numeric value finds both roles.
        /// </summary>
        public const byte CmdDmem = 0x28;
        public const byte CmdFlashReadModify = (byte)'#';
        public const byte CmdFlashCommit = (byte)'$';
        public const byte CmdPmem = 0x20;
        public const byte CmdPeripheral = (byte)'*';
        public const byte CmdProtectedPeripheral = (byte)',';
        public const byte CmdMaxMsgSize = (byte)')';
        public const byte CmdAcknowledge = 2;
        public const byte CmdEnableLdo = 0x2B;
        public const byte CmdSignal = 0x30;
        public const byte CmdHaltNoReset = (byte)'A';

        public const byte SignalWriteSentInProgramSync = 1;
    }
}
