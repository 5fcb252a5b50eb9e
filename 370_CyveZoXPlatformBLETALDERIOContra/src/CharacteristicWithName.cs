/*
 * Pairs a characteristic name with its Uuid; both are fixed at construction because the setters
 * are private.
 */
namespace CyveZo.XPlatform.BLE.TALDERIO.Contracts
{
    using System;
    using Ble.Contracts;
    using System.Diagnostics;

    [DebuggerDisplay("Name: {Name}, Uuid: {Uuid}")]
    public class CharacteristicWithName
    {
        public CharacteristicWithName(string name, Uuid uuid)
        {
            // A null name throws ArgumentNullException, while the Uuid is stored without any
            // check.
            Name = name ?? throw new ArgumentNullException(nameof(name));

            Uuid = uuid;
        }

        public string Name { get; private set; }

        public Uuid Uuid { get; private set; }

        public override string ToString()
        {
            return $"{Name} ({Uuid})";
        }
    }
}
