/*
 * Extension helpers used when building and parsing ATT packets: they check the size of Uuid
 * values, serialize them, and split a byte buffer into fixed-size records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nibelung.Domain;
using CyveZo.Nibelung.ATT.Exceptions;

namespace CyveZo.Nibelung.ATT
{
    internal static class AttHelpers
    {
        public static byte[] UUidToByteArrayForTransport(this Uuid uuid)
        {
            if (uuid == null)
            {
                throw new ArgumentNullException(nameof(uuid));
            }

            var uuidArray = uuid.ToByteArray();
            // 128-bit uuids are written with their bytes reversed, and other sizes keep
            // ToByteArray order. Both branches return a new array.
            return uuid.Is128Bit ? uuidArray.Reverse().ToArray() : uuidArray.ToArray();
        }

        /// <summary>
        /// Throws unless the uuid is a 16-bit uuid.
        /// </summary>
        public static void Expect16Bit(this Uuid uuid, string paramName)
        {
            if (uuid == null) throw new ArgumentNullException(paramName);
            if (!uuid.Is16Bit) throw new ArgumentException($"Expected a 16 bit uuid, got {uuid.BitSize} bits", paramName);
        }

        /// <summary>
        /// Throws unless the uuid is a 16- or 128-bit uuid, the sizes ATT carries.
        /// </summary>
        public static void Expect16Or128Bit(this Uuid uuid, string paramName)
        {
            if (uuid == null) throw new ArgumentNullException(paramName);
            if (!uuid.Is16Bit && !uuid.Is128Bit) throw new ArgumentException($"Expected a 16 or 128 bit uuid, got {uuid.BitSize} bits", paramName);
        }

        public static List<T> GenericParseList<T>(int index, int recordSize, byte[] data, Func<byte[], int, T> createElement)
        {
            var result = new List<T>();
            var lengthLeft = data.Length - index;

            // Worked example: with 10 bytes of data, index 2 and recordSize 4, records are read at
            // offsets 2 and 6, and lengthLeft ends at 0. With 11 bytes, one byte is left over and
            // the packet is rejected. A null element is dropped, but its bytes still count as
            // consumed.
            while (lengthLeft >= recordSize)
            {
                var element = createElement(data, index);
                if (element != null)
                {
                    result.Add(element);
                }
                index += recordSize;
                lengthLeft -= recordSize;
            }

            // Make sure we have read all the data
            if (lengthLeft != 0) throw new AttException("Invalid packet size");

            return result;
        }
    }
}
