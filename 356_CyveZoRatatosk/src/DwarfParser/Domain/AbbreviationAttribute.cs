/*
 * Describes one attribute specification of an abbreviation: a name, a form and, only when built
 * with the third argument, an implicit constant; otherwise ImplicitConstantValue stays null.
 */
namespace CyveZo.Ratatosk.DwarfParser.Domain
{
    internal class AbbreviationAttribute
    {
        public AbbreviationAttribute(DW_ATT name, DW_FORM form)
        {
            Name = name;
            Form = form;
        }

        public AbbreviationAttribute(DW_ATT name, DW_FORM form, long implicitConstantValue) : this(name, form)
        {
            ImplicitConstantValue = implicitConstantValue;
        }

        public DW_ATT Name { get; }
        public DW_FORM Form { get; }
        public long? ImplicitConstantValue { get; }
    }
}
