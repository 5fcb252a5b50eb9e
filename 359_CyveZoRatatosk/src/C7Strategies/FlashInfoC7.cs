using System;
using CyveZo.Ratatosk.Common;

namespace CyveZo.Ratatosk.C7Strategies
{
    /// <summary>
    /// The C7 flash info structure, 20 words read from DRAM: the geometry, the 32-bit DRAM buffer
    /// address (low word first), the flash function numbers and the write protected range (low
    /// word first).
    /// </summary>
    internal class FlashInfoC7 : FlashInfoBase, IFlashInfoC7
    {
        private const int FlashInfoFormat = 20;

        public int FlashSize => SectorSize * NumberOfSectors;
        public int SectorSize => 2 * SectorSizeInWords;
        public int PageSize => SectorSize / NumberOfPagesPerSector;
        public short SectorSizeInWords { get; private set; }
        public short NumberOfPagesPerSector { get; private set; }
        public int C7BufferAddress { get; private set; }
        public short NumberOfSectors { get; private set; }
        public int ReadFlash { get; private set; }
        public int EraseFlash { get; private set; }
        public int GetFlashStatus { get; private set; }
        public int WriteProtectedFlashStart { get; private set; }
        public int WriteProtectedFlashEnd { get; private set; }

        IFlashInfoCommon IFlashInfoCommon.ParseFlashInfo(short[] flashInfoData)
        {
            return ParseFlashInfo(flashInfoData);
        }

        internal static IFlashInfoC7 ParseFlashInfo(short[] flashInfoData)
        {
            if (flashInfoData == null)
            {
                throw new ArgumentNullException("flashInfoData");
            }

            if (flashInfoData.Length != FlashInfoFormat)
            {
                throw new CommunicationException(
                    "Unable to parse Flash Info. Invalid data size (size {0})", flashInfoData.Length);
            }

            var info = new FlashInfoC7
            {
                SectorSizeInWords = flashInfoData[0],
                NumberOfPagesPerSector = flashInfoData[1],
                C7BufferAddress = ToInt(flashInfoData[2], flashInfoData[3]),
                NumberOfSectors = flashInfoData[4],
                ReadFlash = (ushort)flashInfoData[5],
                EraseFlash = (ushort)flashInfoData[6],
                GetFlashStatus = (ushort)flashInfoData[7],
                WriteProtectedFlashStart = ToInt(flashInfoData[8], flashInfoData[9]),
                WriteProtectedFlashEnd = ToInt(flashInfoData[10], flashInfoData[11])
            };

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

        private static int ToInt(short low, short high)
        {
            return high << 16 | (ushort)(0xFFFF & low);
        }
    }
}
