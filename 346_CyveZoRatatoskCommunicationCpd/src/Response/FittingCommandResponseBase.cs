/*
 * Base for fitting authentication replies. It reads the base status byte as a FittingAuthErrorCode
 * and derives a readable status message from it, caching that message on first use.
 */
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Ratatosk.Communication.Authentication;

namespace CyveZo.Ratatosk.Communication.Cpd.Response
{
    /// <summary>
    /// Base class for fitting command responses.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class FittingCommandResponseBase : CommandResponseBase
    {
        private string _statusMessage;
        /// <summary>
        /// A null mapping is not cached, so it is mapped again on the next read.
        /// </summary>
        public override string StatusMessage => _statusMessage ?? (_statusMessage = ErrorCode.MapToMessage());

        public FittingAuthErrorCode ErrorCode => (FittingAuthErrorCode)Status;

        protected FittingCommandResponseBase(CommandOpcode command, byte status, IncomingPacketInfo packetInfo)
            : base(command, status, packetInfo)
        {
        }

        protected FittingCommandResponseBase(CommandOpcode command, FittingAuthErrorCode status, IncomingPacketInfo packetInfo)
            : base(command, (byte)status, packetInfo)
        {
        }

        /// <summary>
        /// Success output lists the type name, command, status, error code and packet info, while
        /// failure output keeps only the command and the message.
        /// </summary>
        public override string ToString()
        {
            if (IsSuccess)
            {
                return $"{GetType().Name}: [Command: {Command}, Status: {StatusMessage}, IsSuccess: {IsSuccess}, Error Code: {ErrorCode},  ({PacketInfoString})]";
            }

            return $"Failure: Command: {Command}, Error: {StatusMessage}";
        }
    }
}
