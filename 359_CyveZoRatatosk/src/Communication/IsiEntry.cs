/*
 * Holds two separate pieces. The first is a static table of named numeric values for flash, SPI
 * and command handling on Coyote4. The second is IsiEntry, which decodes a table of memory-region
 * descriptors. ParseHeader checks a two-word header and returns the entry count. ParseTable then
 * lazily builds one IsiEntry per pair of words: the memory space comes from the top two bits of
 * the first word, the address from its low 13 bits, and the length from the second word.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The members are static fields rather than constants, so they are initialised once per
    /// process and are not compiled into callers.
    /// </summary>
    internal static class CommonCoyote4Constants
    {
        internal static int SpiPageSize = 512;

        internal static int FlashSize = 4194304;

        internal static int FlashPageSize = 2048;

        internal static int FlashBufferReg = 8388608;

        internal static int FlashWaitConstant = 100;

        internal static uint FlashAddressReg = 12583008U;

        internal static uint FlashInformationPageReg = 12583010U;

        internal static uint FlashDataHighReg = 12583012U;

        internal static uint FlashManCommandReg = 12583014U;

        internal static uint SecurityKeyReg = 12583018U;

        internal static uint FlashEraseTimerConfig = 12583022U;

        internal static uint FlashPageEraseStatusReg = 12583016U;

        internal static uint FlashDataLowReg = 12583028U;

        internal static uint FlashPageRwStatusReg = 12583032U;

        internal static uint FlashPageEnableReg = 12583034U;

        internal static uint FlashPageCommandReg = 12583036U;

        internal static uint CfgReg = 12583322U;

        internal static uint SelVcoreReg = 12583338U;

        /// <summary>
        /// Holds the same value as FlashPageEraseStatusReg.
        /// </summary>
        internal static uint FlashEraseStatusReg = 12583016U;

        internal static ushort FlashManualNop = 0;

        internal static ushort FlashManualPageRead = 1;

        internal static ushort FlashManualPageWrite = 2;

        internal static ushort FlashManualWrite = 4;

        internal static ushort FlashManualPageErase = 5;

        internal static ushort FlashManMassErase = 6;

        internal static ushort FlashPowerOff = 65471;

        internal static ushort FlashPowerOn = 64;

        internal static ushort PsuEnaBit = 16;

        internal static ushort PsuEnaEnabled = 0;

        internal static ushort PsuPowerOn = 65519;

        internal static ushort ClearRfDivBits = 65479;

        internal static ushort RfDiv256 = 32;

        internal static ushort RfDiv2M = 8;

        internal static int FlashAutoPageNop = 0;

        internal static int FlashAutoPageRead = 1;

        internal static int FlashAutoPageWrite = 2;

        internal static ushort FlashPageRwStatusReady = 1;

        internal static ushort FlashPageEraseStatusReady = 1;

        internal static int SpiPageDataReg = 256;

        internal static int SpiAddressInPageReg = 257;

        internal static int SpiCommandReg = 258;

        internal static int SpiAddressHighReg = 260;

        internal static int SpiAddressLowReg = 264;

        internal static int SpiReadyReg = 272;

        internal static int SpiDataReg = 320;

        internal static int SpiAddressModeReg = 321;

        internal static int SpiWritePageSizeReg = 322;

        internal static int SpiPowerOverrideReg = 323;

        internal static int SpiPowerDownReg = 324;

        internal static int SpiReadPageSizeReg = 325;

        internal static int SpiLineSpeedReg = 326;

        internal static int SpiNpWaitStateReg = 328;

        /// <summary>
        /// Declared ushort, while SpiWriteCommand below is short; 32768 would not fit in a short.
        /// </summary>
        internal static ushort SpiReadCommand = 32768;

        internal static short SpiWriteCommand = 16384;

        internal static ushort SpiPowerOn = 1;

        internal static ushort SpiPowerOff = 0;

        internal static ushort SpiBufferRead = 7936;

        internal static ushort SpiBufferWrite = 7957;

        internal static ushort SpiWritePage = 7960;

        internal static ushort SpiReadPage = 7977;

        internal static byte CmdParameterXmen = 33;

        internal static byte CmdParameterYmen = 34;

        internal static byte CmdFlashModify = 35;

        internal static byte CmdFlashCommit = 36;

        internal static byte CmdDetect = 37;

        internal static byte CmdBoot = 39;

        internal static byte CmdExecuteFromAddress = 50;

        internal static byte CmdRead = 66;

        internal static byte CmdWrite = 82;

        internal static int TestRegister = 768;
    }

    public class IsiEntry
    {
        /// <summary>
        /// Expected value of the first header word; ParseHeader rejects any header whose first word
        /// differs.
        /// </summary>
        private const short IsiHeaderTag = -4370;
        public short Address { get; private set; }
        public short Length { get; private set; }
        public string MemorySpace { get; private set; }

        /// <summary>
        /// Needs at least two values, since fewer make First or ElementAt throw; values after the
        /// second are ignored.
        /// </summary>
        internal IsiEntry(IEnumerable<short> data)
        {
            var twoFirsts = data.Take(2).ToArray();
            var first = twoFirsts.First();
            // The ushort cast keeps a negative word from sign-extending, so the shift in
            // GetMemorySpace yields 0 to 3 and its throw is never reached from here; 0x4123 gives
            // 1, "Xram".
            MemorySpace = GetMemorySpace((ushort)first);
            Address = GetAddress(first);
            Length = twoFirsts.ElementAt(1);
        }

        internal static string GetMemorySpace(int spaceMarker)
        {
            // For an int argument that is negative or above 0xFFFF, the shift result falls outside
            // 0 to 3 and the method throws.
            switch (spaceMarker >> 14)
            {
                case 0: // value = 0 if bit 15 and 14 has value 00 

                    return "Pram";
                case 1: // value = 1 if bit 15 and 14 has value 01

                    return "Xram";
                case 2: // value = 2 if bit 15 and 14 has value 10

                    return "Yram";
                case 3: // value = 3 if bit 15 and 14 has value 11

                    return "Xyram";
            }

            throw new CommunicationException("Unknown memory space marker, must be 0-3.");
        }

        internal static short GetAddress(int entry)
        {
            // Keeps bits 0 to 12 only, so 0x4123 yields 0x0123; bit 13 belongs to neither the
            // address nor the memory space.
            return (short)(entry & 0x1FFF);
        }

        /// <summary>
        /// Accepts exactly two words, the tag and a positive entry count, and returns the count
        /// widened to int.
        /// </summary>
        internal static int ParseHeader(Side side, short[] data)
        {
            if (data == null || data.Length != 2)
            {
                throw new CommunicationException(side, "Cannot parse header. Wrong size");
            }

            if (data[0] != IsiHeaderTag)
            {
                throw new CommunicationException(side, "Illegal header. Expected 0x{0:x4} but got 0x{1:x4}",
                                                 IsiHeaderTag, data[0]);
            }

            var numberOfentries = data[1];
            if (numberOfentries <= 0)
            {
                throw new CommunicationException(side, "Isi Table not formatted correctly. Non positive number of items.");
            }

            return numberOfentries;
        }

        /// <summary>
        /// An iterator, so the null check and every entry construction wait until the caller
        /// enumerates; a null array or one shorter than length yields an empty sequence instead of
        /// throwing.
        /// </summary>
        internal static IEnumerable<IsiEntry> ParseTable(short[] data, int length)
        {
            if (data == null || data.Length < length)
            {
                yield break;
            }

            for (var item = 0; item < length; item++)
            {
                // Entry number item takes the two words starting at offset 2 * item, so entry 0
                // reads words 0 and 1 and entry 3 reads words 6 and 7.
                yield return new IsiEntry(data.GetRange(2 * item, 2));
            }
        }
    }
}
