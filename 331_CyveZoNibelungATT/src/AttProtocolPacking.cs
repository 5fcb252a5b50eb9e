/*
 * Builds the byte payloads of outgoing ATT requests, commands and error responses, each starting
 * with its opcode byte. The PDU's fields follow the opcode in order. Most methods delegate to
 * StructPack.Pack with a format string that has one letter per argument. The two plain write
 * builders lay out their bytes by hand instead. The class holds no fields, so its static methods
 * do not depend on each other or on call order.
 */
using Nibelung.Domain;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CyveZo.Nibelung.ATT
{
    internal class AttProtocolPacking
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] PackExchangeMtuRequest(ushort requestedMtuSize)
        {
            return StructPack.Pack("BH", RequestCommandOpcode.ExchangeMtuRequest, requestedMtuSize);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] PackFindInformationRequest(AttributeHandle startHandle, AttributeHandle endHandle)
        {
            return StructPack.Pack("BHH", RequestCommandOpcode.FindInformationRequest, startHandle, endHandle);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] PackFindByTypeValueRequest(AttributeHandle startHandle, AttributeHandle endHandle, Uuid attributeType, byte[] value)
        {
            // The UUID goes through UUidToByteArrayForTransport, so its transport byte form is
            // packed rather than the Uuid object; the value bytes come last.
            return StructPack.Pack("BHHbb", RequestCommandOpcode.FindByTypeValueRequest, startHandle, endHandle, attributeType.UUidToByteArrayForTransport(), value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] PackReadRequest(AttributeHandle attributeHandle)
        {
            return StructPack.Pack("BH", RequestCommandOpcode.ReadRequest, attributeHandle);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] PackReadByTypeRequest(AttributeHandle startHandle, AttributeHandle endHandle, Uuid attributeType)
        {
            // Read By Type and Read By Group Type share this layout and differ only in the opcode.
            return StructPack.Pack("BHHb", RequestCommandOpcode.ReadByTypeRequest, startHandle, endHandle, attributeType.UUidToByteArrayForTransport());
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] PackReadByGroupTypeRequest(AttributeHandle startHandle, AttributeHandle endHandle, Uuid attributeGroupType)
        {
            return StructPack.Pack("BHHb", RequestCommandOpcode.ReadByGroupTypeRequest, startHandle, endHandle, attributeGroupType.UUidToByteArrayForTransport());
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] PackReadBlobRequest(AttributeHandle attributeHandle, int offset)
        {
            return StructPack.Pack("BHH", RequestCommandOpcode.ReadBlobRequest, attributeHandle, offset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] PackReadMultipleRequest(params AttributeHandle[] attributeHandles)
        {
            // Each handle is reduced to its raw Value, keeping the caller's order.
            return StructPack.Pack("Bh", RequestCommandOpcode.ReadMultipleRequest, attributeHandles.Select(h => h.Value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] PackWriteRequest(AttributeHandle attributeHandle, byte[] data)
        {
            // The layout is the opcode, the handle's low byte, its high byte, then the data copied
            // verbatim. For handle 0x0025 and data {0xAA, 0xBB} the result is {WriteRequest, 0x25,
            // 0x00, 0xAA, 0xBB}. Empty data yields a 3-byte PDU, and a null array throws on
            // data.Length before anything is allocated.
            var handle = attributeHandle.Value;
            var length = data.Length;
            var ret = new byte[3 + length];
            ret[0] = (byte)RequestCommandOpcode.WriteRequest;
            ret[1] = (byte)(handle & 0xFF);
            ret[2] = (byte)(handle >> 8);
            Array.Copy(data, 0, ret, 3, length);
            return ret;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] PackWriteCommand(AttributeHandle attributeHandle, byte[] data)
        {
            // Same hand-built little-endian layout as PackWriteRequest, differing only in the
            // opcode byte; a change to one layout should be mirrored in the other.
            var handle = attributeHandle.Value;
            var length = data.Length;
            var ret = new byte[3 + length];
            ret[0] = (byte)RequestCommandOpcode.WriteCommand;
            ret[1] = (byte)(handle & 0xFF);
            ret[2] = (byte)(handle >> 8);
            Array.Copy(data, 0, ret, 3, length);
            return ret;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] PackWriteSignedCommand(AttributeHandle attributeHandle, byte[] data, byte[] signature)
        {
            return StructPack.Pack("BHbb", RequestCommandOpcode.SignedWriteCommand, attributeHandle, data, signature);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] PackPrepareWriteRequest(AttributeHandle attributeHandle, ushort offset, byte[] data)
        {
            return StructPack.Pack("BHHb", RequestCommandOpcode.PrepareWriteRequest, attributeHandle, offset, data);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] PackExecuteWriteRequest(bool writeAllPendingData)
        {
            // The flag becomes the byte 1 when pending prepared data should be written and 0
            // otherwise.
            return StructPack.Pack("BB", RequestCommandOpcode.ExecuteWriteRequest, writeAllPendingData ? 1 : 0);
        }

        public static byte[] PackExchangeMtuSizeResponse(ushort mtuSize)
        {
            return StructPack.Pack("B H", (byte)ResponseOpcode.ExchangeMtuResponse, mtuSize);
        }

        public static byte[] CreateAttErrorResponse(RequestCommandOpcode opcode, AttErrorCode errorReason, AttributeHandle? attributeHandle)
        {
            // Packs the ErrorResponse opcode, the failed request's opcode, the attribute handle (0
            // when none is given) and the reason byte, in that order. For example, a ReadRequest
            // failing on handle 0x0003 with InvalidHandle yields those four values.
            return StructPack.Pack("BBHB", ResponseOpcode.ErrorResponse, (byte)opcode, attributeHandle?.Value ?? 0, (byte)errorReason);
        }

        public static byte[] AttErrorResponseInvalidPdu(RequestCommandOpcode? opcode = null)
        {
            // A missing opcode becomes default(RequestCommandOpcode), the enum's zero value, and
            // the handle field is 0.
            return CreateAttErrorResponse(opcode.GetValueOrDefault(), AttErrorCode.InvalidPDU, null);
        }

        public static byte[] AttErrorResponseRequestNotSupported(RequestCommandOpcode opcode)
        {
            // No handle is reported, so the handle field is 0.
            return CreateAttErrorResponse(opcode, AttErrorCode.RequestNotSupported, null);
        }
    }
}
