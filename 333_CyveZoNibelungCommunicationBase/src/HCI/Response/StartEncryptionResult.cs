using CyveZo.Nibelung.Communication.Base.SMP;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// How an LE Start Encryption ended: the event (or failure) that ended the wait, the
    /// encryption state it reported and its HCI status.
    /// </summary>
    public class StartEncryptionResult
    {
        public StartEncryptionResult(EncryptionStatus encryptionStatus, LeStartEncryptionStatusCode status, byte hciStatusCode)
        {
            EncryptionStatus = encryptionStatus;
            Status = status;
            HciStatusCode = (HciErrorCode)hciStatusCode;
        }

        public StartEncryptionResult(EncryptionStatus encryptionStatus, LeStartEncryptionStatusCode status, HciErrorCode hciStatusCode)
            : this(encryptionStatus, status, (byte)hciStatusCode)
        {
        }

        public EncryptionStatus EncryptionStatus { get; }

        public LeStartEncryptionStatusCode Status { get; }

        public HciErrorCode HciStatusCode { get; }

        /// <summary>
        /// Encryption was switched on, or its key refreshed, with a success status.
        /// </summary>
        public bool IsSuccess =>
            HciStatusCode == HciErrorCode.Success &&
            ((Status == LeStartEncryptionStatusCode.OnEncryptionChanged && EncryptionStatus == EncryptionStatus.LlEncryptionOn) ||
             Status == LeStartEncryptionStatusCode.OnEncryptionKeyRefreshCompleted);

        public string HciStatusMessage => $"{HciStatusCode} (0x{(byte)HciStatusCode:X2})";

        public string StatusMessage => $"{Status}, {EncryptionStatus}, HCI Status: {HciStatusMessage}";

        public override string ToString() => StatusMessage;
    }
}
