using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.HCI.Exceptions
{
    /// <summary>
    /// An HCI command could not be sent or did not succeed.
    /// </summary>
    [Serializable]
    public class HciCommandException : HciException
    {
        public HciCommandException(CommandOpcode opCode, string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
            OpCodeValue = opCode?.Value ?? 0;
        }

        protected HciCommandException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            OpCodeValue = info.GetUInt16("OpCode");
        }

        public ushort OpCodeValue { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("OpCode", OpCodeValue, typeof(ushort));
        }
    }
}
