using System;
using CyveZo.Nibelung.Core;
using Nibelung.Domain;

namespace CyveZo.Nibelung.GATT
{
    /// <summary>
    /// General helper class for GATT operations
    /// </summary>
    public static class GattHelpers
    {
        /// <summary>
        /// Read a uuid buffer from our GATT protocol
        ///  See http://stackoverflow.com/questions/11056365/uuid-byte-order-conversion-bluetooth-low-energy for details about byte order for BLE GATT
        /// </summary>
        /// <param name="value"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static Uuid ReadGattUuid(byte[] value, int index)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // At least two bytes must remain after index, the size of the smallest uuid; for a
            // 16-byte buffer index may run from 0 to 14.
            if (index < 0 || index > (value.Length - 2)) throw new ArgumentOutOfRangeException(nameof(index));

            // The data already arrives in byte swapped manner, i.e. from low to high position, so we only have to adhere to boundaries and 
            // swap the LSB with MSB for uuid128
            if (value.Length - index > 15) // 128 bit uuid
            {
                var uuid = value.SubArray(index, 128 / 8); // 16 = 128 bits / 8 bits per byte
                // The wire order is least significant byte first, so the 16 bytes are reversed
                // before building the uuid.
                Array.Reverse(uuid);
                return Uuid.Create(uuid);
            }
            // uuid16 or uuid32
            try
            {
                return Uuid.Create(value, index);
            }
            catch (Exception e)
            {
                throw new GattParseException("Invalid GATT uuid", e);
            }
        }
    }
}
