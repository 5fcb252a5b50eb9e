using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Production
{
    internal static class HearingInstrumentProgramExtensions
    {
        // HearingInstrumentProgram is dangerous to work on directly. It is what we in the industry call a rich object.
        // These extensions aim to make it a little less complicated.

        public static BlackboardCommand GetCommand(this HearingInstrumentProgram p, string commandName)
        {
            // Reads the non-public "BlackboardCommand" property off the named entry in Commands by
            // reflection, so a renamed property only fails at run time.
            return ReflectionHelper.GetProperty<BlackboardCommand>(p.Commands[commandName], "BlackboardCommand");
        }
    }
}
