/*
 * Lists the one-byte opcodes of attribute-protocol requests and commands; each member casts
 * directly to its byte value.
 */
using System;

namespace CyveZo.Nibelung.ATT
{
    public enum RequestCommandOpcode : Byte
    {
        None = 0x00,
        ExchangeMtuRequest = 0x02,
        FindInformationRequest = 0x04,
        FindByTypeValueRequest = 0x06,
        ReadByTypeRequest = 0x08,
        ReadRequest = 0x0A,
        ReadBlobRequest = 0x0C,
        ReadMultipleRequest = 0x0E,
        ReadByGroupTypeRequest = 0x10,
        WriteRequest = 0x12,
        /// <summary>
        /// 0x52 is WriteRequest 0x12 with bit 0x40 set, the command flag.
        /// </summary>
        WriteCommand = 0x52,
        /// <summary>
        /// 0xD2 adds bit 0x80, the signature flag, to WriteCommand 0x52.
        /// </summary>
        SignedWriteCommand = 0xD2,
        PrepareWriteRequest = 0x16,
        ExecuteWriteRequest = 0x18
    }
}
