using System.Collections.Generic;

namespace CyveZo.Nibelung.Communication.Base.GATT
{
    /// <summary>
    /// Special class to contain all the Characteristics
    /// inside a Service  
    /// </summary>
    /// <seealso cref="CyveZo.Nibelung.Communication.Base.GATT.GattCollection&lt;TypeDefinitions.ICharacteristic&gt;" />
    public class CharacteristicsCollection : GattCollection<ICharacteristic>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CharacteristicsCollection"/> class.
        /// </summary>
        /// <param name="list">The list.</param>
        public CharacteristicsCollection(IEnumerable<ICharacteristic> list) : base(list)
        {
        }
    }
}
