using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Ble.Contracts.Helpers;

namespace CyveZo.XPlatform.Ble.Contracts.Events
{
    /// <summary>
    /// Event-specific information for the IBleCharacteristic.IndicationReceived event.
    /// Contains the data of the indication, and the characteristic which the indication was received from.
    /// </summary>
    public class IndicationReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// The characteristic that caused this event to be triggered. The characteristic contains
        /// the data of the indication.
        /// </summary>
        public IBleCharacteristic Characteristic { get; }

        /// <summary>
        /// The data received from the characteristic indication.
        /// </summary>
        public IReadOnlyCollection<byte> Data { get; }

        /// <summary>
        /// Both arguments are required.
        /// </summary>
        public IndicationReceivedEventArgs(IBleCharacteristic characteristic, IReadOnlyCollection<byte> data)
        {
            Characteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
            // The data is copied into a new array, so later changes to the caller's collection do
            // not show in Data.
            Data = (data ?? throw new ArgumentNullException(nameof(data))).ToArray();
        }

        /// <summary>
        /// This does nothing as written.
        /// </summary>
        public void SendConfirmation()
        {
        }

        public override string ToString()
        {
            // Formats the payload with the shared hex helper, as "[AB, CD]".
            return $"{Characteristic.Uuid} : {Data.ToHexString()}";
        }
    }
}
