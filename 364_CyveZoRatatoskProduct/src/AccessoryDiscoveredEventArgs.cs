using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// This is the EventArgs subclass fired by the <see cref="AccessoryPairer"/>
    /// when an accessory has been found during a pairing. 
    /// </summary>
    /// <seealso cref="Ratatosk.Product.Accessory"/>
    public class AccessoryDiscoveredEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the discovered accessory
        /// </summary>
        public Accessory Accessory { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessoryDiscoveredEventArgs"/> class.
        /// </summary>
        /// <param name="accessory">Accessory.</param>
        public AccessoryDiscoveredEventArgs(Accessory accessory)
        {
            // The accessory is the clone taken at discovery, so changes the pairer makes to its
            // table later do not reach this object.
            Accessory = accessory;
        }

        /// <summary>
        /// Fast output the message.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return $@"{nameof(Accessory)}: {Accessory}";
        }
    }
}
