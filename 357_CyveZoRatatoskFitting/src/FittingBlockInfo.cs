/*
 * Holds one fitting data block as raw bytes, with its side, model name and read-only-page flag;
 * data must be non-null and the array reference itself is stored.
 */
using System;

namespace CyveZo.Ratatosk.Fitting
{
    public class FittingBlockInfo
    {
        public Side Side { get; set; }
        public string ModelName { get; set; }
        public byte[] RawData { get; private set; }

        public bool HasReadOnlyPages { get; private set; }

        public FittingBlockInfo(byte[] data) : this(data, false) { }

        public FittingBlockInfo(byte[] data, bool hasReadOnlyPages)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            RawData = data;
            HasReadOnlyPages = hasReadOnlyPages;
        }
    }
}
