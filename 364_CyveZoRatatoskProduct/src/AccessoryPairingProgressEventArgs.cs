using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// This is the EventArgs subclass fired by the <see cref="AccessoryPairer"/>
    /// to mark a progress in during the pairing
    /// </summary>
    public class AccessoryPairingProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the percentage.
        /// </summary>
        /// <value>The percentage.</value>
        public int Percentage { get; }

        /// <summary>
        /// Gets the event description.
        /// </summary>
        /// <value>The event description.</value>
        public string EventDescription { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessoryPairingProgressEventArgs"/> class.
        /// </summary>
        /// <param name="percentage">Percentage.</param>
        public AccessoryPairingProgressEventArgs(int percentage)
            : this(percentage, "Progress")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessoryPairingProgressEventArgs"/> class.
        /// </summary>
        /// <param name="percentage">Percentage.</param>
        /// <param name="eventDescription">Event description.</param>
        public AccessoryPairingProgressEventArgs(int percentage, string eventDescription)
        {
            // The pairer reports values already capped at 100 by its tick handler.
            Percentage = percentage;
            // The single-argument constructor always supplies "Progress" here.
            EventDescription = eventDescription;
        }
    }
}
