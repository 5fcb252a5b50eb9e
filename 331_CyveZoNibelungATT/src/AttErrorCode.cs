/*
 * Enumerates the error codes an ATT peer can report. The byte backing lets each value fill the
 * single reason byte that CreateAttErrorResponse packs into an error response. NoError, the zero
 * value, is also the ErrorCode left on response exceptions built without a code.
 */
namespace CyveZo.Nibelung.ATT
{
    public enum AttErrorCode : byte
    {
        NoError                       = 0x00,
        InvalidHandle                 = 0x01,        
        ReadNotPermitted              = 0x02,
        WriteNotPermitted             = 0x03,
        InvalidPDU                    = 0x04,
        InsufficientAuthentication    = 0x05,
        RequestNotSupported           = 0x06,
        InvalidOffset                 = 0x07,
        InsufficientAuthorization     = 0x08,
        PrepareQueueFull              = 0x09,
        AttributeNotFound             = 0x0A,
        AttributeTooLong              = 0x0B,
        InsufficientEncryptionKeySize = 0x0C,
        InvalidAttributeValueLength   = 0x0D,
        UnlikelyError                 = 0x0E,
        InsufficientEncryption        = 0x0F,
        UnsupportedGroupType          = 0x10,
        InsufficientResources         = 0x11,
        /// <summary>
        /// Application error codes (0x80 to 0x9F) of the instruments' fitting service.
        /// </summary>
        NeedAuthentication            = 0x80,
        ResourceBusy                  = 0x81,
        CommandCanceled               = 0x85
    }
}
