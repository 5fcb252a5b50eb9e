/*
 * Shared read-only ATT size constants: the MTU range and the header length.
 */
namespace CyveZo.Nibelung.ATT
{
    public static class AttConsts
    {
        public static readonly int MinMTUSize = 23;
        public static readonly int MaxMTUSize = 512;
        public static readonly int AttHeaderSize = 3;
    }
}
