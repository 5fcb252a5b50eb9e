/*
 * Fixed L2CAP channel ids for ATT, signalling and the security manager.
 */
namespace CyveZo.Nibelung.Communication.Base.L2CAP {
    public enum L2CapChannels : ushort
    {
        Att             = 0x0004,
        Signalling      = 0x0005,
        SecurityManager = 0x0006,
    }
}
