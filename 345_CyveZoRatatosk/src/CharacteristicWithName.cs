/*
 * Pairs a required, non-null display name with a characteristic Uuid in an immutable holder, whose
 * debugger view and ToString both show the name followed by the Uuid.
 */
using CyveZo.XPlatform.Ble.Contracts;
using System.Diagnostics;

namespace CyveZo.Ratatosk
{
    [DebuggerDisplay("Name: {Name}, Uuid: {Uuid}")]
    public class CharacteristicWithName
    {
        public CharacteristicWithName(string name, Uuid uuid)
        {
            Name = name ?? throw new System.ArgumentNullException(nameof(name));
            Uuid = uuid;
        }

        public string Name { get; private init; }
        public Uuid Uuid { get; private init; }

        public override string ToString()
        {
            return $"{Name} ({Uuid})";
        }
    }
}
