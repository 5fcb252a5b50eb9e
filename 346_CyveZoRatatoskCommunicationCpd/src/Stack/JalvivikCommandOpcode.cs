/*
 * Holds the four vendor HCI opcodes as shared static instances in the ProprietaryNrf group. The
 * HCI layer uses them to send commands, and the event manager uses them to register reply parsers.
 */
using CyveZo.Nibelung.Communication.Base.HCI;

namespace CyveZo.Ratatosk.Communication.Cpd.Stack
{
    /// <summary>
    /// HCI opcodes in the Jalvivik opcode group for the vendor echo and fitting-authentication commands.
    /// </summary>
    public class JalvivikCommandOpcode: CommandOpcode
    {
        public JalvivikCommandOpcode(OpcodeGroupField ogf, ushort opcode, string name):base(ogf,opcode,name)
        {
        }

        public static JalvivikCommandOpcode JalvivikHciEcho = new JalvivikCommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0001, "JalvivikHciEcho");

        /// <summary>
        /// The three fitting-authentication opcodes are consecutive, 0x0024 to 0x0026; each name
        /// comes from nameof, so it matches the field name, as the echo literal does.
        /// </summary>
        public static JalvivikCommandOpcode JalvivikGetFittingAuthKeys = new JalvivikCommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0024, nameof(JalvivikGetFittingAuthKeys));

        public static JalvivikCommandOpcode JalvivikGetFittingAuthCertificate = new JalvivikCommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0025, nameof(JalvivikGetFittingAuthCertificate));

        public static JalvivikCommandOpcode JalvivikGetFittingAuthSessionToken = new JalvivikCommandOpcode(OpcodeGroupField.ProprietaryNrf, 0x0026, nameof(JalvivikGetFittingAuthSessionToken));
    }
}
