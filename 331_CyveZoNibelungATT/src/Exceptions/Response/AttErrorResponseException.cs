/*
 * Exception raised for an ATT error reply. It holds the failed request's opcode, the ATT error
 * code, the attribute handle and the connection handle. The four-value constructor builds Message
 * from AttErrorCodeMapper's text for the code, and each per-code subclass calls it with its own
 * fixed code. All four values are written to and read back from SerializationInfo as ushort
 * entries, so the exception survives serialization intact.
 */
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttErrorResponseException : AttException
    {
        /// <summary>
        /// Caches the text for ErrorMessage; it is not serialized, so it is rebuilt on first access
        /// after deserialization.
        /// </summary>
        private string _errorMessage;

        public RequestCommandOpcode OpCode { get; }
        public AttErrorCode ErrorCode { get; }

        public string ErrorMessage
        {
            [DebuggerStepThrough]
            get
            {
                // Combines the mapper text with the code in hex. Because the enum is byte-backed,
                // the "X" format gives two digits, so InvalidOffset ends in "(0x07)".
                return _errorMessage ??
                       (_errorMessage =
                           $"{AttErrorCodeMapper.MapErrorCodeToString(ErrorCode)} (0x{ErrorCode:X})");
            }
        }

        public AttributeHandle AttributeHandle { get; }
        public ConnectionHandle ConnectionHandle { get; }

        public AttErrorResponseException() { }

        public AttErrorResponseException(string message) : base(message)
        {
        }

        public AttErrorResponseException(string message, Exception inner) : base(message, inner)
        {
        }

        public AttErrorResponseException(RequestCommandOpcode opCode, AttributeHandle attributeHandle, ConnectionHandle connectionHandle, AttErrorCode errorCode)
            : base(AttErrorCodeMapper.MapErrorCodeToString(errorCode))
        {
            OpCode = opCode;
            ErrorCode = errorCode;
            AttributeHandle = attributeHandle;
            ConnectionHandle = connectionHandle;
        }

        public AttErrorResponseException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        protected AttErrorResponseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Each value is read as UInt16, but the opcode and error code are narrowed to byte
            // before the enum cast, so only the low byte of a stored value survives.
            OpCode = (RequestCommandOpcode)(byte)info.GetUInt16("OpCode");
            ErrorCode = (AttErrorCode)(byte)info.GetUInt16("ErrorCode");
            AttributeHandle = new AttributeHandle(info.GetUInt16("AttrHandle"));
            ConnectionHandle = new ConnectionHandle(info.GetUInt16("ConnHandle"));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            base.GetObjectData(info, context);
            info.AddValue("OpCode", (ushort) OpCode, typeof(ushort));
            // The enum is converted to ushort, and the constructor above reads it back as
            // UInt16.
            info.AddValue("ErrorCode", (ushort) ErrorCode, typeof(ushort));
            info.AddValue("AttrHandle", AttributeHandle.Value, typeof(ushort));
            info.AddValue("ConnHandle", ConnectionHandle.Value, typeof(ushort));
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return
                $"AttErrorResponse: Error Code: {ErrorMessage}, OpCode: {OpCode}, AttributeHandle: {AttributeHandle}, ConnectionHandle: {ConnectionHandle}, Message: {Message}";
        }
    }
}
