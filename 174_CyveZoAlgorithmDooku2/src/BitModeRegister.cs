/*
 * Keeps eight named flags in bits 0 to 7 of a 16-bit BitArray and exposes them packed as one
 * short.
 */
using System.Collections;

namespace CyveZo.Algorithm.Dooku2
{
    public class BitModeRegister
    {
        private readonly BitArray _bitArray = new BitArray(16);

        internal bool S0
        {
            get { return _bitArray.Get(0); }
            set { _bitArray.Set(0, value); }
        }

        internal bool S1
        {
            get { return _bitArray.Get(1); }
            set { _bitArray.Set(1, value); }
        }

        internal bool R0
        {
            get { return _bitArray.Get(2); }
            set { _bitArray.Set(2, value); }
        }

        internal bool R1
        {
            get { return _bitArray.Get(3); }
            set { _bitArray.Set(3, value); }
        }

        internal bool R2
        {
            get { return _bitArray.Get(4); }
            set { _bitArray.Set(4, value); }
        }

        internal bool LS
        {
            get { return _bitArray.Get(5); }
            set { _bitArray.Set(5, value); }
        }

        internal bool Ex
        {
            get { return _bitArray.Get(6); }
            set { _bitArray.Set(6, value); }
        }

        internal bool Sh
        {
            get { return _bitArray.Get(7); }
            set { _bitArray.Set(7, value); }
        }

        /// <summary>
        /// CopyTo puts bit 0 in the least significant position of the int, and bits 8 to 15 stay 0
        /// because no property sets them; e.g. S0 and LS set gives 1 + 32 = 33.
        /// </summary>
        public short Value
        {
            get
            {
                var result = new int[1];
                _bitArray.CopyTo(result, 0);
                return (short) result[0];
            }
        }
    }
}
