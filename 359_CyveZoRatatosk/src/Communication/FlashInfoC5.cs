/*
 * Turns a raw array of 16-bit words reported by the target into a flash description and derives
 * byte sizes from it. ParseFlashInfo is the only code that sets the properties. It reads nine
 * words at indexes 1 through 9, chooses the write-protected range by the array length (10 or 14
 * words), and rejects any result whose sector size, page count or sector count is not positive. As
 * a result, the computed size properties never divide by zero on an instance this parser returns.
 */
using CyveZo.Ratatosk.Common;

namespace CyveZo.Ratatosk.Communication
{
    /// <inheritdoc />
    /// <summary>
    /// Strongly typed implementation to support a Coyote5
    /// </summary>
    /// <seealso cref="T:CyveZo.Ratatosk.IFlashInfoC5" />
    internal class FlashInfoC5 : FlashInfoBase, IFlashInfoC5
    {
        /// <summary>
        /// This length also serves as the base for every index in the parser, so word 0 is never
        /// read and word 10 is the first of the extra words in the long format.
        /// </summary>
        private const int DSPStoppedFormat = 10;
        private const int OSRunningFormat = 14;

        /// <summary>
        /// Byte size of the whole flash; for example 64 sectors of 2048 words give 64 * 4096 =
        /// 262144 bytes.
        /// </summary>
        public int FlashSize => SectorSize * NumberOfSectors;
        /// <summary>
        /// Each word is two bytes, so 2048 words per sector make a 4096-byte sector.
        /// </summary>
        public int SectorSize => 2 * SectorSizeInWords;
        /// <summary>
        /// Integer division: 2048 words over 3 pages gives 682 and drops the remainder.
        /// </summary>
        public int PageSizeInWords => SectorSizeInWords / NumberOfPagesPerSector;
        public int PageSize => 2 * PageSizeInWords;
        public short SectorSizeInWords { get; private set; }
        public short NumberOfPagesPerSector { get; private set; }
        public short BufferAddress { get; private set; }
        public short ResultAddress { get; private set; }
        public short NumberOfSectors { get; private set; }
        /// <summary>
        /// These four values come from signed 16-bit words and are widened with sign extension, so
        /// a word with its top bit set becomes a negative int.
        /// </summary>
        public int LockFlash { get; private set; }
        public int UnlockFlash { get; private set; }
        public int ReadFlash { get; private set; }
        public int EraseFlash { get; private set; }
        public int WriteProtectedFlashStart { get; private set; }
        public int WriteProtectedFlashEnd { get; private set; }

        /// <summary>
        /// Explicit interface entry point; it ignores this instance and returns a fresh object from
        /// the static parser.
        /// </summary>
        IFlashInfoCommon IFlashInfoCommon.ParseFlashInfo(short[] flashInfoData)
        {
            return ParseFlashInfo(flashInfoData);
        }

        internal static IFlashInfoC5 ParseFlashInfo(short[] flashInfoData)
        {
            if (flashInfoData == null)
            {
                throw new System.ArgumentNullException("flashInfoData");
            }

            // Arrays shorter than ten words are rejected before indexing, so the reads at indexes
            // 1 to 9 below stay in range.
            if (flashInfoData.Length < DSPStoppedFormat)
            {
                throw new CommunicationException(
                    "Unable to parse Flash Info. Invalid data size (size {0})", flashInfoData.Length);
            }

            var info = new FlashInfoC5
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
                        // The ten-word format carries no range, so start and end both sit at the
                        // first byte after the flash; this product is taken before the positivity
                        // checks run.
                        var writeProtectedFlashAddress = info.NumberOfSectors * info.SectorSize;
                        info.WriteProtectedFlashStart = info.WriteProtectedFlashEnd = writeProtectedFlashAddress;
                        break;
                    }
                case OSRunningFormat:
                    {
                        // Each 32-bit address joins two words: the high word is shifted up and the
                        // low word is masked to 16 bits so its sign does not spill into the high
                        // half; words 10 = 0x8000 and 11 = 0x0001 give 0x00018000.
                        info.WriteProtectedFlashStart = flashInfoData[DSPStoppedFormat + 1] << 16 |
                                                        (ushort)(0xFFFF & flashInfoData[DSPStoppedFormat]);
                        info.WriteProtectedFlashEnd = flashInfoData[OSRunningFormat - 1] << 16 |
                                                      (ushort)(0xFFFF & flashInfoData[DSPStoppedFormat + 2]);
                        break;
                    }
                // Lengths 11, 12, 13 and anything above 14 end up here.
                default:
                    {
                        throw new CommunicationException(
                            "Unable to parse Flash Info. Invalid data size (size {0})", flashInfoData.Length);
                    }
            }

            // Checked after the switch; a zero page count would otherwise make PageSizeInWords
            // divide by zero.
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
