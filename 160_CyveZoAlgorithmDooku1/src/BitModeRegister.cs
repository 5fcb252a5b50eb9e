/*
 * Keeps eight named flags in bits 0 to 7 of a 16-bit array and exposes them together as one short.
 * Nothing here sets bits 8 to 15, so they stay zero.
 */
namespace CyveZo.Algorithm.Dooku1
{
    using System.Collections;

    public class BitModeRegister
    {
        /// <summary>
        /// All sixteen bits fit into the single int that Value copies them into.
        /// </summary>
        readonly BitArray _bitArray = new BitArray(16);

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

        public short Value
        {
            get
            {
                // CopyTo puts bit 0 into the least significant bit of the int, so with S0 and LS
                // set, Value is 1 + 32 = 33.
                var result = new int[1];
                _bitArray.CopyTo(result, 0);
                return (short)(result[0]);
            }
        }        
    }
}
