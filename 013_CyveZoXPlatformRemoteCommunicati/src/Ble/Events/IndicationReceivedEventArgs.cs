/*
 * Carries an indication's characteristic and payload, both required. The payload is copied into a
 * new array with ToArray, so later changes to the caller's collection do not show through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Helpers;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble.Events
{
    public class IndicationReceivedEventArgs : EventArgs
    {
        public IBleCharacteristic Characteristic { get; }
        public IReadOnlyCollection<byte> Data { get; }

        public IndicationReceivedEventArgs(IBleCharacteristic characteristic, IReadOnlyCollection<byte> data)
        {
            Characteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
            Data = (data ?? throw new ArgumentNullException(nameof(data))).ToArray();
        }

        public void SendConfirmation()
        {
        }

        public override string ToString()
        {
            // Data's static type selects the IReadOnlyCollection overload, so the text is the
            // UUID, " : ", then bytes such as [0A, FF].
            return $"{Characteristic.Uuid} : {Data.ToHexString()}";
        }
    }
}
