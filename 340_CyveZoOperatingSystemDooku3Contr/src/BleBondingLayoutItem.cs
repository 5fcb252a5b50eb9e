/*
 * Fills a BLE bonding area with 0xFF bytes. The constructor fills the whole item, 300 bytes by
 * default, and growing Size fills only the added tail.
 */
using CyveZo.Ratatosk.NvramLayout;
using System.Linq;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    public class BleBondingLayoutItem : FixedSizeLayoutItem
    {
        public override int Size
        {
            get => base.Size;
            set
            {
                var oldSize = Size;
                base.Size = value;
                if (value > oldSize)
                {
                    // Uses Size after the base setter runs; for example, growing from 300 to 320
                    // fills bytes 300–319, and shrinking writes nothing.
                    SetRange(oldSize, Enumerable.Repeat((byte) 0xFF, Size - oldSize).ToArray());
                }
            }
        }

        public BleBondingLayoutItem(string name, int address, int size, bool ignoreCrc) : base(name, address, size, ignoreCrc)
        {
            if (Size > 0)
            {
                SetRange(0, Enumerable.Repeat((byte) 0xff, Size).ToArray());
            }
        }

        public BleBondingLayoutItem() : this("BleBondingLayoutItem", 0, 300, true)
        {}
    }
}
