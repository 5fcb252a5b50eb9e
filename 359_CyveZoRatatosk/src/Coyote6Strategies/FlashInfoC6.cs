using CyveZo.Ratatosk.Common;
using System;

namespace CyveZo.Ratatosk.Coyote6Strategies
{
    /// <summary>
    ///     Describes the target flash
    /// </summary>
    internal class FlashInfoC6 : FlashInfoBase, IFlashInfoC6
    {
        /// <summary>
        /// These are the two accepted payload lengths, in words: 10 words without write protection
        /// bounds, or 14 words with them. The value 10 also serves as the base index for the
        /// fields.
        /// </summary>
        private const int DSPStoppedFormat = 10;
        private const int OSRunningFormat = 14;

        /// <summary>
        ///     Gets the size of the flash (in bytes)
        /// </summary>
        /// <value>
        ///     The size of the flash.
        /// </value>
        public int FlashSize => SectorSize*NumberOfSectors;

        /// <summary>
        ///     Gets the size of the sector (in bytes)
        /// </summary>
        /// <value>
        ///     The size of the sector.
        /// </value>
        public int SectorSize => 2*SectorSizeInWords;

        /// <summary>
        ///     Gets the size of the page in flash (in words i.e. short)
        /// </summary>
        /// <value>
        ///     The size of the page in flash.
        /// </value>
        public int PageSizeInWords => SectorSizeInWords/NumberOfPagesPerSector;

        /// <summary>
        ///     Gets the size of the page in flash (in bytes)
        /// </summary>
        /// <value>
        ///     The size of the page.
        /// </value>
        public int PageSize => 2*PageSizeInWords;

        /// <summary>
        ///     Gets the size of the sector (measured in words).
        /// </summary>
        /// <value>
        ///     The size of the sector in words.
        /// </value>
        /// <remarks>
        ///     Flash sectors are the unit of erasure: all bytes stored in a sector are set to 0xFF. In all known
        ///     flash memories, a sector is also by definition a naturally aligned block, that is to say that a
        ///     location's sector number is its address divided by the sector size, rounded downwards.
        /// </remarks>
        public short SectorSizeInWords { get; private set; }


        /// <summary>
        ///     Gets the number of pages per sector.
        /// </summary>
        /// <value>
        ///     The number of pages per sector.
        /// </value>
        /// <remarks>
        ///     The smallest area of memory that may be specified targeted by operation like DTP_FLASH_READ_STRING_9021
        /// </remarks>
        public short NumberOfPagesPerSector { get; private set; }

        /// <summary>
        ///     Gets the address of the flash buffer.
        /// </summary>
        /// <value> The address of the flash buffer </value>
        /// <remarks>
        ///     The buffer address is where the code on the HDK will store/read data for accessing or accessed from the flash
        ///     sector.
        /// </remarks>
        public short BufferAddress { get; private set; }

        /// <summary>
        ///     Gets the result address.
        /// </summary>
        /// <value> The result address. </value>
        public short ResultAddress { get; private set; }

        /// <summary>
        ///     Gets the number sectors in the flash.
        /// </summary>
        /// <value> The number of sectors. </value>
        public short NumberOfSectors { get; private set; }

        /// <summary>
        ///     Gets the flash lock value.
        /// </summary>
        /// <value>
        ///     The flash lock.
        /// </value>
        public int LockFlash { get; private set; }

        /// <summary>
        ///     Gets the flash unlock value.
        /// </summary>
        /// <value>
        ///     The flash unlock.
        /// </value>
        public int UnlockFlash { get; private set; }

        /// <summary>
        ///     Gets the flash read value.
        /// </summary>
        /// <value>
        ///     The flash read.
        /// </value>
        public int ReadFlash { get; private set; }

        /// <summary>
        ///     Gets the flash erase value.
        /// </summary>
        /// <value>
        ///     The flash erase.
        /// </value>
        public int EraseFlash { get; private set; }

        /// <summary>
        ///     Gets the starting address of the write protected flash.
        /// </summary>
        /// <value>
        ///     The write protected flash address.
        /// </value>
        /// <remarks>
        ///     Write protection is a low-level protection against writing to a section of the memory. Not all storage devices
        ///     support write protection.
        /// </remarks>
        public int WriteProtectedFlashStart { get; private set; }


        /// <summary>
        ///     Gets the end address of the write protected flash.
        /// </summary>
        /// <value>
        ///     The write protected flash address.
        /// </value>
        /// <remarks>
        ///     Write protection is a low-level protection against writing to a section of the memory. Not all storage devices
        ///     support write protection.
        /// </remarks>
        public int WriteProtectedFlashEnd { get; private set; }

        /// <summary>
        /// The explicit interface method forwards to the static parser, so either entry point
        /// yields the same validation.
        /// </summary>
        IFlashInfoCommon IFlashInfoCommon.ParseFlashInfo(short[] flashInfoData)
        {
            return ParseFlashInfo(flashInfoData);
        }

        /// <summary>
        ///     Parse the C6 flash info
        /// </summary>
        /// <param name="flashInfoData">The flash information data.</param>
        /// <returns>Returns a structure containing specific information about the agent</returns>
        /// <exception cref="CommunicationException">Flash Info</exception>
        internal static IFlashInfoC6 ParseFlashInfo(short[] flashInfoData)
        {
            if (flashInfoData == null)
            {
                throw new ArgumentNullException("flashInfoData");
            }

            // The length is checked first so that the fixed indexing below cannot go out of range.
            // Lengths of 11 to 13 pass this test but are rejected by the switch.
            if (flashInfoData.Length < DSPStoppedFormat)
            {
                throw new CommunicationException(
                    "Unable to parse Flash Info. Invalid data size (size {0})", flashInfoData.Length);
            }

            // Index 0 is never read. The nine fields come from indices 1 to 9, in this fixed
            // order.
            var info = new FlashInfoC6
            {
                SectorSizeInWords = flashInfoData[DSPStoppedFormat - 9],
                NumberOfPagesPerSector = flashInfoData[DSPStoppedFormat - 8],
                BufferAddress = flashInfoData[DSPStoppedFormat - 7],
                ResultAddress = flashInfoData[DSPStoppedFormat - 6],
                NumberOfSectors = flashInfoData[DSPStoppedFormat - 5],
                LockFlash = flashInfoData[DSPStoppedFormat - 4],
                UnlockFlash = flashInfoData[DSPStoppedFormat - 3],
                ReadFlash = flashInfoData[DSPStoppedFormat - 2],
                EraseFlash = flashInfoData[DSPStoppedFormat - 1]
            };

            switch (flashInfoData.Length)
            {
                case DSPStoppedFormat:
                {
                    // The short format has no protection bounds, so both start and end are set to
                    // the flash size, which leaves an empty protected range at the end of flash.
                    int writeProtectedFlashAddress = info.NumberOfSectors*info.SectorSize;
                    info.WriteProtectedFlashStart = info.WriteProtectedFlashEnd = writeProtectedFlashAddress;
                    break;
                }
                case OSRunningFormat:
                {
                    // Each 32-bit address is high word << 16 OR low word. The low word is masked
                    // to 16 bits so that sign extension of a negative short cannot clear the high
                    // bits. Start is [11]:[10] and end is [13]:[12].
                    info.WriteProtectedFlashStart = flashInfoData[DSPStoppedFormat + 1] << 16 |
                                                    (ushort) (0xFFFF & flashInfoData[DSPStoppedFormat]);
                    info.WriteProtectedFlashEnd = flashInfoData[OSRunningFormat - 1] << 16 |
                                                  (ushort) (0xFFFF & flashInfoData[DSPStoppedFormat + 2]);
                    break;
                }
                default:
                {
                    throw new CommunicationException(
                        "Unable to parse Flash Info. Invalid data size (size {0})", flashInfoData.Length);
                }
            }

            // Validation runs after the layout is parsed. A zero page count would make
            // PageSizeInWords divide by zero.
            if (info.NumberOfPagesPerSector <= 0)
            {
                throw new CommunicationException(
                    "Invalid Flash Info. Number-Of-Pages-Per-Sector must be positive");
            }

            if (info.SectorSizeInWords <= 0)
            {
                throw new CommunicationException(
                    "Invalid Flash Info. Sector-Size-In-Words must be positive");
            }

            if (info.NumberOfSectors <= 0)
            {
                throw new CommunicationException(
                    "Invalid Flash Info. Number-Of-Sectors must be positive");
            }

            return info;
        }
    }
}
