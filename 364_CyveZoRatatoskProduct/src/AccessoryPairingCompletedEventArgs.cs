using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// This is the Event argument subclass fired by the <see cref="AccessoryPairer"/> 
    /// when a pairing  has been completed. 
    /// </summary>
    /// <seealso cref="Ratatosk.Product.Accessory"/>
    public class AccessoryPairingCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the caller's sequence as given, without copying, so later changes to the
        /// underlying list show through Accessories.
        /// </summary>
        private readonly IEnumerable<Accessory> accesories;

        /// <summary>
        /// Gets the list of accessories found
        /// </summary>
        /// <value>The accesories found.</value>
        public IEnumerable<Accessory> Accessories => accesories;

        /// <summary>
        /// Gets any error as an Exception instance.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="AccessoryPairingCompletedEventArgs"/> was the process running cancelled.
        /// </summary>
        public bool Canceled { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessoryPairingCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="accesories">Accessories.</param>
        /// <param name="error">Error.</param>
        /// <param name="cancelled">If set to <c>true</c> cancelled.</param>
        public AccessoryPairingCompletedEventArgs(IEnumerable<Accessory> accesories, Exception error, bool cancelled)
        {
            // Error and the cancel flag are independent; a cancelled run can still carry an
            // exception.
            this.accesories = accesories;
            Error = error;
            Canceled = cancelled;
        }
    }
}
