/*
 * Exposes the GlobalPreset item's DSP bytes as everything in its raw data after the minimum size.
 */
using System.Linq;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Product
{
    public class GlobalPreset : VariableSizeLayoutItem 
    {
        public GlobalPreset() : base("GlobalPreset",0,4)
        {
        }

        public byte[] DspData
        {
            get { return RawData.Skip(MinimumSize).ToArray(); }
        }
}
}
