using CyveZo.Ratatosk.Communication.Cpd.Authentication;
using CyveZo.XPlatform.Ble.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Communication.Cpd.Ble
{
    /// <summary>
    /// A CPD descriptor seen through the cross-platform contract; the last value read is kept.
    /// </summary>
    internal sealed class CpdBleDescriptor : IBleDescriptor
    {
        private readonly global::Nibelung.CPD.GATT.IDescriptor _cpdDescriptor;

        public CpdBleDescriptor(global::Nibelung.CPD.GATT.IDescriptor descriptor, IBleCharacteristic characteristic)
        {
            _cpdDescriptor = descriptor ?? throw new ArgumentNullException(nameof(descriptor));
            Characteristic = characteristic;
            Uuid = _cpdDescriptor.Uuid.GetAsXPlatformUuid();
        }

        public Uuid Uuid { get; }

        public IReadOnlyCollection<byte> Value { get; private set; }

        public IBleCharacteristic Characteristic { get; }

        public async Task<byte[]> Read()
        {
            var value = (await _cpdDescriptor.ReadValueAsync().ConfigureAwait(false)).Data.ToArray();
            Value = value;
            return value;
        }

        public Task Write(byte[] value, bool writeWithoutResponse)
        {
            return writeWithoutResponse ? _cpdDescriptor.WriteValueWithoutResponseAsync(value) : _cpdDescriptor.WriteValueAsync(value);
        }
    }
}
