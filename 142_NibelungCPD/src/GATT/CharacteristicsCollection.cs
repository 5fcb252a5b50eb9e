/*
 * Typed collection of characteristics; lookup and enumeration come from GattCollection.
 */
namespace Nibelung.CPD.GATT
{
    using System.Collections.Generic;

    public class CharacteristicsCollection : GattCollection<ICharacteristic>
    {
        public CharacteristicsCollection(IEnumerable<ICharacteristic> list)
            : base(list)
        {
        }
    }
}
