using System;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    public class PersistentDataSpace : FixedSizeLayoutItem
    {
        /*  The format on PersistentDataSpace:
            - BACKUP IS IN THE END -
            Type             Size                Description
            1. Checksum:     uint,  4 bytes      Checksum of data
            2. Session size: uint,  4 bytes      Size of section 3
            3. Data:                             Key-Value pairs the hardware has specified should be stored across updates.
        */
        private const int Length = 0x2000; // 8192
        private int _pdsBlockSize;
        private int FirstChecksumOffset
        {
            // The first checksum sits one word past the block, e.g. a block of 10 words puts it at
            // 10*4+4 = 44.
            get { return PdsBlockSize * 4 + 4; }
        }

        public int PdsBlockSize
        {
            get
            {
                return this._pdsBlockSize;
            }
            set
            {
                // PDS_DATA_MAX_SIZE_IN_WORDS + (2*(PdsBlockSizeInWords + PdsBlockSizeInWords%PDS_BLOCK_SIZE)) (in Bytes)

                var pdsBlockSizeInWords = value;
                var pdsBlockPlusCheckSum = pdsBlockSizeInWords + 2; // blockChecksum and blockLength
                // Block plus its two header words is rounded up to a multiple of 32 words, e.g.
                // 10+2 = 12 becomes 32.
                double blockPlusChecksumRoundUpToClosest32 = Math.Ceiling((pdsBlockPlusCheckSum / 32.0)) * 32;
                var blockPlusChecksumRoundUpToClosest32Cast = (int)blockPlusChecksumRoundUpToClosest32;

                // Stored before writing because FirstChecksumOffset is computed from this field.
                this._pdsBlockSize = pdsBlockSizeInWords;
                this.SetData(this.FirstChecksumOffset, pdsBlockSizeInWords); // First Offset
                // With 10 words the flag lands at (32+10)*4+2 = 170.
                this.SetData((blockPlusChecksumRoundUpToClosest32Cast + pdsBlockSizeInWords) * 4 + 2, 1); // This is set, so the backup block is used.
                // With 10 words this writes 11 at (32+10+1)*4 = 172.
                this.SetData((blockPlusChecksumRoundUpToClosest32Cast + pdsBlockSizeInWords + 1) * 4, pdsBlockSizeInWords + 1); // Set the backup checksum
            }
        }


        public PersistentDataSpace() : base("PersistentDataSpace", 0, Length, true)
        {
        }
    }
}
