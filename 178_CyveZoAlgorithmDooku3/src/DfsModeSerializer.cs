/*
 * Stores DfsMode properties as text through DfsMode.ToString and DfsMode.Parse. Deserialize
 * therefore throws ArgumentException on malformed text, and Serialize requires a DfsMode object.
 */
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku3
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
