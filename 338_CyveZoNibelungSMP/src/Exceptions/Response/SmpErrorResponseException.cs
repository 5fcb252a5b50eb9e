/*
 * Base for exceptions that describe an SMP error response. It holds the opcode, error code and
 * connection handle, takes its message from SmpErrorCodeMapper, and writes and reads these three
 * values for serialization. Derived classes each pass a fixed code to the three-argument
 * constructor.
 */
using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions.Response
{
    [Serializable]
    public class SmpErrorResponseException : SmpException
    {
        /// <summary>
        /// These three properties are set only by the three-argument constructor or by
        /// deserialization; otherwise they keep their default values.
        /// </summary>
        public SmpOpcode OpCode { get; }
        public SmpErrorCode ErrorCode { get; }
        public ConnectionHandle ConnectionHandle { get; }

        public SmpErrorResponseException()
        {
        }

        public SmpErrorResponseException(string message) : base(message)
        {
        }

        /// <summary>
        /// C# binds a lone string to the message overload, so this one runs only when format
        /// arguments follow.
        /// </summary>
        public SmpErrorResponseException(string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        public SmpErrorResponseException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Message is the mapped text, or the "Unknown SMP Error" format with the code when the map
        /// has no entry.
        /// </summary>
        public SmpErrorResponseException(SmpOpcode opCode, ConnectionHandle connectionHandle, SmpErrorCode errorCode) : 
            base(SmpErrorCodeMapper.MapErrorCodeToString(errorCode))
        {
            OpCode = opCode;
            ErrorCode = errorCode;
            ConnectionHandle = connectionHandle;
        }

        protected SmpErrorResponseException(SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
            OpCode = (SmpOpcode) info.GetUInt16(nameof(OpCode));
            // The keys "errorCode" and "ConnHandle" must match those written by GetObjectData
            // exactly, or GetUInt16 throws during deserialization.
            ErrorCode = (SmpErrorCode) info.GetUInt16("errorCode");
            ConnectionHandle = new ConnectionHandle(info.GetUInt16("ConnHandle"));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));

            base.GetObjectData(info, context);

            info.AddValue(nameof(OpCode), (ushort) OpCode, typeof(ushort));
            info.AddValue("errorCode", ErrorCode, typeof(ushort));
            info.AddValue("ConnHandle", ConnectionHandle.Value, typeof(ushort));
        }


        public override string ToString()
        {
            return string.Format("SmpErrorResponse: OpCode: {0}, errorCode: {1} (0x{2:X}), ConnectionHandle: {3}, Message: {4}", 
                OpCode, ErrorCode, (int) ErrorCode, ConnectionHandle, Message);
        }
    }
}
