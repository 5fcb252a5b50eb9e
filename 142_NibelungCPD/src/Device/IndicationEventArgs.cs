/*
 * Delivers one received indication's characteristic and value, together with a callback that sends
 * its confirmation. SendConfirmation hands the callback out exactly once: it clears the field
 * before invoking it, so a second call throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Nibelung.CPD.GATT;
using CyveZo.Nibelung.Core;

namespace Nibelung.CPD.Device
{
    [ExcludeFromCodeCoverage]
    public class IndicationEventArgs : EventArgs
    {
        private readonly byte[] _value;
        private Action _confirmationCallback;

        public ICharacteristic Characteristic { get; }
        /// <summary>
        /// Exposes the stored array through a read-only interface without converting it.
        /// </summary>
        public IReadOnlyCollection<byte> Value => _value;

        public IndicationEventArgs(ICharacteristic characteristic, byte[] value, Action confirmationCallback)
        {
            Characteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
            _value = value ?? throw new ArgumentNullException(nameof(value));
            _confirmationCallback = confirmationCallback ?? throw new ArgumentNullException(nameof(confirmationCallback));
        }

        /// <summary>
        /// The field is cleared before the callback runs, so a callback that throws still counts as
        /// sent and cannot be retried through this object.
        /// </summary>
        public void SendConfirmation()
        {
            //  Make a local copy of the send callback
            var sendCallback = _confirmationCallback;

            //  If the local copy is null, then we are confirming twice.  Throw an exception indicating that
            //  that is wrong and should be fixed.
            if (sendCallback == null)
            {
                throw new InvalidOperationException("Indication Confirmation can only be send once per Indication event");
            }

            //  Set the property to null to indicate that a confirmation has been sent
            _confirmationCallback = null;

            //  Send the confirmation
            sendCallback();
        }

        public override string ToString() => $"{Characteristic.Uuid} : {_value.ToHexString(false)}";
    }
}
