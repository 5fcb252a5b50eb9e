/*
 * Builds a command response that must report a failure: each constructor hands the opcode and
 * status to CommandResponseBase with no packet info, then throws ArgumentException if the status
 * is 0, the success value.
 */
using CyveZo.Nibelung.Core.Domain;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    [ExcludeFromCodeCoverage]
    internal class CommandStatusErrorResponse : CommandResponseBase
    {
        public CommandStatusErrorResponse(CommandOpcode command, byte status) : base(command, status, (IncomingPacketInfo)null)
        {
            if (status == 0)
            {
                throw new System.ArgumentException("Status cannot be 'Success' (0)");
            }
        }

        /// <summary>
        /// Same check as above, but also passes a connection handle to the base.
        /// </summary>
        public CommandStatusErrorResponse(CommandOpcode command, byte status, int connectionHandleValue) : base(command, status, (IncomingPacketInfo)null, connectionHandleValue)
        {
            if (status == 0)
            {
                throw new System.ArgumentException("Status cannot be 'Success' (0)");
            }
        }
    }
}
