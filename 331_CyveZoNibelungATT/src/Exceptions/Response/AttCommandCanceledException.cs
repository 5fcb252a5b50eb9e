/*
 * Exception for a cancelled ATT command, recording a ResponseOpcode and the connection handle.
 * Unlike the response exceptions, it derives directly from AttException and carries no
 * AttErrorCode. Both values travel through serialization as ushort entries, which the protected
 * constructor reads back.
 */
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttCommandCanceledException : AttException
    {
        public ResponseOpcode OpCode { get; }
        public ConnectionHandle ConnectionHandle { get; }

        public AttCommandCanceledException()
        {
        }

        public AttCommandCanceledException(string message) : base(message)
        {
        }

        public AttCommandCanceledException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// This constructor sets no message, so Message falls back to the default Exception text;
        /// ToString shows only the opcode and connection.
        /// </summary>
        public AttCommandCanceledException(ResponseOpcode opCode, ConnectionHandle connectionHandle)
        {
            OpCode = opCode;
            ConnectionHandle = connectionHandle;
        }

        protected AttCommandCanceledException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The keys and types must match GetObjectData, which stores both values as ushort.
            OpCode = (ResponseOpcode)info.GetUInt16("OpCode");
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
            info.AddValue("ConnHandle", ConnectionHandle.Value, typeof(ushort));
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"AttCommandCanceledException: OpCode: {OpCode}, ConnectionHandle: {ConnectionHandle}";
        }
    }
}
