using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Communication.Base.HCI;

namespace CyveZo.Nibelung.HCI.Exceptions
{
    /// <summary>
    /// A pending HCI command was canceled before its response came.
    /// </summary>
    [Serializable]
    public class HciCommandCanceledException : HciCommandException
    {
        public HciCommandCanceledException(CommandOpcode opCode, string format, params object[] args)
            : base(opCode, format, args)
        {
        }

        protected HciCommandCanceledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
