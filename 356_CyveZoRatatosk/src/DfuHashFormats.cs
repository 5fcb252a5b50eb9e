/*
 * Byte-sized codes for two hash formats; 0 has no name.
 */
namespace CyveZo.Ratatosk
{
    public enum DfuHashFormats : byte
    {
        Sha2_256 = 1,
        Sha3_256 = 2
    }
}
