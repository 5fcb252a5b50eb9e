/*
 * Holds one mutable pair of a short key and a double value, both set by the constructor.
 */
namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal class DataHolder
    {
        public DataHolder(short key, double value)
        {
            Key = key;
            Value = value;
        }
        public short Key { get; set; }
        public double Value { get; set; }
    }
}
