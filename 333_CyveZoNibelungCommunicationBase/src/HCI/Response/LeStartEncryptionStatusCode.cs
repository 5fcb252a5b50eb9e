/*
 * Outcomes of a start-encryption attempt: failure, timeout, disconnect, or which of two encryption
 * events ended the wait.
 */
namespace CyveZo.Nibelung.Communication.Base.HCI.Response {
    public enum LeStartEncryptionStatusCode
    {
        Failed = 0x00,
        Timeout = 0x01,
        Disconnect = 0x02,
        OnEncryptionChanged = 0x03,
        OnEncryptionKeyRefreshCompleted = 0x04
    }
}
