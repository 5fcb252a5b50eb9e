using System;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// The fitting block version record; each operating system reads it in its own layout.
    /// </summary>
    public abstract class FittingBlockVersionLayoutItem : FixedSizeLayoutItem
    {
        protected FittingBlockVersionLayoutItem(string name, int address, int size, bool ignoreCrc)
            : base(name, address, size, ignoreCrc)
        {
        }

        /// <summary>
        /// Reads the fitting block version from the instrument.
        /// </summary>
        public abstract Version ReadFittingBlockVersion(Channel channel);
    }
}
