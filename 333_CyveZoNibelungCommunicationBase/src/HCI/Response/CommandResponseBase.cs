using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The answer to an HCI command: the command, its status and the packet it came in.
    /// </summary>
    public abstract class CommandResponseBase
    {
        /// <summary>
        /// Marks a response that belongs to no connection.
        /// </summary>
        public const int NoConnectionHandle = -1;

        protected CommandResponseBase(CommandOpcode command, byte status, IncomingPacketInfo packetInfo)
            : this(command, status, packetInfo, NoConnectionHandle)
        {
        }

        protected CommandResponseBase(CommandOpcode command, HciErrorCode status, IncomingPacketInfo packetInfo)
            : this(command, (byte)status, packetInfo, NoConnectionHandle)
        {
        }

        protected CommandResponseBase(CommandOpcode command, byte status, IncomingPacketInfo packetInfo, int connectionHandleValue)
        {
            Command = command;
            Status = (HciErrorCode)status;
            PacketInfo = packetInfo;
            ConnectionHandleValue = connectionHandleValue;
        }

        public CommandOpcode Command { get; }

        public HciErrorCode Status { get; }

        public bool IsSuccess => Status == HciErrorCode.Success;

        public virtual string StatusMessage => $"{Status} (0x{(byte)Status:X2})";

        public int ConnectionHandleValue { get; }

        public IncomingPacketInfo PacketInfo { get; protected set; }

        public string PacketInfoString => PacketInfo == null ? "<no packet info>" : PacketInfo.ToString();

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"{GetType().Name} ({Command}): Status: {StatusMessage} ({PacketInfoString})";
        }
    }
}
