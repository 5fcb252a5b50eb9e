using System;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.OperatingSystem.Dooku2.Controls {

    /// <summary>
    /// Rendering the first part of the data block
    /// </summary>
    public class PersistentDataSpace : FixedSizeLayoutItem {

        private const int Length = 8192;
        private int _pdsBlockSize;


        private int FirstChecksumOffset
        {
            get
            {
                // Offsets are in bytes from four-byte words; the first checksum sits one word
                // after the first block of PdsBlockSize words.
                return (PdsBlockSize * 4 + 4);
            }
        }

        public int PdsBlockSize {
            get { return _pdsBlockSize; }
            set {
                _pdsBlockSize = value;
                // Magic value - As the middle need to be malloc'ed it is space in a 32 bytes align. So we extent two bytes for the check-sum.
                var vector = (int)Math.Ceiling((_pdsBlockSize + 2) / 32.0) * 32;

                // The layout expects the checksum word of a fresh block to equal its size, so
                // writing the size keeps PDS1 valid.
                SetData(FirstChecksumOffset, _pdsBlockSize); // Checksumm  PDS1
                // Both copies are laid out within one 32-word-aligned vector; e.g. a size of 40
                // gives a vector of 64.
                SetData(((vector + _pdsBlockSize) * 4 + 2), 1);
                // The second copy's checksum is set to size plus one.
                SetData(((vector + _pdsBlockSize + 1) * 4), _pdsBlockSize + 1); // pds2

                // We assume that the MS write the checksum correct so if we change the value we need to update the checksum otherwise
                // we would expect a checksum failure from the MS and a reboot would be seen.
            }
        }

        public PersistentDataSpace() : base("PersistentDataSpace", 0, Length, true) {
        }
    }
}
