/*
 * Base for Jalvivik command replies. The constructor takes the Jalvivik opcode enum and casts it
 * to CommandOpcode for the shared base, passing status and packet info through unchanged.
 */
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Ratatosk.Communication.Cpd.Stack;

namespace CyveZo.Ratatosk.Communication.Cpd.Response
{
    [ExcludeFromCodeCoverage]
    public abstract class JalvivikCommandResponseBase : CommandResponseBase
    {
        protected JalvivikCommandResponseBase(JalvivikCommandOpcode command, byte status, IncomingPacketInfo packetInfo)
            : base((CommandOpcode)command, status, packetInfo)
        {
        }
    }
}
