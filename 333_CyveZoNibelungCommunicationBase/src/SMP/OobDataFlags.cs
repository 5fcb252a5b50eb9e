/*
 * Byte flag for whether out-of-band authentication data is present.
 */
namespace CyveZo.Nibelung.Communication.Base.SMP {
    public enum OobDataFlags : byte
    {
        OobAuthNotPresent  = 0x00,
        OobAuthPresent     = 0x01
    }
}
