/*
 * Lets the framework store DfsMode as text: the object-typed overrides forward to the typed pair,
 * which use DfsMode.ToString and DfsMode.Parse, so stored text must be in the six-field form Parse
 * accepts.
 */
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku2
{
    public class DfsModeSerializer : ValueSerializer, IStringSerializer<DfsMode>
    {
        public DfsMode FromString(string text)
        {
            return DfsMode.Parse(text);
        }

        public string ToString(DfsMode instance)
        {
            return instance.ToString();
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            return ToString((DfsMode)value);
        }
    }
}
