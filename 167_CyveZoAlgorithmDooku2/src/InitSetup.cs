namespace CyveZo.Algorithm.Dooku2
{
    using System.Collections;

    /// <summary>
    /// Which channels one DFS initialization measures and which channel acts as front, rear, Mie
    /// and auto-level; DfsInitProp.InitSetups holds one per DfsType.
    /// </summary>
    public class InitSetup
    {
        private readonly BitArray _bitArray = new BitArray(5);

        public bool Channel1 { set { _bitArray.Set(0, value); } }
        public int FrontChannel;

        public bool Channel2 { set { _bitArray.Set(1, value); } }
        public int RearChannel;

        public bool Channel3 { set { _bitArray.Set(2, value); } }
        public int MieChannel;

        public bool Telecoil { get { return _bitArray.Get(3); } set { _bitArray.Set(3, value); } }
        public bool IsDfsInit;

        public bool Aocc { set { _bitArray.Set(4, value); } }
        public bool IsAoccInit;

        /// <summary>
        /// The channel flags packed into one number, bit 0 being Channel1 up to bit 4 being Aocc.
        /// </summary>
        public short Type
        {
            get
            {
                var array = new int[1];
                _bitArray.CopyTo(array, 0);
                return (short)array[0];
            }
        }

        public short AutoLevelChannel = 1;
    }
}
