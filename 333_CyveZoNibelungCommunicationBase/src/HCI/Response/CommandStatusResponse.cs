/*
 * Builds a command response from an opcode and a status, given as a raw byte or an HciErrorCode,
 * with null packet info; unlike CommandStatusErrorResponse, it accepts any status, including
 * success (0).
 */
using CyveZo.Nibelung.Core.Domain;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    [ExcludeFromCodeCoverage]
    public class CommandStatusResponse : CommandResponseBase
    {
        public CommandStatusResponse(CommandOpcode command, byte status) : base(command, status, (IncomingPacketInfo)null)
        {
        }

        public CommandStatusResponse(CommandOpcode command, HciErrorCode status) : base(command, status, (IncomingPacketInfo)null)
        {
        }

        /// <summary>
        /// Also passes a connection handle to the base.
        /// </summary>
        public CommandStatusResponse(CommandOpcode command, byte status, int connectionHandleValue) : base(command, status, (IncomingPacketInfo)null, connectionHandleValue)
        {
        }
    }
}
