/*
 * Describes a fixed 12288-byte (3 * 1024 * 4) layout item at address 0. Setting PdsBlockSize
 * writes three values at offsets derived from the block size.
 */
using System;

using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    public class PersistentDataSpace : FixedSizeLayoutItem
    {
        private const int Length = 3 * 1024 * 4; // 3 Sectors or 12 kB (SectorBytes * SectorsPerPage)

        private int _pdsBlockSize;

        public PersistentDataSpace()
            : base("PersistentDataSpace", 0x00000000, Length, true)
        {
        }

        private int FirstChecksumOffset
        {
            get
            {
                return (PdsBlockSize * 4 + 4);
            }
        }

        public int PdsBlockSize
        {
            get
            {
                return _pdsBlockSize;
            }
            set
            {
                _pdsBlockSize = value;

                // Example: with block size 32, dataLength = ceil(34 / 32) * 32 = 64. The setter
                // then writes 32 at offset 132, 1 at offset (64 + 32) * 4 + 2 = 386, and 33 at
                // offset 388.
                var dataLength = (int)Math.Ceiling((_pdsBlockSize + 2) / 32d) * 32;
                SetData(FirstChecksumOffset, _pdsBlockSize);
                SetData(((dataLength + _pdsBlockSize) * 4) + 2, 1);
                SetData(((dataLength + _pdsBlockSize + 1) * 4), _pdsBlockSize + 1);
            }
        }
    }
}
