/*
 * Link-layer encryption on or off; On is the zero default.
 */
namespace CyveZo.Nibelung.Communication.Base.SMP {
    public enum EncryptionStatus : byte {
        LlEncryptionOn,
        LlEncryptionOff
    }
}
