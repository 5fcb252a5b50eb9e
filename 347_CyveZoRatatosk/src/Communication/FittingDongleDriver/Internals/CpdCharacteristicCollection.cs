/*
 * A read-only list of wrapped characteristics, with an added indexer that finds a characteristic
 * by Uuid.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Uuid = CyveZo.XPlatform.Ble.Contracts.Uuid;

namespace CyveZo.Ratatosk.Communication.FittingDongleDriver.Internals
{
    internal class CpdCharacteristicCollection : ReadOnlyCollection<CpdCharacteristic>
    {

        /// <summary>
        /// Searches the list in order and returns the first match, or null when no characteristic
        /// has that Uuid.
        /// </summary>
        public CpdCharacteristic this[Uuid id] => this.FirstOrDefault(e => e.Uuid == id);

        public CpdCharacteristicCollection(IList<CpdCharacteristic> list) : base(list)
        {
        }
    }
}
