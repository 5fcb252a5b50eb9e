/*
 * A CommandOpcode subtype with an internal constructor, so only this assembly can create
 * instances.
 */
using CyveZo.Nibelung.Communication.Base.HCI;

namespace CyveZo.Nibelung.HCI.Domain
{
    public class ExternalCommandOpcode : CommandOpcode
    {
        internal ExternalCommandOpcode(OpcodeGroupField ogf, ushort opcode, string name) : base(ogf, opcode, name)
        {
        }
    }
}
