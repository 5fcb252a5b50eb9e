/*
 * Holds numeric ISI codes as constants in two groups. The first group covers register, shift,
 * memory, address and execution operations. The second group numbers read, write, flash and jump
 * routines from 1 to 12. There is no state or logic.
 */
namespace CyveZo.Ratatosk
{
    public sealed class ISIFunctionsC7
    {
        /// <summary>
        /// Values are mixed decimal and hex. ISISetR1 is 44 (0x2C), ISISetR0 is 0x29 (41),
        /// ISISetR6ToR1 is 0x13 (19) and ISIExecuteFromR0 is 0x31 (49).
        /// </summary>
        public const byte ISISetR1 = 44;  //0x2C
        public const byte ISIGetR1 = 38;
        public const byte ISISetR6ToR1 = 0x13;
        public const byte ISIAdd1toR0 = 13;
        public const byte ISISaveR1InR2 = 14;
        public const byte ISISaveR1InR0 = 17;
        public const byte ISIR1ShiftLeft16 = 15;
        public const byte ISIR1ShiftRight16 = 16;
        public const byte ISISetR1toR1orR2 = 18;
        public const byte ISISetPmem = 20;  //0x14
        public const byte ISIGetPmem = 22;  //0x16
        public const byte ReadDmemISIFunction = 25;
        public const byte WriteDmemISIFunction = 24;
        public const byte ISISetR0PerFromR1 = 28;
        public const byte ISIGetR0PerToR1 = 34;
        public const byte ISISetR0 = 0x29;
        public const byte ISIExecuteFromR0 = 0x31;
        public const byte ISISetLowAddr = 54;
        public const byte ISISetHighAddr = 56;
        public const byte ISISelectFunction = 58;
        public const byte ISIExecuteFunction = 60;

        /// <summary>
        /// This group mixes byte and short types. The byte constants convert to short implicitly,
        /// but a short constant used where a byte is needed must be cast.
        /// </summary>
        public const byte WriteDmem16ISIFunction = 1;
        public const byte WriteDmem8ISIFunction = 2;
        public const short WritePmemISIFunction = 3;
        public const short WritePerISIFunction = 4;
        public const short ReadDmem8ISIFunction = 5;  //0x5
        public const byte ReadDmem16ISIFunction = 6;  //0x6
        public const short ReadPmemISIFunction = 7;  //0x7
        public const short ReadPerISIFunction = 8;
        public const short FlashSubFunction = 10;
        /// <summary>
        /// In this numbered series, 9 is not used: 8 is followed by FlashSubFunction 10,
        /// ISIJumpToAddress 11 and WriteProtectedPerISIFunction 12.
        /// </summary>
        public const short ISIJumpToAddress = 11;

        public const short WriteProtectedPerISIFunction = 12;
    }
}
