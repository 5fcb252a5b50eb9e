using System;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    public class PersistentDataSpace : FixedSizeLayoutItem
    {
        /// <summary>
        /// Size of one PDS block in 32-bit words; setting it rewrites the layout metadata.
        /// </summary>
        int pdsBlockSize;

        private int FirstChecksumOffset
        {
            get
            {
                return (PdsBlockSize) * 4 + 4;
            }
        }

        public int PdsBlockSize
        {
            get
            {
                return pdsBlockSize;
            }
            set
            {
                pdsBlockSize = value;

                // The VY_PdsChecksum variable is 32 bit aligned, so the second block offset must be aligned accordingly
                int offset = (int)Math.Ceiling((pdsBlockSize+2)/32.0)*32;

                //
                // Create nvram metadata database part
                //
                SetData(FirstChecksumOffset, pdsBlockSize);     // The second fields of the PDS block is the block size
                // With block size 40 and a second-block start of 64, the flag sits at byte
                // (64+40)*4+2 = 418.
                SetData(((offset + pdsBlockSize) * 4 + 2), 1);  // At this position, after the second block, the "Valid" flag resides
                SetData(((offset + pdsBlockSize + 1) * 4), (pdsBlockSize + 1)); // At this position, the second checksum resides.
            }
        }

        public PersistentDataSpace() : base("PersistentDataSpace", 0, 0x3000, true)
        {
        }

    }
}
