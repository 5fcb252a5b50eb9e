/*
 * Names the ATT opcodes that answer requests or carry server-pushed values, each as its protocol
 * byte, with None as zero.
 */
namespace CyveZo.Nibelung.Communication.Base.ATT {
    /// <summary>
    /// Byte backing lets a raw opcode byte cast straight to a member and back.
    /// </summary>
    public enum ResponseOpcode : byte {
        None                    = 0,
        ErrorResponse           = 0x01,
        ExchangeMtuResponse     = 0x03,
        FindInformationResponse = 0x05,
        FindByTypeValueResponse = 0x07,
        ReadByTypeResponse      = 0x09,
        ReadResponse            = 0x0B,
        ReadBlobResponse        = 0x0D,
        ReadMultipleResponse    = 0x0F,
        ReadByGroupTypeResponse = 0x11,
        WriteResponse               = 0x13,
        PrepareWriteResponse        = 0x17,
        ExecuteWriteResponse        = 0x19,
        HandleValueConfirmation     = 0x1E,
        HandleValueNotification     = 0x1B,
        HandleValueIndication       = 0x1D,
    }
}
