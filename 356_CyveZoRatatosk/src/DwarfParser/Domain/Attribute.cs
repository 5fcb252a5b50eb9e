/*
 * Holds one decoded attribute of a debugging information entry, with Index set to the stream
 * position where its value began. Value can still be replaced within the assembly.
 */
namespace CyveZo.Ratatosk.DwarfParser.Domain
{
    internal class Attribute
    {
        public Attribute(long index, DW_ATT name, DW_FORM form, object value)
        {
            Index = index;
            Name = name;
            Form = form;
            Value = value;
        }

        public long Index { get; }
        public DW_ATT Name { get; }
        public DW_FORM Form { get; }
        public object Value { get; internal set; }

        public override string ToString()
        {
            return $"{Name}: {Form} = {Value}";
        }
    }
}
